/*
 * Backs the dialog that adds or edits one hot key. It holds a HotKeyData gesture with its
 * order-entry fields, the side, currency and route lists the dialog binds to, and the enable flags
 * for the price fields. When the parent window view model is set, it copies edit mode and, when
 * editing, loads the selected gesture. GetKeyGesture turns each key press into a shortcut string
 * and checks it against reserved patterns and existing hot keys. Changes to order type, quantity
 * and destination type run through change handlers into prices, order type and routes, and
 * AddEditHotKey validates the gesture before handing the command to SettingTabsViewModel and
 * closing the window.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Client.Global.CustomCollections;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DynamicData;
using System.Collections.ObjectModel;
using static Client.Global.Extensions.ExpandoExtensions;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// The DevExpress POCO attribute makes a generated subclass raise change notification for the
    /// virtual properties and call matching On…Changed methods, which drive the handler chains
    /// below.
    /// </summary>
    [POCOViewModel]
    public class AddHotKeysViewModel : ISupportParentViewModel
    {
        /// <summary>
        /// Keys refused when pressed with Control alone, filled once by
        /// LoadExcludedAndFunctionKeys.
        /// </summary>
        private List<Key> excludedKeys;
        /// <summary>
        /// Keys accepted with Shift alone or with no modifier at all.
        /// </summary>
        private List<Key> functionKeys;
        public virtual object ParentViewModel { get; set; }
        public virtual ObservableCollection<ExpandoObject> OrderSides { get; set; }
        public virtual ObservableCollection<ExpandoObject> Currencies { get; set; }
        public virtual object cmbAccountSelected { get; set; }
        public virtual ObservableCollection<ExpandoObject> Routes { get; set; } =
            new ObservableCollection<ExpandoObject>();
        public virtual object SelectedRoute { get; set; }
        public virtual object SelectedCurrency { get; set; }
        public virtual HotKeyGesture HotKeyData { get; set; }
        public virtual HotKeyGesture SelectedHotKeyGestures { get; set; }
        public virtual SettingTabsViewModel SettingTabsViewModel { get; set; }
        public virtual bool IsEdit { get; set; }
        public virtual bool IsWindowCloseAllowed { get; set; }
        /// <summary>
        /// Starts true with IsStopPxEnabled false, the same pair OrdType_SelectedValueChanged gives
        /// for the default order type "2".
        /// </summary>
        public virtual bool IsPxEnabled { get; set; } = true;
        public virtual bool IsQuantityValueFractional { get; set; }
        /// <summary>
        /// Bound quantity, written through to HotKeyData.OEData.CompleteQty by
        /// OnQuantityCompleteQtyChanged.
        /// </summary>
        public virtual decimal QuantityCompleteQty { get; set; }
        public virtual DestinationType DestinationType { get; set; }
        protected virtual ICustomMessageBoxService MessageBoxService => null;
        public virtual bool IsStopPxEnabled { get; set; }
        public virtual TicketSettings TicketSettings { get; set; } = new TicketSettings();

        private Managers.Settings settings;
        /// <summary>
        /// Set to OK only after AddEditHotKey succeeds, and to Cancel on a validation failure or
        /// CancelEditHotKey.
        /// </summary>
        public MessageBoxResult dialogResult { get; set; }

        public AddHotKeysViewModel()
        {
            OrderSides = new ObservableCollection<ExpandoObject>();
            Currencies = new ObservableCollection<ExpandoObject>();
            LoadOrderSides(OrderSides);
            PopulateCurrencyList(Currencies);
            LoadExcludedAndFunctionKeys();
            HotKeyData = new HotKeyGesture();
            HotKeyData.OEData = new BindableOEMessage();
            // Side starts empty, so AddEditHotKey refuses to save until the user picks one.
            HotKeyData.OEData.Side = "";
            // The default order type and time in force are used only when the static lists contain
            // those codes; otherwise they stay empty.
            HotKeyData.OEData.OrdType =
                StaticData.Instance.CmbOrderTypes.Contains("2") ? "2" : string.Empty;
            HotKeyData.OEData.TimeInForce =
                StaticData.Instance.CmbTIF.Contains("0") ? "0" : string.Empty;
            HotKeyData.Mode = "Default";
            settings = Managers.Settings.Instance;
            // Replaces the TicketSettings instance created at declaration with the one from the
            // shared stock ticket settings.
            TicketSettings = settings.StockTicketSettings.TicketSettings;
            HotKeyData.OEData.CommType = "";
        }

        /// <summary>
        /// Runs when ParentViewModel is assigned. Only an AddHotKeysWindowViewModel parent is used;
        /// it supplies edit mode, the selected gesture and the settings tab, and receives its
        /// title.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel == null)
                return;
            var viewModel = ParentViewModel as AddHotKeysWindowViewModel;
            if (viewModel != null)
            {
                IsEdit = viewModel.IsEdit;
                if (IsEdit)
                {
                    viewModel.HotKeyWindowTitle = "Edit Hot Key";
                }
                else
                {
                    viewModel.HotKeyWindowTitle = "Add Hot Key";
                }

                SelectedHotKeyGestures = viewModel.SelectedHotKeyGestures;
                SettingTabsViewModel = viewModel.SettingTabsViewModel;
                if (SelectedHotKeyGestures != null)
                {
                    LoadHotKeyData(SelectedHotKeyGestures);
                }
            }
        }

        /// <summary>
        /// Edits go to the object that Clone returns, not to the selected gesture reference.
        /// Copying CompleteQty into QuantityCompleteQty fires the quantity handler, which can
        /// change destination type and order type.
        /// </summary>
        public virtual void LoadHotKeyData(HotKeyGesture SelectedHotKeyGestures)
        {
            HotKeyData = (HotKeyGesture) SelectedHotKeyGestures.Clone();
            QuantityCompleteQty = HotKeyData.OEData.CompleteQty;
        }

        public void AddEditHotKey(CommandInfo commandInfo)
        {
            // In edit mode the gesture is the third argument; in any other mode it is the second.
            var gestures = commandInfo.Args[0].ToString() == "Edit"
                ? (HotKeyGesture) commandInfo.Args[2]
                : (HotKeyGesture) commandInfo.Args[1];
            // A null gesture skips every check and goes straight to the settings tab.
            if (gestures != null)
            {
                // Checks run in order: shortcut, name, then side. The first failure sets Cancel,
                // shows its message and returns, leaving the window open.
                if (gestures.ShortCut == null || string.IsNullOrWhiteSpace(gestures.ShortCut.Trim()))
                {
                    dialogResult = MessageBoxResult.Cancel;
                    MessageBoxService.ShowMessage("Hot Key cannot be empty.", "Error", MessageButton.OK,
                        MessageIcon.Error);
                    return;
                }

                if (gestures.HotKeyName == null || string.IsNullOrWhiteSpace(gestures.HotKeyName.Trim()))
                {
                    dialogResult = MessageBoxResult.Cancel;
                    MessageBoxService.ShowMessage("Hot Key name cannot be empty.", "Error", MessageButton.OK,
                        MessageIcon.Error);
                    return;
                }

                if (gestures.OEData == null || string.IsNullOrWhiteSpace(gestures.OEData.Side))
                {
                    dialogResult = MessageBoxResult.Cancel;
                    MessageBoxService.ShowMessage("Order side must be selected.", "Error", MessageButton.OK,
                        MessageIcon.Error);
                    return;
                }
            }

            // The settings tab does the actual add, update or delete; the window closes only after
            // that call.
            SettingTabsViewModel.AddUpdateDeleteGlobalShortcutsHotKey(commandInfo);

            dialogResult = MessageBoxResult.OK;
            WindowManager.Instance.CloseWindow("AddHotKeysWindow");
        }

        public void CancelEditHotKey()
        {
            dialogResult = MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Reloads Routes for the current account and DestinationType, the list being cleared first
        /// so it never keeps entries from an earlier account.
        /// </summary>
        public void RoutesAgainstAccount()
        {
            if (HotKeyData == null) return;
            // Only an empty string clears; a null Account goes on to the lookup below.
            if (HotKeyData.OEData.Account == string.Empty)
            {
                Routes.Clear();
                HotKeyData.OEData.Destination = "";
                return;
            }

            // The account is matched by its "ID" value, and its "Booth" is passed on, or "" when
            // no account matches.
            var account = StaticData.Instance.CmbAccounts.FirstOrDefault(p => p.GetValue<string>("ID") == HotKeyData.OEData.Account);
            Routes.Clear();
            Routes.AddRange(StaticData.Instance.GetAccountBasedDestinations(HotKeyData.OEData.Account, DestinationType,
                (account != null) ? account.GetValue<string>("Booth") : ""));
        }

        /// <summary>
        /// Sets which price inputs are enabled: "3" gives stop price only, "4" both, "1" neither,
        /// and any other code gives price only.
        /// </summary>
        public void OrdType_SelectedValueChanged()
        {
            if (HotKeyData == null)
                return;
            if (HotKeyData.OEData.OrdType == "3")
            {
                IsPxEnabled = false;
                IsStopPxEnabled = true;
            }
            else if (HotKeyData.OEData.OrdType == "4")
            {
                IsPxEnabled = true;
                IsStopPxEnabled = true;
            }
            else if (HotKeyData.OEData.OrdType == "1")
            {
                IsPxEnabled = false;
                IsStopPxEnabled = false;
            }
            else
            {
                IsPxEnabled = true;
                IsStopPxEnabled = false;
            }
        }

        /// <summary>
        /// Clearing the price when its input is disabled keeps a hidden value out of the saved
        /// order data.
        /// </summary>
        public void OnIsPxEnabledChanged()
        {
            if (HotKeyData == null)
                return;
            if (!IsPxEnabled)
                HotKeyData.OEData.Price = decimal.Zero;
        }

        public void OnIsStopPxEnabledChanged()
        {
            if (HotKeyData == null)
                return;
            if (!IsStopPxEnabled)
                HotKeyData.OEData.StopPx = decimal.Zero;
        }

        public void OnDestinationTypeChanged()
        {
            RoutesAgainstAccount();
        }

        /// <summary>
        /// Runs on every quantity change; for example 10.5 makes the order fractional, switching
        /// routes and forcing the order type.
        /// </summary>
        public void OnQuantityCompleteQtyChanged()
        {
            HotKeyData.OEData.CompleteQty = QuantityCompleteQty;
            IsQuantityValueFractional = QuantityOrPositionUpdated(HotKeyData.OEData.CompleteQty);
        }

        /// <summary>
        /// Sets DestinationType for both whole and fractional quantities, but changes the order
        /// type only for fractional ones.
        /// </summary>
        private bool QuantityOrPositionUpdated(decimal _Quantity)
        {
            // For 10.5 the fraction is 0.5 and 0.5 × 1000000 > 0, so the quantity is fractional.
            // Scaling keeps the sign, so any positive fraction counts, while -2.5 gives -0.5 and
            // counts as whole.
            var IsFractionalOrder = ((_Quantity - decimal.Truncate(_Quantity)) * 1000000 > 0);
            UpdateRoutesForFractionalQuantity(IsFractionalOrder);
            if (IsFractionalOrder)
                ChangeOrderTypeForFractionalQuantity();
            return IsFractionalOrder;
        }

        public void UpdateRoutesForFractionalQuantity(bool isFractional)
        {
            // Changing DestinationType fires OnDestinationTypeChanged, which reloads Routes.
            DestinationType =
                isFractional
                    ? DestinationType.Fractional
                    : DestinationType.Equity;
        }

        public void ChangeOrderTypeForFractionalQuantity()
        {
            // Falls back to an empty order type when "1" is not among the allowed codes.
            HotKeyData.OEData.OrdType =
                StaticData.Instance.CmbOrderTypes.Contains("1") ? "1" : string.Empty;
        }

        /// <summary>
        /// Offers only the sides whose codes appear in StaticData.CmbSides, always in Buy, Sell,
        /// Short order.
        /// </summary>
        void LoadOrderSides(ObservableCollection<ExpandoObject> list)
        {
            if (StaticData.Instance.CmbSides.Contains("1"))
                AddProperty("Buy", "1", list);
            if (StaticData.Instance.CmbSides.Contains("2"))
                AddProperty("Sell", "2", list);
            if (StaticData.Instance.CmbSides.Contains("5"))
                AddProperty("Short", "5", list);
        }

        /// <summary>
        /// Builds an item with DisplayMember text and a ValueMember code, the shape the dialog's
        /// lists bind to.
        /// </summary>
        void AddProperty(string val1, string Val2, ObservableCollection<ExpandoObject> list)
        {
            dynamic eo = new ExpandoObject();
            eo.DisplayMember = val1;
            eo.ValueMember = Val2;
            list.Add(eo);
        }

        void PopulateCurrencyList(ObservableCollection<ExpandoObject> list)
        {
            AddProperty("Default", "Default", list);
            AddProperty("USD", "USD", list);
            AddProperty("PKR", "PKR", list);
        }

        void LoadExcludedAndFunctionKeys()
        {
            excludedKeys = new List<Key>();
            functionKeys = new List<Key>();

            excludedKeys.Add(Key.A);
            excludedKeys.Add(Key.C);
            excludedKeys.Add(Key.X);
            excludedKeys.Add(Key.Z);
            excludedKeys.Add(Key.V);
            excludedKeys.Add(Key.Left);
            excludedKeys.Add(Key.Right);
            excludedKeys.Add(Key.Up);
            excludedKeys.Add(Key.Down);

            functionKeys.Add(Key.F1);
            functionKeys.Add(Key.F2);
            functionKeys.Add(Key.F3);
            functionKeys.Add(Key.F4);
            functionKeys.Add(Key.F5);
            functionKeys.Add(Key.F6);
            functionKeys.Add(Key.F7);
            functionKeys.Add(Key.F8);
            functionKeys.Add(Key.F9);
            functionKeys.Add(Key.F10);
            functionKeys.Add(Key.F11);
            functionKeys.Add(Key.F12);
            functionKeys.Add(Key.LeftShift);
            functionKeys.Add(Key.RightShift);
        }

        /// <summary>
        /// Tab and Back return before GetKeyGesture, so they are not marked handled and keep their
        /// usual effect.
        /// </summary>
        public void KeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Back)
                return;
            GetKeyGesture(e);
        }

        public void GetKeyGesture(KeyEventArgs e)
        {
            // Marked handled first, so even a rejected key is not passed on to the focused
            // control.
            e.Handled = true;
            var command = string.Empty;
            var gesture = new MyKeyGestures();
            gesture.modifiers = e.KeyboardDevice.Modifiers;
            // With Alt held, WPF reports Key.System, and the real key is in SystemKey.
            gesture.key = e.Key == Key.System ? e.SystemKey : e.Key;
            // && binds tighter than ||: this is Control with an excluded key, or Shift with any
            // key outside functionKeys. Ctrl+C and Shift+A are refused, while Shift+F5 passes.
            if (gesture.modifiers == ModifierKeys.Control && (excludedKeys.Contains(gesture.key)) ||
                gesture.modifiers == ModifierKeys.Shift && (!functionKeys.Contains(gesture.key)) &&
                gesture.key != Key.None)
            {
                var message = $"This {gesture.modifiers.ToString()} + {KeyGestureToKeyConverter.KeyGestureToKey(gesture.modifiers, gesture.key)} Key pattern is the reserved pattern.";

                var result = MessageBoxService;
                result.ShowMessage(message, "Error", MessageButton.OK, MessageIcon.Error);
                return;
            }

            // A bare key is accepted only if it is in functionKeys, e.g. F5 alone.
            if (gesture.modifiers == ModifierKeys.None && gesture.key != Key.None &&
                !functionKeys.Contains(gesture.key))
            {
                MessageBoxService.ShowMessage("Shortcut should be set with Alt or Control modifier.", "Error",
                    MessageButton.OK, MessageIcon.Error);
                return;
            }


            // A modifier key pressed on its own counts as no key, so it cannot become the main key
            // of a shortcut.
            if (gesture.key == Key.LeftAlt || gesture.key == Key.RightAlt || gesture.key == Key.LeftCtrl ||
                gesture.key == Key.RightCtrl || gesture.key == Key.LeftShift || gesture.key == Key.RightShift)
            {
                gesture.key = Key.None;
            }

            // Shortcut text is "Modifiers + Key", e.g. "Alt + A"; the same format is compared
            // against existing shortcuts below.
            if (gesture.modifiers != ModifierKeys.None && gesture.key != Key.None)
            {
                command =
                    $"{gesture.modifiers.ToString()} + {KeyGestureToKeyConverter.KeyGestureToKey(gesture.modifiers, gesture.key)}";
            }
            else if (gesture.modifiers != ModifierKeys.None && gesture.key == Key.None)
            {
                command = gesture.modifiers.ToString();
            }
            else if (gesture.modifiers == ModifierKeys.None && gesture.key != Key.None)
            {
                command = KeyGestureToKeyConverter.KeyGestureToKey(gesture.modifiers, gesture.key);
            }

            // A modifier with no main key leaves the current shortcut unchanged.
            if (gesture.modifiers != ModifierKeys.None && gesture.key == Key.None)
                return;
            var window = ParentViewModel as AddHotKeysWindowViewModel;

            // Any existing hot key with the same shortcut text blocks the assignment.
            if (window != null &&
                window.SettingTabsViewModel.HotKeysShortcutsList.FirstOrDefault(x => x.ShortCut == command) != null)
            {
                MessageBoxService.ShowMessage("Hot key already exists for another action.", "Error", MessageButton.OK,
                    MessageIcon.Error);
                return;
            }
            // Re-pressing the shortcut already held by the gesture being edited is accepted
            // without any conflict check.
            if (IsEdit && command == SelectedHotKeyGestures.ShortCut)
            {
                AssignNewKeyGesture(command, gesture);
            }
            else if (SettingTabsViewModel.IsAlreadyExist(command))
            {
                var str = "Shortcut ( " + command +
                          " ) already exist for the other window. Key will be saved but it will not override the windows shortcuts, Would you like to Continue?";
                var result = MessageBoxService.ShowMessage(str, "Warning", MessageButton.YesNo, MessageIcon.Question);

                if (result == MessageResult.Yes)
                {
                    HotKeyData.ShortCut = command;
                    HotKeyData.key = gesture.key;
                    HotKeyData.modifiers = gesture.modifiers;
                }
                else
                {
                    AssignNewKeyGesture("",
                        new MyKeyGestures() {key = Key.None, modifiers = ModifierKeys.None});
                }
            }
            else
                AssignNewKeyGesture(command, gesture);
        }

        /// <summary>
        /// Writes the shortcut text, key and modifiers together so the three stay consistent.
        /// </summary>
        private void AssignNewKeyGesture(string command, MyKeyGestures keyGestures)
        {
            HotKeyData.ShortCut = command;
            HotKeyData.key = keyGestures.key;
            HotKeyData.modifiers = keyGestures.modifiers;
        }
    }
}
