// Stand-in for an unserved library, written from its callers: view-model base with parameter, parent and services.
namespace DevExpress.Mvvm
{
    public abstract class ViewModelBase : BindableBase, ISupportParameter, ISupportParentViewModel, ISupportServices
    {
        private object _parentViewModel;
        private IServiceContainer _serviceContainer;

        public object Parameter
        {
            get => GetValue<object>();
            set => SetValue(value, () => OnParameterChanged(value));
        }

        object ISupportParentViewModel.ParentViewModel
        {
            get => _parentViewModel;
            // Unlike the DevExpress ViewModelBase, setting the parent here calls no
            // OnParentViewModelChanged hook.
            set => _parentViewModel = value;
        }

        IServiceContainer ISupportServices.ServiceContainer => _serviceContainer ??= new ServiceContainer(this);

        protected virtual void OnParameterChanged(object parameter)
        {
        }
    }
}
