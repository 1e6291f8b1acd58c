/*
 * Converts one SolidWorks body into glTF mesh primitives. The public constructor picks a body
 * colour and then tessellates the body, building one FaceTriangleMap per coloured face; all of
 * them read from a single vertex list. WriteNodePrimitives scales the vertices and sorts the face
 * maps by colour. It then groups consecutive faces with the same colour key into primitives,
 * giving each its own compact vertex numbering, and may split, simplify and Draco-compress each
 * primitive before attaching a material. CreateChildExporter reuses one tessellation for another
 * component with a different colour, so tessellation always happens before any write.
 */
namespace SolidWorksGltfExport
{
    using ColorModel;
    using EntityReferenceCache;
    using FaceTessellation;
    using CALVINEX.Export.Lib;
    using CALVINEX.GltfExport;
    using SolidWorks.Interop.sldworks;
    using SolidWorksExport;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using VertexData;

    internal class BodyMeshExporter
    {
        /// <summary>
        /// Feature colours looked up by feature name in Tessellate; the shown code only reads this
        /// dictionary, so every lookup misses and the resolver is asked again.
        /// </summary>
        private readonly Dictionary<string, RgbColor> featureColors;
        private readonly EntityResolver entityResolver;
        private readonly ComponentData componentData;
        /// <summary>
        /// One entry per face that produced at least one triangle. Stays null if tessellation did
        /// not run or failed, and children share this same list object.
        /// </summary>
        private List<FaceTriangleMap> faceMaps;
        /// <summary>
        /// In per-face mode this starts empty and is filled by the FaceTriangleMap constructors.
        /// Otherwise it is indexed directly by tessellation vertex number.
        /// </summary>
        private List<TessellationVertex> vertices;
        private RgbColor color;
        private readonly string name;
        /// <summary>
        /// Set only when meshes are not split, so in per-face mode it stays 0.
        /// </summary>
        private int vertexCount;

        /// <summary>
        /// Runs tessellation immediately, so the exporter is ready to write as soon as the
        /// constructor returns. If tessellation fails, faceMaps and vertices stay null.
        /// </summary>
        public BodyMeshExporter(string name, IBody2 body, IModelDoc2 document, string configurationName, ComponentData component, TessellationOptions tessOptions, EntityResolver resolver)
        {
            this.name = name;
            entityResolver = resolver;
            featureColors = new Dictionary<string, RgbColor>();

            // The component colour wins when it is the component's own appearance. Otherwise it is
            // used only when the body has no colour of its own.
            if (component.HasOwnerData)
            {
                Color = component.Material;
            }
            else
            {
                Color = resolver.ResolveFromBody(body);

                if (Color == null)
                    Color = component.Material;
            }

            componentData = component;

            // Color is passed as the body colour, so face colouring in Tessellate falls back to
            // the value chosen above.
            Tessellate(body, document, configurationName, tessOptions, Color);
        }

        /// <summary>
        /// Used only by CreateChildExporter. It skips colour resolution and tessellation because
        /// the caller copies the mesh data in afterwards.
        /// </summary>
        private BodyMeshExporter(string name, ComponentData component)
        {
            this.name = name;
            componentData = component;
        }

        public int FaceMeshCount
        {
            get
            {
                // Null means tessellation never produced face maps, which is reported as zero
                // meshes.
                if (faceMaps == null)
                    return 0;

                return faceMaps.Count;
            }
        }

        public RgbColor Color
        {
            get { return color; }
            private set { color = value; }
        }

        public string Name
        {
            get { return name; }
        }

        public int VertexCount
        {
            get { return vertexCount; }
            private set { vertexCount = value; }
        }

        /// <summary>
        /// The child gets references to the same vertices and faceMaps lists rather than copies.
        /// Sorting faceMaps in WriteNodePrimitives therefore reorders them for the parent and every
        /// child. Only the body colour differs.
        /// </summary>
        public BodyMeshExporter CreateChildExporter(ComponentData component, RgbColor color)
        {
            BodyMeshExporter child = new BodyMeshExporter(Name, component);
            child.VertexCount = VertexCount;
            child.Color = color;
            child.vertices = vertices;
            child.faceMaps = faceMaps;
            return child;
        }

        /// <summary>
        /// Returns false only when simplification fails, and by then earlier primitives of the mesh
        /// have already been created. Draco failure throws instead. It returns true with no mesh
        /// when there are no face maps.
        /// </summary>
        public bool WriteNodePrimitives(GltfNode node, Options opt)
        {
            // Positions and normals are flattened to three floats per vertex, so global vertex n
            // occupies entries 3n to 3n+2.
            List<float> allPositions = new List<float>(vertices.Count * 3);
            List<float> allNormals = new List<float>(vertices.Count * 3);

            foreach (TessellationVertex v in GetExportVertices(opt.TessellationOptions))
            {
                allPositions.AddRange(Array.ConvertAll(v.Points, value => (float)value));
                allNormals.AddRange(Array.ConvertAll(v.Normals, value => (float)value));
            }

            // Sorting places faces of equal colour next to each other, so the grouping loop below
            // opens one primitive per colour run rather than per colour change in face order.
            faceMaps.Sort(CompareFaceMeshes);

            List<RgbColor> colors = new List<RgbColor>();
            Dictionary<int, int> localIds = new Dictionary<int, int>();
            List<List<float>> positionGroups = new List<List<float>>();
            List<float> groupPositions = null;
            List<List<float>> normalGroups = new List<List<float>>();
            List<float> groupNormals = null;
            List<List<int>> indexGroups = new List<List<int>>();
            List<int> groupIndices = null;

            if (faceMaps.Count <= 0)
                return true;

            int groupVertexCount = 0;
            // The initial 0 forces the first face map to open a group. A face with no colour uses
            // key -1.
            int colorKey = 0;

            foreach (FaceTriangleMap faceMap in faceMaps)
            {
                RgbColor faceColor = faceMap.GetColor();
                int key = faceColor != null ? faceColor.GroupKey : -1;

                // Each new group gets its own colour entry, vertex remap and lists. The lists
                // colors, positionGroups, normalGroups and indexGroups always grow together, so
                // index i refers to the same primitive in all four.
                if (colorKey == 0 || colorKey != key)
                {
                    colors.Add(faceMap.GetColor());
                    localIds = new Dictionary<int, int>();
                    groupPositions = new List<float>();
                    positionGroups.Add(groupPositions);
                    groupNormals = new List<float>();
                    normalGroups.Add(groupNormals);
                    groupIndices = new List<int>();
                    indexGroups.Add(groupIndices);
                    groupVertexCount = 0;
                    colorKey = key;
                }

                foreach (int[] facet in faceMap.GetFaceIndexGroups())
                {
                    // With per-face vertices, a primitive is split once its vertex count passes
                    // MaxMeshVertices. The check runs before each triangle, so a primitive
                    // can end up to three vertices over the limit. The split copies the current
                    // colour.
                    if (opt.TessellationOptions.SplitMeshes && groupVertexCount > opt.TessellationOptions.MaxMeshVertices)
                    {
                        colors.Add(colors[colors.Count - 1]);
                        // A fresh remap is needed because local indices restart at 0 in the new
                        // primitive.
                        localIds = new Dictionary<int, int>();
                        groupPositions = new List<float>();
                        positionGroups.Add(groupPositions);
                        groupNormals = new List<float>();
                        normalGroups.Add(groupNormals);
                        groupIndices = new List<int>();
                        indexGroups.Add(groupIndices);
                        groupVertexCount = 0;
                    }

                    int[] localindices = new int[3]; int localindex = 0;

                    // localIds maps global vertex indices to indices local to this primitive. A vertex
                    // shared by several triangles is stored once per primitive and reused. It is
                    // stored again in any other primitive that uses it.
                    foreach (var ind in facet)
                    {
                        if (localIds.ContainsKey(ind))
                        {
                            localindices[localindex] = localIds[ind];
                        }
                        else
                        {
                            // Each stored vertex adds three floats, so the next local id is the
                            // current float count divided by 3. For example, with 12 floats stored
                            // the new vertex gets id 4.
                            int id = groupPositions.Count / 3;
                            localIds.Add(ind, id);
                            localindices[localindex] = id;
                            groupPositions.AddRange(new float[] { allPositions[ind * 3], allPositions[ind * 3 + 1], allPositions[ind * 3 + 2] });
                            groupNormals.AddRange(new float[] { allNormals[ind * 3], allNormals[ind * 3 + 1], allNormals[ind * 3 + 2] });
                        }

                        groupVertexCount++;
                        localindex = localindex + 1;
                    }

                    // Exactly three local indices are written per facet, so the triangle list
                    // keeps its three-indices-per-triangle layout.
                    groupIndices.AddRange(localindices);
                }
            }

            // One mesh per node, with one primitive per colour group.
            GltfMesh mesh = node.CreateMesh(node.Name);

            for (int i = 0; i < indexGroups.Count; i++)
            {
                GltfPrimitive primitive = mesh.CreatePrimitive();

                // Every primitive of this component derives the same name, so their data goes to
                // one shared buffer file. Characters that are not allowed in file names become
                // underscores before hashing.
                var uri = componentData.Name;
                uri = uri.Replace(" ", "_");
                uri = uri.Replace("/", "_");
                uri = uri.Replace("\\", "_");
                uri = uri.Replace(":", "_");
                uri = uri.Replace("*", "_");
                uri = uri.Replace("?", "_");
                uri = uri.Replace("\"", "_");
                uri = uri.Replace("<", "_");
                uri = uri.Replace(">", "_");

                using (MD5 md5 = MD5.Create())
                {
                    var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(uri));
                    // The MD5 digest is written as 32 lowercase hex characters, giving a
                    // fixed-length file name.
                    uri = string.Concat(hash.Select(b => b.ToString("x2")));
                }

                uri = uri + ".bin";

                // A null uri means the data is embedded in the GLB rather than written to a
                // separate .bin file.
                if (opt.CreateBinaryFile && opt.EmbedFilesAtGlb)
                    uri = null;

                long triangleCount = indexGroups[i].Count / 3;

                // Simplification rewrites the three group lists in place, so the calls below write
                // the reduced data.
                if (opt.Simplify && triangleCount > opt.SimplifyThreshold)
                {
                    if (!SimplifyMesh(opt, indexGroups[i], positionGroups[i], normalGroups[i]))
                        return false;
                }

                bool compressed = opt.Compress;

                primitive.SetIndices(uri, indexGroups[i].ToArray(), compressed);
                primitive.SetVertices(uri, positionGroups[i].ToArray(), compressed);
                primitive.SetNormals(uri, normalGroups[i].ToArray(), compressed);

                if (opt.Compress)
                {
                    byte[] dracoData = null;

                    uint dracoOffset = 0;
                    uint positionAttribute = 0;
                    uint normalAttribute = 0;

                    // The CLR allows an int[] to be reinterpreted as uint[] through object, so
                    // this reuses the same array without converting it. Indices are never negative
                    // here.
                    uint[] dracoIndices = (uint[])(object)indexGroups[i].ToArray();

                    if (!DracoCompressionHelper.MakeDracoMesh(dracoIndices, positionGroups[i].ToArray(), normalGroups[i].ToArray(),
                        out dracoData, out dracoOffset, out positionAttribute, out normalAttribute))
                        throw new Exception("Draco compression failed");

                    GltfBuffer buffer = mesh.GltfBufferViews.GetOrCreateBuffer(uri);

                    GltfBufferView dracoBufferView = mesh.GltfBufferViews.CreateBufferView(buffer);
                    // The compressed mesh gets its own buffer view in the same buffer as the
                    // primitive's other data. Its attribute ids link POSITION and NORMAL to the
                    // Draco streams.
                    dracoBufferView.SetData(1, dracoData, false);

                    KHR_draco_mesh_compressionGltfExtension dracoExtension = new KHR_draco_mesh_compressionGltfExtension();

                    dracoExtension.GltfBufferView = dracoBufferView;

                    dracoExtension.Attributes.Add("POSITION", (int)positionAttribute);

                    dracoExtension.Attributes.Add("NORMAL", (int)normalAttribute);

                    primitive.Extensions.Add(dracoExtension.Name, dracoExtension);
                }

                // A group whose faces had no colour falls back to the component material. With
                // neither, the primitive gets no material.
                RgbColor materialColor = colors[i] ?? componentData.Material;

                if (materialColor != null)
                {
                    // Materials are shared by name, and a colour without a name is named by its key.
                    // Only the first primitive that creates a material sets its colour.
                    GltfMaterial material = primitive.GetOrCreateMaterial(materialColor.Name ?? "Material" + materialColor.GroupKey);

                    if (!material.HasPbrMetallicRoughness)
                    {
                        // Alpha is the inverse of transparency. For example, a transparency of
                        // 0.25 gives an alpha of 0.75.
                        material.SetBaseColor((float)materialColor.R, (float)materialColor.G, (float)materialColor.B, (float)(1d - materialColor.Transparency));
                        material.SetShininess((float)materialColor.Shininess);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a new list of transformed vertices, and the vertices field itself is not
        /// reassigned, so each call starts from the untransformed data.
        /// </summary>
        private List<TessellationVertex> GetExportVertices(TessellationOptions tessOptions)
        {
            // Every vertex is scaled, as the node translations are.
            List<TessellationVertex> result = new List<TessellationVertex>(vertices.Count);

            foreach (TessellationVertex vertex in vertices)
            {
                result.Add(vertex.Transform(tessOptions.ScaleFactor, TessellationVertex.DefaultTransform));
            }

            return result;
        }

        /// <summary>
        /// Fills vertices and faceMaps. Any early return leaves both null, which FaceMeshCount
        /// reports as zero.
        /// </summary>
        private void Tessellate(IBody2 oBody, IModelDoc2 oModelDoc, string configurationName, TessellationOptions opt, RgbColor bodyColor)
        {
            ITessellation tess = oBody.GetTessellation(null) as ITessellation;

            if (tess == null)
                return;

            // Face-to-facet and edge maps, vertex parameters and normals are requested because the
            // FaceTriangleMap and TessellationVertex constructors read them from this
            // tessellation.
            tess.NeedFaceFacetMap = true;
            tess.NeedVertexParams = true;
            tess.NeedVertexNormal = true;
            tess.ImprovedQuality = true;
            tess.NeedEdgeFinMap = true;
            tess.MatchType = 0;

            if (opt.UseCustomTessellation)
            {
                // Angles are converted from degrees to radians: 10 degrees gives 10/360 × 2π ≈
                // 0.1745.
                tess.CurveChordAngleTolerance = opt.MaxTessellationAngle / 360d * 2d * Math.PI;
                // Length options are divided by 1000, so 0.5 becomes 0.0005. SolidWorks API
                // lengths are in metres, which means these options are taken as millimetres.
                tess.SurfacePlaneTolerance = opt.MaxChordDeviation / 1000d;
                tess.SurfacePlaneAngleTolerance = opt.MaxTessellationAngle / 360d * 2d * Math.PI;
                tess.CurveChordTolerance = opt.MaxChordDeviation / 1000d;
                tess.MaxFacetWidth = opt.MaxFacetWidth / 1000d;
                tess.MinFacetWidth = opt.MinFacetWidth / 1000d;
            }

            if (!tess.Tessellate())
                return;

            // In per-face mode the vertex list starts empty, and each FaceTriangleMap fills it.
            // Otherwise it holds every tessellation vertex in order, and VertexCount records how many
            // there are.
            if (opt.SplitMeshes)
            {
                vertices = new List<TessellationVertex>();
            }
            else
            {
                VertexCount = tess.GetVertexCount();

                vertices = new List<TessellationVertex>(VertexCount);

                for (int i = 0; i < VertexCount; i++)
                {
                    vertices.Add(new TessellationVertex(tess, i));
                }
            }

            faceMaps = new List<FaceTriangleMap>(tess.GetVertexCount());

            // Faces are visited in the order the body returns them. Their order only matters until
            // WriteNodePrimitives sorts them by colour.
            foreach (IFace2 face in ((object[])oBody.GetFaces()).Cast<IFace2>())
            {
                Feature feature = (Feature)face.GetFeature();
                RgbColor faceColor;

                // Colour precedence is an overriding body colour, then a feature colour (cached by
                // name), then the exporter's colour, then the body colour. Faces with no feature and no
                // body colour are skipped.
                if (bodyColor != null && bodyColor.OverridesFaces)
                {
                    faceColor = bodyColor;
                }
                else if (feature != null)
                {
                    string featureName = feature.Name;

                    if (featureColors.ContainsKey(featureName))
                    {
                        faceColor = featureColors[featureName];
                    }
                    else
                    {
                        faceColor = entityResolver.ResolveFromFeature(feature, configurationName);

                        if (faceColor == null)
                            faceColor = Color;
                    }
                }
                else if (bodyColor != null)
                {
                    faceColor = bodyColor;
                }
                else
                {
                    continue;
                }

                FaceTriangleMap faceMap = new FaceTriangleMap(face, oModelDoc, configurationName, tess, faceColor, entityResolver, opt.SplitMeshes, vertices);

                // Faces that produced no triangles are dropped, so every stored face map
                // contributes at least one facet.
                if (faceMap.GetFaceIndexGroups().Count == 0)
                    continue;

                faceMaps.Add(faceMap);
            }
        }

        /// <summary>
        /// Reduces one primitive to SimplifyRatio of its triangle count and writes the result back
        /// into the caller's lists. Any exception is printed and reported as false, leaving the
        /// lists in whatever state they had reached.
        /// </summary>
        private bool SimplifyMesh(Options opt, List<int> indices, List<float> positions, List<float> normals)
        {
            try
            {
                g3.DMesh3 mesh = g3.DMesh3Builder.Build<float, int, float>(positions, indices, normals, null);

                // The result is truncated. With 1000 triangles and a ratio of 0.3, the target is
                // 300.
                int targetCount = (int)(mesh.TriangleCount * opt.SimplifyRatio);

                g3.Reducer reducer = new g3.Reducer(mesh)
                {
                    PreserveBoundaryShape = true
                };

                // All boundary edges are fixed, so open borders of the mesh keep their exact
                // outline while the interior is reduced.
                reducer.SetExternalConstraints(new g3.MeshConstraints());
                g3.MeshConstraintUtil.FixAllBoundaryEdges(reducer.Constraints, mesh);

                reducer.ReduceToTriangleCount(targetCount);

                // The lists are cleared only after reduction has succeeded. An exception before
                // this point leaves the original data intact.
                indices.Clear();
                positions.Clear();
                normals.Clear();

                g3.IMesh reducedMesh = mesh;
                int nextVertexId = 0;
                // Vertex ids can have gaps after reduction. compactIds renumbers them to 0..n-1 so that
                // positions, normals and indices stay aligned.
                int[] compactIds = new int[reducedMesh.MaxVertexID];

                foreach (int vid in reducedMesh.VertexIndices())
                {
                    compactIds[vid] = nextVertexId++;

                    g3.Vector3d position = reducedMesh.GetVertex(vid);
                    positions.AddRange(new float[] { (float)position[0], (float)position[1], (float)position[2] });

                    g3.Vector3d n = reducedMesh.GetVertexNormal(vid);
                    normals.AddRange(new float[] { (float)n[0], (float)n[1], (float)n[2] });
                }

                foreach (int tid in reducedMesh.TriangleIndices())
                {
                    // Index3i is a struct, so remapping changes this local copy and not the
                    // triangle stored in the mesh.
                    g3.Index3i triangle = reducedMesh.GetTriangle(tid);
                    triangle[0] = compactIds[triangle[0]];
                    triangle[1] = compactIds[triangle[1]];
                    triangle[2] = compactIds[triangle[2]];

                    indices.AddRange(new int[] { triangle[0], triangle[1], triangle[2] });
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Faces without a colour sort first, and coloured faces follow in ascending SortKey order.
        /// For example, keys null, 5, 2 sort to null, 2, 5.
        /// </summary>
        private static int CompareFaceMeshes(FaceTriangleMap x, FaceTriangleMap y)
        {
            if (x.GetColor() == null)
                return y.GetColor() == null ? 0 : -1;

            if (y.GetColor() == null)
                return 1;

            return x.GetColor().SortKey.CompareTo(y.GetColor().SortKey);
        }
    }
}
