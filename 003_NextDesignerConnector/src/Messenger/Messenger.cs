/*
 * Process-wide publish/subscribe hub. Register stores one action per recipient and context pair in
 * a static concurrent map. Send picks the entries whose context matches, keeps the actions that
 * fit the message type, and calls each one with the message. Unregister removes a pair's entry,
 * and Default hands out the single instance.
 */
using NextDesignerConnector.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerConnector.Messenger
{
    public class Messenger : IMessenger
    {
        #region Fields

        /// <summary>
        /// Used only to guard creation of the singleton in Default.
        /// </summary>
        static readonly object CreationLock = new object();
        /// <summary>
        /// Static, so registrations are shared process-wide. Values are stored as object, which
        /// lets actions for different message types share one map.
        /// </summary>
        static readonly ConcurrentDictionary<MessengerKey, object> Dictionary =
            new ConcurrentDictionary<MessengerKey, object>();

        #endregion

        #region Instance

        static Messenger _instance;

        public static Messenger Default
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops two racing threads from both creating one.
                if (_instance == null)
                {
                    lock (CreationLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new Messenger();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// Private, so Default is the only way to get an instance.
        /// </summary>
        private Messenger()
        {
        }

        public void Register<T>(object recipient, Action<T> action)
        {
            Register(recipient, action, null);
        }

        public void Register<T>(object recipient, Action<T> action, object context)
        {
            var key = new MessengerKey(recipient, context);
            // TryAdd keeps the existing action if the same recipient and context are already
            // registered, so registering again with another action does nothing until Unregister
            // is called.
            Dictionary.TryAdd(key, action);
        }


        public void Unregister(object recipient)
        {
            Unregister(recipient, null);
        }

        public void Unregister(object recipient, object context)
        {
            var key = new MessengerKey(recipient, context);
            object outObject;
            // Removes only the entry for this exact pair; nothing happens if it is absent.
            Dictionary.TryRemove(key, out outObject);
        }

        public void Send<T>(T message)
        {
            Send(message, null);
        }

        public void Send<T>(T message, object context)
        {
            IEnumerable<KeyValuePair<MessengerKey, object>> result;
            // A null context reaches only registrations made without a context. For example, with
            // one action registered under context "A" and one without, Send(m) calls only the
            // second.
            if (context == null)
            {
                result = Dictionary.Where(r => r.Key.Context == null);
            }
            else
            {
                result = Dictionary.Where(r => r.Key.Context != null && r.Key.Context.Equals(context));
            }

            var arr = result.Select(x => x.Value);

            // OfType drops actions whose delegate type does not fit Action<T>, so handlers
            // registered for other message types are skipped.
            var q = arr.OfType<Action<T>>();
            foreach (var action in q)
            {
                action(message);
            }
        }

        protected class MessengerKey
        {
            #region Accessors

            public object Recipient { get; private set; }
            public object Context { get; private set; }

            #endregion

            public MessengerKey(object recipient, object context)
            {
                this.Recipient = recipient;
                this.Context = context;
            }

            protected bool Equals(MessengerKey other)
            {
                return Equals(this.Recipient, other.Recipient) && Equals(this.Context, other.Context);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                // Exact type comparison, so a subclass key never equals a MessengerKey.
                if (obj.GetType() != this.GetType())
                {
                    return false;
                }
                return Equals((MessengerKey)obj);
            }


            public override int GetHashCode()
            {
                unchecked
                {
                    // Null parts hash to 0. The 397 multiplier keeps swapped recipient and context
                    // apart, and unchecked lets the product wrap on overflow.
                    return ((this.Recipient != null ? this.Recipient.GetHashCode() : 0) * 397) ^ (this.Context != null ? this.Context.GetHashCode() : 0);
                }
            }
        }
    }
}
