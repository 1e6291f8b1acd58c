/*
 * Builds one face's display color and its triangles as groups of vertex indices from a
 * tessellation. The constructor first chooses the color, then walks the face's facets, collecting
 * each facet's distinct fin end vertices. It stores either raw tessellation vertex indices or
 * positions in a caller-owned vertex list that it appends to. The two getters read the results
 * back.
 */
using System.Collections.Generic;
using ColorModel;
using EntityReferenceCache;
using SolidWorks.Interop.sldworks;

namespace FaceTessellation
{
    internal class FaceTriangleMap
    {
        public FaceTriangleMap(IFace2 face, IModelDoc2 model, string configurationName, ITessellation tessellation, RgbColor color, EntityResolver resolver, bool useSharedVertices, List<TessellationVertex> vertices)
        {
            // An overriding color wins; otherwise the color resolved from the face is used,
            // falling back to the given color when that resolves to null.
            if (color != null && color.OverridesFaces)
            {
                faceColor = color;
            }
            else
            {
                faceColor = resolver.ResolveFromFace(face, configurationName, model);
                if (GetColor() == null)
                {
                    faceColor = color;
                }
            }
            // The capacity is the tessellation's total facet count, not this face's.
            faceIndexGroups = new List<int[]>(tessellation.GetFacetCount());
            if (tessellation.GetFacetCount() == 0)
            {
                return;
            }
            // Any exception ends the walk silently, keeping the groups built so far.
            try
            {
                int[] facets = (int[])tessellation.GetFaceFacets(face);
                for (int facetCount = facets.Length, i = 0; i < facetCount; i++)
                {
                    int[] fins = (int[])tessellation.GetFacetFins(facets[i]);
                    List<int> vertexIndices = new List<int>();
                    // Both ends of each of the three fins are added, skipping duplicates, so a
                    // facet yields its distinct vertices.
                    for (int j = 0; j < 3; j++)
                    {
                        int[] finVertices = (int[])tessellation.GetFinVertices(fins[j]);
                        if (!vertexIndices.Contains(finVertices[0]))
                        {
                            vertexIndices.Add(finVertices[0]);
                        }
                        if (!vertexIndices.Contains(finVertices[1]))
                        {
                            vertexIndices.Add(finVertices[1]);
                        }
                    }
                    // Each vertex is appended anew, even if already present, so a list holding 10
                    // items gives a facet 10, 11, 12.
                    if (useSharedVertices)
                    {
                        List<int> sharedIndices = new List<int>();
                        foreach (int vertexIndex in vertexIndices)
                        {
                            vertices.Add(new TessellationVertex(tessellation, vertexIndex));
                            sharedIndices.Add(vertices.Count - 1);
                        }
                        GetFaceIndexGroups().Add(sharedIndices.ToArray());
                    }
                    else
                    {
                        GetFaceIndexGroups().Add(vertexIndices.ToArray());
                    }
                }
            }
            catch
            {
            }
        }

        public List<int[]> GetFaceIndexGroups()
        {
            return faceIndexGroups;
        }

        public RgbColor GetColor()
        {
            return faceColor;
        }

        private readonly List<int[]> faceIndexGroups;

        private readonly RgbColor faceColor;
    }
}
