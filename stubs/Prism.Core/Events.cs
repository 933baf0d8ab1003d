// Stand-in for Prism's event aggregator (Prism.Events): the Prism package is not served here, so this
// holds only the members the project calls. Subscribers are kept by strong reference.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Prism.Events
{
    public enum ThreadOption { PublisherThread, BackgroundThread }

    public sealed class SubscriptionToken : IDisposable
    {
        private Action _unsubscribe;

        internal SubscriptionToken(Action unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            _unsubscribe?.Invoke();
            _unsubscribe = null;
        }
    }

    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<Action<TPayload>, ThreadOption>> _subscriptions = new List<KeyValuePair<Action<TPayload>, ThreadOption>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            var subscription = new KeyValuePair<Action<TPayload>, ThreadOption>(action, threadOption);
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
            return new SubscriptionToken(() => { lock (_subscriptions) _subscriptions.Remove(subscription); });
        }

        public void Publish(TPayload payload)
        {
            List<KeyValuePair<Action<TPayload>, ThreadOption>> subscriptions;
            lock (_subscriptions)
            {
                subscriptions = _subscriptions.ToList();
            }
            foreach (var subscription in subscriptions)
            {
                var action = subscription.Key;
                if (subscription.Value == ThreadOption.BackgroundThread)
                    Task.Run(() => action(payload));
                else
                    action(payload);
            }
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    _events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }
}
