/*
 * Bindable model of one tab, holding its view name, title, icon, view model, unique identifier,
 * and closable and detachable flags. Each setter goes through DevExpress BindableBase.SetProperty,
 * which stores the value and raises PropertyChanged only when the value actually changes. The
 * constructor writes the fields directly, so building an item raises no notifications.
 * PersistedTab carries the same values in serializable form, but with IconPath as a string.
 */
using System;
using DevExpress.Mvvm;

namespace Shared.WPF.Data
{
    public class CustomTabItem : BindableBase
    {
        private string _viewName;
        private string _uniqueIdentifier;
        private string _title;
        private object _viewModel;
        private Uri _iconPath;
        /// <summary>
        /// The two flags are not constructor arguments, so a new tab starts closable and detachable
        /// until a setter changes them.
        /// </summary>
        private bool _isClosable = true;
        private bool _isDetachable = true;
        public CustomTabItem(string viewName, string title, Uri iconPath, object viewModel, string uniqueIdentifier)
        {
            _viewName = viewName;
            _title = title;
            _viewModel = viewModel;
            _iconPath = iconPath;
            _uniqueIdentifier = uniqueIdentifier;
        }
        public string ViewName
        {
            get
            {
                return _viewName;
            }
            set 
            {
                // The property names are passed as literal strings, so renaming a property means
                // updating its string too, or bindings stop seeing changes.
                SetProperty(ref _viewName, value, "ViewName");
            }
        }
        public string UniqueIdentifier
        {
            get
            {
                return _uniqueIdentifier;
            }
            set
            {
                SetProperty(ref _uniqueIdentifier, value, "UniqueIdentifier");
            }
        }
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value, "Title");
            }
        }
        public object ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                SetProperty(ref _viewModel, value, "ViewModel");
            }
        }
        public Uri IconPath
        {
            get
            {
                return _iconPath;
            }
            set
            {
                SetProperty(ref _iconPath, value, "IconPath");
            }
        }
        public bool IsClosable
        {
            get
            {
                return _isClosable;
            }
            set
            {
                SetProperty(ref _isClosable, value, "IsClosable");
            }
        }
        public bool IsDetachable
        {
            get
            {
                return _isDetachable;
            }
            set
            {
                SetProperty(ref _isDetachable, value, "IsDetachable");
            }
        }
    }
}
