/*
 * Shared contracts of the export: which properties to write, and how options, tessellation
 * settings, property mappings and property sets are reached.
 */
using System.Collections.Generic;

namespace CALVINEX.Export.TypeLib
{
    /// <summary>
    /// Which custom properties an export writes into the node extras.
    /// </summary>
    public enum ExportProperties
    {
        None,
        All,
        Mapped
    }

    /// <summary>
    /// Gives an export its tessellation settings and its property mappings.
    /// </summary>
    public interface IOptions
    {
        ITessellationOptions GetTessellationOptions();

        IPropertyMappings GetPropertyMappings();
    }

    public interface ITessellationOptions
    {
    }

    public interface IPropertyMappings
    {
        /// <summary>
        /// Maps a source property name to a target name with a value and returns the created
        /// mapping.
        /// </summary>
        IPropertyMapping Add(string propertyNameSource, string propertyNameTarget, string propertyValue);

        object GetAll();

        void Remove(string id);

        void RemoveAll();
    }

    public interface IPropertyMapping
    {
    }

    /// <summary>
    /// A set of named string properties, held in the exposed dictionary.
    /// </summary>
    public interface IProperties
    {
        Dictionary<string, string> _properties { get; }

        /// <summary>
        /// The bool result reports whether the call succeeded.
        /// </summary>
        bool Add(string name, string value);

        bool Exist(string name);

        bool Remove(string name);
    }
}
