/*
 * Lets all handlers of one interval share a single dispatcher timer, which starts running as soon
 * as it is created. Each interval's handlers are combined into one multicast delegate, and the
 * timer looks that delegate up on every tick. The timer is made with the interval's first handler
 * and is stopped and dropped when its last handler is removed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using at2.DotNet;

namespace at2.DotNet.Windows
{
    /// <summary>
    /// Calls handlers on the UI thread, one timer per interval; a handler is removed with the interval it was added with.
    /// </summary>
    public class TickProvider : SingletonBase<TickProvider>, IDisposable
    {
        public const int INTERVAL_16_MS = 16;
        public const int INTERVAL_40_MS = 40;
        public const int INTERVAL_100_MS = 100;

        readonly Dictionary<int, DispatcherTimer> _Timers = new Dictionary<int, DispatcherTimer>();
        readonly Dictionary<int, EventHandler> _Handlers = new Dictionary<int, EventHandler>();

        public void Add(EventHandler pHandler, int pIntervalMs)
        {
            _Handlers.TryGetValue(pIntervalMs, out EventHandler lHandlers);
            // With no entry yet, lHandlers is null, and null plus a handler is that handler alone;
            // a handler added twice runs twice per tick.
            _Handlers[pIntervalMs] = lHandlers + pHandler;
            // The tick reads the dictionary afresh, so handlers added later run on the existing
            // timer.
            if (!_Timers.ContainsKey(pIntervalMs))
                _Timers[pIntervalMs] = new DispatcherTimer(TimeSpan.FromMilliseconds(pIntervalMs), DispatcherPriority.Normal,
                    (s, e) => { if (_Handlers.TryGetValue(pIntervalMs, out EventHandler l)) l?.Invoke(this, e); },
                    Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher);
        }

        public void Remove(EventHandler pHandler, int pIntervalMs)
        {
            if (!_Handlers.TryGetValue(pIntervalMs, out EventHandler lHandlers))
                return;
            // Subtraction takes off only the most recently added copy of the handler; the timer
            // goes once the combined delegate is null.
            _Handlers[pIntervalMs] = lHandlers - pHandler;
            if (_Handlers[pIntervalMs] != null)
                return;
            _Handlers.Remove(pIntervalMs);
            _Timers[pIntervalMs].Stop();
            _Timers.Remove(pIntervalMs);
        }

        public void Dispose()
        {
            foreach (DispatcherTimer lTimer in _Timers.Values)
                lTimer.Stop();
            _Timers.Clear();
            _Handlers.Clear();
        }
    }
}
