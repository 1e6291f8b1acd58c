using System.Resources;

namespace CALVINEX.Export.Lib.Localization
{
    /// <summary>
    /// The exporter's texts (Resources.restext beside this file), for the current UI culture.
    /// </summary>
    internal static class Resources
    {
        internal static readonly ResourceManager ResourceManager = new ResourceManager("CALVINEX.Export.Lib.Localization.Resources", typeof(Resources).Assembly);

        internal static string X3DExportAppearance_Yes => ResourceManager.GetString(nameof(X3DExportAppearance_Yes));

        internal static string X3DExportAppearance_No => ResourceManager.GetString(nameof(X3DExportAppearance_No));
    }
}
