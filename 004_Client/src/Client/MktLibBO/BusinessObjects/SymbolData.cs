/*
 * Bundles the identifiers and request payloads for one symbol as change-notifying properties for
 * data binding. Every setter stores its value through BindableBase.SetValue, which raises
 * PropertyChanged under the property's name. The class only carries data and performs no work on
 * its values.
 */
using System.Dynamic;
using Client.LibBO.Transactional;
using DevExpress.Mvvm;

namespace Client.MktLibBO.BusinessObjects {
    public class SymbolData : BindableBase {
        private string _TopicQuery;
        public string TopicQuery
        {
            get { return _TopicQuery; }
            set
            {
                // String != compares contents, so assigning an equal string held in a different
                // instance does nothing.
                if (_TopicQuery != value)
                {
                    SetValue(ref _TopicQuery, value, nameof(TopicQuery));
                }
            }
        }

        private string _RequestType;
        public string RequestType
        {
            get { return _RequestType; }
            set
            {
                if (_RequestType != value)
                {
                    SetValue(ref _RequestType, value, nameof(RequestType));
                }
            }
        }

        private string _Symbol;
        public string Symbol {
            get { return _Symbol; }
            set {
                if (_Symbol != value) {
                    SetValue(ref _Symbol, value, nameof(Symbol));
                }
            }
        }

        private string _Account;
        public string Account {
            get { return _Account; }
            set {
                if (_Account != value) {
                    SetValue(ref _Account, value, nameof(Account));
                }
            }
        }

        private string _QueryKey;
        public string QueryKey {
            get { return _QueryKey; }
            set {
                if (_QueryKey != value) {
                    SetValue(ref _QueryKey, value, nameof(QueryKey));
                }
            }
        }

        private int _DataSource;
        public int DataSource {
            get { return _DataSource; }
            set {
                if (_DataSource != value) {
                    SetValue(ref _DataSource, value, nameof(DataSource));
                }
            }
        }

        private string _Description;
        public string Description {
            get { return _Description; }
            set {
                if (_Description != value) {
                    SetValue(ref _Description, value, nameof(Description));
                }
            }
        }

        private string _CompanyName;
        public string CompanyName {
            get { return _CompanyName; }
            set {
                if (_CompanyName != value) {
                    SetValue(ref _CompanyName, value, nameof(CompanyName));
                }
            }
        }

        private ExpandoObject _Query;
        public ExpandoObject Query {
            get { return _Query; }
            set {
                // ExpandoObject does not overload !=, so this compares references. Changing
                // members of the object already held and assigning it back raises no notification;
                // only a different instance does.
                if (_Query != value) {
                    SetValue(ref _Query, value, nameof(Query));
                }
            }
        }

        private ExpandoObject _UnsubQuery;
        public ExpandoObject UnsubQuery {
            get { return _UnsubQuery; }
            set {
                if (_UnsubQuery != value) {
                    SetValue(ref _UnsubQuery, value, nameof(UnsubQuery));
                }
            }
        }

        private QueryRequest _QueryDTO;
        public QueryRequest QueryDTO {
            get { return _QueryDTO; }
            set {
                // There is no inequality test here, so BindableBase.SetValue alone decides whether
                // the value changed and whether to notify.
                SetValue(ref _QueryDTO, value, nameof(QueryDTO));
            }
        }


        private QueryRequest _UnsubQueryDTO;
        public QueryRequest UnsubQueryDTO {
            get { return _UnsubQueryDTO; }
            set {
                // As with QueryDTO, every assignment goes straight to BindableBase.SetValue.
                SetValue(ref _UnsubQueryDTO, value, nameof(UnsubQueryDTO));
            }
        }
    }
}
