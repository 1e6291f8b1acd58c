// Stand-in for geobuf (gb): the flat triangle mesh, its own byte format, and its validation.
using System.IO;
using System.Text;

namespace gb
{
    public struct triangle_mesh
    {
        public long num_vertices;
        public long num_triangles;
        public long num_face_group_sets;
        internal double[] vertices;
        internal int[] triangles;
        internal int[] face_groups;
        public vertex_attribute[] attributes;

        public double[] vertices_ref() => vertices;
        public int[] triangles_ref() => triangles;
        /// <summary>The group sets one after another, num_triangles ids each.</summary>
        public int[] face_groups_ref() => face_groups;
    }

    /// <summary>The byte format, little-endian: "GBTM", int32 version 1, int64 vertex, triangle and group-set counts,
    /// int32 attribute count; then xyz doubles, index-triple int32s, the group sets' int32s, and each attribute as
    /// int32 type, int32 width and width floats a vertex.</summary>
    public static class triangle_mesh_serialization
    {
        internal const string Magic = "GBTM";
        internal const int Version = 1;

        public static long GetNumBytes(ref triangle_mesh mesh)
        {
            long n = 4 + 4 + 3 * 8 + 4 + 8 * 3 * mesh.num_vertices + 4 * (3 + mesh.num_face_group_sets) * mesh.num_triangles;
            foreach (vertex_attribute a in mesh.attributes) n += 8 + 4L * a.width * mesh.num_vertices;
            return n;
        }

        public static void StoreToBuffer(ref triangle_mesh mesh, byte[] buffer)
        {
            using (var w = new BinaryWriter(new MemoryStream(buffer)))
            {
                w.Write(Encoding.ASCII.GetBytes(Magic));
                w.Write(Version);
                w.Write(mesh.num_vertices);
                w.Write(mesh.num_triangles);
                w.Write(mesh.num_face_group_sets);
                w.Write(mesh.attributes.Length);
                foreach (double d in mesh.vertices) w.Write(d);
                foreach (int i in mesh.triangles) w.Write(i);
                foreach (int g in mesh.face_groups) w.Write(g);
                foreach (vertex_attribute a in mesh.attributes)
                {
                    w.Write((int)a.type);
                    w.Write(a.width);
                    foreach (float f in a.data) w.Write(f);
                }
            }
        }
    }

    public static class triangle_mesh_util
    {
        /// <summary>Reads the bytes StoreToBuffer wrote into mesh.</summary>
        public static void MapFromBytes(byte[] bytes, ref triangle_mesh mesh)
        {
            using (var r = new BinaryReader(new MemoryStream(bytes)))
            {
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != triangle_mesh_serialization.Magic
                    || r.ReadInt32() != triangle_mesh_serialization.Version)
                    throw new InvalidDataException("not a geobuf triangle mesh");
                mesh.num_vertices = r.ReadInt64();
                mesh.num_triangles = r.ReadInt64();
                mesh.num_face_group_sets = r.ReadInt64();
                mesh.attributes = new vertex_attribute[r.ReadInt32()];
                mesh.vertices = new double[3 * mesh.num_vertices];
                for (long i = 0; i < mesh.vertices.Length; i++) mesh.vertices[i] = r.ReadDouble();
                mesh.triangles = Ints(r, 3 * mesh.num_triangles);
                mesh.face_groups = Ints(r, mesh.num_face_group_sets * mesh.num_triangles);
                for (int k = 0; k < mesh.attributes.Length; k++)
                {
                    var a = new vertex_attribute { type = (attribute_type)r.ReadInt32(), width = r.ReadInt32() };
                    a.data = new float[a.width * mesh.num_vertices];
                    for (long i = 0; i < a.data.Length; i++) a.data[i] = r.ReadSingle();
                    mesh.attributes[k] = a;
                }
            }
        }

        static int[] Ints(BinaryReader r, long count)
        {
            var values = new int[count];
            for (long i = 0; i < count; i++) values[i] = r.ReadInt32();
            return values;
        }

        /// <summary>0 when valid; 1 when a triangle index is not a vertex, 2 when a coordinate is not finite.</summary>
        public static int ValidateMesh(ref triangle_mesh mesh)
        {
            foreach (int i in mesh.triangles)
                if (i < 0 || i >= mesh.num_vertices) return 1;
            foreach (double d in mesh.vertices)
                if (double.IsNaN(d) || double.IsInfinity(d)) return 2;
            return 0;
        }
    }
}
