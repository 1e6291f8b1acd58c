/*
 * Two event argument classes carry the data for one component to event handlers: a file path, a
 * configuration name, custom and configuration property names and values, and a
 * TypeLib.IProperties object. The second class also holds the document and the component as plain
 * objects. Each constructor stores its arguments as given, with no null or length checks. Skip is
 * the one settable property, so whoever raises the event can read it once the handlers have run.
 */
using System;

namespace CALVINEX.Export.Lib.Events
{
  /// <summary>
  /// Like ProcessComponentEventArgs, with the document and component objects; only Skip can be
  /// changed, by a handler.
  /// </summary>
  public class ProcessComponent2EventArgs : EventArgs
  {
    /// <summary>
    /// Arrays are kept by reference, so a handler that changes an element also changes the caller's
    /// array, even though the property itself cannot be reassigned.
    /// </summary>
    public ProcessComponent2EventArgs(
        string filePath,
        string configurationName,
        object modelDocObject,
        object componentObject,
        string[] customPropertyNames,
        string[] customPropertyValues,
        string[] configurationPropertyNames,
        string[] configurationPropertyValues,
        TypeLib.IProperties gltfProperties)
    {
      FilePath = filePath;
      ConfigurationName = configurationName;
      ModelDocObject = modelDocObject;
      ComponentObject = componentObject;
      CustomPropertyNames = customPropertyNames;
      CustomPropertyValues = customPropertyValues;
      ConfigurationPropertyNames = configurationPropertyNames;
      ConfigurationPropertyValues = configurationPropertyValues;
      GltfProperties = gltfProperties;
    }

    /// <summary>
    /// Typed as object, so a handler must cast it to whatever type the raiser passed in.
    /// </summary>
    public object ComponentObject { get; }

    public string ConfigurationName { get; }

    public string[] ConfigurationPropertyNames { get; }

    public string[] ConfigurationPropertyValues { get; }

    public string[] CustomPropertyNames { get; }

    public string[] CustomPropertyValues { get; }

    public string FilePath { get; }

    public TypeLib.IProperties GltfProperties { get; }

    public object ModelDocObject { get; }

    /// <summary>
    /// Defaults to false until a handler sets it; what it means is decided by the code raising the
    /// event.
    /// </summary>
    public bool Skip { get; set; }
  }

  /// <summary>
  /// Holds the same data as ProcessComponent2EventArgs, without the document and component objects.
  /// </summary>
  public class ProcessComponentEventArgs : EventArgs
  {
    public ProcessComponentEventArgs(
        string filePath,
        string configurationName,
        string[] customPropertyNames,
        string[] customPropertyValues,
        string[] configurationPropertyNames,
        string[] configurationPropertyValues,
        TypeLib.IProperties gltfProperties)
    {
      FilePath = filePath;
      ConfigurationName = configurationName;
      CustomPropertyNames = customPropertyNames;
      CustomPropertyValues = customPropertyValues;
      ConfigurationPropertyNames = configurationPropertyNames;
      ConfigurationPropertyValues = configurationPropertyValues;
      GltfProperties = gltfProperties;
    }

    public string ConfigurationName { get; }

    public string[] ConfigurationPropertyNames { get; }

    public string[] ConfigurationPropertyValues { get; }

    public string[] CustomPropertyNames { get; }

    public string[] CustomPropertyValues { get; }

    public string FilePath { get; }

    public TypeLib.IProperties GltfProperties { get; }

    /// <summary>
    /// Starts false, like Skip in the other class.
    /// </summary>
    public bool Skip { get; set; }
  }
}
