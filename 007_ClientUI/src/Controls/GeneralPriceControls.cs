/*
 * Provides a decimal price spin editor whose PriceValue setter accepts only values from
 * PriceMinLimit up to, but not including, PriceMaxLimit. Spin steps, Up and Down keys go through
 * _SpinUp and _SpinDown. After a spin-button step, PriceSpin is raised for listeners when
 * AllowSpin is true. EditValueChanged puts back the previous value when the price has left the
 * range. Unloading detaches the handlers and the next load attaches them again. AllowNegativePrice
 * and AllowBasicKeys decide which keys reach the base editor.
 */
using System;
using System.Windows;
using System.ComponentModel;
using DevExpress.Xpf.Editors;
using System.Windows.Input;

namespace Client.UI.Controls
{
    public class GeneralPriceControls : SpinEdit, INotifyPropertyChanged
    {
        /// <summary>
        /// With Direct routing, only handlers attached to this control itself receive PriceSpin.
        /// </summary>
        public static readonly RoutedEvent PriceSpinEvent = EventManager.RegisterRoutedEvent("PriceSpin", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(GeneralPriceControls));

        public event RoutedEventHandler PriceSpin
        {
            add { AddHandler(PriceSpinEvent, value); }
            remove { RemoveHandler(PriceSpinEvent, value); }
        }
        public static readonly DependencyProperty OrderPriceProperty = DependencyProperty.Register("PriceValue", typeof(decimal), typeof(GeneralPriceControls));
        public static readonly DependencyProperty PriceLimitProperty = DependencyProperty.Register("PriceMaxLimit", typeof(decimal), typeof(GeneralPriceControls));
        public static readonly DependencyProperty PriceMinLimitProperty = DependencyProperty.Register("PriceMinLimit", typeof(decimal), typeof(GeneralPriceControls));
        public static readonly DependencyProperty AllowNegativePriceProperty = DependencyProperty.Register("AllowNegativePrice", typeof(bool), typeof(GeneralPriceControls));
        public static readonly DependencyProperty AllowBasicKeysProperty = DependencyProperty.Register("AllowBasicKeys", typeof(bool), typeof(GeneralPriceControls));

        public GeneralPriceControls()
        {
            Spin += PriceControls_Spin;
            EditValueChanged += PriceControls_EditValueChanged;
            Unloaded += OnUnloaded;
        }
        /// <summary>
        /// Drops all three subscriptions, including this one; OnReloaded adds them again if the
        /// control is loaded again.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Spin -= PriceControls_Spin;
            EditValueChanged -= PriceControls_EditValueChanged;
            Unloaded -= OnUnloaded;
            Loaded += OnReloaded;
        }

        /// <summary>
        /// It removes itself first, so a later load cannot attach every handler a second time.
        /// </summary>
        private void OnReloaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnReloaded;
            Spin += PriceControls_Spin;
            EditValueChanged += PriceControls_EditValueChanged;
            Unloaded += OnUnloaded;
        }

        private void PriceControls_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Restores the old value when PriceValue is outside the accepted range. The setter
            // also rejects a restored value that is itself out of range. The cast expects a
            // decimal OldValue.
            if (e.OldValue != null)
                if (PriceValue >= PriceMaxLimit || PriceValue < PriceMinLimit)
                {
                    PriceValue = (decimal)e.OldValue;
                }
        }

        private void PriceControls_Spin(object sender, SpinEventArgs e)
        {
            e.Handled = true;
            if (e.IsSpinUp)
                _SpinUp();
            else
                _SpinDown();

            // PriceSpin is raised only after the value has been stepped, and only while AllowSpin
            // is true.
            if (AllowSpin)
                RaiseEvent(new SpinRoutedEventArgs(PriceSpinEvent, this, e));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public decimal PriceValue
        {
            get { return (decimal)GetValue(OrderPriceProperty); }
            set
            {
                // PriceMinLimit is included and PriceMaxLimit is excluded. Any other value is
                // ignored without error and raises no PropertyChanged.
                if (value < PriceMaxLimit && value >= PriceMinLimit)
                {
                    SetValue(OrderPriceProperty, value);
                    OnPropertyChanged("PriceValue");
                }
            }

        }

        public decimal PriceMaxLimit
        {
            get { return (decimal)GetValue(PriceLimitProperty); }
            set
            {
                SetValue(PriceLimitProperty, value);
                OnPropertyChanged("PriceMaxLimit");
            }
        }

        public decimal PriceMinLimit
        {
            get { return (decimal)GetValue(PriceMinLimitProperty); }
            set
            {
                SetValue(PriceMinLimitProperty, value);
                OnPropertyChanged("PriceMinLimit");
            }
        }

        public bool AllowNegativePrice
        {
            get { return (bool)GetValue(AllowNegativePriceProperty); }
            set
            {
                SetValue(AllowNegativePriceProperty, value);
                OnPropertyChanged("AllowNegativePrice");
            }
        }

        public bool AllowBasicKeys
        {
            get { return (bool)GetValue(AllowBasicKeysProperty); }
            set
            {
                SetValue(AllowBasicKeysProperty, value);
                OnPropertyChanged("AllowBasicKeys");
            }
        }

        /// <summary>
        /// PriceValue is re-read from DisplayText so it matches what the editor shows. An empty
        /// DisplayText is not read; any other must parse as a decimal in the current culture, or
        /// this throws.
        /// </summary>
        public void _SpinUp()
        {
            PriceValue += Convert.ToDecimal(Increment);
            if (!string.IsNullOrEmpty(DisplayText) && decimal.Parse(DisplayText) != PriceValue)
            {
                PriceValue = decimal.Parse(DisplayText);
            }
        }

        public void _SpinDown()
        {
            // Clamps at PriceMinLimit: with a minimum of 1, 1.5 minus an increment of 1 gives 0.5,
            // so PriceValue becomes 1 and the DisplayText check below is skipped.
            if ((PriceValue - Convert.ToDecimal(Increment) <= PriceMinLimit) || PriceValue <= PriceMinLimit)
            {
                PriceValue = PriceMinLimit;
                return;
            }
            PriceValue -= Convert.ToDecimal(Increment);
            // Re-reads DisplayText as _SpinUp does, under the same parse rule.
            if (!string.IsNullOrEmpty(DisplayText) && decimal.Parse(DisplayText) != PriceValue)
            {
                PriceValue = decimal.Parse(DisplayText);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With spinning off and text editing explicitly false, every key except Tab is
            // swallowed and the base handler is never reached, so the field cannot be changed from
            // the keyboard.
            if (!AllowSpin && IsTextEditable != null && IsTextEditable != null && !(bool)IsTextEditable
                && (e.Key != Key.Tab))
            {
                e.Handled = true;
                return;
            }

            switch (e.Key)
            {
                case Key.Delete:
                    e.Handled = true;
                    break;
                // Minus keys reach the editor only when AllowNegativePrice is true.
                case Key.Subtract:
                case Key.OemMinus:
                    e.Handled = !AllowNegativePrice;
                    break;
                // Up and Down step the price here, and the key continues to the base editor only
                // when AllowBasicKeys is true.
                case Key.Up:
                    _SpinUp();
                    e.Handled = !AllowBasicKeys;
                    break;
                case Key.Down:
                    _SpinDown();
                    e.Handled = !AllowBasicKeys;
                    break;
                // K, H and T scale the price by 1000, 100 and 10. The setter drops a product
                // outside the range: 1.25 with T becomes 12.5 only if 12.5 is below PriceMaxLimit.
                case Key.K:
                    PriceValue = PriceValue * 1000;
                    break;
                case Key.H:
                    PriceValue = PriceValue * 100;
                    break;
                case Key.T:
                    PriceValue = PriceValue * 10;
                    break;
                default:
                    e.Handled = false;
                    break;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
