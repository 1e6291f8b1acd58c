using System.ComponentModel;
using CALVINEX.Export.Lib.Localization;

namespace SolidLib.Core.UI
{
    /// <summary>
    /// Looks texts up by key in the exporter's resources; an unknown key is shown as it is.
    /// </summary>
    public static class LangSys
    {
        public static string Str(string key)
        {
            return Resources.ResourceManager.GetString(key) ?? key;
        }
    }

    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizedDisplayNameAttribute(string key) : base(key)
        {
        }

        public override string DisplayName => LangSys.Str(DisplayNameValue);
    }

    /// <summary>
    /// Reads the text stored under the key followed by "_Description".
    /// </summary>
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string key) : base(key)
        {
        }

        public override string Description => LangSys.Str(DescriptionValue + "_Description");
    }

    /// <summary>
    /// Reads the text stored under the key followed by "_Category".
    /// </summary>
    public class LocalizedCategoryAttribute : CategoryAttribute
    {
        public LocalizedCategoryAttribute(string key) : base(key)
        {
        }

        protected override string GetLocalizedString(string value) => LangSys.Str(value + "_Category");
    }
}
