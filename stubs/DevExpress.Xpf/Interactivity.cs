// Compile-only stand-in for an unserved library (DevExpress WPF), written from its callers: behaviours and services.
using Expression = System.Linq.Expressions.Expression;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI.Interactivity
{
    public abstract class Behavior : Freezable
    {
        public DependencyObject AssociatedObject { get; }

        protected virtual void OnAttached() { }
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
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}

namespace DevExpress.Mvvm.UI
{
    public abstract class ServiceBase : Behavior<FrameworkElement> { }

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

    public class EventToCommand : Behavior<FrameworkElement>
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
    }

    // Hands the bound values to the view model that is the element's DataContext.
    public static class ViewModelExtensions
    {
        public static readonly DependencyProperty ParameterProperty = DependencyProperty.RegisterAttached(
            "Parameter", typeof(object), typeof(ViewModelExtensions), new PropertyMetadata(null, (d, e) =>
            {
                if ((d as FrameworkElement)?.DataContext is ISupportParameter viewModel)
                    viewModel.Parameter = e.NewValue;
            }));

        public static readonly DependencyProperty ParentViewModelProperty = DependencyProperty.RegisterAttached(
            "ParentViewModel", typeof(object), typeof(ViewModelExtensions), new PropertyMetadata(null, (d, e) =>
            {
                if ((d as FrameworkElement)?.DataContext is ISupportParentViewModel viewModel)
                    viewModel.ParentViewModel = e.NewValue;
            }));

        public static object GetParameter(DependencyObject obj) => obj.GetValue(ParameterProperty);
        public static void SetParameter(DependencyObject obj, object value) => obj.SetValue(ParameterProperty, value);
        public static object GetParentViewModel(DependencyObject obj) => obj.GetValue(ParentViewModelProperty);
        public static void SetParentViewModel(DependencyObject obj, object value) => obj.SetValue(ParentViewModelProperty, value);
    }

    // Creates the view model of the given type through ViewModelSource.Create.
    public class ViewModelSourceExtension : MarkupExtension
    {
        public ViewModelSourceExtension() { }
        public ViewModelSourceExtension(Type type) => Type = type;

        public Type Type { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var constructor = Expression.Lambda(typeof(Func<>).MakeGenericType(Type), Expression.New(Type));
            return typeof(ViewModelSource).GetMethod(nameof(ViewModelSource.Create)).MakeGenericMethod(Type).Invoke(null, new object[] { constructor });
        }
    }
}
