/*
 * Backs a Level II window: it supplies the window title and size, persists a linked color, toggles
 * layout customization and routes arrow keys to price and quantity callbacks that the view
 * assigns. The title follows OpenTicketCommandDetails through the POCO change callback. OnLoad has
 * to run before customization is used, because it creates UniqueKey. That key is the token for the
 * customization message registration and also the argument sent when the customization window is
 * opened. Incoming customization status is applied on the dispatcher captured at construction.
 */
using Client.Global.Extensions;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Messages;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Client.Communication.DTOs;
using System.Collections.Concurrent;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using DevExpress.Utils;
using DevExpress.Mvvm.UI;
using DevExpress.Data;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class LevelIIWindowViewModel : StateAwareViewModel, ISupportWindowTitle, ISupportOpenTicketCommand
    {
        /// <summary>
        /// Captured in the constructor, so it belongs to the thread that built the view model;
        /// messenger callbacks are marshalled back onto it.
        /// </summary>
        private Dispatcher _dispatcher;


        public virtual string BaseTitle
        {
            get
            {
                return "Level II";
            }
        }
        public virtual string WindowTitle { get; set; }
        public virtual double Width { get; set; } = Constants.LevelIIWindow.Width;
        public virtual double Height { get; set; } = Constants.LevelIIWindow.Height;
        public virtual OpenTicketCommandDetails OpenTicketCommandDetails { get; set; }
        public virtual RoutedEventArgs ColorArgs { get; set; }
        public virtual InputBindingCollection MyInputBindings { get; set; }
        public virtual Color SavedSymbolLinkedColor { get; set; }
        public virtual bool IsCustomization { get; set; }
        public virtual Guid UniqueKey { get; set; }
        public virtual int TicketRowSize { get; set; }

        /// <summary>
        /// Must be assigned before an allowed Up/Down key arrives, because
        /// UpdatePriceQuantityFromArrowKeysShortcut invokes it with no null check; the same holds
        /// for UpdateQuantity with Left/Right.
        /// </summary>
        public Action<Key> UpdatePrice { get; set; }

        public Action<Key> UpdateQuantity { get; set; }

        public Action BumpButtonTrigger { get; set; }

        /// <summary>
        /// An arrow key is consumed only when both the global L2 setting and the matching flag here
        /// are true; both flags start true.
        /// </summary>
        public bool IsPriceUpDownArrowKeysRestricted { get; set; } = true;

        public bool IsQuantityLeftRightArrowKeysRestricted { get; set; } = true;

        public LevelIIWindowViewModel()
        {
            WindowTitle = BaseTitle; // Default title
            Name = "LevelIIWindowViewModel";
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        public void OnLoad()
        {
            MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
            // A fresh key on each load, so only customization messages sent with this token reach
            // this instance.
            UniqueKey = Guid.NewGuid();
            ListenToMessages();

            TicketRowSize = 6;
        }

        private void ListenToMessages()
        {
            // Dropping earlier registrations first keeps repeated OnLoad calls from stacking
            // handlers tied to an old key.
            Messenger.Default.Unregister(this);

            Messenger.Default.Register<CustomizationStatusMessage>(this, UniqueKey, (message) =>
            {
                _dispatcher.BeginInvoke((Func<bool>)(() =>
                {
                    return IsCustomization = message.Status;
                }));
            });
        }

        /// <summary>
        /// Runs after OpenTicketCommandDetails is set; for example, OrderID 42 gives "Level II -
        /// Order ID: 42", while a null details object or null OrderID restores the base title.
        /// </summary>
        protected void OnOpenTicketCommandDetailsChanged()
        {
            if (OpenTicketCommandDetails != null && OpenTicketCommandDetails.OrderID != null)
            {
                WindowTitle = $"{BaseTitle} - Order ID: {OpenTicketCommandDetails.OrderID.Value}";
            }
            else
            {
                WindowTitle = BaseTitle;
            }
        }

        /// <summary>
        /// Up/Down goes to price and Left/Right to quantity. Setting Handled stops further routing
        /// of the key, and other keys pass through untouched.
        /// </summary>
        public void UpdatePriceQuantityFromArrowKeysShortcut(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                if (Managers.Settings.Instance.L2Settings.IsUpDownArrowKeysAllowed && IsPriceUpDownArrowKeysRestricted)
                {
                    e.Handled = true;
                    UpdatePrice(e.Key);
                }
            }
            else if (e.Key == Key.Left || e.Key == Key.Right)
            {
                if (Managers.Settings.Instance.L2Settings.IsLeftRightArrowKeysAllowed && IsQuantityLeftRightArrowKeysRestricted)
                {
                    e.Handled = true;
                    UpdateQuantity(e.Key);
                }
            }
        }

        /// <summary>
        /// Keeps the last color-change event so GetState can later read the editor's current color
        /// from its Source.
        /// </summary>
        public void Change(RoutedEventArgs args)
        {
            ColorArgs = args;
        }

        public override ExpandoObject GetState()
        {
            dynamic state = base.GetState();
            // Precedence is the live editor color, then the saved color unless it equals
            // default(Color), then null.
            state.SymbolLinkedColor = ((PopupColorEdit)ColorArgs?.Source)?.Color
                ?? (SavedSymbolLinkedColor != default(Color) ? SavedSymbolLinkedColor : (Color?)null);
            return state;
        }

        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
            // The color is stored as a string such as "#FF112233" and parsed back; an empty or
            // missing value leaves SavedSymbolLinkedColor unchanged.
            var symbolLinkedColor = state.GetValueOrDefault<string>("SymbolLinkedColor");
            if (!string.IsNullOrEmpty(symbolLinkedColor))
            {
                SavedSymbolLinkedColor = (Color)ColorConverter.ConvertFromString(symbolLinkedColor);
            }

        }

        public void EnableCustomization()
        {
            // The command carries UniqueKey so the customization window can report back through
            // the keyed message. The flag is set right away so repeated calls do not open another
            // window.
            if (!IsCustomization)
            {
                CommandInfo command = new CommandInfo
                {
                    Command = "OpenLayoutCustomizationWindow",
                    Args = new object[] { UniqueKey }
                };
                ActionManager.Instance.PerformAction(command);
                IsCustomization = true;
            }
        }


    }
}
