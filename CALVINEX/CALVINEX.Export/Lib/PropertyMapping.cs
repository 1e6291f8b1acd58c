/*
 * Defines a mapping from a source property name to a target name, with an optional fixed value and
 * an enabled flag. Its attributes set how it shows in a property grid and how it serializes to
 * JSON. Each instance gets a fresh identifier when constructed. The identifier and the resolved
 * value are left out of JSON, and the resolved value is hidden from browsing. A collection editor
 * subclass lets mappings be edited as a list, and both classes make shallow clones.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using CALVINEX.Export.TypeLib;
using Newtonsoft.Json;
using SolidLib.Core.UI;
using Formatting = Newtonsoft.Json.Formatting;

namespace CALVINEX.Export.Lib
{
	public class PropertyMapping : ICloneable, IPropertyMapping
	{
		private string _id;
		private string _propertyNameSource;
		private string _propertyNameTarget;
		private string _propertyValue;
		private string _propertyValueResolved;

		internal PropertyMapping()
		{
			// Format "b" gives a GUID in braces; nothing else assigns it.
			_id = Guid.NewGuid().ToString("b");
			// Matches the DefaultValue attribute, so a new mapping's source name counts as
			// unchanged in the grid.
			_propertyNameSource = "NewValue";
			_propertyNameTarget = "";
			_propertyValue = "";
			_propertyValueResolved = "";
		}

		[LocalizedCategory("PropertyMappingOptions_Mapping")]
		[LocalizedDisplayName("PropertyMappingOptions_PropertyMappingSourceName")]
		[LocalizedDescription("PropertyMappingOptions_PropertyMappingSourceName")]
		[DefaultValue("NewValue")]
		public string PropertyNameSource
		{
			get { return _propertyNameSource; }
			// Null or empty falls back to "NewValue", so the source name, and therefore ToString,
			// is never empty.
			set { _propertyNameSource = string.IsNullOrEmpty(value) ? "NewValue" : value; }
		}


		[LocalizedDescription("PropertyMappingOptions_PropertyMappingTargetName")]
		[LocalizedDisplayName("PropertyMappingOptions_PropertyMappingTargetName")]
		[LocalizedCategory("PropertyMappingOptions_Mapping")]
		[DefaultValue("")]
		public string PropertyNameTarget
		{
			get { return _propertyNameTarget; }
			set { _propertyNameTarget = value; }
		}


		[LocalizedDescription("PropertyMappingOptions_PropertyMappingValue")]
		[DefaultValue("")]
		[LocalizedCategory("PropertyMappingOptions_Mapping")]
		[LocalizedDisplayName("PropertyMappingOptions_PropertyMappingValue")]
		public string PropertyValue
		{
			get { return _propertyValue; }
			set { _propertyValue = value; }
		}

		[DefaultValue("")]
		[LocalizedDisplayName("PropertyMappingOptions_PropertyMappingResolvedValue")]
		[Browsable(false)]
		[LocalizedCategory("PropertyMappingOptions_Mapping")]
		[LocalizedDescription("PropertyMappingOptions_PropertyMappingResolvedValue")]
		[JsonIgnore]
		public string PropertyValueResolved
		{
			get { return _propertyValueResolved; }
			set { _propertyValueResolved = value; }
		}

		[DefaultValue(true)]
		[LocalizedCategory("PropertyMappingOptions_Mapping")]
		[LocalizedDisplayName("PropertyMappingOptions_PropertyMappingEnabled")]
		[LocalizedDescription("PropertyMappingOptions_PropertyMappingEnabled")]
		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Shallow copy; the strings are immutable, so edits to the copy don't touch the original,
		/// but the copy keeps the same Id.
		/// </summary>
		public object Clone() => MemberwiseClone();

		/// <summary>
		/// A non-empty PropertyValue marks a fixed value; for example, "" or null gives false and
		/// "5" gives true.
		/// </summary>
		public bool IsFixedValue() => !string.IsNullOrEmpty(PropertyValue);

		/// <summary>Gets the unique ID of this mapping.</summary>
		[Browsable(false), JsonIgnore()]
		public string Id => _id;

		public override string ToString() => PropertyNameSource;
	}


	public class PropertyMappingCollectionEditor : CollectionEditor, ICloneable
	{
		public PropertyMappingCollectionEditor(Type type) : base(type)
		{
		}

		public object Clone() => MemberwiseClone();
	}
}
