/*
 * Lets the user change their password in a window owned by the main window. The constructor reads
 * the latest notification and may hide the password panel. On submit, the button stays disabled
 * while the new and confirmation passwords are compared and the change request is awaited. Success
 * shows a message and closes the window; any exception shows its message instead.
 */
using Newtonsoft.Json;
using SharpRaven;
using SharpRaven.Data;
using System;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// ChangePasswordWindow.xaml 的交互逻辑
/// </summary>
public partial class ChangePasswordWindow : Window
{
    public ChangePasswordWindow()
    {
        InitializeComponent();

        // Making the main window the owner keeps this dialog tied to it, so it stays above it and
        // minimizes with it.
        this.Owner = AppHost.Current;

        var latest = Veltetec.Model.User.Instance.LatestNotification;
        // A missing or null token leaves the password panel visible, because the null result falls
        // back to false.
        if (latest.SelectToken(Module.fi<string>(780062758u))?.ToObject<bool>() ?? false)
            this.PasswordPanel.Visibility = Visibility.Collapsed;
    }

    private async void OnSubmitClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Disabling the button stops a second click from starting another change while one is
            // pending; the finally block turns it back on for every path, including the mismatch
            // return.
            this.SubmitButton.IsEnabled = false;

            // A mismatch is caught locally, so no request is sent and the window stays open for
            // correction.
            if (NewPasswordBox.Password != ConfirmPasswordBox.Password)
            {
                MessageHelper.Show(Module.fj<string>(289646870u), Module.fm<string>(3176679348u), MessageBoxButton.OK, MessageBoxImage.Exclamation, this, Module.fl<string>(1565768738u), Module.fi<string>(555223185u));

                return;
            }

            await Veltetec.Model.User.Instance.ChangePassword(OldPasswordBox.Password, NewPasswordBox.Password);

            MessageHelper.Show(Module.fm<string>(2710478240u), Module.fm<string>(3176679348u), MessageBoxButton.OK, MessageBoxImage.Asterisk, this, Module.fm<string>(984817432u), Module.fm<string>(3684465483u));

            this.Close();
        }
        catch (Exception ex)
        {
            // Any failure from the change call lands here, so the window stays open for another
            // try.
            MessageHelper.Show(ex.Message, Module.fm<string>(3176679348u), MessageBoxButton.OK, MessageBoxImage.Error, this, Module.fj<string>(1015102983u), Module.fj<string>(401628424u));
        }
        finally
        {
            this.SubmitButton.IsEnabled = true;
        }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
