// Stand-in for an unserved library, written from its callers: message passing between recipients, with tokens.
using System.Runtime.CompilerServices;

namespace DevExpress.Mvvm
{
    public enum ActionReferenceType { WeakReference }

    public interface IMessenger
    {
        void Register<TMessage>(object recipient, object token, Action<TMessage> action);
        void Send<TMessage>(TMessage message, object token);
        void Unregister(object recipient);
    }

    /// <summary>
    /// A message reaches the actions registered for its exact type whose token equals the one it
    /// is sent with (null for none). Recipients are held weakly: an action is kept only as long as
    /// its recipient lives, even when the action itself refers to the recipient.
    /// </summary>
    public class Messenger : IMessenger
    {
        private static IMessenger _default;

        private readonly ConditionalWeakTable<object, List<(Type Type, object Token, Delegate Action)>> _actions =
            new ConditionalWeakTable<object, List<(Type Type, object Token, Delegate Action)>>();

        public Messenger(bool isMultiThreadSafe, ActionReferenceType actionReferenceType)
        {
        }

        public static IMessenger Default
        {
            get => _default ??= new Messenger(true, ActionReferenceType.WeakReference);
            set => _default = value;
        }

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            lock (_actions)
                _actions.GetOrCreateValue(recipient).Add((typeof(TMessage), token, action));
        }

        public void Send<TMessage>(TMessage message, object token)
        {
            var actions = new List<Action<TMessage>>();
            lock (_actions)
            {
                foreach (var recipient in _actions)
                    foreach (var registered in recipient.Value)
                        if (registered.Type == typeof(TMessage) && Equals(registered.Token, token))
                            actions.Add((Action<TMessage>)registered.Action);
            }
            foreach (var action in actions)
                action(message);
        }

        public void Unregister(object recipient)
        {
            lock (_actions)
                _actions.Remove(recipient);
        }
    }

    public static class MessengerExtensions
    {
        public static void Register<TMessage>(this IMessenger messenger, object recipient, Action<TMessage> action)
        {
            messenger.Register(recipient, null, action);
        }

        public static void Register<TMessage>(this IMessenger messenger, object recipient, object token, Action<TMessage> action)
        {
            messenger.Register(recipient, token, action);
        }

        public static void Send<TMessage>(this IMessenger messenger, TMessage message)
        {
            messenger.Send(message, null);
        }
    }
}
