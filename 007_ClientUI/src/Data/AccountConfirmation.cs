/*
 * Bindable row model that pairs an account string with a selection flag; each setter goes through
 * SetValue, which raises PropertyChanged under the given name only when the value actually
 * changes.
 */
using DevExpress.Mvvm;

namespace Client.UI.Data
{
    public class AccountConfirmation : BindableBase
    {

        #region public properties

        private string _Account;

        public string Account
        {
            get { return _Account; }
            set { SetValue(ref _Account, value, "Account"); }
        }


        private bool _IsSelected;

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetValue(ref _IsSelected, value, "IsSelected"); }
        }


        #endregion

        #region Constructor

        public AccountConfirmation()
        {
        }

        #endregion
    }
}
