// Stand-in for Prism: the event aggregator with one event per type, published in subscription order.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events;

public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

/// <summary>
/// The token in this stub is empty and nothing takes it back, so a subscription cannot be removed;
/// in Prism the token identifies the subscription and disposing it unsubscribes.
/// </summary>
public class SubscriptionToken { }

public interface IEventAggregator
{
    TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
}

internal sealed class EventAggregator : IEventAggregator
{
    readonly Dictionary<Type, EventBase> _events = new();
    // Built on the UI thread, so UIThread subscribers are posted to its context.
    readonly SynchronizationContext _context = SynchronizationContext.Current;

    public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
    {
        lock (_events)
        {
            if (!_events.TryGetValue(typeof(TEventType), out var e))
                _events[typeof(TEventType)] = e = new TEventType { SynchronizationContext = _context };
            return (TEventType)e;
        }
    }
}

public abstract class EventBase
{
    sealed class Subscription
    {
        public Func<Delegate> Action, Filter;
        public ThreadOption Thread;
    }

    readonly List<Subscription> _subscriptions = new();

    public SynchronizationContext SynchronizationContext { get; set; }

    // Subscribers are held weakly unless asked otherwise; a collected subscriber is dropped.
    static Func<Delegate> Hold(Delegate d, bool keepAlive) =>
        d == null || keepAlive || d.Target == null ? Strong(d) : Weak(new WeakReference(d.Target), d.Method, d.GetType());

    static Func<Delegate> Strong(Delegate d) => () => d;

    static Func<Delegate> Weak(WeakReference target, MethodInfo method, Type type) =>
        () => target.Target is object o ? Delegate.CreateDelegate(type, o, method) : null;

    internal SubscriptionToken Add(Delegate action, ThreadOption threadOption, bool keepAlive, Delegate filter)
    {
        var s = new Subscription { Action = Hold(action, keepAlive), Filter = Hold(filter, keepAlive), Thread = threadOption };
        lock (_subscriptions) _subscriptions.Add(s);
        return new SubscriptionToken();
    }

    internal void Fire(Action<Delegate> invoke, Func<Delegate, bool> pass)
    {
        Subscription[] subscriptions;
        lock (_subscriptions)
        {
            _subscriptions.RemoveAll(s => s.Action() == null);
            subscriptions = _subscriptions.ToArray();
        }
        foreach (var s in subscriptions)
        {
            var action = s.Action();
            var filter = s.Filter();
            if (action == null || (filter != null && !pass(filter)))
                continue;
            // A UIThread subscriber with no context is run at once on the publisher's thread in
            // this stub; Prism instead throws InvalidOperationException when such a subscription
            // is made without a UI context.
            if (s.Thread == ThreadOption.UIThread && SynchronizationContext != null)
                SynchronizationContext.Post(_ => invoke(action), null);
            else if (s.Thread == ThreadOption.BackgroundThread)
                Task.Run(() => invoke(action));
            else
                invoke(action);
        }
    }
}

public class PubSubEvent : EventBase
{
    public SubscriptionToken Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
        => Add(action, threadOption, keepSubscriberReferenceAlive, null);

    public virtual void Publish() => Fire(a => ((Action)a)(), null);
}

public class PubSubEvent<TPayload> : EventBase
{
    public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread,
        bool keepSubscriberReferenceAlive = false, Predicate<TPayload> filter = null)
        => Add(action, threadOption, keepSubscriberReferenceAlive, filter);

    public virtual void Publish(TPayload payload) => Fire(a => ((Action<TPayload>)a)(payload), f => ((Predicate<TPayload>)f)(payload));
}
