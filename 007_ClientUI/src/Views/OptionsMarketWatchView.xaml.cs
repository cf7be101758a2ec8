using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Client.Communication;
using Client.UC;
using Client.UC.CustomView;
using Client.UI.Model;
using Client.UI.Utils;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Client.Communication.Ipc;
using Client.Global.Constants;
using Client.Global.Logger;
using Client.Global.Utils;
using Client.LibBO;
using Client.LibBO.Html;
using Client.LibBO.Model;
using Client.MktLibBO;
using Client.MktLibBO.Constant;
using Client.MktLibBO.Event;
using Client.MktLibBO.Event.EventArgs;
using Client.Providers;
using Client.Providers.Constant;
using Client.UC.ClientServer.Notifications;
using Client.UC.Components;
using Client.UC.CustomTabComponent;
using Client.UC.Notification;
using Client.UI.Controller.UIController;
using Client.UI.Dialog;
using Client.UI.Event;
using Client.UI.Event.Event;
using Client.UI.Model.Adapter;
using Client.UI.Models;
using Client.UI.Utils.Commands;
using DevExpress.Xpf.Grid.Native;
using DevExpress.Xpf.LayoutControl;
using Client.UI.EventHandler;
using Client.UI.Views;

namespace Client.UI.Views;

/// <summary>
///     Interaction logic for OptionsMarketWatchView.xaml
/// </summary>
public partial class OptionsMarketWatchView : CustomViewControl
{
    public OptionsMarketWatchView()
    {
        // Loads this view's XAML markup. Elements named in that markup stay null until this call
        // returns, so any code that reads them or subscribes to their events must be placed after
        // it, never before.
        InitializeComponent();
    }
}
