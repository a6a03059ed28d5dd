/*
 * Control whose panel mouse-up and button click each ask AppHost.Current to show a page named by a
 * string from Module.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

public partial class NavigationPanel2 : UserControl
{
    public NavigationPanel2()
    {
        InitializeComponent();
    }

    private void OnPanelMouseUp(object d, MouseButtonEventArgs e)
    {
        AppHost.Current.ShowPage(Module.fj<string>(1629222925));
    }

    private void OnButtonClick(object d, RoutedEventArgs e)
    {
        // A different Module call and number than the mouse-up handler, so this may show another
        // page.
        AppHost.Current.ShowPage(Module.fl<string>(1986034836));
    }
}
