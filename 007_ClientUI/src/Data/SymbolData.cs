/*
 * A bindable row pairing a symbol string with a selection flag. Each setter raises PropertyChanged
 * with the property's name, even when the value has not changed. New instances start selected,
 * with an empty symbol.
 */
using System.ComponentModel;

namespace Client.UI.Data
{
    public class SymbolData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        private bool _Select = true;
        public bool Select
        {
            get => _Select;
            set
            {
                _Select = value;
                OnPropertyChanged("Select");
            }
        }
        private string _Symbol = "";
        public string Symbol
        {
            get => _Symbol;
            set
            {
                _Symbol = value;
                OnPropertyChanged("Symbol");
            }
        }
    }
}
