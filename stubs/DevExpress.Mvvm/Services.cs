// Stand-in for an unserved library, written from its callers: view-model contracts, service lookup and message-box services.
namespace DevExpress.Mvvm
{
    public interface ISupportParentViewModel
    {
        object ParentViewModel { get; set; }
    }

    public interface ISupportParameter
    {
        object Parameter { get; set; }
    }

    public interface ISupportServices
    {
        IServiceContainer ServiceContainer { get; }
    }

    public enum ServiceSearchMode { PreferLocal, PreferParents }

    /// <summary>
    /// Services are registered by the view side (the behaviours attached to a view register
    /// themselves with the container of the view's view model).
    /// </summary>
    public interface IServiceContainer
    {
        void RegisterService(object service);
        void UnregisterService(object service);
        T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class;
    }

    /// <summary>
    /// Finds a service among its own registrations (the latest first) and, through the owner's
    /// ParentViewModel, in the parents' containers; the search mode says which side is asked first.
    /// </summary>
    public class ServiceContainer : IServiceContainer
    {
        private readonly object _owner;
        private readonly List<object> _services = new List<object>();

        public ServiceContainer(object owner)
        {
            _owner = owner;
        }

        public void RegisterService(object service)
        {
            lock (_services)
            {
                _services.Remove(service);
                _services.Add(service);
            }
        }

        public void UnregisterService(object service)
        {
            lock (_services)
                _services.Remove(service);
        }

        public T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class
        {
            T local;
            lock (_services)
                local = _services.OfType<T>().LastOrDefault();
            if (local != null && searchMode == ServiceSearchMode.PreferLocal)
                return local;
            var parent = (_owner as ISupportParentViewModel)?.ParentViewModel as ISupportServices;
            T fromParent = parent == null || ReferenceEquals(parent, _owner) ? null : parent.ServiceContainer.GetService<T>(searchMode);
            return fromParent ?? local;
        }
    }

    public static class POCOViewModelExtensions
    {
        /// <summary>
        /// The service from the view model's container, or null when there is none (or the object
        /// keeps no container).
        /// </summary>
        public static T GetService<T>(this object viewModel) where T : class
        {
            return (viewModel as ISupportServices)?.ServiceContainer.GetService<T>();
        }
    }

    // The values are those of the System.Windows message-box enums, so a view-side converter can cast.
    public enum MessageButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }

    public enum MessageIcon { None = 0, Error = 16, Question = 32, Warning = 48, Information = 64 }

    public enum MessageResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public interface IMessageBoxService
    {
        MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult);
    }

    public static class MessageBoxServiceExtensions
    {
        public static MessageResult ShowMessage(this IMessageBoxService service, string messageBoxText)
        {
            return service.ShowMessage(messageBoxText, string.Empty, MessageButton.OK, MessageIcon.None);
        }

        /// <summary>
        /// The first button of the set (OK or Yes) is the default answer.
        /// </summary>
        public static MessageResult ShowMessage(this IMessageBoxService service, string messageBoxText, string caption, MessageButton button, MessageIcon icon)
        {
            var defaultResult = button == MessageButton.OK || button == MessageButton.OKCancel ? MessageResult.OK : MessageResult.Yes;
            return service.Show(messageBoxText, caption, button, icon, defaultResult);
        }
    }

    public interface IDispatcherService
    {
        void BeginInvoke(Action action);
        void Invoke(Action action);
    }

    public interface ICurrentWindowService
    {
        void Close();
    }

    public interface INotificationService
    {
    }

    public interface ISaveFileDialogService
    {
        string DefaultExt { get; set; }
        string Filter { get; set; }
        bool ShowDialog();
        string GetFullFileName();
    }
}
