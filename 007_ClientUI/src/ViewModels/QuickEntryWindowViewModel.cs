/*
 * Backs a quick entry window that follows the shared stock ticket settings for fonts and the
 * confirmation prompt, titles itself with the symbol of an open-ticket command, and switches
 * layout customization on. The constructor hooks weak property-changed handlers onto those
 * settings and captures the current dispatcher. OnLoad must run next: it creates the unique key
 * and registers for customization status messages sent under that key. EnableCustomization passes
 * the same key to the customization window command, and status messages for that key come back
 * through the captured dispatcher to update IsCustomization.
 */
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Messages;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System.Reactive.Subjects;
using System.Collections.Generic;
using System.Dynamic;
using System;
using System.Windows;
using Client.MktLibBO.BusinessObjects;
using Client.Global.Extensions;
using System.Windows.Threading;
using Client.UI.Interfaces;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// As a POCO view model, its virtual properties raise change notifications, and a protected
    /// On&lt;Property&gt;Changed method, such as the one for OpenTicketCommandDetails, runs after
    /// that property is set.
    /// </summary>
    [POCOViewModel]
    public class QuickEntryWindowViewModel : StateAwareViewModel, ISupportOpenTicketCommand, IEntryConfigurationAwareViewModel, ITicketFontSetting, ISupportFlyout
    {
        private Dispatcher _dispatcher;
        public virtual OpenTicketCommandDetails OpenTicketCommandDetails { get; set; }
        /// <summary>
        /// Appends the symbol to the fixed title, so a symbol ABC gives "Quick Entry - ABC".
        /// </summary>
        protected void OnOpenTicketCommandDetailsChanged()
        {
            WindowTitle = $"{baseTitle}" + " - " + OpenTicketCommandDetails.Symbol;
        }
        public TicketSettings TicketSettings
        {
            get
            {
                return Managers.Settings.Instance.StockTicketSettings.TicketSettings;
            }
        }
        public virtual FontSettings FontSettings { get; set; }
        public virtual string WindowTitle { get; set; } = baseTitle;
        public bool IsShowSymbolAndText { get { return false; } }
        public bool IsModify { get { return false; } }
        public virtual bool IsConfirmationMessageboxAllowed { get; set; } = Managers.Settings.Instance.StockTicketSettings.IsConfirmationMessageboxAllowed;
        public bool ForceSide { get { return false; } }
        public virtual WindowSourceType SourceType { get; set; }
        public Subject<bool> RequestClearFields
        {
            get { return new Subject<bool>(); }
        }
        public FlyoutViewModel FlyoutViewModel { get; set; }
        public virtual bool IsCustomization { get; set; }
        public virtual double Height { get; set; } = 145;
        public virtual SizeToContent sizeToContent { get; set; } = SizeToContent.WidthAndHeight;
        public virtual Guid UniqueKey { get; set; }
        private const string baseTitle = "Quick Entry";
        public virtual int TicketRowSize { get; set; }
        public virtual List<string> FirmAccount { get; set; }
        public virtual string FilteredFirm { get; set; }
        public QuickEntryWindowViewModel()
        {
            Name = "QuickEntryWindowViewModel";
            WindowTitle = baseTitle;
            // Setting WidthAndHeight and then Manual raises two change notifications, so a bound
            // window can fit its content once and then return to manual sizing.
            sizeToContent = SizeToContent.WidthAndHeight;
            sizeToContent = SizeToContent.Manual;
            FontSettings = Managers.Settings.Instance.StockTicketSettings.WindowFontSettings;
            // The font handler is attached only when the font settings raise change events; the
            // empty property name means every property change is reported.
            if (Managers.Settings.Instance.StockTicketSettings.WindowFontSettings is System.ComponentModel.INotifyPropertyChanged fontSettings)
            {
                System.ComponentModel.PropertyChangedEventManager.AddHandler(fontSettings, NotifyProperty_PropertyChanged, string.Empty);
            }
            // Any change on the stock ticket settings re-reads the confirmation flag, so this copy
            // follows the shared setting.
            System.ComponentModel.PropertyChangedEventManager.AddHandler(Managers.Settings.Instance.StockTicketSettings, MessageBoxAllowed_PropertyChanged, string.Empty);
            // Captured so that messages arriving on other threads can update bound properties on
            // this view model's thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
        }
        public void OnLoad()
        {
            // A new key on each load, together with the unregister in ListenToMessages, replaces
            // the old registration rather than adding a second one.
            UniqueKey = Guid.NewGuid();
            ListenToMessages();
            TicketRowSize = 5;
        }
        private void NotifyProperty_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A font change repeats the size-to-content pulse so the window can refit to the new
            // text size.
            sizeToContent = SizeToContent.WidthAndHeight;
            sizeToContent = SizeToContent.Manual;
        }
        private void MessageBoxAllowed_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsConfirmationMessageboxAllowed = Managers.Settings.Instance.StockTicketSettings.IsConfirmationMessageboxAllowed;
        }
        private void ListenToMessages()
        {
            Messenger.Default.Unregister(this);
            Messenger.Default.Register<CustomizationStatusMessage>(this,
                                                                   UniqueKey,
                                                                   message =>
                                                                   {
                                                                       // BeginInvoke queues the change without blocking the
                                                                       // sender of the message.
                                                                       _dispatcher.BeginInvoke(() => IsCustomization = message.Status);
                                                                   });
        }
        public void EnableCustomization()
        {
            // Does nothing while customization is already on, so a second click opens no second
            // window; only a status message for this key sets the flag back.
            if (!IsCustomization)
            {
                ActionManager.Instance.PerformAction(new CommandInfo
                {
                    Command = "OpenLayoutCustomizationWindow",
                    Args = new object[] { UniqueKey }
                });
                // Set at once, before any status message returns, so further calls are ignored.
                IsCustomization = true;
            }
        }
    }
}
