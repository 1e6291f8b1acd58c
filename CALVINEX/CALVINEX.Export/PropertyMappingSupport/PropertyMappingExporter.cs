/*
 * Resolves property mappings against a source property dictionary and builds a target dictionary
 * from them. Both methods walk the shared mappings list and skip disabled entries. ApplyMappings
 * copies each source-driven mapping's source value into PropertyValueResolved, and
 * BuildMappingTable reads that field. ApplyMappings must therefore run first, or source-driven
 * entries carry unset or stale values.
 */
namespace PropertyMappingSupport
{
    using CALVINEX.Export.Lib;
    using CALVINEX.Export.TypeLib;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO.Compression;
    using System.Linq;
    using System.Windows.Forms;
    using PropertyStore;

    internal class PropertyMappingExporter
    {
        private List<PropertyMapping> mappings;
        private PropertyDictionary sourceProperties;

        internal PropertyMappingExporter(List<PropertyMapping> mappings, PropertyDictionary sourceProperties)
        {
            this.mappings = mappings;
            this.sourceProperties = sourceProperties;
        }

        internal void ClearMappings()
        {
            // This empties the caller's list too, since the constructor stores the reference
            // rather than a copy.
            mappings.Clear();
        }

        internal void LoadMappings()
        {
            // This only shrinks the list's capacity; the entries and their order stay the same.
            mappings.TrimExcess();
        }

        internal void ApplyMappings()
        {
            foreach (PropertyMapping mapping in mappings)
            {
                if (!mapping.Enabled || mapping.IsFixedValue())
                {
                    continue;
                }
                if (!sourceProperties.Exist(mapping.PropertyNameSource))
                {
                    continue;
                }
                // A missing key leaves the default pair, so PropertyValueResolved becomes null.
                KeyValuePair<string, string> property = sourceProperties.Properties.FirstOrDefault(p => string.Equals(p.Key, mapping.PropertyNameSource, StringComparison.InvariantCultureIgnoreCase));
                mapping.PropertyValueResolved = property.Value;
            }
        }

        internal PropertyDictionary BuildMappingTable()
        {
            PropertyDictionary table = new PropertyDictionary();
            foreach (PropertyMapping mapping in mappings)
            {
                if (!mapping.Enabled)
                {
                    continue;
                }
                // For example, a fixed mapping with an empty target is dropped. A source-driven
                // mapping is kept only when its source name exists in sourceProperties, even if
                // its target is empty.
                bool include = (sourceProperties.Exist(mapping.PropertyNameSource) && !mapping.IsFixedValue())
                    || (!string.IsNullOrEmpty(mapping.PropertyNameTarget) && mapping.IsFixedValue());
                if (!include)
                {
                    continue;
                }
                // When two mappings share a target name, the later one in the list wins. A fixed value
                // is written as given, a source-driven one with the value ApplyMappings resolved.
                string value = mapping.IsFixedValue() ? mapping.PropertyValue : mapping.PropertyValueResolved;
                if (table.Exist(mapping.PropertyNameTarget))
                {
                    table.Properties[mapping.PropertyNameTarget] = value;
                }
                else
                {
                    table.Properties.Add(mapping.PropertyNameTarget, value);
                }
            }
            // A new dictionary is returned on each call, and sourceProperties itself is not
            // modified.
            return table;
        }
    }
}
