using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.CodeDom.Compiler;

public class NavigationPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {

    private bool _contentLoaded;

    public NavigationPanel() {
        this.InitializeComponent();
    }

    private void OnPanelMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        AppHost.Current.ShowPage(Module.fk<string>(2207704340u));
    }

    private void OnButtonClick(object sender, System.Windows.RoutedEventArgs e) {
        AppHost.Current.ShowPage(Module.fk<string>(2207704340u));
    }

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
        if (this._contentLoaded) {
            return;
        }
        this._contentLoaded = true;
        System.Uri resourceLocater = CreateResourceUri(Module.fk<string>(3086451867u), System.UriKind.Relative);
        LoadComponentFrom(this, resourceLocater);
    }

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
        if ((connectionId == 1)) {
            AttachMouseUpHandler(((NavigationPanel)(target)), new System.Windows.Input.MouseButtonEventHandler(this.OnPanelMouseUp));
            return;
        }
        if ((connectionId == 2)) {
            AttachClickHandler(((System.Windows.Controls.Button)(target)), new System.Windows.RoutedEventHandler(this.OnButtonClick));
            return;
        }
        this._contentLoaded = true;
    }

    internal static System.Uri CreateResourceUri(string uriString, System.UriKind uriKind) {
        return new System.Uri(uriString, uriKind);
    }

    internal static void LoadComponentFrom(object component, System.Uri resourceLocator) {
        System.Windows.Application.LoadComponent(component, resourceLocator);
    }

    internal static void AttachMouseUpHandler(System.Windows.UIElement element, System.Windows.Input.MouseButtonEventHandler handler) {
        element.MouseUp += handler;
    }

    internal static void AttachClickHandler(System.Windows.Controls.Primitives.ButtonBase button, System.Windows.RoutedEventHandler handler) {
        button.Click += handler;
    }
}
