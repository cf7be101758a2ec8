// Stand-in for an unserved library (DevExpress WPF), written from its callers: behaviours attach, services register with their view model, the save dialog service shows the Windows save dialog, EventToCommand runs its command; the XAML view-model source and parent view model work.
using Expression = System.Linq.Expressions.Expression;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI.Interactivity
{
    public abstract class Behavior : Freezable
    {
        public DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject obj)
        {
            AssociatedObject = obj;
            OnAttached();
        }

        protected virtual void OnAttached() { }
        /// <summary>
        /// OnDetaching is never called in this stub: removing a behaviour from the collection does
        /// not detach it, unlike DevExpress, which calls OnDetaching on removal.
        /// </summary>
        protected virtual void OnDetaching() { }
        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        public new T AssociatedObject => (T)base.AssociatedObject;
    }

    public class BehaviorCollection : FreezableCollection<Behavior> { }

    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "Behaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                // Each behaviour added from XAML is attached to the element that holds the collection.
                ((System.Collections.Specialized.INotifyCollectionChanged)behaviors).CollectionChanged += (_, e) =>
                    e.NewItems?.OfType<Behavior>().ToList().ForEach(behavior => behavior.Attach(obj));
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}

namespace DevExpress.Mvvm.UI
{
    // A service registers itself with the view model of the element it is attached to.
    public abstract class ServiceBase : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            Register(AssociatedObject.DataContext);
            AssociatedObject.DataContextChanged += (_, e) => Register(e.NewValue);
        }

        /// <summary>
        /// Registration only adds the service; a service is not removed from the previous view
        /// model when DataContext changes.
        /// </summary>
        private void Register(object dataContext) => (dataContext as ISupportServices)?.ServiceContainer.RegisterService(this);
    }

    /// <summary>
    /// Nothing calls Invoke and no key handling is wired up, so this behaviour does nothing in this
    /// stub, unlike DevExpress, where KeyToCommand runs its Command on the matching key gesture.
    /// </summary>
    public class KeyToCommand : Behavior<FrameworkElement>
    {
        protected virtual void Invoke(object sender, object eventArgs) { }
    }

    public class CurrentWindowService : ServiceBase, ICurrentWindowService
    {
        public Window ActualWindow => AssociatedObject as Window ?? (AssociatedObject == null ? null : Window.GetWindow(AssociatedObject));
        public void Close() => ActualWindow?.Close();
    }

    public class DispatcherService : ServiceBase, IDispatcherService
    {
        public void BeginInvoke(Action action) => Dispatcher.BeginInvoke(action);
        public void Invoke(Action action) => Dispatcher.Invoke(action);
    }

    public class NotificationService : ServiceBase, INotificationService { }

    // The Windows save dialog, with the extension and filter the caller set.
    public class SaveFileDialogService : ServiceBase, ISaveFileDialogService
    {
        private string fileName;

        public string DefaultExt { get; set; }
        public string Filter { get; set; }

        public bool ShowDialog()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { DefaultExt = DefaultExt, Filter = Filter };
            var result = dialog.ShowDialog() == true;
            fileName = dialog.FileName;
            return result;
        }

        public string GetFullFileName() => fileName;
    }

    public class EventToCommand : Behavior<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(EventToCommand));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(EventToCommand));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public string EventName { get; set; }
        public bool PassEventArgsToCommand { get; set; }

        // Runs Command when the element raises EventName, with the event args or CommandParameter.
        protected override void OnAttached()
        {
            var eventInfo = AssociatedObject.GetType().GetEvent(EventName ?? "Loaded");
            var handler = GetType().GetMethod(nameof(OnEvent), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            eventInfo?.AddEventHandler(AssociatedObject, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            var parameter = PassEventArgsToCommand ? e : CommandParameter;
            if (Command?.CanExecute(parameter) == true) Command.Execute(parameter);
        }
    }

    /// <summary>{dxmvvm:ViewModelSource Type={x:Type T}} builds T the way ViewModelSource.Create does, protected constructors included.</summary>
    public class ViewModelSourceExtension : MarkupExtension
    {
        public ViewModelSourceExtension() { }
        public ViewModelSourceExtension(Type type) => Type = type;

        public Type Type { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) =>
            typeof(DevExpress.Mvvm.POCO.ViewModelSource).GetMethod(nameof(DevExpress.Mvvm.POCO.ViewModelSource.Create))
                .MakeGenericMethod(Type).Invoke(null, new object[] { Expression.Lambda(Expression.New(Type.GetConstructor(
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, Type.EmptyTypes))) });
    }

    public static class ViewModelExtensions
    {
        public static readonly DependencyProperty ParentViewModelProperty = DependencyProperty.RegisterAttached(
            "ParentViewModel", typeof(object), typeof(ViewModelExtensions), new PropertyMetadata((d, e) =>
            {
                if ((d as FrameworkElement)?.DataContext is ISupportParentViewModel viewModel) viewModel.ParentViewModel = e.NewValue;
            }));

        public static readonly DependencyProperty ParameterProperty = DependencyProperty.RegisterAttached(
            "Parameter", typeof(object), typeof(ViewModelExtensions), new PropertyMetadata((d, e) =>
            {
                if ((d as FrameworkElement)?.DataContext is ISupportParameter viewModel) viewModel.Parameter = e.NewValue;
            }));

        public static object GetParentViewModel(DependencyObject obj) => obj.GetValue(ParentViewModelProperty);
        public static void SetParentViewModel(DependencyObject obj, object value) => obj.SetValue(ParentViewModelProperty, value);
        public static object GetParameter(DependencyObject obj) => obj.GetValue(ParameterProperty);
        public static void SetParameter(DependencyObject obj, object value) => obj.SetValue(ParameterProperty, value);
    }
}
