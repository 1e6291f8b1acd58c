/*
 * Holds the settings for an export (file embedding, animations, cameras, file properties, mesh
 * simplification, tessellation and materials), exposed to a property grid through localized
 * attributes. GetOptions reads them from a UTF-8 JSON file and Save writes them back as indented
 * JSON; both fall back to a message box instead of throwing. Deserialization assigns through the
 * property setters, so range checks and the IsProfessional gate also apply to loaded values.
 * IsProfessional is static and shared by all instances, so it must be set before loading for a
 * saved ExportProperties value to be kept.
 */
using EnumConversion;
using Newtonsoft.Json;
using SolidLib.Core.UI;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using Design = System.ComponentModel.Design;

namespace CALVINEX.Export.Lib
{
    /// <summary>
    /// Implements TypeLib.IOptions by handing out its nested tessellation and property-mapping
    /// objects as the interface types.
    /// </summary>
    public class Options : ICloneable, TypeLib.IOptions
    {
        //-----------------------------------------------------
        //---------------static---------------
        public static bool IsProfessional;

        //-----------------------------------------------------
        //Fields---------------------------
        double exportAnimationTimeStep = 0.5;
        /// <summary>
        /// Starts at the enum's default value until ExportProperties is assigned, and can only
        /// change while IsProfessional is true.
        /// </summary>
        TypeLib.ExportProperties exportProperties;
        /// <summary>
        /// The defaults for these two fields are the same values the SimplifyRatio and
        /// SimplifyThreshold setters fall back to on out-of-range input.
        /// </summary>
        double simplifyRatio = 0.8;
        long simplifyThreshold = 1000;
        bool compress;
        bool createBinaryFile;
        string customNodeName;
        /// <summary>
        /// GLB output embeds files by default while glTF output does not; the DefaultValue
        /// attributes on the two properties match these initializers.
        /// </summary>
        bool embedFilesAtGlb = true;
        bool embedFilesAtGltf;
        bool exportAllFileProperties;
        bool exportAnimations;
        bool exportCameras;
        bool exportExplodedView;
        PropertyMappingCollection propertyMappingCollection;
        bool simplify;
        TessellationOptions tessellationOptions;
        bool materialsDoubleSided = true;

        //-----------------------------------------------------
        //Constructor--------------------
        public Options()
        {
            // Creating both nested objects here means GetTessellationOptions and
            // GetPropertyMappings return an object for a new instance, including the fallback
            // instances returned by GetOptions.
            TessellationOptions = new TessellationOptions();
            PropertyMappingCollection = new PropertyMappingCollection();
        }

        //-----------------------------------------------------
        //Properties-------------------
        [DefaultValue(false)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [LocalizedDisplayName("Options_Compress")]
        [LocalizedCategory("Options_Compress")]
        [LocalizedDescription("Options_Compress")]
        public bool Compress
        {
            get => compress;
            set
            {
                compress = value;
            }
        }

        /// <summary>
        /// JsonIgnore keeps this out of the saved file, so a loaded instance always has it false,
        /// and Browsable(false) hides it from the grid; callers set it at run time.
        /// </summary>
        [DefaultValue(false)]
        [JsonIgnore]
        [Browsable(false)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool CreateBinaryFile
        {
            get => createBinaryFile;
            set
            {
                createBinaryFile = value;
            }
        }

        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        [LocalizedCategory("Options_General")]
        [LocalizedDescription("Options_CustomNodeName")]
        [LocalizedDisplayName("Options_CustomNodeName")]
        [Editor(typeof(ObjectUITypeEditor), typeof(UITypeEditor))]
        public string CustomNodeName
        {
            get => customNodeName;
            set
            {
                customNodeName = value;
            }
        }

        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [DefaultValue(true)]
        [LocalizedDescription("Options_EmbedFilesAtGlb")]
        [LocalizedCategory("Options_General")]
        [LocalizedDisplayName("Options_EmbedFilesAtGlb")]
        public bool EmbedFilesAtGlb
        {
            get => embedFilesAtGlb;
            set
            {
                embedFilesAtGlb = value;
            }
        }

        [LocalizedCategory("Options_General")]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [LocalizedDescription("Options_EmbedFilesAtGltf")]
        [LocalizedDisplayName("Options_EmbedFilesAtGltf")]
        [DefaultValue(false)]
        public bool EmbedFilesAtGltf
        {
            get => embedFilesAtGltf;
            set
            {
                embedFilesAtGltf = value;
            }
        }

        /// <summary>
        /// Has no field of its own: it is a yes/no view over ExportProperties. It is hidden from
        /// the grid but not JSON-ignored, so it is saved alongside ExportProperties.
        /// </summary>
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [LocalizedDescription("Options_ExportAllFileProperties")]
        [Browsable(false)]
        [DefaultValue(false)]
        [LocalizedCategory("Options_General")]
        [LocalizedDisplayName("Options_ExportAllFileProperties")]
        public bool ExportAllFileProperties
        {
            // True only for All; any other ExportProperties value reads as false.
            get => ExportProperties == TypeLib.ExportProperties.All;
            set
            {
                // Setting false writes None even if ExportProperties held some value other than
                // All. The assignment passes through the ExportProperties setter, so it is dropped
                // when IsProfessional is false.
                ExportProperties = value ? TypeLib.ExportProperties.All : TypeLib.ExportProperties.None;
            }
        }

        [LocalizedCategory("Options_General")]
        [LocalizedDisplayName("Options_ExportAnimations")]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [DefaultValue(false)]
        [LocalizedDescription("Options_ExportAnimations")]
        public bool ExportAnimations
        {
            get => exportAnimations;
            set
            {
                exportAnimations = value;
            }
        }

        [LocalizedCategory("Options_General")]
        [LocalizedDisplayName("Options_ExportAnimationTimeStep")]
        [LocalizedDescription("Options_ExportAnimationTimeStep")]
        [DefaultValue(0.5)]
        public double ExportAnimationTimeStep
        {
            get => exportAnimationTimeStep;
            set
            {
                // Values outside (0, 1] reset to the default instead of throwing: 0 or 1.5 become
                // 0.5, while 1.0 and 0.25 are stored as given.
                if (value <= 0 || value > 1.0)
                {
                    exportAnimationTimeStep = 0.5;
                    return;
                }

                exportAnimationTimeStep = value;
            }
        }

        [LocalizedDisplayName("Options_ExportCameras")]
        [LocalizedCategory("Options_General")]
        [DefaultValue(false)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [LocalizedDescription("Options_ExportCameras")]
        public bool ExportCameras
        {
            get => exportCameras;
            set
            {
                exportCameras = value;
            }
        }

        [LocalizedCategory("Options_General")]
        [DefaultValue(false)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [LocalizedDisplayName("Options_ExportExplodedView")]
        [LocalizedDescription("Options_ExportExplodedView")]
        public bool ExportExplodedView
        {
            get => exportExplodedView;
            set
            {
                exportExplodedView = value;
            }
        }

        [LocalizedDisplayName("Options_ExportProperties")]
        [LocalizedCategory("Options_General")]
        [TypeConverter(typeof(LocalizedEnumConverter))]
        [DefaultValue(TypeLib.ExportProperties.None)]
        [LocalizedDescription("Options_ExportProperties")]
        public TypeLib.ExportProperties ExportProperties
        {
            get => exportProperties;
            set
            {
                // The assignment is silently ignored for non-professional use, so the value keeps
                // what it had. Because loading uses this setter, a saved value is lost if
                // IsProfessional is false at load time.
                if (!IsProfessional)
                    return;

                exportProperties = value;
            }
        }

        /// <summary>
        /// Replacing this object also changes what GetPropertyMappings returns, since that method
        /// reads the property directly.
        /// </summary>
        [LocalizedCategory("Options_General")]
        [Editor(typeof(ObjectUITypeEditor), typeof(UITypeEditor))]
        [LocalizedDisplayName("Options_PropertyMappingOptions")]
        [LocalizedDescription("Options_PropertyMappingOptions")]
        public PropertyMappingCollection PropertyMappingCollection
        {
            get => propertyMappingCollection;
            set
            {
                propertyMappingCollection = value;
            }
        }

        [LocalizedCategory("Options_Simplify")]
        [LocalizedDisplayName("Options_Simplify")]
        [LocalizedDescription("Options_Simplify")]
        [DefaultValue(false)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool Simplify
        {
            get => simplify;
            set
            {
                simplify = value;
            }
        }

        [LocalizedCategory("Options_Simplify")]
        [LocalizedDisplayName("Options_SimplifyRatio")]
        [LocalizedDescription("Options_SimplifyRatio")]
        [DefaultValue(0.8)]
        public double SimplifyRatio
        {
            get => simplifyRatio;
            set
            {
                // Same clamping rule as the time step: 0, negative or above 1.0 falls back to 0.8;
                // for example, 1.2 becomes 0.8.
                if (value <= 0 || value > 1.0)
                {
                    simplifyRatio = 0.8;
                    return;
                }

                simplifyRatio = value;
            }
        }

        [LocalizedCategory("Options_Simplify")]
        [LocalizedDisplayName("Options_SimplifyThreshold")]
        [LocalizedDescription("Options_SimplifyThreshold")]
        public long SimplifyThreshold
        {
            get => simplifyThreshold;
            set
            {
                // Accepts 1 through 1,000,000; anything else, such as 0 or 2,000,000, resets to
                // 1000.
                if (value <= 0 || value > 1000000)
                {
                    simplifyThreshold = 1000;
                    return;
                }

                simplifyThreshold = value;
            }
        }

        [LocalizedCategory("Options_General")]
        [LocalizedDisplayName("Options_TessellationOptions")]
        [LocalizedDescription("Options_TessellationOptions")]
        [Editor(typeof(ObjectUITypeEditor), typeof(UITypeEditor))]
        public TessellationOptions TessellationOptions
        {
            // Returned as-is by GetTessellationOptions; assigning null here makes that method
            // return null.
            get => tessellationOptions;
            set
            {
                tessellationOptions = value;
            }
        }

        [LocalizedCategory("Options_Materials")]
        [LocalizedDisplayName("Options_MaterialsDoubleSided")]
        [LocalizedDescription("Options_MaterialsDoubleSided")]
        [DefaultValue(true)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool MaterialsDoubleSided
        {
            get => materialsDoubleSided;
            set
            {
                materialsDoubleSided = value;
            }
        }

        //-----------------------------------------------------
        //Methods-------------------
        public object Clone()
        {
            // MemberwiseClone is shallow: the clone shares the same TessellationOptions and
            // PropertyMappingCollection objects, so edits to them show up in both copies.
            return MemberwiseClone();
        }

        //---------------
        //ITessellationOptions
        public TypeLib.ITessellationOptions GetTessellationOptions() => TessellationOptions;

        //---------------
        //IPropertyMappings
        public TypeLib.IPropertyMappings GetPropertyMappings() => PropertyMappingCollection;

        //---------------
        //Getting/Saving
        public static Options GetOptions(string filePath, bool silent = false)
        {
            // A missing file is the normal first-run case: defaults are returned without any
            // message.
            if (!File.Exists(filePath))
                return new Options();

            try
            {
                // Reads the whole file and lets Newtonsoft build a new instance through the
                // constructor and setters, so properties absent from the JSON keep their
                // constructor defaults.
                using (StreamReader sr = new StreamReader(filePath, System.Text.Encoding.UTF8))
                    return JsonConvert.DeserializeObject<Options>(sr.ReadToEnd());
            }
            catch (Exception ex)
            {
                // Any read or parse failure ends in a fresh default instance; silent only controls
                // whether the user is told, and the faulty file is left untouched.
                if (!silent)
                    MessageBox.Show(LangSys.Str("Options_MessageBox_ErrorAtAccessFile")
                                    + filePath + "\n" + LangSys.Str("Options_MessageBox_ErrorAfter")
                                    + ex.Message + "\n" + LangSys.Str("Options_MessageBox_AttemptReset"), LangSys.Str("Options_MessageBox_Attention"), MessageBoxButtons.OK, MessageBoxIcon.Error);

                return new Options();
            }
        }

        public void Save(string filePath)
        {
            try
            {
                // GetDirectoryName gives null or an empty string for a bare file name, so the
                // directory is created only when the path actually names one.
                string directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                // Passing false overwrites any existing file instead of appending to it.
                using (StreamWriter sw = new StreamWriter(filePath, false, System.Text.Encoding.UTF8))
                    sw.Write(JsonConvert.SerializeObject(this, Formatting.Indented));
            }
            catch
            {
                // Failures are reported only through the message box and swallowed, so the caller
                // cannot tell whether the save succeeded.
                MessageBox.Show(LangSys.Str("Options_MessageBox_ErrorAtAccessFile")
                                + filePath + "\"\n" + LangSys.Str("Options_MessageBox_ErrorAtSave"), LangSys.Str("Options_MessageBox_Attention"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
