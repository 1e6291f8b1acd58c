using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace at2.DotNet
{
    /// <summary>
    /// Helpers for property and collection change notifications. A PropertyName of "*" (or none) means all
    /// properties changed.
    /// </summary>
    public static class ChangedExtensions
    {
        public const string ALL = "*";

        /// <summary>
        /// Whether the change concerns the named property; a null argument concerns all.
        /// </summary>
        public static bool From(this PropertyChangedEventArgs e, string pName)
        {
            return e == null || string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == ALL || e.PropertyName == pName;
        }

        /// <summary>
        /// Calls the handler once as for a change of all properties, to sync initial state.
        /// </summary>
        public static void Init(PropertyChangedEventHandler pHandler, object pSender)
        {
            pHandler?.Invoke(pSender, new PropertyChangedEventArgs(ALL));
        }

        public static void Subscribe(this INotifyPropertyChanged pSource, PropertyChangedEventHandler pHandler, bool pInvokeNow)
        {
            pSource.PropertyChanged += pHandler;
            if (pInvokeNow)
                Init(pHandler, pSource);
        }

        public static void Unsubscribe(this INotifyPropertyChanged pSource, PropertyChangedEventHandler pHandler)
        {
            pSource.PropertyChanged -= pHandler;
        }

        /// <summary>
        /// Moves the handler from the old item to the new one; either may be null.
        /// </summary>
        public static void SubscribeItemPropertyChanged(this INotifyPropertyChanged pOld, INotifyPropertyChanged pNew, PropertyChangedEventHandler pHandler)
        {
            if (pOld != null) pOld.PropertyChanged -= pHandler;
            if (pNew != null) pNew.PropertyChanged += pHandler;
        }

        /// <summary>
        /// Unhooks the handler from removed items and hooks it to added ones.
        /// </summary>
        public static void SubscribeItemPropertyChanged<T>(this NotifyCollectionChangedEventArgs e, PropertyChangedEventHandler pHandler)
        {
            e.ForEachOldNew<T>(o => { if (o is INotifyPropertyChanged l) l.PropertyChanged -= pHandler; },
                               n => { if (n is INotifyPropertyChanged l) l.PropertyChanged += pHandler; });
        }

        public static void SubscribeCollectionChanged(this INotifyCollectionChanged pOld, INotifyCollectionChanged pNew, NotifyCollectionChangedEventHandler pHandler)
        {
            if (pOld != null) pOld.CollectionChanged -= pHandler;
            if (pNew != null) pNew.CollectionChanged += pHandler;
        }

        /// <summary>
        /// Calls pOnOld for each removed item of type T, then pOnNew for each added one; null args do nothing.
        /// </summary>
        public static void ForEachOldNew<T>(this NotifyCollectionChangedEventArgs e, Action<T> pOnOld, Action<T> pOnNew)
        {
            foreach (T lItem in (e?.OldItems ?? (IList)Array.Empty<T>()).OfType<T>())
                pOnOld?.Invoke(lItem);
            foreach (T lItem in (e?.NewItems ?? (IList)Array.Empty<T>()).OfType<T>())
                pOnNew?.Invoke(lItem);
        }

        /// <summary>
        /// Removes the items one by one from the end, so each removal is notified with its old item.
        /// </summary>
        public static void ClearNotifyingSingle<T>(this ObservableCollection<T> pCollection)
        {
            while (pCollection.Count > 0)
                pCollection.RemoveAt(pCollection.Count - 1);
        }
    }
}
