/*
 * Provides an integer spin editor for RatioValue, which its setter keeps below RatioMaxLimit and
 * spinning down keeps at or above zero. Spin-button steps and the Up and Down keys both go through
 * _SpinUp and _SpinDown, and EditValueChanged restores the previous value once RatioValue has
 * reached the limit. Minus and Delete keys are blocked, and K, H and T multiply the ratio.
 */
using System.Windows;
using System.ComponentModel;
using DevExpress.Xpf.Editors;
using System.Windows.Input;

namespace Client.UI.Controls
{
    public class GeneralRatioControls : SpinEdit, INotifyPropertyChanged
    {
        public static readonly DependencyProperty OrderRatioProperty = DependencyProperty.Register("RatioValue", typeof(int), typeof(GeneralRatioControls));
        public static readonly DependencyProperty RatioLimitProperty = DependencyProperty.Register("RatioMaxLimit", typeof(int), typeof(GeneralRatioControls));

        public GeneralRatioControls()
        {
            Spin += RatioControls_Spin;
            EditValueChanged += RatioControls_EditValueChanged;
        }
        private void RatioControls_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (e.OldValue != null && RatioValue >= RatioMaxLimit)
            {
                // Convert.ToInt32 rounds a fractional old value to the nearest integer, with
                // halves going to the even one, so 2.5 becomes 2.
                RatioValue = System.Convert.ToInt32(e.OldValue);
            }
        }

        private void RatioControls_Spin(object sender, SpinEventArgs e)
        {
            e.Handled = true;
            if (e.IsSpinUp)
                _SpinUp();
            else
                _SpinDown();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public int RatioValue
        {
            get { return (int)GetValue(OrderRatioProperty); }
            set
            {
                // A value at or above RatioMaxLimit is ignored without error.
                if (value < RatioMaxLimit)
                {
                    SetValue(OrderRatioProperty, value);
                    OnPropertyChanged("RatioValue");
                }
            }
        }
        public int RatioMaxLimit
        {
            get { return (int)GetValue(RatioLimitProperty); }
            set
            {
                SetValue(RatioLimitProperty, value);
                OnPropertyChanged("RatioMaxLimit");
            }
        }

        public void _SpinUp()
        {
            // The cast drops the fractional part of Increment, so an increment of 2.7 steps by 2
            // and one below 1 steps by 0.
            RatioValue += (int)Increment;
        }

        public void _SpinDown()
        {
            // Clamps at zero: 2 minus an increment of 3 gives 0 rather than -1.
            if ((RatioValue - (int)Increment <= 0) || RatioValue <= 0)
                RatioValue = 0;
            else
                RatioValue -= (int)Increment;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                    e.Handled = true;

                    break;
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
                case Key.K:
                    // Int multiplication is unchecked by default, so a product past int.MaxValue
                    // wraps instead of throwing. Any other product at or above RatioMaxLimit is
                    // dropped by the setter.
                    RatioValue = RatioValue * 1000;
                    break;
                case Key.H:
                    RatioValue = RatioValue * 100;
                    break;
                case Key.T:
                    RatioValue = RatioValue * 10;
                    break;
                default:
                    e.Handled = false;
                    break;

            }


        }
    }
}
