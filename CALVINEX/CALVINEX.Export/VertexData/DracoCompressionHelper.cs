// Plain stand-in of the Draco mesh encoder, which no registry here serves: it compresses nothing.

namespace VertexData
{
    /// <summary>
    /// Draco mesh compression. No Draco encoder is available here, so it always fails.
    /// </summary>
    internal static class DracoCompressionHelper
    {
        public static bool MakeDracoMesh(uint[] indices, float[] positions, float[] normals, out byte[] data, out uint offset, out uint positionAttribute, out uint normalAttribute)
        {
            data = null;
            offset = positionAttribute = normalAttribute = 0;
            return false;
        }
    }
}
