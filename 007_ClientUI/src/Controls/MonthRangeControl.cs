/*
 * Turns a combo box into an integer picker with spin buttons and a single "All" item that stands
 * for no value. Every EditValue change, whether text with thousands commas, a decimal or an int,
 * is copied into RangeValue, and a value above RangeLimit is replaced by the previous one. The
 * spin buttons and the Up and Down keys start from the number in DisplayText and step it by the
 * control's own Increment. They write the result back to EditValue so the same limit check runs.
 * Choosing "All" or pressing A clears the editor.
 */
using System.Windows;
using System.ComponentModel;
using DevExpress.Xpf.Editors;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Linq;

namespace Client.UI.Controls
{
    public class MonthRangeControl : ComboBoxEdit, INotifyPropertyChanged
    {
        public static readonly DependencyProperty RangeValueProperty = DependencyProperty.Register("RangeValue", typeof(int), typeof(MonthRangeControl));
        public static readonly DependencyProperty RangeLimitProperty = DependencyProperty.Register("RangeLimit", typeof(int), typeof(MonthRangeControl));
        public static readonly DependencyProperty RangeIncrementProperty = DependencyProperty.Register("Increment", typeof(int), typeof(MonthRangeControl));
        private ObservableCollection<string> CustomRangeItems { get; set; }
        /// <summary>
        /// Ensures that ItemsSource is bound and SelectedIndexChanged subscribed only once.
        /// </summary>
        private bool InitializedCustomItem = false;
        public MonthRangeControl()
        {
            // The added spin buttons call _SpinUp and _SpinDown directly.
            SpinButtonInfo SpinButtons = new SpinButtonInfo();
            SpinButtons.SpinUpClick += new RoutedEventHandler(Spinbutton_SpinUpClick);
            SpinButtons.SpinDownClick += new RoutedEventHandler(Spinbutton_SpinDownClick);
            Buttons.Add(SpinButtons);
            EditValueChanged += MonthRangeControl_EditValueChanged;
            CustomRangeItems = new ObservableCollection<string>();
            AddCustomItems();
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

        public int RangeValue
        {
            get { return (int)GetValue(RangeValueProperty); }
            set
            {
                SetValue(RangeValueProperty, value);
                OnPropertyChanged("RangeValue");
            }

        }

        public int RangeLimit
        {
            get { return (int)GetValue(RangeLimitProperty); }
            set
            {
                SetValue(RangeLimitProperty, value);
                OnPropertyChanged("RangeLimit");
            }
        }

        public int Increment
        {
            get { return (int)GetValue(RangeIncrementProperty); }
            set
            {
                SetValue(RangeIncrementProperty, value);
                OnPropertyChanged("Increment");
            }
        }

        private void AddCustomItems()
        {
            if (!CustomRangeItems.Contains("All"))
            {
                CustomRangeItems.Add("All");
            }

            // Count is at least one after the step above, so this runs on the first call, and the
            // flag stops it on any later call.
            if (!InitializedCustomItem && CustomRangeItems.Count > 0)
            {
                this.ItemsSource = CustomRangeItems;
                InitializedCustomItem = true;
                this.SelectedIndexChanged += MonthRangeControl_SelectedIndexChanged;
            }
        }
        private void MonthRangeControl_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            if (SelectedItem is string item)
            {
                // Picking "All" clears both the selection and EditValue. The resulting null
                // EditValue passes through the EditValueChanged handler, which clears them again
                // and leaves RangeValue at its last number.
                if (item == "All")
                {
                    SelectedItem = "";
                    EditValue = null;
                }
            }
        }
        private void MonthRangeControl_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                SelectedItem = "";
                EditValue = null;
            }
            else if (e.NewValue is string newValue)
            {
                // Commas are removed first, so "1,200" gives 1200. Text that still fails to parse
                // leaves RangeValue unchanged.
                if (int.TryParse(newValue.Replace(",", ""), out int newRangeValue))
                {
                    RangeValue = newRangeValue;
                }
            }
            else if (e.NewValue is decimal newdValue)
            {
                // The cast truncates toward zero, so 12.9 becomes 12.
                RangeValue = (int)newdValue;
            }
            else if (e.NewValue is int newiValue)
            {
                RangeValue = newiValue;
            }

            // The limit is inclusive here, so a RangeValue equal to RangeLimit is kept. A restore
            // happens only when the old value is an int or parseable text. Writing EditValue
            // raises this handler again with the restored number.
            if (e.OldValue is int oldRangeValue)
            {
                if (RangeValue > RangeLimit)
                {
                    EditValue = RangeValue = oldRangeValue;
                }
            }
            else if (e.OldValue is string oldValue)
            {
                if (RangeValue > RangeLimit)
                {
                    if (int.TryParse(oldValue.Replace(",", ""), out int oldRangeValueString))
                    {
                        EditValue = RangeValue = oldRangeValueString;
                    }
                }
            }
        }

        public void _SpinUp()
        {
            // Starts from DisplayText, so a cleared or "All" state, which does not parse, makes
            // the step do nothing. Example: "12" shown, Increment 3 and RangeLimit 13 give 15, and
            // the EditValue handler then puts back 12 if the old EditValue was 12 or "12".
            if (int.TryParse(DisplayText.Replace(",", ""), out int rangeValue))
            {
                RangeValue = rangeValue;
                RangeValue += Increment;
                // EditValue is written only on a real change, so an Increment of zero raises no
                // EditValueChanged.
                if (RangeValue != rangeValue)
                    EditValue = RangeValue;
            }
        }

        public void _SpinDown()
        {
            if (int.TryParse(DisplayText.Replace(",", ""), out int rangeValue))
            {
                RangeValue = rangeValue;
                // Clamps at zero: "2" shown with an Increment of 3 gives 0.
                if ((RangeValue - Increment <= 0) || RangeValue <= 0)
                    RangeValue = 0;
                else
                    RangeValue -= Increment;
                if (RangeValue != rangeValue)
                    EditValue = RangeValue;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Blocks minus, space, Delete and decimal-point keys so only whole, non-negative
                // numbers can be typed.
                case Key.OemMinus:
                case Key.Space:
                case Key.Delete:
                case Key.Subtract:
                case Key.Decimal:
                case Key.OemPeriod:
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
                // A clears the value the same way as picking "All".
                case Key.A:
                    this.EditValue = null;
                    this.SelectedItem = "";
                    break;
                default:
                    e.Handled = false;
                    break;
            }
        }
    }
}
