using System;
using System.Windows;

/// <summary>
/// The sign-in dialog AppHost.AskSignIn() opens; it closes once the server accepts the user and the
/// proxy servers are known, so that a game switched on right after it finds them.
/// </summary>
public partial class SignInWindow : Window
{
    public SignInWindow()
    {
        InitializeComponent();
        WatermarkService.SetWatermark(UserNameBox, "Имя пользователя");
        WatermarkService.SetWatermark(PasswordBox, "Пароль");
    }

    private async void OnSignInClick(object sender, RoutedEventArgs e)
    {
        SignInButton.IsEnabled = false;
        try
        {
            await Veltetec.Model.User.Instance.Login(UserNameBox.Text, PasswordBox.Password);
            await Veltetec.Model.User.Instance.FetchLatest(true);
            DialogResult = true;
        }
        catch (Exception ex)
        {
            MessageHelper.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error, this, "OK", "Отмена");
            SignInButton.IsEnabled = true;
        }
    }
}
