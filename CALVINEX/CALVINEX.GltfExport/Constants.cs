using System.Collections.Generic;

namespace CALVINEX.GltfExport
{
    /// <summary>
    /// The writer's message texts, looked up by resource set and key.
    /// </summary>
    public static class Constants
    {
        public const string erCore = "Core";

        static readonly Dictionary<string, string> core = new Dictionary<string, string>
        {
            { "Node_WrongNumberOfValues", "{0} takes exactly {1} values." },
        };

        public static string ResourceString(string resourceSet, string key)
        {
            return resourceSet == erCore && core.TryGetValue(key, out var text) ? text : key;
        }
    }
}
