using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace at2.DotNet
{
    /// <summary>
    /// One lazily created instance of T per process, reached as SingletonBase&lt;T&gt;.Instance.
    /// </summary>
    public abstract class SingletonBase<T> where T : class, new()
    {
        static T _Instance;
        static readonly object _Lock = new object();

        public static T Instance
        {
            get { lock (_Lock) return _Instance ??= new T(); }
        }

        /// <summary>
        /// Drops the instance and disposes it if it is IDisposable; the next access creates a new one.
        /// </summary>
        public static void DisposeIfNeeded()
        {
            T lInstance;
            lock (_Lock)
            {
                lInstance = _Instance;
                _Instance = null;
            }
            (lInstance as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Registry of shared objects by address, so references to them can be stored as their address.
    /// </summary>
    public class PersistentPageTable
    {
        readonly Dictionary<string, object> _Pages = new Dictionary<string, object>();

        public void Establish<T>(string pAdress, T pObject)
        {
            lock (_Pages) _Pages[pAdress] = pObject;
        }

        /// <summary>
        /// Removes the address only while it still holds this object.
        /// </summary>
        public void Disband<T>(string pAdress, T pObject)
        {
            lock (_Pages)
                if (_Pages.TryGetValue(pAdress, out object lObject) && Equals(lObject, pObject))
                    _Pages.Remove(pAdress);
        }

        public bool TryLookup<T>(string pAdress, out T pObject)
        {
            lock (_Pages)
            {
                bool lFound = pAdress != null && _Pages.TryGetValue(pAdress, out object lObject) && lObject is T;
                pObject = lFound ? (T)_Pages[pAdress] : default;
                return lFound;
            }
        }

        /// <summary>
        /// The address this very object is established under, or null.
        /// </summary>
        public string AdressOf(object pObject)
        {
            if (pObject == null)
                return null;
            lock (_Pages) return _Pages.FirstOrDefault(p => ReferenceEquals(p.Value, pObject)).Key;
        }

        /// <summary>
        /// All pages of type T whose address starts with the prefix (e.g. "knowntypes.").
        /// </summary>
        public List<KeyValuePair<string, T>> Pages<T>(string pPrefix)
        {
            lock (_Pages)
                return _Pages.Where(p => p.Key.StartsWith(pPrefix, StringComparison.Ordinal) && p.Value is T)
                             .Select(p => new KeyValuePair<string, T>(p.Key, (T)p.Value)).ToList();
        }
    }

    /// <summary>
    /// Holds an object of the PersistentPageTable; it is serialized as the object's address and resolved back
    /// from the table when first read after loading.
    /// </summary>
    [DataContract]
    public class PersistentReference<T>
    {
        [DataMember(Name = "adress")]
        string _Adress;
        T _Data;
        bool _Resolved = true;

        public T Data
        {
            get
            {
                if (!_Resolved)
                {
                    _Resolved = true;
                    SingletonBase<PersistentPageTable>.Instance.TryLookup(_Adress, out _Data);
                }
                return _Data;
            }
            set
            {
                _Data = value;
                _Resolved = true;
            }
        }

        [OnSerializing]
        void OnSerializing(StreamingContext pContext)
        {
            _Adress = SingletonBase<PersistentPageTable>.Instance.AdressOf(Data);
        }

        [OnDeserialized]
        void OnDeserialized(StreamingContext pContext)
        {
            _Resolved = false;
        }
    }
}
