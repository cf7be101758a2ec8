/*
 * Provides a spin editor for a non-negative decimal quantity held in OrderData, which its setter
 * keeps below QuantityMaxLimit. Spin-button steps go through SpinUp and SpinDown, which step
 * OrderData by the editor's Increment, and EditValueChanged puts back the previous value if
 * OrderData has reached the limit. The minus and Delete keys are blocked, and M, K, H and T
 * multiply the quantity by a million, a thousand, a hundred or ten.
 */
using System;
using System.Windows;
using System.ComponentModel;
using DevExpress.Xpf.Editors;
using System.Windows.Input;

namespace Client.UI.Controls
{
    public class FractionalQuantityControl : SpinEdit, INotifyPropertyChanged
    {
        /// <summary>
        /// These three are registered without metadata, so each defaults to zero, and the OrderData
        /// setter stores nothing until QuantityMaxLimit is above zero.
        /// </summary>
        public static readonly DependencyProperty OrderQuantityProperty = DependencyProperty.Register("OrderData", typeof(decimal), typeof(FractionalQuantityControl));
        public static readonly DependencyProperty QuantityMaxLimitProperty = DependencyProperty.Register("QuantityMaxLimit", typeof(decimal), typeof(FractionalQuantityControl));
        public static readonly DependencyProperty QuantityMinLimitProperty = DependencyProperty.Register("QuantityMinLimit", typeof(decimal), typeof(FractionalQuantityControl));

        public FractionalQuantityControl()
        {
            Spin += QuantityControls_Spin;
            EditValueChanged += QuantityControls_EditValueChanged;
        }
        private void QuantityControls_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // OrderData can only be at the limit here if it was written without the CLR setter or
            // the limit was lowered afterwards. The cast expects the old EditValue to be a
            // decimal.
            if (e.OldValue != null && OrderData >= QuantityMaxLimit)
            {
                OrderData = (decimal)e.OldValue;
            }
        }

        private void QuantityControls_Spin(object sender, SpinEventArgs e)
        {
            e.Handled = true;
            if (e.IsSpinUp)
                SpinUp();
            else
                SpinDown();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public decimal OrderData
        {
            get { return (decimal)GetValue(OrderQuantityProperty); }
            set
            {
                // A value at or above QuantityMaxLimit is dropped without error and raises no
                // PropertyChanged.
                if (value < QuantityMaxLimit)
                {
                    SetValue(OrderQuantityProperty, value);
                    OnPropertyChanged("OrderData");
                }
            }
        }
        public decimal QuantityMaxLimit
        {
            get { return (decimal)GetValue(QuantityMaxLimitProperty); }
            set
            {
                SetValue(QuantityMaxLimitProperty, value);
                OnPropertyChanged("QuantityMaxLimit");
            }
        }
        public decimal QuantityMinLimit
        {
            get { return (decimal)GetValue(QuantityMinLimitProperty); }
            set
            {
                SetValue(QuantityMinLimitProperty, value);
                OnPropertyChanged("QuantityMinLimit");
            }
        }

        public void SpinUp()
        {
            // The setter drops a step that reaches the limit: with a limit of 100, 95 plus an
            // increment of 10 leaves OrderData at 95.
            OrderData += Convert.ToDecimal(Increment);
        }

        public void SpinDown()
        {
            // Clamps at zero: 3 minus an increment of 5 gives 0, and a value already at or below
            // zero is reset to 0.
            if ((OrderData - Convert.ToDecimal(Increment) <= Decimal.Zero) || OrderData <= Decimal.Zero)
            {
                OrderData = Decimal.Zero;
            }
            else
            {
                OrderData -= Convert.ToDecimal(Increment);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                case Key.Subtract:
                case Key.OemMinus:
                    e.Handled = true;

                    break;
                case Key.M:
                    // Each multiplier applies only when the product stays within the limit: 2.5
                    // with K becomes 2500 under a limit of 10000, while 20 with K is left alone.
                    if (OrderData * 1000000 <= QuantityMaxLimit)
                        OrderData *= 1000000;
                    break;
                case Key.K:
                    if (OrderData * 1000 <= QuantityMaxLimit)
                        OrderData *= 1000;
                    break;
                case Key.H:
                    if (OrderData * 100 <= QuantityMaxLimit)
                        OrderData *= 100;
                    break;
                case Key.T:
                    if (OrderData * 10 <= QuantityMaxLimit)
                        OrderData *= 10;
                    break;

                default:
                    e.Handled = false;
                    break;

            }
            base.OnPreviewKeyDown(e);
        }
    }
}
