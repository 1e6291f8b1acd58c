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
        private readonly Dictionary<string, RgbColor> featureColors;
        private readonly EntityResolver entityResolver;
        private readonly ComponentData componentData;
        private List<FaceTriangleMap> faceMaps;
        private List<TessellationVertex> vertices;
        private RgbColor rootNode;
        private readonly string name;
        private int index;

        public BodyMeshExporter(string name, IBody2 body, IModelDoc2 document, string path, ComponentData component, TessellationOptions tessOptions, EntityResolver resolver)
        {
            this.name = name;
            entityResolver = resolver;
            featureColors = new Dictionary<string, RgbColor>();

            // The component colour wins when it is the component's own appearance. Otherwise it is
            // used only when the body has no colour of its own.
            if (component.HasOwnerData)
            {
                RootNode = component.Material;
            }
            else
            {
                RootNode = resolver.ResolveFromBody(body);

                if (RootNode == null)
                    RootNode = component.Material;
            }

            componentData = component;

            Tessellate(body, document, path, tessOptions, RootNode);
        }

        /// <summary>
        /// This constructor is used only for child exporters, which fill their geometry from a
        /// parent.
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
                if (faceMaps == null)
                    return 0;

                return faceMaps.Count;
            }
        }

        public RgbColor RootNode
        {
            get { return rootNode; }
            private set { rootNode = value; }
        }

        public string Name
        {
            get { return name; }
        }

        public int Index
        {
            get { return index; }
            private set { index = value; }
        }

        /// <summary>
        /// The child shares the parent's vertex and face lists by reference, with no tessellation
        /// of its own. Only the root colour and the component differ.
        /// </summary>
        public BodyMeshExporter CreateChildExporter(ComponentData component, RgbColor color)
        {
            BodyMeshExporter child = new BodyMeshExporter(Name, component);
            child.Index = Index;
            child.RootNode = color;
            child.vertices = vertices;
            child.faceMaps = faceMaps;
            return child;
        }

        public bool WriteNodePrimitives(GltfNode node, Options opt)
        {
            List<float> Vert = new List<float>(vertices.Count * 3);
            List<float> VertNorm = new List<float>(vertices.Count * 3);

            foreach (TessellationVertex v in GetExportVertices(opt.TessellationOptions))
            {
                Vert.AddRange(Array.ConvertAll(v.Points, value => (float)value));
                VertNorm.AddRange(Array.ConvertAll(v.Normals, value => (float)value));
            }

            // Sorting puts faces with equal colour next to each other, so each colour run becomes
            // one primitive. Faces with no colour sort first. The list is shared with child
            // exporters, so they see this order as well.
            faceMaps.Sort(CompareFaceMeshes);

            List<RgbColor> colors = new List<RgbColor>();
            Dictionary<int, int> fv = new Dictionary<int, int>();
            List<List<float>> vvs = new List<List<float>>();
            List<float> Vert_ = null;
            List<List<float>> vns = new List<List<float>>();
            List<float> VertNorm_ = null;
            List<List<int>> fasin = new List<List<int>>();
            List<int> flat_indices = null;

            // An empty face list adds no mesh to the node and still counts as success.
            if (faceMaps.Count <= 0)
                return true;

            int _VertexCount = 0;
            int colorKey = 0;

            foreach (FaceTriangleMap faceMap in faceMaps)
            {
                RgbColor faceColor = faceMap.GetFace();
                int key = faceColor != null ? faceColor.GroupKey : -1;

                // colorKey starts at 0, so the first face always opens a group. After that, a new
                // primitive starts each time the colour key changes. A null colour uses key -1.
                if (colorKey == 0 || colorKey != key)
                {
                    colors.Add(faceMap.GetFace());
                    fv = new Dictionary<int, int>();
                    Vert_ = new List<float>();
                    vvs.Add(Vert_);
                    VertNorm_ = new List<float>();
                    vns.Add(VertNorm_);
                    flat_indices = new List<int>();
                    fasin.Add(flat_indices);
                    _VertexCount = 0;
                    colorKey = key;
                }

                foreach (int[] fa in faceMap.GetFaceIndexGroups())
                {
                    // With per-face vertices, a primitive is split once its vertex count passes
                    // MaxVerticesPerPrimitive. The check runs before each triangle, so a primitive
                    // can end up to three vertices over the limit. The split copies the current
                    // colour.
                    if (opt.TessellationOptions.SplitMeshes && _VertexCount > opt.TessellationOptions.MaxMeshVertices)
                    {
                        colors.Add(colors[colors.Count - 1]);
                        fv = new Dictionary<int, int>();
                        Vert_ = new List<float>();
                        vvs.Add(Vert_);
                        VertNorm_ = new List<float>();
                        vns.Add(VertNorm_);
                        flat_indices = new List<int>();
                        fasin.Add(flat_indices);
                        _VertexCount = 0;
                    }

                    int[] localindices = new int[3]; int localindex = 0;

                    // fv maps global vertex indices to indices local to this primitive. A vertex
                    // shared by several triangles is stored once per primitive and reused. It is
                    // stored again in any other primitive that uses it.
                    foreach (var ind in fa)
                    {
                        if (fv.ContainsKey(ind))
                        {
                            localindices[localindex] = fv[ind];
                        }
                        else
                        {
                            // Local ids are dense from zero. With 12 floats already stored, the
                            // next vertex gets id 4.
                            int id = Vert_.Count / 3;
                            fv.Add(ind, id);
                            localindices[localindex] = id;
                            Vert_.AddRange(new float[] { Vert[ind * 3], Vert[ind * 3 + 1], Vert[ind * 3 + 2] });
                            VertNorm_.AddRange(new float[] { VertNorm[ind * 3], VertNorm[ind * 3 + 1], VertNorm[ind * 3 + 2] });
                        }

                        _VertexCount++;
                        localindex = localindex + 1;
                    }

                    flat_indices.AddRange(localindices);
                }
            }

            GltfMesh mesh = node.CreateMesh(node.Name);

            for (int i = 0; i < fasin.Count; i++)
            {
                GltfPrimitive primitive = mesh.CreatePrimitive();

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
                    // The sanitised component name is hashed to 32 hex characters. The same name
                    // always gives the same file name. Names that differ only in the replaced
                    // characters give the same buffer name.
                    var ee = md5.ComputeHash(Encoding.UTF8.GetBytes(uri));
                    uri = string.Concat(ee.Select(b => b.ToString("x2")));
                }

                uri = uri + ".bin";

                // A null uri keeps the data in the single binary buffer instead of a separate .bin
                // file.
                if (opt.CreateBinaryFile && opt.EmbedFilesAtGlb)
                    uri = null;

                // The triangle count is read before simplifying. So the threshold tests the mesh
                // as grouped, and the reduced size is never compared.
                long triangleCount = fasin[i].Count / 3;

                if (opt.Simplify && triangleCount > opt.SimplifyThreshold)
                {
                    if (!SimplifyMesh(opt, fasin[i], vvs[i], vns[i]))
                        return false;
                }

                bool compressed = opt.Compress;

                primitive.SetIndices(uri, fasin[i].ToArray(), compressed);
                primitive.SetVertices(uri, vvs[i].ToArray(), compressed);
                primitive.SetNormals(uri, vns[i].ToArray(), compressed);

                if (opt.Compress)
                {
                    byte[] nbbc = null;

                    uint bcoffset = 0;
                    uint positionAttribute = 0;
                    uint normalAttribute = 0;

                    // The int array is reinterpreted as uint through an object cast. The CLR
                    // allows this between arrays of same-size integers, and the indices are
                    // non-negative.
                    uint[] dracoIndices = (uint[])(object)fasin[i].ToArray();

                    // A Draco failure throws an exception, while a simplify failure only returns
                    // false.
                    if (!DracoCompressionHelper.MakeDracoMesh(dracoIndices, vvs[i].ToArray(), vns[i].ToArray(),
                        out nbbc, out bcoffset, out positionAttribute, out normalAttribute))
                        throw new Exception("Draco compression failed");

                    GltfBuffer buffer = mesh.GltfBufferViews.GetOrCreateBuffer(uri);

                    GltfBufferView bcompresed = mesh.GltfBufferViews.CreateBufferView(buffer);
                    bcompresed.SetData(1, nbbc, false);

                    KHR_draco_mesh_compressionGltfExtension dm = new KHR_draco_mesh_compressionGltfExtension();

                    dm.GltfBufferView = bcompresed;

                    dm.Attributes.Add("POSITION", (int)positionAttribute);

                    dm.Attributes.Add("NORMAL", (int)normalAttribute);

                    primitive.Extensions.Add(dm.Name, dm);
                }

                // A primitive with no face colour falls back to the component colour. If both are
                // null, no material is added.
                RgbColor materialColor = colors[i] ?? componentData.Material;

                if (materialColor != null)
                {
                    // Materials are shared by name, and a colour without a name is named by its key.
                    // Only the first primitive that creates a material sets its colour.
                    GltfMaterial material = primitive.GetOrCreateMaterial(materialColor.Name ?? "Material" + materialColor.GroupKey);

                    if (!material.HasPbrMetallicRoughness)
                    {
                        // Alpha is the opposite of transparency. A transparency of 0.3 gives an
                        // alpha of 0.7.
                        material.SetBaseColor((float)materialColor.R, (float)materialColor.G, (float)materialColor.B, (float)(1d - materialColor.Transparency));
                        material.SetShininess((float)materialColor.Shininess);
                    }
                }
            }

            return true;
        }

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

        private void Tessellate(IBody2 oBody, IModelDoc2 oModelDoc, string path, TessellationOptions opt, RgbColor bodyColor)
        {
            ITessellation tess = oBody.GetTessellation(null) as ITessellation;

            // If tessellation is unavailable or fails, faceMaps and vertices stay null, and
            // FaceMeshCount reports 0.
            if (tess == null)
                return;

            tess.NeedFaceFacetMap = true;
            tess.NeedVertexParams = true;
            tess.NeedVertexNormal = true;
            tess.ImprovedQuality = true;
            tess.NeedEdgeFinMap = true;
            tess.MatchType = 0;

            if (opt.UseCustomTessellation)
            {
                // Degrees are converted to radians, so 30 degrees becomes about 0.5236.
                tess.CurveChordAngleTolerance = opt.MaxTessellationAngle / 360d * 2d * Math.PI;
                // Millimetres are converted to metres, so 0.5 mm becomes 0.0005.
                tess.SurfacePlaneTolerance = opt.MaxChordDeviation / 1000d;
                tess.SurfacePlaneAngleTolerance = opt.MaxTessellationAngle / 360d * 2d * Math.PI;
                tess.CurveChordTolerance = opt.MaxChordDeviation / 1000d;
                tess.MaxFacetWidth = opt.MaxFacetWidth / 1000d;
                tess.MinFacetWidth = opt.MinFacetWidth / 1000d;
            }

            if (!tess.Tessellate())
                return;

            // In per-face mode the vertex list starts empty, and each FaceTriangleMap fills it.
            // Otherwise it holds every tessellation vertex in order, and Index records how many
            // there are.
            if (opt.SplitMeshes)
            {
                vertices = new List<TessellationVertex>();
            }
            else
            {
                Index = tess.GetVertexCount();

                vertices = new List<TessellationVertex>(Index);

                for (int i = 0; i < Index; i++)
                {
                    vertices.Add(new TessellationVertex(tess, i));
                }
            }

            faceMaps = new List<FaceTriangleMap>(tess.GetVertexCount());

            foreach (IFace2 face in ((object[])oBody.GetFaces()).Cast<IFace2>())
            {
                Feature feature = (Feature)face.GetFeature();
                RgbColor faceColor;

                // Colour precedence is an overriding body colour, then a feature colour (cached by
                // name), then the root colour, then the body colour. Faces with no feature and no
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
                        faceColor = entityResolver.ResolveFromFeature(feature, path);

                        if (faceColor == null)
                            faceColor = RootNode;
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

                FaceTriangleMap faceMap = new FaceTriangleMap(face, oModelDoc, path, tess, faceColor, entityResolver, opt.SplitMeshes, vertices);

                // Faces that give no triangles are left out, so every stored map has at least one
                // triangle.
                if (faceMap.GetFaceIndexGroups().Count == 0)
                    continue;

                faceMaps.Add(faceMap);
            }
        }

        private bool SimplifyMesh(Options opt, List<int> indices, List<float> positions, List<float> normals)
        {
            try
            {
                g3.DMesh3 mesh_ = g3.DMesh3Builder.Build<float, int, float>(positions, indices, normals, null);

                // The target is a fraction of the current count. For example, 10000 triangles with
                // a ratio of 0.25 gives 2500.
                int targetCount = (int)(mesh_.TriangleCount * opt.SimplifyRatio);

                g3.Reducer _reducer = new g3.Reducer(mesh_)
                {
                    PreserveBoundaryShape = true
                };

                // Boundary edges are fixed so that a reduced group still meets the neighbouring
                // groups along the same outline.
                _reducer.SetExternalConstraints(new g3.MeshConstraints());
                g3.MeshConstraintUtil.FixAllBoundaryEdges(_reducer.Constraints, mesh_);

                _reducer.ReduceToTriangleCount(targetCount);

                indices.Clear();
                positions.Clear();
                normals.Clear();

                g3.IMesh cc = mesh_;
                int dd = 0;
                // Vertex ids can have gaps after reduction. ff compacts them to 0..n-1 so that
                // positions, normals and indices stay aligned.
                int[] ff = new int[cc.MaxVertexID];

                foreach (int vid in cc.VertexIndices())
                {
                    ff[vid] = dd++;

                    g3.Vector3d d = cc.GetVertex(vid);
                    positions.AddRange(new float[] { (float)d[0], (float)d[1], (float)d[2] });

                    g3.Vector3d n = cc.GetVertexNormal(vid);
                    normals.AddRange(new float[] { (float)n[0], (float)n[1], (float)n[2] });
                }

                foreach (int tid in cc.TriangleIndices())
                {
                    g3.Index3i tmp = cc.GetTriangle(tid);
                    tmp[0] = ff[tmp[0]];
                    tmp[1] = ff[tmp[1]];
                    tmp[2] = ff[tmp[2]];

                    indices.AddRange(new int[] { tmp[0], tmp[1], tmp[2] });
                }

                return true;
            }
            catch (Exception a)
            {
                Console.WriteLine(a);
                return false;
            }
        }

        /// <summary>
        /// Null colours order before any colour. Non-null colours are ordered by SortKey.
        /// </summary>
        private static int CompareFaceMeshes(FaceTriangleMap x, FaceTriangleMap y)
        {
            if (x.GetFace() == null)
                return y.GetFace() == null ? 0 : -1;

            if (y.GetFace() == null)
                return 1;

            return x.GetFace().SortKey.CompareTo(y.GetFace().SortKey);
        }
    }
}
