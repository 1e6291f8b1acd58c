/*
 * A list of property mappings exposed through IPropertyMappings. Add builds an entry from three
 * strings, GetAll returns an array snapshot, and Remove and RemoveAll drop entries either by
 * source name or all at once.
 */
namespace CALVINEX.Export.Lib
{
    using CALVINEX.Export.TypeLib;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;

    [TypeConverter(typeof(SerializableEmptyValueTypeConverter))]
    public class PropertyMappingCollection : List<PropertyMapping>, IPropertyMappings
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IPropertyMapping Add(string propertyNameSource, string propertyNameTarget, string propertyValue)
        {
            // A null or empty source name adds nothing and returns null, so callers must check the
            // result.
            if (string.IsNullOrEmpty(propertyNameSource))
            {
                return null;
            }
            PropertyMapping propertyMapping = new PropertyMapping();
            propertyMapping.PropertyNameSource = propertyNameSource;
            // A null target or value is stored as an empty string, so these two fields never hold
            // null for entries added here.
            propertyMapping.PropertyNameTarget = (string.IsNullOrEmpty(propertyNameTarget)) ? string.Empty : propertyNameTarget;
            propertyMapping.PropertyValue = (string.IsNullOrEmpty(propertyValue)) ? string.Empty : propertyValue;
            base.Add(propertyMapping);
            return propertyMapping;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetAll()
        {
            List<object> list = new List<object>();
            foreach (PropertyMapping propertyMapping in this)
            {
                list.Add(propertyMapping);
            }
            // The array holds the same entry references, so later list changes don't affect it,
            // but edits to an entry show through.
            return list.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remove(string id)
        {
            // The matches are copied to a list first, because removing from the collection while
            // enumerating it would throw. Every entry whose source name equals id, ignoring case,
            // is removed.
            foreach (PropertyMapping propertyMapping in Enumerable.ToList(Enumerable.Where(Enumerable.AsEnumerable(this), (PropertyMapping s) => string.Equals(s.PropertyNameSource, id, StringComparison.InvariantCultureIgnoreCase))))
            {
                base.Remove(propertyMapping);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveAll()
        {
            base.Clear();
        }
    }
}
