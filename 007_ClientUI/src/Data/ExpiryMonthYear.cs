/*
 * Bindable pair of strings, a header label and a month-year value; each setter raises
 * PropertyChanged through SetValue only when the text changes.
 */
using DevExpress.Mvvm;

namespace Client.UI.Data
{
    public class ExpiryMonthYear : BindableBase
    {
        private string _HeaderText;
        public string HeaderText
        {
            get { return _HeaderText; }
            set { SetValue(ref _HeaderText, value); }
        }

        private string _MonthYear;
        public string MonthYear
        {
            get { return _MonthYear; }
            set { SetValue(ref _MonthYear, value); }
        }
    }
}
