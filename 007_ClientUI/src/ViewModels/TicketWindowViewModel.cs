/*
 * Drives an equity ticket window: it sizes the window from a fixed base height plus an optional
 * advanced-options strip, opens a layout-customization window, and saves and restores the linked
 * colour and advanced-options flag. The constructor reads permissions and settings and subscribes
 * to font-settings and theme changes, and each of these triggers AdjustWindowSize. OnLoad must run
 * before EnableCustomization so that UniqueKey exists both as the message token and as the
 * argument passed to the customization window. Dispose removes only the theme handler; the
 * font-settings handler is held through a weak event manager.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Client.Global.Extensions;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Messages;
using Client.UI.Settings;
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// As a DevExpress POCO view model, each virtual auto-property raises PropertyChanged when set,
    /// so the view follows changes to Height, sizeToContent, IsCustomization and the other virtual
    /// properties.
    /// </summary>
    [POCOViewModel]
    public class TicketWindowViewModel : StateAwareViewModel, ISupportOpenTicketCommand, ISupportWindowTitle, IDisposable
    {
        #region Public properties
        private Dispatcher _dispatcher;
        public virtual OpenTicketCommandDetails OpenTicketCommandDetails { get; set; }
        public virtual InputBindingCollection MyInputBindings { get; set; }
        public virtual TicketSettings ts { get; set; }
        public virtual bool IsModify { get; set; }
        /// <summary>
        /// display name
        /// </summary>
        public virtual string BaseTitle => "Equity Ticket";
        /// <summary>
        /// can change on the fly
        /// </summary>
        public virtual string WindowTitle { get; set; }
        public virtual RoutedEventArgs ColorArgs { get; set; }
        public virtual System.Windows.SizeToContent sizeToContent { get; set; } = SizeToContent.Height;
        public virtual double Height { get; set; } = 185;
        public virtual Color SavedSymbolLinkedColor { get; set; }
        public bool IsShowAdvancedOptions { get; set; } = false;
        public virtual bool IsCustomization { get; set; }
        private double DefaultHeight { get; set; }
        private double AdvancedOptionsHeight { get; set; }
        public virtual bool IsAwayTradeAllowed { get; set; }
        public virtual Guid UniqueKey { get; set; }
        #endregion
        public virtual int TicketRowSize { get; set; }
        public TicketWindowViewModel()
        {
            IsAwayTradeAllowed = PackageManager.Instance.WindowPermissionIsEnable("TicketWindow", nameof(IsAwayTradeAllowed));
            DefaultHeight = Height;
            // The strip adds 64 when away trading is permitted and 32 otherwise, for example 185 +
            // 64 = 249.
            AdvancedOptionsHeight = IsAwayTradeAllowed ? 64 : 32;
            Name = "TicketWindowViewModel";
            WindowTitle = BaseTitle;
            ts = Managers.Settings.Instance.StockTicketSettings.TicketSettings;
            sizeToContent = SizeToContent.Height;
            sizeToContent = SizeToContent.Manual;

            var fontSettings = Managers.Settings.Instance.StockTicketSettings.WindowFontSettings as INotifyPropertyChanged;

            if (fontSettings != null)
            {
                // Listens weakly, and string.Empty subscribes to every property of the font
                // settings, so any font change recomputes the height.
                PropertyChangedEventManager.AddHandler(fontSettings, NotifyProperty_PropertyChanged, string.Empty);
            }

            ThemeManager.ApplicationThemeChanged += ThemeManager_ApplicationThemeChanged;
            // Captures the constructing thread's dispatcher so that message callbacks from other
            // threads can be marshalled back to it.
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        private void ListenToMessages()
        {
            //Remove unnecessary registry messages to prevent Memory Leak
            Messenger.Default.Unregister(this);

            // The UniqueKey token limits delivery to messages sent for this window, such as those
            // from the customization window opened with the same key.
            Messenger.Default.Register<CustomizationStatusMessage>(this, UniqueKey, (message) =>
            {
                _dispatcher.BeginInvoke((Func<bool>)(() => IsCustomization = message.Status));
            });
        }
        public void OnLoad()
        {
            // A new key is made on every load, and ListenToMessages unregisters first, so a reload
            // leaves only one live registration, under the new key.
            UniqueKey = Guid.NewGuid();
            ListenToMessages();
            AdjustWindowSize();
            TicketRowSize = 7;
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
        /// Each virtual set notifies the view, so it sees Height and then Manual. Height is then
        /// reset from DefaultHeight rather than added to, which keeps repeated calls from
        /// accumulating the strip height.
        /// </summary>
        public void AdjustWindowSize()
        {
            sizeToContent = SizeToContent.Height;
            sizeToContent = SizeToContent.Manual;
            Height = DefaultHeight;

            if (IsShowAdvancedOptions)
            {
                Height += AdvancedOptionsHeight;
            }
        }

        public void EnableCustomization()
        {
            // The flag stops a second customization window from opening; it is cleared again only
            // by a CustomizationStatusMessage carrying this window's key.
            if (!IsCustomization)
            {
                var cmdInfo = new CommandInfo
                {
                    Command = "OpenLayoutCustomizationWindow",
                    Args = new object[] { UniqueKey }
                };

                ActionManager.Instance.PerformAction(cmdInfo);
                IsCustomization = true;
            }
        }

        public void Change(RoutedEventArgs args)
        {
            ColorArgs = args;
        }

        public override ExpandoObject GetState()
        {
            dynamic state = base.GetState();
            // The colour picked this session; with no pick, the restored SavedSymbolLinkedColor, or
            // null if none was restored.
            state.SymbolLinkedColor = (ColorArgs?.Source as PopupColorEdit)?.Color
                ?? (SavedSymbolLinkedColor != default(Color) ? SavedSymbolLinkedColor : (Color?)null);
            state.IsShowAdvancedOptions = IsShowAdvancedOptions;
            return state;
        }

        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);

            // A missing or empty entry leaves SavedSymbolLinkedColor at its default, which
            // GetState then writes back as null.
            string savedColor = state.GetValueOrDefault<string>("SymbolLinkedColor");
            if(!string.IsNullOrEmpty(savedColor))
                SavedSymbolLinkedColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(savedColor);

            IsShowAdvancedOptions = state.GetValueOrDefault<bool>("IsShowAdvancedOptions");
            // Runs after the flag is restored so that the height includes the advanced-options
            // strip when it was saved as shown.
            AdjustWindowSize();
        }
    }
}
