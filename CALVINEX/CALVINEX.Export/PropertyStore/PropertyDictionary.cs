/*
 * Stores string properties by name with case-insensitive keys, and the first value added for a
 * name is the one kept. The IProperties member and Properties both return the same live
 * dictionary, so changes made through either show up here.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics.CodeAnalysis;

namespace PropertyStore
{
    using System.Collections;
    using System.Runtime.InteropServices;
using CALVINEX.Export.TypeLib;

    internal class PropertyDictionary : IProperties
    {
        Dictionary<string, string> IProperties._properties => _entries;

        readonly Dictionary<string, string> _entries;

        public Dictionary<string, string> Properties => _entries;

        public PropertyDictionary()
        {
            // The ordinal ignore-case comparer makes "Color" and "COLOR" the same key.
            _entries = new(StringComparer.OrdinalIgnoreCase);
        }

        public PropertyDictionary(Dictionary<string, string> properties)
        {
            _entries = new(StringComparer.OrdinalIgnoreCase);
            // Each entry goes through Add, so when keys differ only in case, the first one
            // enumerated is kept and the others are dropped.
            foreach (KeyValuePair<string, string> item in properties)
                Add(item.Key, item.Value);
        }

        [return: MarshalAs(UnmanagedType.VariantBool)]
        public bool Add(string name, string value)
        {
            // A duplicate name returns false and keeps the stored value instead of throwing.
            if (_entries.ContainsKey(name))
                return false;
            _entries.Add(name, value);
            return true;
        }

        [return: MarshalAs(UnmanagedType.VariantBool)]
        public bool Exist(string name)
        {
            return _entries.ContainsKey(name);
        }

        [return: MarshalAs(UnmanagedType.VariantBool)]
        public bool Remove(string name)
        {
            if (!_entries.ContainsKey(name))
                return true;
            _entries.Remove(name);
            return true;
        }
    }
}
