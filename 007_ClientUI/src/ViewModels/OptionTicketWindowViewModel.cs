/*
 * Hosts the option ticket window and acts as the ticket's parent, supplying the base title, firm
 * lists, the confirmation flag and modify state. Window height is reset to its default of 220 on
 * load, on each application theme change and on each change to the option ticket font settings.
 * Dispose must run when the window closes to detach the static theme handler.
 */
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Client.UI.ViewModels
{
    [POCOViewModel()]
    public class OptionTicketWindowViewModel : StateAwareViewModel, ISupportOpenTicketCommand, IEntryConfigurationAwareViewModel, ISupportWindowTitle, IDisposable
    {
        public virtual OpenTicketCommandDetails OpenTicketCommandDetails { get; set; }
        public virtual InputBindingCollection MyInputBindings { get; set; }
        public virtual TicketSettings TicketSettings { get; set; }
        /// <summary>
        /// Fixed values read by the hosted ticket through the shared ticket interfaces.
        /// </summary>
        public bool IsShowSymbolAndText => false;
        public virtual bool IsModify { get; set; }
        public bool ForceSide => false;
        /// <summary>
        /// A single Subject shared by every read, so observers see each value pushed through it.
        /// </summary>
        public Subject<bool> RequestClearFields { get; } = new Subject<bool>();
        public virtual string BaseTitle => "Option Ticket";
        public virtual string WindowTitle { get; set; }
        public virtual SizeToContent sizeToContent { get; set; } = SizeToContent.Height;
        public virtual RoutedEventArgs ColorArgs { get; set; }
        public virtual Color SavedSymbolLinkedColor { get; set; }
        /// <summary>
        /// Captured from Height in the constructor, so it is the 220 initializer value.
        /// </summary>
        private double DefaultHeight { get; set; }
        public virtual List<string> FirmAccount { get; set; }
        public virtual string FilteredFirm { get; set; }
        public virtual double Height { get; set; } = 220;
        /// <summary>
        /// Read from settings once at construction; this property is not virtual, so it raises no
        /// change notification.
        /// </summary>
        public bool IsConfirmationMessageboxAllowed { get; set; } = Managers.Settings.Instance.OptionStockTicketSettings.IsConfirmationMessageboxAllowed;

        public OptionTicketWindowViewModel()
        {
            DefaultHeight = Height;
            Name = "optionTicketWindowViewModel";
            WindowTitle = BaseTitle;
            TicketSettings = Managers.Settings.Instance.OptionStockTicketSettings.TicketSettings;
            sizeToContent = SizeToContent.Height;
            // Switching to Height then to Manual makes the window measure to its content once and
            // then stay user-resizable.
            sizeToContent = SizeToContent.Manual;
            var fontSettings = Managers.Settings.Instance.OptionStockTicketSettings.WindowFontSettings as INotifyPropertyChanged;
            if (fontSettings != null)
            {
                // The weak handler lets the shared font settings reach this view model without
                // keeping it alive; it is only added when those settings raise change
                // notifications.
                PropertyChangedEventManager.AddHandler(fontSettings, NotifyProperty_PropertyChanged, string.Empty);
            }
            // A static event that holds this instance until Dispose unsubscribes it when the window
            // closes.
            ThemeManager.ApplicationThemeChanged += ThemeManager_ApplicationThemeChanged;
        }

        public void OnLoad()
        {
            AdjustWindowSize();
        }

        private void ThemeManager_ApplicationThemeChanged(DependencyObject sender, ThemeChangedRoutedEventArgs e)
        {
            AdjustWindowSize();
        }

        /// <summary>
        /// Called when the window closes; the static theme event would otherwise keep this view
        /// model alive.
        /// </summary>
        public void Dispose()
        {
            ThemeManager.ApplicationThemeChanged -= ThemeManager_ApplicationThemeChanged;
        }

        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AdjustWindowSize();
        }

        /// <summary>
        /// Remeasures to content and then restores the default height, so font or theme changes
        /// start from the same 220 height.
        /// </summary>
        private void AdjustWindowSize()
        {
            sizeToContent = SizeToContent.Height;
            sizeToContent = SizeToContent.Manual;
            Height = DefaultHeight;
        }

        public void Change(RoutedEventArgs args)
        {

        }
        public override ExpandoObject GetState()
        {
            ExpandoObject clearBookKeepState = base.GetState();
            return clearBookKeepState;
        }
        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
        }

    }
}
