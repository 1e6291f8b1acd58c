/*
 * Builds colour records for export from the material and texture data of a SolidWorks document,
 * component, face, body or feature. Each factory returns null when the entity has no material
 * values, and otherwise creates an instance holding the texture root. It then asks
 * GetTextureFileName for a texture path: a non-empty path goes to ApplyTexture, and otherwise the
 * raw material array goes to ApplyMaterialValues. Both apply methods finish by storing GetHashCode
 * in Index. Because of that, the visibility and lock flags must be set before either apply method
 * runs.
 */
namespace ColorModel
{
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    using log4net;
    using CALVINEX.Export.Lib;
    using SolidWorks.Interop.sldworks;

    [DebuggerDisplay("R={R}, G={G}, B={B}")]
    internal partial class RgbColor
    {
        private static readonly ILog Log = LogManager.GetLogger(Const.Log4NetRepositoryName, MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Supplied by each factory's textureRoot argument. ApplyTexture swaps it in for a resolved
        /// prefix at the start of a texture path.
        /// </summary>
        private readonly string textureRoot;

        public double R { get; private set; }

        public double G { get; private set; }

        public double B { get; private set; }

        public double Ambient { get; private set; }

        /// <summary>
        /// Changing this or IsLocked after a factory returns does not recompute Index, so Index
        /// then no longer matches GetHashCode.
        /// </summary>
        public bool IsVisible { get; set; }

        public bool IsLocked { get; set; }

        public double Diffuse { get; private set; }

        /// <summary>
        /// Assigned only as the last step of ApplyMaterialValues or ApplyTexture and never
        /// refreshed afterwards.
        /// </summary>
        public int Index { get; private set; }

        public string Name { get; set; }

        public double Specular { get; private set; }

        public double Shininess { get; private set; }

        public double Luminance { get; private set; }

        public string Description { get; private set; }

        public string Label { get; set; }

        /// <summary>
        /// Luminance holds the transparency value of the material values, clamped to 0..1 when
        /// they are applied.
        /// </summary>
        public double Transparency
        {
            get { return Luminance; }
        }

        public double Emission { get; private set; }

        /// <summary>
        /// Only this factory sets IsVisible and only CreateFromComponent sets IsLocked; both flags feed
        /// the hash, so equal colours from different sources get different Index values.
        /// </summary>
        public static RgbColor CreateFromModelDoc(object document, object configurationName, object textureRoot)
        {
            string[] configurationNames = new string[] { (string)configurationName };
            // Here the material values are read before the texture check, so a document with no
            // values returns null even if it has a texture. The other factories check for a
            // texture first.
            double[] values = (double[])((IModelDoc2)document).Extension.GetMaterialPropertyValues(3, configurationNames);
            // A first entry of -1 is treated the same as a missing array: there are no usable
            // material values.
            if (values == null || values[0] == -1d)
            {
                return null;
            }

            RgbColor color = new RgbColor((string)textureRoot);
            // Set before either apply method runs, because the Index computed there includes this
            // flag.
            color.IsVisible = true;
            ITexture texture = ((IModelDoc2)document).Extension.GetTexture(null);
            string textureFile = color.GetTextureFileName(texture);
            if (!string.IsNullOrEmpty(textureFile))
            {
                color.ApplyTexture(textureFile);
                return color;
            }

            color.ApplyMaterialValues(values);
            return color;
        }

        public static RgbColor CreateFromComponent(object component, object textureRoot)
        {
            IComponent2 swComponent = (IComponent2)component;
            if (!swComponent.HasMaterialPropertyValues())
            {
                return null;
            }

            RgbColor color = new RgbColor((string)textureRoot);
            // Set before applying values so that the lock state is already part of the hash stored
            // in Index.
            color.IsLocked = true;
            // The texture is looked up for the component's referenced configuration, not for a
            // named configuration argument.
            ITexture texture = swComponent.GetTexture(swComponent.ReferencedConfiguration);
            string textureFile = color.GetTextureFileName(texture);
            if (!string.IsNullOrEmpty(textureFile))
            {
                color.ApplyTexture(textureFile);
                return color;
            }

            // Values are fetched only after the texture check fails, so a textured component is
            // returned even when its value array would be missing or start with -1.
            double[] values = (double[])swComponent.GetMaterialPropertyValues2(1, null);
            if (values == null || values[0] == -1d)
            {
                return null;
            }

            color.ApplyMaterialValues(values);
            return color;
        }

        public static RgbColor CreateFromFace(object face, object textureRoot)
        {
            IFace2 swFace = (IFace2)face;
            if (!swFace.HasMaterialPropertyValues())
            {
                return null;
            }

            RgbColor color = new RgbColor((string)textureRoot);
            ITexture texture = swFace.GetTexture(null);
            string textureFile = color.GetTextureFileName(texture);
            if (!string.IsNullOrEmpty(textureFile))
            {
                color.ApplyTexture(textureFile);
                return color;
            }

            // Faces expose their values as a property rather than through a call that takes
            // configuration names.
            double[] values = (double[])swFace.MaterialPropertyValues;
            if (values == null || values[0] == -1d)
            {
                return null;
            }

            color.ApplyMaterialValues(values);
            return color;
        }

        public static RgbColor CreateFromBody(object body, object configurationName, object textureRoot)
        {
            IBody2 swBody = (IBody2)body;
            if (!swBody.HasMaterialPropertyValues())
            {
                return null;
            }

            RgbColor color = new RgbColor((string)textureRoot);
            ITexture texture = swBody.GetTexture(null);
            string textureFile = color.GetTextureFileName(texture);
            if (!string.IsNullOrEmpty(textureFile))
            {
                color.ApplyTexture(textureFile);
                return color;
            }

            string[] configurationNames = new string[] { (string)configurationName };
            // Uses the configuration name given by the caller, as CreateFromModelDoc and
            // CreateFromFeature do.
            double[] values = (double[])swBody.GetMaterialPropertyValues2(3, configurationNames);
            if (values == null || values[0] == -1d)
            {
                return null;
            }

            color.ApplyMaterialValues(values);
            return color;
        }

        public static RgbColor CreateFromFeature(object feature, object configurationName, object textureRoot, object reserved)
        {
            IFeature swFeature = (IFeature)feature;
            if (!swFeature.HasMaterialPropertyValues())
            {
                return null;
            }

            RgbColor color = new RgbColor((string)textureRoot);
            ITexture texture = swFeature.GetTexture(null);
            string textureFile = color.GetTextureFileName(texture);
            if (!string.IsNullOrEmpty(textureFile))
            {
                color.ApplyTexture(textureFile);
                return color;
            }

            string[] configurationNames = new string[] { (string)configurationName };
            double[] values = (double[])swFeature.GetMaterialPropertyValues2(3, configurationNames);
            if (values == null || values[0] == -1d)
            {
                return null;
            }

            color.ApplyMaterialValues(values);
            return color;
        }

        public override int GetHashCode()
        {
            // Index is derived from this hash, so two colours with the same R, G, B, Luminance,
            // visibility and lock state get the same Index. Ambient, Diffuse, Specular, Shininess, Emission
            // and texture paths are not part of it, so a texture colour hashes like a white opaque
            // colour with the same flags.
            string[] parts = new string[9];
            parts[0] = R.ToString();
            // The same resolved string sits between R, G and B. Luminance, IsVisible and IsLocked
            // follow with nothing between them.
            parts[1] = StringResolver.Resolve(3716);
            parts[2] = G.ToString();
            parts[3] = StringResolver.Resolve(3716);
            parts[4] = B.ToString();
            parts[5] = StringResolver.Resolve(3716);
            parts[6] = Luminance.ToString();
            parts[7] = IsVisible.ToString();
            parts[8] = IsLocked.ToString();
            // The key's text depends on how R.ToString() and the other doubles format under the
            // current culture.
            return string.Concat(parts).GetHashCode();
        }

        private string GetTextureFileName(ITexture texture)
        {
            // No texture gives an empty name, which makes every factory fall back to material
            // values.
            if (texture == null)
            {
                return string.Empty;
            }

            // The material name is used as a file path. If it is null or empty, the factory
            // likewise falls back to material values.
            return texture.MaterialName;
        }

        /// <summary>
        /// Expects an array of at least nine entries in this order: R, G, B, ambient, diffuse,
        /// specular, shininess, luminance, emission. A shorter array throws.
        /// </summary>
        private void ApplyMaterialValues(double[] values)
        {
            R = values[0];
            G = values[1];
            B = values[2];
            Ambient = values[3];
            Diffuse = values[4];
            Specular = values[5];
            Shininess = values[6];
            Luminance = values[7];
            // The negated test also catches NaN, which fails every comparison. For example, -0.2
            // becomes 0, NaN becomes 0 and 1.4 becomes 1 at the next check.
            if (!(Luminance >= 0d))
            {
                Luminance = 0d;
            }

            if (Luminance > 1d)
            {
                Luminance = 1d;
            }

            Emission = values[8];
            // Material colours carry no texture path, so Description and Label are reset to empty.
            Description = string.Empty;
            Label = string.Empty;
            // This runs last so that the hash sees the clamped Luminance and the flags the factory
            // already set.
            Index = GetHashCode();
        }

        /// <summary>
        /// A texture overrides the material: colour becomes white with Luminance 0, so Transparency
        /// is 0.
        /// </summary>
        private void ApplyTexture(string textureFile)
        {
            R = 1d;
            G = 1d;
            B = 1d;
            Ambient = 0d;
            Diffuse = 1d;
            Specular = 0d;
            Shininess = 1d;
            Luminance = 0d;
            Emission = 0d;
            // Only a path that starts with the resolved prefix is rewritten. string.Replace then
            // swaps every occurrence of that prefix, not just the leading one.
            if (textureFile.StartsWith(StringResolver.Resolve(3722)))
            {
                textureFile = textureFile.Replace(StringResolver.Resolve(3722), textureRoot);
            }

            // A path that does not exist on disk still leaves the white texture colour in place,
            // but with an empty Description and Label.
            if (File.Exists(textureFile))
            {
                Description = textureFile;
                Label = Path.GetFileName(textureFile);
            }
            else
            {
                Description = string.Empty;
                Label = string.Empty;
            }

            // All textured colours share R, G, B and Luminance, so their Index differs only by the
            // visibility and lock flags.
            Index = GetHashCode();
        }
    }
}
