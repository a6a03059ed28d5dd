using System.Windows;
using Microsoft.Win32;

/// <summary>
/// Логика взаимодействия для GameSearch.xaml (Окно выбора исполняемого файла игры)
/// </summary>
public partial class GameSearch : Window
{
    /// <summary>
    /// Данные игры, в которые записывается выбранный путь к исполняемому файлу
    /// </summary>
    private GameContext _gameContext;

    public GameSearch()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Загрузка сохранённого пути в окно выбора игры
    /// </summary>
    private void GameSearchWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Relies on a non-null context already stored; only the path itself may be null, which
        // leaves the box empty.
        if (_gameContext.Game.ExecutablePath != null)
        {
            pathTextBox.Text = _gameContext.Game.ExecutablePath;
        }
    }

    /// <summary>
    /// Выход из выбора игры
    /// </summary>
    private void ExitButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Выбор файла с игрой (окно поиска файла с игрой)
    /// </summary>
    private void ChooseGameRunnerButton_Click(object sender, RoutedEventArgs e)
    {
        ChooseGameRunner();
    }

    /// <summary>
    /// Показ диалога выбора исполняемого файла и сохранение выбранного пути
    /// </summary>
    private void ChooseGameRunner()
    {
        OpenFileDialog openRunnerDialog = new OpenFileDialog();
        openRunnerDialog.Filter = "Исполняемый файл игры (*.exe)|*.exe";
        openRunnerDialog.Title = "Выберите файл с игрой";
        bool? result = openRunnerDialog.ShowDialog();
        // A cancelled picker leaves the saved path and the box unchanged.
        if (result == true)
        {
            // Written to the shared settings at once, so closing by either button keeps the new
            // path.
            _gameContext.Game.ExecutablePath = openRunnerDialog.FileName;
            pathTextBox.Text = openRunnerDialog.FileName;
        }
    }

    /// <summary>
    /// Установка владельца окна, если он уже загружен
    /// </summary>
    private void SetOwnerWindow(Window w)
    {
        if (w != null)
        {
            // A window not yet loaded is skipped, so the dialog opens without an owner to centre
            // on.
            if (w.IsLoaded)
            {
                Owner = w;
            }
        }
    }

    /// <summary>
    /// Установка данных игры, в которые будет записан путь
    /// </summary>
    private void SetGameContext(GameContext context)
    {
        if (context != null)
        {
            _gameContext = context;
        }
    }

    /// <summary>
    /// Показ окна выбора игры поверх главного окна программы
    /// </summary>
    public static void ShowFileLoader(GameContext context, Window owner = null)
    {
        // Falls back to the application's main window when present.
        if (owner == null)
        {
            if (AppHost.Current != null)
            {
                owner = AppHost.Current;
            }
        }

        GameSearch gs = new GameSearch();
        gs.SetOwnerWindow(owner);
        // Must run before ShowDialog because the Loaded handler reads _gameContext; a null context
        // is skipped and leaves it unset.
        gs.SetGameContext(context);
        gs.ShowDialog();
    }

    /// <summary>
    /// Закрытие окна кнопкой в заголовке
    /// </summary>
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
