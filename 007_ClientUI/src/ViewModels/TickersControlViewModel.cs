/*
 * Drives one market ticker. It subscribes to a symbol's level-one quote, watches that quote for
 * changes to the fields named by the ticker type, and exposes value, dollar change, percent
 * change, direction and colours as bindable properties. MktTickerType must be set before Symbol,
 * because setting the type loads the field list, ticker definition and settings that
 * SetSymbAttribute reads. Each relevant quote change recomputes the values and republishes
 * TickerParamter as a symbol-and-value pair. A mouse-down can forward that pair to order entry
 * when permission allows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Client.Global.StaticStores;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Utilities;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Settings;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

using NLog;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class TickersControlViewModel : BindableBase
    {
        public TickersControlViewModel()
        {
            // The list starts empty, so SetSymbAttribute would fail on index 0 until
            // OnMktTickerTypeChanged replaces it with the ticker definition's fields.
            MktTickerTypeFields = new List<string>();
        }

        public static TickersControlViewModel Create()
        {
            return ViewModelSource.Create(() => new TickersControlViewModel());
        }

        /// <summary>
        /// Field names from the ticker definition. Index 0 is the displayed value; index 1 is the
        /// reference price in calculated mode or the ready-made change otherwise; index 2 is the
        /// percent field, read only without calculation. Only changes to these names trigger a
        /// recompute.
        /// </summary>
        public List<string> MktTickerTypeFields;
        public virtual MktTickerType MktTicker { get; set; }

        protected IDispatcherService DispatcherService => this.GetService<IDispatcherService>();

        public virtual bool IsUpword { get; set; }

        #region Symbol

        public virtual string Symbol { get; set; }
        /// <summary>
        /// Assigning Quote fires OnQuoteChanged, which subscribes to the new quote before the first
        /// SetSymbAttribute call. Resetting previousValue to 0 makes Previous Tick mode seed itself
        /// from the new symbol's first value.
        /// </summary>
        public void OnSymbolChanged()
        {
            Quote = RegisterSymbol(Symbol);
            previousValue = 0;
            SetSymbAttribute(Quote);
            TickerParamter = new[] { Symbol, SymbAttribute };
        }

        /// <summary>
        /// When the provider returns null, SetSymbAttribute returns at once, so SymbAttribute keeps
        /// the previous symbol's value in the published pair.
        /// </summary>
        private L1QuoteData RegisterSymbol(string symbol)
        {
            L1QuoteData data = Helper.GetL1QuoteDataFromProvider<L1QuoteData>(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
            if (data == null) return null;
            return data;
        }

        public virtual L1QuoteData Quote { get; set; }
        public void OnQuoteChanged()
        {
            if (Quote is INotifyPropertyChanged cppd)
            {
                cppd.PropertyChanged += Notify_PropertyChanged;
            }
        }

        /// <summary>
        /// Detaches the handler and releases the provider subscription using the quote's OMSSymbol.
        /// When Quote is null or raises no change events, nothing is released.
        /// </summary>
        public void UnsubscribeSymbol()
        {
            if (Quote is INotifyPropertyChanged cppd)
            {
                cppd.PropertyChanged -= Notify_PropertyChanged;
                Helper.UnSubscribeL1QuoteDataFromProvider(Quote.OMSSymbol, StaticData.Instance.MarketDataAggrementsAccepted);
            }
        }

        private void Notify_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MktTickerTypeFields.Contains(e.PropertyName))
                SetSymbAttribute(sender);
        }

        /// <summary>
        /// Last value seen in Previous Tick mode. A value of 0 means unset, so a real value of 0
        /// makes the next tick seed again and report no change.
        /// </summary>
        public double previousValue;

        /// <summary>
        /// Reads the quote's current values by name through property descriptors. The casts require
        /// the value and reference properties to hold a double or null, with null counted as 0.
        /// Only SymbAttribute is refreshed unless the index-1 property exists.
        /// </summary>
        private void SetSymbAttribute(object sender)
        {
            if (sender == null) return;
            var propDescriptor = PropertyDescriptorStore.GetPropertyDescriptorCollection(sender);
            var property = propDescriptor.Find(MktTickerTypeFields[0], false);
            var property2 = propDescriptor.Find(MktTickerTypeFields[1], false);
            if (MktTicker.CalculationReq)
            {
                if (property != null) SymbAttribute = property.GetValue(sender);
                if (property2 != null)
                {
                    var value = ((double?)property.GetValue(sender)).GetValueOrDefault();

                    double dollarVal;
                    if (mkttickersettings.CalculationType == "Previous Tick")
                    {
                        // For example, a previousValue of 100 and a new value of 102 give a change
                        // of 2 and a percent of 2 / 102 * 100, about 1.96. The percent is relative
                        // to the current value.
                        if (previousValue == 0) previousValue = value;
                        dollarVal = value - previousValue;
                    }
                    else
                        dollarVal = (value - (double?)property2.GetValue(sender)).GetValueOrDefault();

                    // A zero change publishes the value but leaves DollarValue, PercentValue,
                    // direction and previousValue untouched, so the last non-zero change stays on
                    // display.
                    if (dollarVal == 0) { TickerParamter = new[] { Symbol, SymbAttribute }; return; }
                    DollarValue = dollarVal;
                    PercentValue = (dollarVal / value) * 100;
                    if (dollarVal > 0)
                    {
                        IsUpword = true;
                    }
                    else
                    {
                        IsUpword = false;
                    }
                    ApplyColorScheme();
                    // Apart from seeding on the first tick, previousValue is updated only after a
                    // non-zero change.
                    previousValue = value;
                }
            }
            else
            {
                // Without calculation, Previous Tick still computes the change locally; otherwise
                // the quote's index-1 and index-2 fields are shown directly as change and percent.
                if (property != null) SymbAttribute = property.GetValue(sender);
                if (property2 != null)
                {
                    var value = ((double?)property.GetValue(sender)).GetValueOrDefault();
                    if (mkttickersettings.CalculationType == "Previous Tick")
                    {
                        if (previousValue == 0) previousValue = value;
                        DollarValue = value - previousValue;
                        PercentValue = ((double)DollarValue / value) * 100;
                    }
                    else
                    {
                        DollarValue = ((double?)property2.GetValue(sender)).GetValueOrDefault();
                        var property3 = propDescriptor.Find(MktTickerTypeFields[2], false);
                        if (property3 != null) PercentValue = property3.GetValue(sender);
                    }

                    // A zero change counts as downward, so the first tick after seeding sets
                    // IsUpword to false.
                    if ((double)DollarValue > 0)
                    {
                        IsUpword = true;
                    }
                    else
                    {
                        IsUpword = false;
                    }
                    ApplyColorScheme();
                    // Unlike the calculated branch, previousValue is updated on every change here,
                    // including zero changes.
                    previousValue = ((double?)SymbAttribute).GetValueOrDefault();

                }
            }
            TickerParamter = new[] { Symbol, SymbAttribute };
        }
        #endregion

        #region ShortNames
        public virtual string MktTickerType { get; set; }
        /// <summary>
        /// Runs after MktTickerType changes and loads the matching ticker definition, its field
        /// list, and the settings that hold the calculation type and colour strings. Up and down
        /// colours are shared by the dollar and percent displays.
        /// </summary>
        public void OnMktTickerTypeChanged()
        {
            MktTicker = TickerXMLReader.Deserialize().Find(x => x.TickerName == MktTickerType);
            MktTickerTypeFields = MktTicker.TickerFields;
            mkttickersettings = MktTickerSettingManager.Instance.Find(x => x.TickerType == MktTickerType);
            SymbolColor = ConvertFromString((mkttickersettings).SymbolForeground);
            SymbAttributeColor = System.Windows.Media.Brushes.White;
            DollarValueUpColor = ConvertFromString((mkttickersettings).UpForeground);
            DollarValueDownColor = ConvertFromString((mkttickersettings).DownForeground);
            PercentValueUpColor = ConvertFromString((mkttickersettings).UpForeground);
            PercentValueDownColor = ConvertFromString((mkttickersettings).DownForeground);
        }
        #endregion

        #region Colors

        public MktTickerSettings mkttickersettings;
        public void ApplyColorScheme()
        {
        }

        #endregion

        #region Command

        /// <summary>
        /// Expects an object[] whose first two elements are forwarded, the same shape
        /// TickerParamter publishes; any other parameter is ignored. Without the order-creation
        /// permission on the ticker window, nothing happens. The ticket view model is built from
        /// the command and disposed before ActionManager performs the action.
        /// </summary>
        public void MouseDown(object param)
        {
            if (param != null)
            {
                object[] values = param as object[];
                if (values != null)
                {
                    if (PackageManager.Instance.WindowPermissionIsEnable("mktTickerBorderlessWindow", "IsOrderCreationAllowed"))
                    {
                        CommandInfo commandInfoObj = new CommandInfo();
                        commandInfoObj.Command = "PopulateOE";
                        commandInfoObj.Args = new object[] { "MktTicker", values[0], values[1] };

                        ViewModelSource.Create(() => new TicketWindowViewModel
                        {
                            OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfoObj)
                        }).Dispose();

                        ActionManager.Instance.PerformAction(commandInfoObj);
                    }
                }
            }
        }

        #endregion

        #region helpers

        /// <summary>
        /// A colour string that BrushConverter cannot parse throws, which would stop
        /// OnMktTickerTypeChanged partway through.
        /// </summary>
        private System.Windows.Media.Brush ConvertFromString(string color)
        {
            return (System.Windows.Media.Brush)new BrushConverter().ConvertFromString(color);
        } 
        #endregion


        /// <summary>
        /// These properties are not virtual. Instead, BindableBase stores each value under the
        /// calling property's name and raises PropertyChanged itself.
        /// </summary>
        public object SymbAttribute
        {
            get { return GetValue<object>(); }
            set { SetValue(value); }
        }

        public object DollarValue
        {
            get { return GetValue<object>(); }
            set { SetValue(value); }
        }

        public object PercentValue
        {
            get { return GetValue<object>(); }
            set { SetValue(value); }
        }

        public System.Windows.Media.Brush SymbolColor
        {
            get { return GetValue<System.Windows.Media.Brush>(); }
            set { SetValue(value);}
        }

        public Brush SymbAttributeColor
        {
            get { return GetValue<System.Windows.Media.Brush>(); }
            set { SetValue(value); }
        }

        public System.Windows.Media.Brush DollarValueColor
        {
            get { return GetValue<System.Windows.Media.Brush>(); }
            set { SetValue(value); }
        }

        public System.Windows.Media.Brush DollarValueUpColor
        {
            get { return GetValue<System.Windows.Media.Brush>(); }
            set { SetValue(value); }
        }

        public System.Windows.Media.Brush DollarValueDownColor
        {
            get { return GetValue<System.Windows.Media.Brush>(); }
            set { SetValue(value); }
        }

        public System.Windows.Media.Brush PercentValueColor
        {
            get { return GetValue<System.Windows.Media.Brush>(); }
            set { SetValue(value);}
        }

        public System.Windows.Media.Brush PercentValueUpColor
        {
            get { return GetValue<System.Windows.Media.Brush>(); }
            set { SetValue(value); }
        }

        public System.Windows.Media.Brush PercentValueDownColor
        {
            get { return GetValue<System.Windows.Media.Brush>(); }
            set { SetValue(value); }
        }

        public System.Windows.Media.Brush TickerBackGround
        {
            get { return GetValue<System.Windows.Media.Brush>(); }
            set { SetValue(value); }
        }

        public System.Windows.Media.ImageSource Img
        {
            get { return GetValue<System.Windows.Media.ImageSource>(); }
            set { SetValue(value); }
        }

        public object TickerParamter
        {
            get { return GetValue<object>(); }
            set { SetValue(value); }
        }

        public object TickerParamter2
        {
            get { return GetValue<object>(); }
            set { SetValue(value); }
        }
    }
}
