/*
 * Turns a combo box into a decimal price entry with spin buttons and quote hotkeys. OrderData
 * holds the price, and its setter keeps it below the whole-number PriceLimitData. Typed text
 * reaches OrderData through EditValueChanged. Spinning steps OrderData by the control's own
 * Increment and then re-syncs it with DisplayText. When QuoteData holds an L1Quote, keys set the
 * price from the quote's ask, bid, last or mid value, scale it, or spin it; otherwise the key
 * override does nothing.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using Client.UI.Data;

namespace Client.UI.Controls
{
    public class PriceControls : ComboBoxEdit, INotifyPropertyChanged
    {
        public static readonly DependencyProperty OrderPriceProperty = DependencyProperty.Register("OrderData", typeof(decimal), typeof(PriceControls));
        /// <summary>
        /// Typed as object, but only an L1Quote enables the keyboard features.
        /// </summary>
        public static readonly DependencyProperty QuoteProperty = DependencyProperty.Register("QuoteData", typeof(object), typeof(PriceControls));
        /// <summary>
        /// PriceLimitData is an int and is compared with the decimal price, so a limit of 500
        /// accepts any price below 500, such as 499.99.
        /// </summary>
        public static readonly DependencyProperty PriceLimitProperty = DependencyProperty.Register("PriceLimitData", typeof(int), typeof(PriceControls));
        public static readonly DependencyProperty PriceIncrementProperty = DependencyProperty.Register("Increment", typeof(decimal), typeof(PriceControls));

        public PriceControls()
        {
            SpinButtonInfo SpinButtons = new SpinButtonInfo();
            SpinButtons.SpinUpClick += new RoutedEventHandler(Spinbutton_SpinUpClick);
            SpinButtons.SpinDownClick += new RoutedEventHandler(Spinbutton_SpinDownClick);
            this.Buttons.Add(SpinButtons);
            EditValueChanged += PriceControls_EditValueChanged;
        }
        /// <summary>
        /// Only string values are parsed into OrderData, using the current culture. If the result
        /// is at or above PriceLimitData, the old value is restored. A text OldValue is parsed
        /// before it is restored.
        /// </summary>
        private void PriceControls_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                if (e.NewValue is string newValue)
                {
                    if (decimal.TryParse(newValue, out decimal NewDecimal))
                    {
                        OrderData = NewDecimal;
                    }
                }
            }

            if (e.OldValue != null)
                if (OrderData >= PriceLimitData)
                {
                    if (e.OldValue is decimal oldDecimal)
                        OrderData = oldDecimal;
                    else if (e.OldValue is string oldText && decimal.TryParse(oldText, out decimal oldParsed))
                        OrderData = oldParsed;
                }
        }

        private void Spinbutton_SpinDownClick(object sender, RoutedEventArgs e)
        {
            _SpinDown();
        }

        private void Spinbutton_SpinUpClick(object sender, RoutedEventArgs e)
        {
            _SpinUp();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public decimal OrderData
        {
            get { return (decimal)GetValue(OrderPriceProperty); }
            set
            {
                // A value at or above PriceLimitData is ignored without error, so while the limit
                // is at its default of zero no price is stored.
                if (value < PriceLimitData)
                {
                    SetValue(OrderPriceProperty, value);
                    OnPropertyChanged("OrderData");
                }
            }
        }
        public object QuoteData
        {
            get
            {
                return GetValue(QuoteProperty);
            }
            set
            {
                SetValue(QuoteProperty, value);
                OnPropertyChanged("QuoteData");
            }
        }

        public int PriceLimitData
        {
            get { return (int)GetValue(PriceLimitProperty); }
            set
            {
                SetValue(PriceLimitProperty, value);
                OnPropertyChanged("PriceLimitData");
            }
        }

        public decimal Increment
        {
            get { return (decimal)GetValue(PriceIncrementProperty); }
            set
            {
                SetValue(PriceIncrementProperty, value);
                OnPropertyChanged("Increment");
            }
        }

        /// <summary>
        /// OrderData is re-read from DisplayText so it matches what is shown. An empty DisplayText
        /// is not read; any other must parse as a decimal, or this throws.
        /// </summary>
        public void _SpinUp()
        {
            OrderData += Increment;

            if (!string.IsNullOrEmpty(DisplayText) && decimal.Parse(DisplayText) != OrderData)
            {
                OrderData = decimal.Parse(DisplayText);
            }
        }

        public void _SpinDown()
        {
            // Clamps at zero and returns before the DisplayText check: 0.03 with Increment 0.05
            // becomes 0.
            if ((OrderData - Increment <= Decimal.Zero) || OrderData <= Decimal.Zero)
            {
                OrderData = Decimal.Zero;
                return;
            }

            OrderData -= Increment;

            if (!string.IsNullOrEmpty(DisplayText) && decimal.Parse(DisplayText) != OrderData)
            {
                OrderData = decimal.Parse(DisplayText);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Without an L1Quote in QuoteData, no key is processed here and base.OnPreviewKeyDown
            // is not called either.
            if (QuoteData is L1Quote Quote)
            {
                switch (e.Key)
                {
                    // Space, Delete and minus keys are swallowed so the price cannot be blanked or
                    // made negative.
                    case Key.Space:
                    case Key.Delete:
                    case Key.Subtract:
                    case Key.OemMinus:
                        e.Handled = true;

                        break;
                    case Key.Up:
                        _SpinUp();
                        e.Handled = true;

                        break;
                    case Key.Down:
                        _SpinDown();
                        e.Handled = true;
                        break;
                    case Key.A:
                        // Only a bare A takes the ask, which leaves combinations such as Ctrl+A to
                        // the editor. B, L and M act whatever modifiers are held.
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                        {
                            OrderData = Convert.ToDecimal(Quote.Ask);
                            e.Handled = true;
                        }
                        break;

                    case Key.B:
                        // Each quote value goes through Convert.ToDecimal, and the setter still
                        // drops it if it is at or above PriceLimitData.
                        OrderData = Convert.ToDecimal(Quote.Bid);
                        e.Handled = true;

                        break;
                    case Key.L:
                        OrderData = Convert.ToDecimal(Quote.DisplayLast);
                        e.Handled = true;
                        break;
                    case Key.M:
                        // The mid price is the plain average: ask 10.02 and bid 10.00 give 10.01.
                        OrderData = (Convert.ToDecimal(Quote.Ask) + Convert.ToDecimal(Quote.Bid)) / 2;
                        e.Handled = true;
                        break;
                    case Key.K:
                        // Scaling has no pre-check, so a product at or above PriceLimitData is
                        // dropped by the setter and the price stays as it was.
                        OrderData *= 1000;
                        e.Handled = true;
                        break;
                    case Key.H:
                        OrderData *= 100;
                        e.Handled = true;
                        break;
                    case Key.T:
                        OrderData *= 10;
                        e.Handled = true;
                        break;
                    // Keys not listed continue to the base editor unhandled.
                    default:
                        e.Handled = false;
                        break;

                }
                base.OnPreviewKeyDown(e);
            }
        }
    }
}
