// Stand-in for the maker's MVVM library (TS.MvvmLight), which no registry serves: a messenger
// that hands a message of type T, with or without a token, to the actions registered for it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TS.MvvmLight.Messaging
{
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action, bool keepTargetAlive = false);
        void Register<TMessage>(object recipient, object token, Action<TMessage> action, bool keepTargetAlive = false);
        void Send<TMessage>(TMessage message);
        void Send<TMessage>(TMessage message, object token);
        void Unregister(object recipient);
    }

    public class Messenger : IMessenger
    {
        private sealed class Registration
        {
            public WeakReference Recipient;
            public object StrongRecipient;
            public object Token;
            public Delegate Action;
        }

        private static readonly object _creationLock = new object();
        private static IMessenger _default;
        private readonly object _lock = new object();
        private readonly Dictionary<Type, List<Registration>> _registrations = new Dictionary<Type, List<Registration>>();

        public static IMessenger Default
        {
            get
            {
                lock (_creationLock)
                {
                    return _default ?? (_default = new Messenger());
                }
            }
        }

        public void Register<TMessage>(object recipient, Action<TMessage> action, bool keepTargetAlive = false)
        {
            Register(recipient, null, action, keepTargetAlive);
        }

        /// <summary>
        /// Without keepTargetAlive the recipient is held weakly and its registrations end when it
        /// is collected.
        /// </summary>
        public void Register<TMessage>(object recipient, object token, Action<TMessage> action, bool keepTargetAlive = false)
        {
            lock (_lock)
            {
                if (!_registrations.TryGetValue(typeof(TMessage), out var list))
                {
                    _registrations[typeof(TMessage)] = list = new List<Registration>();
                }
                list.Add(new Registration
                {
                    Recipient = new WeakReference(recipient),
                    StrongRecipient = keepTargetAlive ? recipient : null,
                    Token = token,
                    Action = action
                });
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            Send(message, null);
        }

        /// <summary>
        /// Reaches the registrations for exactly TMessage whose token equals this one (none for
        /// none).
        /// </summary>
        public void Send<TMessage>(TMessage message, object token)
        {
            List<Action<TMessage>> actions;
            lock (_lock)
            {
                if (!_registrations.TryGetValue(typeof(TMessage), out var list))
                {
                    return;
                }
                list.RemoveAll(r => !r.Recipient.IsAlive);
                actions = list.Where(r => Equals(r.Token, token)).Select(r => (Action<TMessage>)r.Action).ToList();
            }
            foreach (var action in actions)
            {
                action(message);
            }
        }

        public void Unregister(object recipient)
        {
            lock (_lock)
            {
                foreach (var list in _registrations.Values)
                {
                    list.RemoveAll(r => !r.Recipient.IsAlive || ReferenceEquals(r.Recipient.Target, recipient));
                }
            }
        }
    }
}
