// Compile-only stand-in for an unserved library (DevExpress WPF), written from its callers: behaviours and services.
using System.Windows;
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
}
