/*
 * Converts meshes between the g3 DMesh3 type and the geometry-buffer types TriangleMesh and
 * triangle_mesh, in both directions. In the outbound direction, DMesh3_to_TriangleMesh compacts
 * the mesh if needed. It then copies positions, triangles and optional groups, colors, normals and
 * UVs into flat arrays, and DMesh3_To_GeometryBufferBytes serializes that result to bytes. In the
 * inbound direction, triangle_mesh_To_DMesh3 rebuilds a DMesh3 from positions, triangles and face
 * groups. DMesh3ConversionOptions selects which attributes are written outbound.
 */
using g3;
using gb;


namespace gs
{
    /// <summary>
    /// The parameterless constructor turns every attribute on. default(DMesh3ConversionOptions)
    /// skips that constructor and leaves all four fields false.
    /// </summary>
    public struct DMesh3ConversionOptions
    {
        public bool bGroups;
        public bool bColors;
        public bool bNormals;
        public bool ConvertUVs;

        public DMesh3ConversionOptions()
        {
            bGroups = true;
            bColors = true;
            bNormals = true;
            ConvertUVs = true;
        }
    }

    public class DMesh3Conversion
    {

        public static TriangleMesh DMesh3_to_TriangleMesh(DMesh3 MeshIn, DMesh3ConversionOptions options)
        {
            DMesh3 Mesh = MeshIn;
            // A non-compact mesh has gaps in its vertex and triangle IDs. Copying it compactly
            // renumbers the IDs to run from 0 to count-1, so the loops below can index by count.
            // MeshIn itself is left unchanged.
            if (MeshIn.IsCompact == false)
            {
                Mesh = new DMesh3(MeshIn.HasVertexNormals, MeshIn.HasVertexColors, MeshIn.HasVertexUVs, MeshIn.HasTriangleGroups);
                Mesh.CompactCopy(MeshIn);
            }

            var geobuf_mesh = new TriangleMesh();

            var num_verts = Mesh.VertexCount;
            var num_tris = Mesh.TriangleCount;
            var vertices_buffer = geobuf_mesh.InitVertices(num_verts);
            for (int i = 0; i < num_verts; ++i)
            {
                Vector3d v = Mesh.GetVertex(i);

                // Positions are interleaved x, y, z, so vertex i occupies slots 3i to 3i+2. For
                // example, vertex 2 fills slots 6, 7 and 8.
                vertices_buffer[3*i] = v.x;
                vertices_buffer[3*i+1] = v.y;
                vertices_buffer[3*i+2] = v.z;
            }

            var tris_buffer = geobuf_mesh.InitTriangles(num_tris);
            for (int i = 0; i < num_tris; ++i)
            {
                Index3i v = Mesh.GetTriangle(i);

                // Each triangle is stored as three consecutive vertex indices, which refer to the
                // compacted vertex IDs.
                tris_buffer[3*i] = v.a;
                tris_buffer[3*i+1] = v.b;
                tris_buffer[3*i+2] = v.c;
            }

            if (Mesh.HasTriangleGroups && options.bGroups )
            {
                var groups_buffer = geobuf_mesh.face_groups.Initialize(num_tris);
                for (int i= 0; i < num_tris; ++i)
                {
                    groups_buffer[i] = Mesh.GetTriangleGroup(i);
                }
            }

            if (Mesh.HasVertexColors && options.bColors)
            {
                // Colors take four floats per vertex, as RGBA. DMesh3 supplies only RGB, so alpha
                // is always written as 1.
                var colors_buffer = geobuf_mesh.color_attribute.Initialize_PerVertex(geobuf_mesh, 4, attribute_type.Color);
                for (int i= 0; i < num_verts; ++i)
                {
                    Vector3f color = Mesh.GetVertexColor(i);
                    colors_buffer[4*i + 0] = color.x;
                    colors_buffer[4*i + 1] = color.y;
                    colors_buffer[4*i + 2] = color.z;
                    colors_buffer[4*i + 3] = 1.0f;
                }
            }


            if (options.bNormals)
            {
                MeshNormals normals = null;
                // Normals are written whenever bNormals is set, even if the mesh has none. In that
                // case, area-weighted averages of the adjacent face normals are computed here.
                // When the mesh already has normals, the stored ones are copied instead.
                if (Mesh.HasVertexNormals == false)
                {
                    normals = new MeshNormals(Mesh, MeshNormals.NormalsTypes.Vertex_OneRingFaceAverage_AreaWeighted);
                    normals.Compute();
                }

                var normals_buffer = geobuf_mesh.normal_attributes[0].Initialize_PerVertex(geobuf_mesh, 3, attribute_type.Normal);
                for (int i = 0; i < num_verts; ++i)
                {
                    Vector3f normal = (normals != null) ? (Vector3f)normals.Normals[i] : Mesh.GetVertexNormal(i);
                    normals_buffer[3*i+0] = normal.x;
                    normals_buffer[3*i+1] = normal.y;
                    normals_buffer[3*i+2] = normal.z;
                }
                // The attribute count is set only after the buffer is filled, and it records a
                // single normal layer.
                geobuf_mesh.num_normal_attributes = 1;
            }


            if (Mesh.HasVertexUVs && options.ConvertUVs)
            {
                // UVs take two floats per vertex, so vertex i fills slots 2i and 2i+1.
                var uvs_buffer = geobuf_mesh.uv_attributes[0].Initialize_PerVertex(geobuf_mesh, 2, attribute_type.UV);
                for (int i = 0; i < num_verts; ++i)
                {
                    Vector2f uv = Mesh.GetVertexUV(i);
                    uvs_buffer[2*i+0] = uv.x;
                    uvs_buffer[2*i+1] = uv.y;
                }
                geobuf_mesh.num_uv_attributes = 1;
            }

            return geobuf_mesh;
        }







        /// <summary>
        /// Serialization takes two passes: GetNumBytes sizes the buffer, and StoreToBuffer then
        /// fills it.
        /// </summary>
        public static byte[] DMesh3_To_GeometryBufferBytes(DMesh3 MeshIn, DMesh3ConversionOptions options)
        {
            var geobuf_mesh = DMesh3_to_TriangleMesh(MeshIn, options);
            var writer_mesh = new gb.triangle_mesh();
            geobuf_mesh.ToMeshInterface(ref writer_mesh);
            long num_bytes = triangle_mesh_serialization.GetNumBytes(ref writer_mesh);
            byte[] buffer = new byte[num_bytes];
            triangle_mesh_serialization.StoreToBuffer(ref writer_mesh, buffer);
            return buffer;
        }




        public static DMesh3 triangle_mesh_To_DMesh3(ref triangle_mesh MeshIn)
        {
            // Only triangle groups are enabled on the new mesh. Normals, colors and UVs in the
            // input are not read back.
            var dmesh = new DMesh3(false, false, false, true);

            // append vertices
            var geovertices = MeshIn.vertices_ref();
            for (int i = 0; i < (int)MeshIn.num_vertices; ++i)
                dmesh.AppendVertex(new Vector3d(geovertices[3*i], geovertices[3*i + 1], geovertices[3*i + 2]));

            // append triangles
            bool has_groups = MeshIn.num_face_group_sets > 0;
            // When the input has no face-group sets, every triangle gets DMesh3.InvalidID as its
            // group.
            var facegroups = MeshIn.face_groups_ref();
            var geotris = MeshIn.triangles_ref();
            for (int i = 0; i < (int)MeshIn.num_triangles; ++i)
            {
                int group = (has_groups == true) ? facegroups[i] : DMesh3.InvalidID;
                // Indices are used as given. This works because vertices appended to the fresh
                // mesh above received IDs 0 to n-1 in order.
                dmesh.AppendTriangle(new Index3i(geotris[3*i], geotris[3*i + 1], geotris[3*i + 2]), group);
            }

            return dmesh;
        }


    }
}
