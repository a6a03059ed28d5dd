using System;
using System.Windows;

/// <summary>
/// The sign-in dialog AppHost.bzv() opens; it closes once the server accepts the user.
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
            DialogResult = true;
        }
        catch (Exception ex)
        {
            MessageHelper.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error, this, "OK", "Отмена");
            SignInButton.IsEnabled = true;
        }
    }
}
