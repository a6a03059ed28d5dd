#pragma warning disable 1591

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Newtonsoft.Json.Linq;
using Veltetec.Model;

public class WechatBindWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    internal System.Windows.Controls.TextBlock StatusText;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    internal System.Windows.Controls.Image QrCodeImage;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    internal System.Windows.Controls.TextBox CodeTextBox;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    internal System.Windows.Controls.Button BindButton;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    internal System.Windows.Controls.Button nextNode;
    
    private bool _contentLoaded;
    
    public WechatBindWindow()
    {
        this.InitializeComponent();
        this.Owner = AppHost.Current;
    }
    
    private void ButtonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        this.Close();
    }
    
    private async void nextNode_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        string code = CodeTextBox.Text;
        JObject parameters = new JObject();
        parameters[Module.fl<string>(1671372838u)] = code;
        try
        {
            BindButton.IsEnabled = false;
            try
            {
                await Veltetec.Model.User.Instance.FetchTCodeVerification();
                await Veltetec.Model.User.Instance.FetchLatest(false);
                JObject commandResult = await Veltetec.Model.User.Instance.WechatBind(parameters);
                if (ResponseHelper.IsSuccess(commandResult))
                {
                    MessageHelper.Show(Module.fl<string>(452816184u), Module.fi<string>(1220126307u), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, this, Module.fl<string>(1565768738u), Module.fk<string>(991476645u));
                    this.Close();
                }
                else
                {
                    MessageHelper.Show(commandResult.SelectToken(Module.fk<string>(2108422713u)).ToString(), Module.fk<string>(3593819164u), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, this, Module.fm<string>(984817432u), Module.fm<string>(3684465483u));
                }
            }
            catch (Exception)
            {
                MessageHelper.Show(Module.fl<string>(4168524160u), Module.fj<string>(2487958231u), MessageBoxButton.OK, MessageBoxImage.Hand, this, Module.fk<string>(181040530u), Module.fj<string>(401628424u));
            }
        }
        finally
        {
            BindButton.IsEnabled = true;
        }
    }
    
    private void nextNode_Click_1(object sender, RoutedEventArgs e)
    {
        this.Close();
        AppHost.Current.ShowPage(Module.fj<string>(657215299u));
    }
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
        if (_contentLoaded) {
            return;
        }
        _contentLoaded = true;
        System.Uri resourceLocater = new System.Uri(Module.fk<string>(2212292520u), System.UriKind.Relative);
        
        System.Windows.Application.LoadComponent(this, resourceLocater);
    }
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
        switch (connectionId)
        {
        case 1:
        this.StatusText = ((System.Windows.Controls.TextBlock)(target));
        return;
        case 2:
        ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ButtonCancel_Click);
        return;
        case 3:
        this.QrCodeImage = ((System.Windows.Controls.Image)(target));
        return;
        case 4:
        this.CodeTextBox = ((System.Windows.Controls.TextBox)(target));
        return;
        case 5:
        this.BindButton = ((System.Windows.Controls.Button)(target));
        this.BindButton.Click += new System.Windows.RoutedEventHandler(this.nextNode_Click);
        return;
        case 6:
        this.nextNode = ((System.Windows.Controls.Button)(target));
        this.nextNode.Click += new System.Windows.RoutedEventHandler(this.nextNode_Click_1);
        return;
        }
        this._contentLoaded = true;
    }
}

#pragma warning restore 1591
