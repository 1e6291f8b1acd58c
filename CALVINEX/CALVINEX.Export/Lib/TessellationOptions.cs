/*
 * Holds the settings for turning solid geometry into triangle meshes, shown through localized
 * property-grid attributes. Each numeric setter accepts a value only inside its own range, from
 * zero exclusive up to an inclusive limit. Any other value, including NaN, resets the field to its
 * initializer default instead of being clamped to the nearer bound. The boolean flags store
 * whatever they are given. Clone copies every field, so a copy can be edited without changing the
 * original.
 */
using System;
using CALVINEX.Export.TypeLib;
using Newtonsoft.Json;
using glTFLoader;
using glTFLoader.Schema;
using CALVINEX.Export.Lib;
using SolidLib.Core;
using SolidLib.Core.UI;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.ConstrainedExecution;

namespace CALVINEX.Export.Lib
{
    /// <summary>
    /// The class-level converter governs how the whole options object shows in a property grid; the
    /// localized attributes on each property supply resource keys for its text and grouping.
    /// </summary>
    [TypeConverter(typeof(SerializableEmptyValueTypeConverter))]
    public class TessellationOptions : ICloneable, ITessellationOptions
    {
        double _maxChordDeviation = 0.2;
        [LocalizedDescription("TessellationOptions_MaxChordDeviation")]
        [LocalizedDisplayName("TessellationOptions_MaxChordDeviation")]
        [LocalizedCategory("TessellationOptions_CustomTesselation")]
        [DefaultValue(0.2)]
        public double MaxChordDeviation
        {
            get => _maxChordDeviation;
            set
            {
                // Out-of-range input falls back to the default, not the limit: 150 gives 0.2, not
                // 100, and 0 or a negative value also gives 0.2.
                if (value > 0 && value <= 100)
                    _maxChordDeviation = value;
                else
                    _maxChordDeviation = 0.2;
            }
        }
        double _maxFacetWidth = 1000;
        [LocalizedDescription("TessellationOptions_MaxFacetWidth")]
        [LocalizedDisplayName("TessellationOptions_MaxFacetWidth")]
        [LocalizedCategory("TessellationOptions_CustomTesselation")]
        public double MaxFacetWidth
        {
            get => _maxFacetWidth;
            set
            {
                // The accepted range here, up to 10000, is far wider than MinFacetWidth's limit of
                // 100, and neither setter checks the other property. So a minimum larger than the
                // maximum is possible.
                if (value > 0 && value <= 10000)
                    _maxFacetWidth = value;
                else
                    _maxFacetWidth = 1000;
            }
        }
        int _maxMeshVertices = 65535;
        [LocalizedCategory("TessellationOptions_Mesh")]
        [LocalizedDescription("TessellationOptions_MaxMeshVertices")]
        [DefaultValue(65535)]
        [LocalizedDisplayName("TessellationOptions_MaxMeshVertices")]
        public int MaxMeshVertices
        {
            get => _maxMeshVertices;
            set
            {
                // The upper bound equals the initializer and is the largest value a 16-bit
                // unsigned integer holds. Asking for 70000 therefore yields 65535, which here is
                // both the default and the cap.
                if (value > 0 && value <= 65535)
                    _maxMeshVertices = value;
                else
                    _maxMeshVertices = 65535;
            }
        }
        double _maxTessellationAngle = 30;
        [LocalizedCategory("TessellationOptions_CustomTesselation")]
        [LocalizedDescription("TessellationOptions_MaxTessellationAngle")]
        [LocalizedDisplayName("TessellationOptions_MaxTessellationAngle")]
        [DefaultValue(30d)]
        public double MaxTessellationAngle
        {
            get => _maxTessellationAngle;
            set
            {
                // Angles are accepted in (0, 90]. For example, 0 or 120 both reset to 30, while 90
                // is kept.
                if (value > 0 && value <= 90)
                    _maxTessellationAngle = value;
                else
                    _maxTessellationAngle = 30;
            }
        }
        double _minFacetWidth = 1;
        [LocalizedCategory("TessellationOptions_CustomTesselation")]
        [LocalizedDescription("TessellationOptions_MinFacetWidth")]
        [DefaultValue(1d)]
        [LocalizedDisplayName("TessellationOptions_MinFacetWidth")]
        public double MinFacetWidth
        {
            get => _minFacetWidth;
            set
            {
                if (value > 0 && value <= 100)
                    _minFacetWidth = value;
                else
                    _minFacetWidth = 1;
            }
        }
        double _scaleFactor = 1;
        [LocalizedDescription("TessellationOptions_ScaleFactor")]
        [DefaultValue(1d)]
        [LocalizedDisplayName("TessellationOptions_ScaleFactor")]
        [LocalizedCategory("TessellationOptions_General")]
        public double ScaleFactor
        {
            get => _scaleFactor;
            set
            {
                // Since 0 is rejected, the stored scale is always positive. Setting 0 or 2000
                // leaves it at 1, which means no scaling.
                if (value > 0 && value <= 1000)
                    _scaleFactor = value;
                else
                    _scaleFactor = 1d;
            }
        }
        bool _splitMeshes = false;
        [LocalizedDescription("TessellationOptions_SplitMeshes")]
        [DefaultValue(false)]
        [LocalizedCategory("TessellationOptions_Mesh")]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [LocalizedDisplayName("TessellationOptions_SplitMeshes")]
        public bool SplitMeshes
        {
            get => _splitMeshes;
            set
            {
                // Unlike the numeric properties, the flags have no validation and take any value
                // directly.
                _splitMeshes = value;
            }
        }
        bool _useCustomTessellation = false;
        [LocalizedCategory("TessellationOptions_CustomTesselation")]
        [LocalizedDescription("TessellationOptions_UseCustomTessellation")]
        [DefaultValue(false)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [LocalizedDisplayName("TessellationOptions_UseCustomTessellation")]
        public bool UseCustomTessellation
        {
            get => _useCustomTessellation;
            set
            {
                _useCustomTessellation = value;
            }
        }
        bool _usePreviouslyCollectedGeometry = false;
        [LocalizedCategory("TessellationOptions_General")]
        [DefaultValue(false)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [LocalizedDescription("TessellationOptions_UsePreviouslyCollectedGeometry")]
        [LocalizedDisplayName("TessellationOptions_UsePreviouslyCollectedGeometry")]
        public bool UsePreviouslyCollectedGeometry
        {
            get => _usePreviouslyCollectedGeometry;
            set
            {
                _usePreviouslyCollectedGeometry = value;
            }
        }
        public object Clone()
        {
            // All fields are doubles, ints or bools, so the shallow member-wise copy shares no
            // mutable state with the source object.
            return this.MemberwiseClone();
        }
    }
}
