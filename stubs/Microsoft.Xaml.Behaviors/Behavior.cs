// Stand-in for an unserved library (Microsoft.Xaml.Behaviors.Wpf), written from its callers: behaviours attached to an object.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior : DependencyObject
    {
        protected DependencyObject AssociatedObjectCore { get; private set; }

        /// <summary>
        /// Unlike the library, accepts any object, and a second attach, without throwing.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObjectCore = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObjectCore = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject => (T)AssociatedObjectCore;
    }
}
