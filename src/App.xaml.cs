using System.Windows;

/// <summary>
/// The start: opens the main window.
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        new AppHost().Show();
    }
}
