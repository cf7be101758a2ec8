/*
 * Drives the main bar window. It copies the connection state of the trading, quote and locate
 * communicators into three integer properties for the view. It keeps the window height pinned
 * after load, after theme changes and after font setting changes. It also passes minimize and
 * restore of this window on to all windows through ActionManager. The connection subscriptions
 * made in the constructor last until Closing disposes them.
 */
using Client.Global.CustomCollections;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using System.ComponentModel;
using System.Windows.Input;

using Client.UI.Interfaces;
using NLog;
using System;


using System.Windows;
using Client.UI.Views;
using Client.Communication;
using System.Dynamic;
using Client.Global.Extensions;
using System.Windows.Controls;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class MainbarWindowViewModel : StateAwareViewModel
    {
        private IDisposable serverConnectionStateSubscription;
        private IDisposable quoteConnectionStateSubscription;
        private IDisposable locateConnectionStateSubscription;
        public virtual InputBindingCollection MyInputBindings { get; set; }
        public virtual string WindowTitle { get; set; }
        public virtual double MinHeight { get; set; }
        public virtual double MaxHeight { get; set; }
        public virtual double MaxWidth { get; set; }
        public virtual double Height { get; set; }
        public virtual WindowState windowState { get; set; }
        public virtual WindowState OldWindowState { get; set; }
        public virtual SizeToContent sizeToContent { get; set; }
        public virtual int ServerConnectionState { get; set; }
        public virtual int QuoteConnectionState { get; set; }
        public virtual int LocateConnectionState { get; set; }
        private double DefaultValue { get; set; }

        public MainbarWindowViewModel()
        {
            SubscribeConnectionState();
            // Font changes re-run the sizing only when the font settings object implements
            // INotifyPropertyChanged.
            if (Managers.Settings.Instance.GeneralSettings.WindowFontSettings is INotifyPropertyChanged notifyProperty)
                notifyProperty.PropertyChanged += NotifyProperty_PropertyChanged;
            ThemeManager.ApplicationThemeChanged += ThemeManager_ApplicationThemeChanged;
        }

        public void OnLoad()
        {


            AdjustWindowSize();
        }

        private void ThemeManager_ApplicationThemeChanged(System.Windows.DependencyObject sender, ThemeChangedRoutedEventArgs e)
        {
            AdjustWindowSize();
        }

        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AdjustWindowSize();
        }

        /// <summary>
        /// Lifts the height limits, switches SizeToContent to Height and straight back to Manual,
        /// then pins MinHeight and MaxHeight to whatever Height now holds, so the bar cannot be
        /// resized vertically. The limits are cleared first so the old pinned values do not
        /// constrain the new height.
        /// </summary>
        private void AdjustWindowSize()
        {
            Height = DefaultValue;
            MinHeight = 0;
            MaxHeight = double.PositiveInfinity;
            sizeToContent = System.Windows.SizeToContent.Height;
            sizeToContent = System.Windows.SizeToContent.Manual;
            MinHeight = Height;
            MaxHeight = Height;
        }

        public void LoadShorcuts()
        {
            MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
        }

        public void OnStateChanged()
        {
            // Minimizing this window minimizes all windows. Going to Normal or Maximized restores
            // them only when the previous state was Minimized, so a change between Normal and
            // Maximized sends nothing.
            switch (windowState)
            {
                case WindowState.Normal:
                case WindowState.Maximized:
                    if(OldWindowState == WindowState.Minimized)
                    {
                        ActionManager.Instance.PerformAction(new CommandInfo { Command = "RestoreAll" });
                    }
                    break;
                case WindowState.Minimized:
                    ActionManager.Instance.PerformAction(new CommandInfo { Command = "MinimizeAll" });
                    break;

            }
            // Recorded after the switch, so the next call compares against the state before that
            // change.
            OldWindowState = windowState;
        }

        public void Closing()
        {
            // The null-conditional calls cover communicators that were absent when the
            // subscriptions were made.
            serverConnectionStateSubscription?.Dispose();
            locateConnectionStateSubscription?.Dispose();
            quoteConnectionStateSubscription?.Dispose();
        }

        /// <summary>
        /// Each communicator is optional; when one is missing, its state property keeps its default
        /// of 0. Trading follows the order end point of the logged-in booth, the one the server
        /// clock sends through.
        /// </summary>
        void SubscribeConnectionState()
        {
            // The communicator ID falls back to "" when BoothID is not in CmbBoothList, and also
            // when the booth entry has no VtID.
            var ServerCommunicator = CommunicationManager.Instance.GetCommunicator(CommunicationManager.KnownComm.ServerTrdCommunicator,
                StaticData.Instance.CmbBoothList.TryGetValue(StaticData.Instance.BoothID, out var booth) ? booth.GetValueOrDefault("VtID", "") : "");
            
            if (ServerCommunicator != null)
            {
                // Each state value is cast to int before it is stored for the view.
                serverConnectionStateSubscription = ServerCommunicator.EndPointStateObservable.Subscribe(x => ServerConnectionState = (int)x);                
            }

            var QuoteCommunicator = CommunicationManager.Instance.GetCommunicator(CommunicationManager.KnownComm.ServerChnCommunicator);
            
            if (QuoteCommunicator != null)
            {
                quoteConnectionStateSubscription = QuoteCommunicator.EndPointStateObservable.Subscribe(x => QuoteConnectionState = (int)x);
            }

            var LocateCommunicator = CommunicationManager.Instance.GetCommunicator(CommunicationManager.KnownComm.ServerLocateCommunicator);

            if (LocateCommunicator != null)
            { 
                locateConnectionStateSubscription = LocateCommunicator.EndPointStateObservable.Subscribe(x => LocateConnectionState = (int)x);
            }

        }
    }
}
