using System.Reflection;
using CALVINEX.Export.Lib;
using log4net;

namespace VertexData
{
    /// <summary>
    /// Draco mesh compression. No Draco encoder is available here: it reports so and the meshes stay uncompressed.
    /// </summary>
    internal static class DracoCompressionHelper
    {
        private static readonly ILog log = LogManager.GetLogger(Const.Log4NetRepositoryName, MethodBase.GetCurrentMethod().DeclaringType);

        public static bool IsAvailable
        {
            get
            {
                log.Warn("Draco compression is not available; the meshes are written uncompressed.");
                return false;
            }
        }

        public static bool MakeDracoMesh(uint[] indices, float[] positions, float[] normals, out byte[] data, out uint offset, out uint positionAttribute, out uint normalAttribute)
        {
            data = null;
            offset = positionAttribute = normalAttribute = 0;
            return IsAvailable;
        }
    }
}
