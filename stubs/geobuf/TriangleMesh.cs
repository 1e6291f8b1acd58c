// Stand-in for geobuf (gb): the managed mesh builder that fills a triangle_mesh.
using System.Collections.Generic;
using System.Linq;

namespace gb
{
    public enum attribute_type
    {
        Color,
        Normal,
        UV,
    }

    /// <summary>A per-vertex attribute: width floats for each vertex.</summary>
    public class vertex_attribute
    {
        public attribute_type type;
        public int width;
        public float[] data;

        public float[] Initialize_PerVertex(TriangleMesh mesh, int width, attribute_type type)
        {
            this.type = type;
            this.width = width;
            return data = new float[width * (mesh.vertices.Length / 3)];
        }
    }

    /// <summary>One group id for each triangle.</summary>
    public class face_group_set
    {
        public int[] data;

        public int[] Initialize(int num_triangles) => data = new int[num_triangles];
    }

    public class TriangleMesh
    {
        internal double[] vertices = new double[0];
        internal int[] triangles = new int[0];
        public face_group_set face_groups = new face_group_set();
        public vertex_attribute color_attribute = new vertex_attribute();
        public vertex_attribute[] normal_attributes = { new vertex_attribute() };
        public vertex_attribute[] uv_attributes = { new vertex_attribute() };
        // only the first num_*_attributes of the arrays above are stored
        public int num_normal_attributes;
        public int num_uv_attributes;

        public double[] InitVertices(int num_vertices) => vertices = new double[3 * num_vertices];

        public int[] InitTriangles(int num_triangles) => triangles = new int[3 * num_triangles];

        /// <summary>Points the flat mesh at this mesh's buffers: face groups and colours once initialized, and the
        /// counted normal and UV attributes.</summary>
        public void ToMeshInterface(ref triangle_mesh mesh)
        {
            mesh.num_vertices = vertices.Length / 3;
            mesh.num_triangles = triangles.Length / 3;
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.face_groups = face_groups.data ?? new int[0];
            mesh.num_face_group_sets = face_groups.data == null ? 0 : 1;
            var attributes = new List<vertex_attribute>();
            if (color_attribute.data != null) attributes.Add(color_attribute);
            attributes.AddRange(normal_attributes.Take(num_normal_attributes));
            attributes.AddRange(uv_attributes.Take(num_uv_attributes));
            mesh.attributes = attributes.ToArray();
        }
    }
}
