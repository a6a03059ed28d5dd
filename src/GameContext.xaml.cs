using System;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// One game's entry in the recent games list: its picture, name and state, and the switch that
/// turns acceleration on and off. RecentGamesControl handles the switch (Toggled) and the busy and
/// idle states (Busy, Idle) for all entries.
/// </summary>
public partial class GameContext : UserControl
{
    private bool pictureLoaded;

    public GameContext(GameProfile game)
    {
        Game = game;
        InitializeComponent();
    }

    public GameProfile Game { get; private set; }

    /// <summary>The user switched this game on or off.</summary>
    public event Action<GameProfile> Toggled;

    /// <summary>Acceleration for this game is starting.</summary>
    public event Action<GameProfile> Busy;

    /// <summary>Starting has finished, well or not.</summary>
    public event Action Idle;

    /// <summary>Progress of the start, by game id, in percent.</summary>
    public event Action<string, double> ProgressChanged;

    private void OnToggleClick(object sender, RoutedEventArgs e)
    {
        Toggled?.Invoke(Game);
    }

    /// <summary>
    /// Shows the game's name and whether it is accelerated.
    /// </summary>
    public void ShowState()
    {
        NameText.Text = Game.Name;
        StateText.Text = Game.Enabled ? "Ускорение включено" : "Ускорение выключено";
        ToggleButton.Content = Game.Enabled ? "Остановить" : "Ускорить";
        ProgressBar.Value = Game.Enabled ? 100 : 0;
        ProgressText.Text = "";
    }

    /// <summary>
    /// Loads the game's picture once; a picture that fails to load is not tried again.
    /// </summary>
    public void LoadPicture()
    {
        if (pictureLoaded)
            return;
        pictureLoaded = true;
        try
        {
            Thumbnail.Source = BuildInfo.LoadImage(Game.ImageUrl);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Starts acceleration for this game and, once it runs, launches the game, asking for its
    /// executable when none is known yet.
    /// </summary>
    public async void StartAcceleration()
    {
        Busy?.Invoke(Game);
        try
        {
            ProgressText.Text = "0%";
            ProgressBar.Value = 0;
            ProgressChanged?.Invoke(Game.Id, 0);
            var result = await ServiceHost.StartAsync(Game);
            if (result == ServiceHost.ServiceResult.SUCCESS)
            {
                Game.Enabled = true;
                GameState.CurrentGame = Game;
                if (string.IsNullOrEmpty(Game.ExecutablePath))
                    GameSearch.ShowFileLoader(this);
                if (!string.IsNullOrEmpty(Game.ExecutablePath))
                    ServiceHost.LaunchProcess(Game.ExecutablePath, Game);
            }
            else if (result == ServiceHost.ServiceResult.FAIL)
            {
                ShowError(ServiceHost.LastException?.Message);
            }
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            ShowState();
            Idle?.Invoke();
        }
    }

    /// <summary>
    /// Stops acceleration for this game.
    /// </summary>
    public void StopAcceleration()
    {
        ServiceHost.Stop();
        Game.Enabled = false;
        GameState.CurrentGame = null;
        ShowState();
    }

    private void ShowError(string message)
    {
        MessageHelper.Show(message, Game.Name, MessageBoxButton.OK, MessageBoxImage.Error, Window.GetWindow(this), "OK", "Отмена");
    }
}
