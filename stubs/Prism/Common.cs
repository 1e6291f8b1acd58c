// Stand-in for Prism: parameters, view/view-model helpers and IDestructible.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Prism.Mvvm;

namespace Prism.Common
{
    // A list of key/value pairs: a key may be added twice, and the first match wins.
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        readonly List<KeyValuePair<string, object>> _entries = new();

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default;

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var e in _entries.Where(e => e.Key == key))
            {
                value = (T)e.Value;
                return true;
            }
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class MvvmHelpers
    {
        public static void ViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            foreach (var t in ViewAndViewModel<T>(view))
                action(t);
        }

        internal static IEnumerable<T> ViewAndViewModel<T>(object view) where T : class
        {
            if (view is T v)
                yield return v;
            if ((view as FrameworkElement)?.DataContext is T vm && !ReferenceEquals(vm, view))
                yield return vm;
        }

        // A view made by the container gets its view model unless its XAML set AutoWireViewModel or a DataContext.
        internal static void AutowireViewModel(object view)
        {
            if (view is FrameworkElement fe && fe.DataContext == null && ViewModelLocator.GetAutoWireViewModel(fe) == null)
                ViewModelLocationProvider.AutoWireViewModelChanged(fe, (_, vm) => fe.DataContext = vm);
        }
    }
}

namespace Prism.Navigation
{
    public interface IDestructible
    {
        void Destroy();
    }
}
