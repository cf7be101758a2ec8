/*
 * Holds the order-ticket defaults and ten keyboard shortcuts as bindable, editable settings. Plain
 * values such as quantity, route and increments live in the base class's currentData record and
 * are written through UpdateValue. The shortcuts are kept through GetValue/SetValue and are
 * registered with the base as editable child objects in the constructor. CurrentSettingsDataObject
 * copies every plain value from a TicketSettingsData at once, and CurrentSettingsDataProperty
 * copies one by name; both raise a change notice per property. The increment setters validate
 * against PriceDecimalPlaces, so that value has to be in place before the increments are set.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Client.Global.Helper;
using Entity.Attributes;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Client.UI.Managers;
using Client.UI.BackwardCompatibility;

namespace Client.UI.Settings
{
    /// <summary>
    /// The EditableBindableBase over TicketSettingsData supplies currentData, UpdateValue,
    /// GetValue/SetValue and the edit cycle used throughout the class.
    /// </summary>
    public class TicketSettings : EditableBindableBase<TicketSettingsData>
    {
        /// <summary>
        /// Key Gestures and short cuts
        /// </summary>
        public TicketSettings()
        {
            #region  KEYS

            // Default shortcuts are Alt plus a letter each. They go through the property setters,
            // so the default text for CancelAllOrder also passes through the
            // backward-compatibility conversion.
            BuyOrder = new MyKeyGestures
            {
                key = Key.B,
                modifiers = ModifierKeys.Alt,
                displayString = "Buy Order",
                ShortCut = "Alt + B"
            };

            SellOrder = new MyKeyGestures
            {
                key = Key.S,
                modifiers = ModifierKeys.Alt,
                displayString = "Sell Order",
                ShortCut = "Alt + S"
            };
            ShortSellOrder = new MyKeyGestures
            {
                key = Key.H,
                modifiers = ModifierKeys.Alt,
                displayString = "Shortsell Order",
                ShortCut = "Alt + H"
            };

            ClearTicket = new MyKeyGestures
            {
                key = Key.C,
                modifiers = ModifierKeys.Alt,
                displayString = "Clear Ticket",
                ShortCut = "Alt + C"
            };

            ModifyOrder = new MyKeyGestures
            {
                key = Key.M,
                modifiers = ModifierKeys.Alt,
                displayString = "Modify Order",
                ShortCut = "Alt + M"
            };

            CancelAllOrder = new MyKeyGestures
            {
                key = Key.J,
                modifiers = ModifierKeys.Alt,
                displayString = "Cancel All Orders",
                ShortCut = "Alt + J"
            };

            CancelBuyOrder = new MyKeyGestures
            {                
                key = Key.K,
                modifiers = ModifierKeys.Alt,
                displayString = "Cancel All Buy Orders",
                ShortCut = "Alt + K"
            };

            CancelSellOrder = new MyKeyGestures
            {
                key = Key.O,
                modifiers = ModifierKeys.Alt,
                displayString = "Cancel All Sell Orders",
                ShortCut = "Alt + O"
            };
            CancelShortOrder = new MyKeyGestures
            {
                key = Key.P,
                modifiers = ModifierKeys.Alt,
                displayString = "Cancel All Short Orders",
                ShortCut = "Alt + P"
            };

            CancelLastOrder = new MyKeyGestures
            {
                key = Key.L,
                modifiers = ModifierKeys.Alt,
                displayString = "Cancel Last Order",
                ShortCut = "Alt + L"
            };

            #endregion

            // Hands each shortcut to the base as an IEditableObject getter, plus
            // TicketSettingsData.NewItem as the factory for default data. The getters look
            // shortcuts up by name string, so each string must match its property name exactly,
            // and a shortcut left out of this list is not handed to the base.
            base.Init(new List<Func<IEditableObject>> { 
                () => GetValue<MyKeyGestures>("BuyOrder"),
                () => GetValue<MyKeyGestures>("SellOrder"),
                () => GetValue<MyKeyGestures>("ShortSellOrder"),
                () => GetValue<MyKeyGestures>("ClearTicket"),
                () => GetValue<MyKeyGestures>("ModifyOrder"),
                () => GetValue<MyKeyGestures>("CancelAllOrder"),
                () => GetValue<MyKeyGestures>("CancelBuyOrder"),
                () => GetValue<MyKeyGestures>("CancelSellOrder"),
                () => GetValue<MyKeyGestures>("CancelShortOrder"),
                () => GetValue<MyKeyGestures>("CancelLastOrder") }, TicketSettingsData.NewItem);
        }
        /// <summary>
        /// Restores the plain ticket values from TicketSettingsData.NewItem. The shortcuts and the
        /// two quantity formats are not reset here.
        /// </summary>
        public void SetDefaultValue()
        {
            // Uses the same copy path as a loaded settings record, so the defaults are validated
            // and announced like any other values.
            CurrentSettingsDataObject(TicketSettingsData.NewItem());
        }


        #region Properties

        #region General order parameters

        /// <summary>
        /// DefaultQty
        /// </summary>
        [Display(Name = "Quantity", Description = "Set the default Qty.")]
        public long DefaultQty
        {
            // Like every plain value in this class, this property reads and writes straight into
            // the base's currentData record through a ref.
            get { return currentData.DefaultQty; }
            set { UpdateValue(ref currentData.DefaultQty, value); }
        }
        
        /// <summary>
        /// DefaultTIF
        /// </summary>
        [Display(Name = "TIF", Description = "Set the default TIF.")]
        public string DefaultTIF
        {
            get { return currentData.DefaultTIF; }
            set { UpdateValue(ref currentData.DefaultTIF, value); }
        }
        
        /// <summary>
        /// DefaultOrdType
        /// </summary>
        [Display(Name = "Order Type", Description = "Set the default Order Type.")]
        public string DefaultOrdType
        {
            get { return currentData.DefaultOrdType; }
            set { UpdateValue(ref currentData.DefaultOrdType, value); }
        }

        /// <summary>
        /// DefaultRoute
        /// </summary>
        [Display(Name = "Route", Description = "Set the default Route.")]
        public string DefaultRoute
        {
            get { return currentData.DefaultRoute; }
            set { UpdateValue(ref currentData.DefaultRoute, value); }
        }

        /// <summary>
        /// DefaultAccount
        /// </summary>
        [Display(Name = "Account", Description = "Set the default Account.")]
        public string DefaultAccount
        {
            get { return currentData.DefaultAccount; }
            set { UpdateValue(ref currentData.DefaultAccount, value); }
        }
        /// <summary>
        /// DefaultSELVATRO
        /// </summary>
        [Display(Name = "SELVATRO", Description = "Set the default SELVATRO.")]
        public string DefaultSELVATRO
        {
            get { return currentData.DefaultSELVATRO; }
            set { UpdateValue(ref currentData.DefaultSELVATRO, value); }
        }

        /// <summary>
        /// DefaultCovUncov
        /// </summary>
        [Display(Name = "Covered/Uncovered", Description = "Set the default Covered/Uncovered.")]
        public string DefaultCovUncov
        {
            get { return currentData.DefaultCovUncov; }
            set { UpdateValue(ref currentData.DefaultCovUncov, value); }
        }

        /// <summary>
        /// DefaultCustFirm
        /// </summary>
        [Display(Name = "Capacity", Description = "Set the default Capacity.")]
        public string DefaultCustFirm
        {
            get { return currentData.DefaultCustFirm; }
            set { UpdateValue(ref currentData.DefaultCustFirm, value); }
        }

        /// <summary>
        /// PriceDecimalPlaces
        /// </summary>
        [Display(Name = "Price", Description = "Set the Decimal Places for Price.")]
        public string PriceDecimalPlaces
        {
            get { return currentData.PriceDecimalPlaces; }
            set { UpdateValue(ref currentData.PriceDecimalPlaces, value); }
        }

        /// <summary>
        /// Read-only and not stored in currentData, so neither copy method nor SetDefaultValue
        /// touches it. Each read returns the validation manager's current value.
        /// </summary>
        [Display(Name = "Quantity", Description = "Set the Decimal Places for Qty.")]
        public string QuantityFormat
        {
            get { return GUIFieldValidationManager.Instance.QuantityFormatRegardlessOfPermission.Value; }
        }

        /// <summary>
        /// Reads the permission-based format from the same manager and is likewise read-only.
        /// </summary>
        [Display(Name = "Quantity", Description = "Set the Decimal Places for Qty.")]
        public string QuantityFormatPermitted
        {
            get { return GUIFieldValidationManager.Instance.QuantityFormatBasedOnPermission.Value; }
        }

        /// <summary>
        /// QtyIncrement
        /// </summary>
        [Display(Name = "Qty. Increments", Description = "Increase Qty on Click.")]
        public decimal QtyIncrement
        {
            get { return currentData.QtyIncrement; }
            // Zero or negative values are ignored. A positive value is kept only if it is a whole
            // number of steps at the price decimal places, and otherwise 1000 is stored. With
            // PriceDecimalPlaces "n2", 0.5 gives 50 and is kept, while 0.125 gives 12.5 and
            // becomes 1000. The check uses the price decimal places, not a quantity format.
            set
            {
                if (value > 0)
                UpdateValue(ref currentData.QtyIncrement, value * (decimal)Math.Pow(10, GetExceptedDecimalPlace()) % 1 == 0 ? value : 1000);
            }
        }

        /// <summary>
        /// PriceIncrement
        /// </summary>
        [Display(Name = "Price Increments", Description = "Increase Price on Click.")]
        public decimal PriceIncrement
        {
            get { return currentData.PriceIncrement; }
            // Same check with a fallback of 0.01. With "n4", 0.0001 gives 1 and is kept, while
            // 0.00005 gives 0.5 and becomes 0.01. When PriceDecimalPlaces holds no digits, places
            // is 0 and only whole increments survive. At 29 places or more, the cast of 10^places
            // to decimal overflows and throws.
            set
            {
                if (value > 0)
                    UpdateValue(ref currentData.PriceIncrement, value * (decimal)Math.Pow(10, GetExceptedDecimalPlace()) % 1 == 0 ? value : 0.01m);
            }
        }

        /// <summary>
        /// Decimal places of the price format ("n2" gives 2), 0 when it names none.
        /// </summary>
        private int GetExceptedDecimalPlace() => int.TryParse(new string(PriceDecimalPlaces?.Where(char.IsDigit).ToArray()), out var places) ? places : 0;

        /// <summary>
        /// Exec Inst
        /// </summary>
        [Display(Name = "Exec Inst.", Description = "Set the default Exec Inst.")]
        public string DefaultExecInst
        {
            get { return currentData.DefaultExecInst; }
            set { UpdateValue(ref currentData.DefaultExecInst, value); }
        }

        /// <summary>
        /// Max Floor
        /// </summary>
        [Display(Name = "Max Floor", Description = "Increase Max Floor on Click")]
        public long MaxFloor
        {
            get { return currentData.MaxFloor; }
            set
            {
                //user unable to increase maxfloor to less or equal to 0
                if (value > 0)
                {
                    UpdateValue(ref currentData.MaxFloor, value);
                }
            }
        }
        #endregion

        #region Key Gestures and short cuts

        /// <summary>
        /// Buy Order
        /// </summary>
        public MyKeyGestures BuyOrder { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }

        /// <summary>
        /// Sell Order
        /// </summary>
        public MyKeyGestures SellOrder { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }

        /// <summary>
        /// ShortSell Order
        /// </summary>
        public MyKeyGestures ShortSellOrder { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }
        
        /// <summary>
        /// Clear Ticket
        /// </summary>
        public MyKeyGestures ClearTicket { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }

        /// <summary>
        /// Modify Order
        /// </summary>
        public MyKeyGestures ModifyOrder { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }

        /// <summary>
        /// Cancel All Order
        /// </summary>
        public MyKeyGestures CancelAllOrder { get { return GetValue<MyKeyGestures>(); } set { 
                // Unlike the other shortcuts, the text is converted by
                // ShortcutTextBackwardCompatibility before it is stored. A null value throws here,
                // because displayString is read first.
                value.displayString = ShortcutTextBackwardCompatibility.TextBackwardCompatibility(value.displayString);
                SetValue(value);
            } 
        }

        /// <summary>
        /// Cancel Buy Order
        /// </summary>
        public MyKeyGestures CancelBuyOrder { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }

        /// <summary>
        /// Cancel Sell Order
        /// </summary>
        public MyKeyGestures CancelSellOrder { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }
        
        /// <summary>
        /// Cancel ShortOrder
        /// </summary>
        public MyKeyGestures CancelShortOrder { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }

        /// <summary>
        /// Cancel Last Order
        /// </summary>
        public MyKeyGestures CancelLastOrder { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }

        #endregion
        #endregion

        /// <summary>
        /// Only forwards to the base; CancelEdit and EndEdit below do the same, so the edit cycle
        /// is entirely the base's.
        /// </summary>
        public override void BeginEdit()
        {
            base.BeginEdit();
        }

        public override void CancelEdit()
        {
            base.CancelEdit();
        }

        public override void EndEdit()
        {
            base.EndEdit();
        }

        /// <summary>
        /// PriceDecimalPlaces is set first because the QtyIncrement and PriceIncrement setters
        /// validate against it; otherwise the new increments would be checked against the old
        /// decimal places. Each value goes through its setter, so a non-positive increment or
        /// MaxFloor in SettingData leaves the current value in place, yet a change notice is still
        /// raised for every property.
        /// </summary>
        public void CurrentSettingsDataObject(TicketSettingsData SettingData)
        {
            //Update Setting value from  TicketSettingsData data
            PriceDecimalPlaces = SettingData.PriceDecimalPlaces;
            RaisePropertyChanged("PriceDecimalPlaces");

            // Validated against the decimal places just set. For example, "n0" turns an incoming
            // 0.5 into 1000.
            QtyIncrement = SettingData.QtyIncrement;
            RaisePropertyChanged("QtyIncrement");

            PriceIncrement = SettingData.PriceIncrement;
            RaisePropertyChanged("PriceIncrement");

            DefaultQty = SettingData.DefaultQty;
            RaisePropertyChanged("DefaultQty");

            DefaultTIF = SettingData.DefaultTIF;
            RaisePropertyChanged("DefaultTIF");

            DefaultOrdType = SettingData.DefaultOrdType;
            RaisePropertyChanged("DefaultOrdType");

            DefaultRoute = SettingData.DefaultRoute;
            RaisePropertyChanged("DefaultRoute");

            DefaultAccount = SettingData.DefaultAccount;
            RaisePropertyChanged("DefaultAccount");

            DefaultExecInst = SettingData.DefaultExecInst;
            RaisePropertyChanged("DefaultExecInst");

            DefaultSELVATRO = SettingData.DefaultSELVATRO;
            RaisePropertyChanged("DefaultSELVATRO");

            DefaultCustFirm = SettingData.DefaultCustFirm;
            RaisePropertyChanged("DefaultCustFirm");

            DefaultCovUncov = SettingData.DefaultCovUncov;
            RaisePropertyChanged("DefaultCovUncov");

            // Passes through the positive-only guard, so an incoming 0 keeps the previous floor.
            MaxFloor = SettingData.MaxFloor;
            RaisePropertyChanged("MaxFloor");
        }


        /// <summary>
        /// Copies one named property from SettingData through the same setters and notices. Unknown
        /// names, including the shortcut names and the quantity formats, fall to the default case
        /// and change nothing.
        /// </summary>
        public void CurrentSettingsDataProperty(TicketSettingsData SettingData, string PropertyName)
        {
            switch (PropertyName)
            {
                case "PriceDecimalPlaces":
                    // Only the decimal places change here; the existing QtyIncrement and
                    // PriceIncrement are not re-validated against the new value.
                    PriceDecimalPlaces = SettingData.PriceDecimalPlaces;
                    RaisePropertyChanged("PriceDecimalPlaces");
                    break;

                case "QtyIncrement":
                    // Validated against the PriceDecimalPlaces currently held, not the one in
                    // SettingData.
                    QtyIncrement = SettingData.QtyIncrement;
                    RaisePropertyChanged("QtyIncrement");
                    break;

                case "PriceIncrement":
                    PriceIncrement = SettingData.PriceIncrement;
                    RaisePropertyChanged("PriceIncrement");
                    break;
                case "DefaultQty":
                    DefaultQty = SettingData.DefaultQty;
                    RaisePropertyChanged("DefaultQty");
                    break;

                case "DefaultTIF":
                    DefaultTIF = SettingData.DefaultTIF;
                    RaisePropertyChanged("DefaultTIF");
                    break;

                case "DefaultOrdType":
                    DefaultOrdType = SettingData.DefaultOrdType;
                    RaisePropertyChanged("DefaultOrdType");
                    break;

                case "DefaultRoute":
                    DefaultRoute = SettingData.DefaultRoute;
                    RaisePropertyChanged("DefaultRoute");
                    break;

                case "DefaultAccount":
                    DefaultAccount = SettingData.DefaultAccount;
                    RaisePropertyChanged("DefaultAccount");
                    break;

                case "DefaultExecInst":
                    DefaultExecInst = SettingData.DefaultExecInst;
                    RaisePropertyChanged("DefaultExecInst");
                    break;

                case "DefaultSELVATRO":
                    DefaultSELVATRO = SettingData.DefaultSELVATRO;
                    RaisePropertyChanged("DefaultSELVATRO");
                    break;

                case "DefaultCustFirm":
                    DefaultCustFirm = SettingData.DefaultCustFirm;
                    RaisePropertyChanged("DefaultCustFirm");
                    break;

                case "DefaultCovUncov":
                    DefaultCovUncov = SettingData.DefaultCovUncov;
                    RaisePropertyChanged("DefaultCovUncov");
                    break;

                case "MaxFloor":
                    // Same positive-only guard as in CurrentSettingsDataObject.
                    MaxFloor = SettingData.MaxFloor;
                    RaisePropertyChanged("MaxFloor");
                    break;

                default:
                    break;
            }
        }
    }
}
