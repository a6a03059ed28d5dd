/*
 * Shows the recent games as a single shared control, built from the ordered ids in the stored
 * configuration. LoadRecentGames rebuilds the panel from those ids, reusing each profile's own
 * view, rewiring its events and appending a navigation panel at the end. The rebuild runs whenever
 * the game profiles reload, and after each select or remove, which reorder the stored list and
 * save it first. Busy and idle events from any view disable or enable all of them together. Toggle
 * events start or stop acceleration, after stopping any other current game.
 */
using Veltetec.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using SharpRaven;
using SharpRaven.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

/// <summary>
/// RecentGamesControl.xaml 的交互逻辑
/// </summary>
public partial class RecentGamesControl : UserControl
{
    /// <summary>
    /// Created on first access to Instance; the private constructor makes Instance the only way to
    /// get one.
    /// </summary>
    private static RecentGamesControl instance;

    public static RecentGamesControl Instance
    {
        get
        {
            if(instance == null)
                instance = new RecentGamesControl();
            return instance;
        }
    }

    private RecentGamesControl()
    {
        InitializeComponent();

        // The single instance rebuilds its list every time the profiles reload.
        GameProfile.Reloaded += OnGamesReloaded;
    }

    private void OnGamesReloaded()
    {
        LoadRecentGames();
    }

    private void LoadRecentGames()
    {
        // Clearing first drops the views added last time, so each rebuild follows the stored order
        // exactly.
        this.GamesPanel.Children.Clear();

        foreach (var game in SettingsStore.GetInstance().GetConfiguration().recentGames)
        {
            // Stored ids with no matching profile are skipped, so they simply don't appear.
            var gameItem = GameProfile.AllGames.Find(profile => profile.Id == game);
            if (gameItem == null)
                continue;

            GameContext gameView = gameItem.View;
            // The same view object is reused on every rebuild, so handlers are removed before
            // being added again; without this each reload would add another subscription and fire
            // every handler once more.
            gameView.Toggled -= OnGameToggled;
            gameView.Busy -= OnGameBusy;
            gameView.Idle -= OnGameIdle;
            gameView.ProgressChanged -= OnProgressChanged;
            gameView.Margin = new Thickness(0, 0, 0, 16);
            this.GamesPanel.Children.Add(gameView);
            gameView.Toggled += OnGameToggled;
            gameView.Busy += OnGameBusy;
            gameView.Idle += OnGameIdle;
            gameView.ProgressChanged += OnProgressChanged;
            gameView.ShowState();
            gameView.LoadPicture();
        }

        // The navigation panel is always added last, even when no recent game matched.
        this.GamesPanel.Children.Add(new NavigationPanel2());
    }

    private void OnProgressChanged(string gameId, double progress)
    {
        // Values of 100 or more are ignored. The update goes to the current game's view, so 42.5
        // shows as "42.5" followed by the suffix text.
        if (progress < 100.0 && GameState.CurrentGame != null)
        {
            GameState.CurrentGame.View.ProgressText.Text = progress.ToString() + Module.fj<string>(2260122825u);
            GameState.CurrentGame.View.ProgressBar.Value = progress;
        }
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Every key press is marked handled, so it goes no further.
        e.Handled = true;
    }

    private void OnGameToggled(GameProfile game)
    {
        // If the user isn't logged in and doesn't sign in when asked, the toggle does nothing.
        if (!Veltetec.Model.User.Instance.loggedIn && !AppHost.Current.AskSignIn())
            return;

        // Only one game accelerates at a time, so a different current game is stopped first.
        if (GameState.CurrentGame != null && GameState.CurrentGame != game)
            GameState.CurrentGame.View.StopAcceleration();

        if (game.Enabled)
        {
            game.View.StopAcceleration();
        }
        else
        {
            game.View.StartAcceleration();
        }
    }

    private void OnGameBusy(GameProfile game)
    {
        // The as-cast skips the navigation panel; only game views are locked.
        foreach (var child in this.GamesPanel.Children)
        {
            var gameView = child as GameContext;
            if (gameView != null)
                gameView.IsEnabled = false;
        }
    }

    private void OnGameIdle()
    {
        foreach (var child in this.GamesPanel.Children)
        {
            var gameView = child as GameContext;
            if (gameView != null)
                gameView.IsEnabled = true;
        }
    }

    public void SelectRecentGame(GameProfile game)
    {
        var config = SettingsStore.GetInstance().GetConfiguration();

        var list = config.recentGames;
        // Removing and then inserting moves the id to the front without duplicates. For example,
        // selecting c in [a, b, c] gives [c, a, b], and an unlisted id is simply added at the
        // front.
        list.Remove(game.Id);
        list.Insert(0, game.Id);

        Veltetec.Model.Configuration.Save(config);

        this.LoadRecentGames();

        GameCarousel.Instance.RefreshGameCards();

        AppHost.Current.ShowPage(Module.fi<string>(3540638234u));
    }

    public void ScrollToTopAfterSelect(GameProfile game)
    {
        var config = SettingsStore.GetInstance().GetConfiguration();

        var list = config.recentGames;
        list.Remove(game.Id);
        list.Insert(0, game.Id);

        Veltetec.Model.Configuration.Save(config);

        this.LoadRecentGames();
        // The selected game now sits first, so scrolling to the top brings it into view.
        this.GamesScrollViewer.ScrollToVerticalOffset(0);
    }

    public void RemoveRecentGame(GameProfile game)
    {
        var config = SettingsStore.GetInstance().GetConfiguration();
        var list = config.recentGames;

        // When the id isn't listed, the configuration is still saved and the list rebuilt.
        if (list.Contains(game.Id))
            list.Remove(game.Id);

        Configuration.Save(config);

        LoadRecentGames();
    }
}
