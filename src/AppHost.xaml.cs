using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using Veltetec.Model;

/// <summary>
/// The main window: pages by name (home: the banner ads and recent games; games: the games the
/// user picked, each with its acceleration switch; library: every game), sign-in and password.
/// </summary>
public partial class AppHost : Window
{
    public static AppHost Current { get; private set; }

    public AppHost()
    {
        Current = this;
        InitializeComponent();
        HomePage.Content = GameCarousel.Instance;
        GamesPage.Content = RecentGamesControl.Instance;
        GameProfile.Reloaded += () => LibraryList.ItemsSource = GameProfile.AllGames;
        User.Instance.LoginStateChanged += OnLoginStateChanged;
    }

    /// <summary>
    /// Loads the game list from the server.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var reply = await ServerClient.GetInstance().GetJsonAsync("/games", new JObject());
            GameProfile.AllGames = reply["games"].ToObject<List<GameProfile>>();
        }
        catch (Exception ex)
        {
            MessageHelper.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error, this, "OK", "Отмена");
        }
    }

    private void OnLoginStateChanged(bool loggedIn)
    {
        SignInButton.IsEnabled = !loggedIn;
        if (loggedIn)
            NotificationRunner.GetInstance().Start();
    }

    /// <summary>
    /// Shows the page of that name; an unknown name changes nothing.
    /// </summary>
    public void ShowPage(string page)
    {
        var item = Pages.Items.OfType<TabItem>().FirstOrDefault(tab => (string)tab.Tag == page);
        if (item != null)
            Pages.SelectedItem = item;
    }

    /// <summary>
    /// Asks the user to sign in; true when they now are.
    /// </summary>
    public bool AskSignIn()
    {
        new SignInWindow { Owner = this }.ShowDialog();
        return User.Instance.loggedIn;
    }

    private void OnSignInClick(object sender, RoutedEventArgs e)
    {
        AskSignIn();
    }

    private void OnChangePasswordClick(object sender, RoutedEventArgs e)
    {
        if (User.Instance.loggedIn || AskSignIn())
            new ChangePasswordWindow().ShowDialog();
    }

    private void OnWechatBindClick(object sender, RoutedEventArgs e)
    {
        if (!User.Instance.loggedIn && !AskSignIn())
            return;
        try
        {
            new WechatBindWindow().ShowDialog();
        }
        catch (Exception ex)
        {
            // A window whose layout did not load still counts among the program's windows: close it,
            // or it keeps the program running after the main window closes.
            foreach (var window in Application.Current.Windows.OfType<WechatBindWindow>().ToList())
                window.Close();
            MessageHelper.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error, this, "OK", "Отмена");
        }
    }

    private void OnLibrarySelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (LibraryList.SelectedItem is GameProfile game)
            RecentGamesControl.Instance.SelectRecentGame(game);
    }
}
