/*
 * Builds the glTF asset header: the format version is fixed at 2.0, and the generator string is
 * computed once in the constructor from the running process's product version.
 */
using System.Diagnostics;

using glTFLoader.Schema;

namespace CALVINEX.GltfExport
{
    public class GltfAsset
    {
        private readonly string generator;
        private readonly string version;

        public GltfAsset()
        {
            var appVersion = "unknown";
            // Any exception while reading the main module's version info is swallowed, which
            // leaves the generator as MeshLib-unknown.
            try
            {
                var versionInfo = Process.GetCurrentProcess().MainModule.FileVersionInfo;
                appVersion = "v" + versionInfo.ProductVersion;
            }
            catch
            {
            }

            generator = "MeshLib-" + appVersion;
            version = "2.0";
        }

        public string Generator => generator;

        public string Version => version;

        public Asset GetAsset()
        {
            var asset = new Asset()
            {
                Version = this.Version,
                Generator = this.Generator,
            };

            return asset;
        }
    }
}
