// Stand-in for HelixToolkit.SharpDX.Core: the geometry collections, meshes, lines, hit tests and nearest-point search.
using System;
using System.Collections.Generic;
using SharpDX;

namespace HelixToolkit.SharpDX.Core
{
    public class FastList<T> : List<T>
    {
        public FastList() { }
        public FastList(int capacity) : base(capacity) { }
        public FastList(IEnumerable<T> items) : base(items) { }

        /// <summary>Sets Count: drops the items past it or adds default items.</summary>
        public void Resize(int count)
        {
            if (count < Count) RemoveRange(count, Count - count);
            else if (count > Count) AddRange(new T[count - Count]);
        }
    }

    public sealed class Vector3Collection : FastList<Vector3>
    {
        public Vector3Collection() { }
        public Vector3Collection(int capacity) : base(capacity) { }
        public Vector3Collection(IEnumerable<Vector3> items) : base(items) { }
    }

    public sealed class IntCollection : FastList<int>
    {
        public IntCollection() { }
        public IntCollection(int capacity) : base(capacity) { }
        public IntCollection(IEnumerable<int> items) : base(items) { }
    }

    public sealed class Color4Collection : FastList<Color4>
    {
        public Color4Collection() { }
        public Color4Collection(IEnumerable<Color4> items) : base(items) { }
    }

    public abstract class Geometry3D
    {
        Vector3Collection _positions;

        /// <summary>Setting the positions recomputes the bounds.</summary>
        public Vector3Collection Positions
        {
            get => _positions;
            set { _positions = value; UpdateBounds(); }
        }
        public IntCollection Indices { get; set; }
        public Color4Collection Colors { get; set; }
        public BoundingBox Bound { get; private set; }
        public BoundingSphere BoundingSphere { get; private set; }

        public virtual void UpdateBounds()
        {
            if (_positions == null || _positions.Count == 0)
            {
                Bound = default;
                BoundingSphere = default;
                return;
            }
            var tPoints = _positions.ToArray();
            Bound = BoundingBox.FromPoints(tPoints);
            BoundingSphere = BoundingSphere.FromPoints(tPoints);
        }

        /// <summary>Positions were changed in place.</summary>
        public void UpdateVertices() => UpdateBounds();

        /// <summary>Indices were changed in place; without render buffers there is nothing to refresh.</summary>
        public void UpdateTriangles() { }
    }

    public class LineGeometry3D : Geometry3D { }

    public class MeshGeometry3D : Geometry3D
    {
        /// <summary>The same storage as Indices.</summary>
        public IntCollection TriangleIndices
        {
            get => Indices;
            set => Indices = value;
        }
        public Vector3Collection Normals { get; set; }

        /// <summary>Null until UpdateOctree; the search always reads the current positions.</summary>
        public IOctreeBasic Octree { get; private set; }

        /// <summary>
        /// Here this only creates a brute-force nearest-point search over all triangles, which
        /// reads the current positions on each query. HelixToolkit instead builds a spatial octree
        /// over the mesh.
        /// </summary>
        public void UpdateOctree(bool force = false)
        {
            if (force || Octree == null) Octree = new NearestSearch(this);
        }

        public void ClearOctree() => Octree = null;

        /// <summary>Adds the nearest intersection of the world-space ray with the mesh placed by modelMatrix; the ray is
        /// taken into model space, so Distance is measured along the world ray.</summary>
        public virtual bool HitTest(HitTestContext context, Matrix modelMatrix, ref List<HitTestResult> hits, object originalSource)
        {
            if (Positions == null || Indices == null) return false;
            var w = context.RayWS;
            var tInverse = Matrix.Invert(modelMatrix);
            var tRay = new Ray(Vector3.TransformCoordinate(w.Position, tInverse), Vector3.TransformNormal(w.Direction, tInverse));
            int tBest = -1;
            float tBestT = 0;
            for (int t = 0; t + 2 < Indices.Count; t += 3)
            {
                Vector3 a = Positions[Indices[t]], b = Positions[Indices[t + 1]], c = Positions[Indices[t + 2]];
                if (tRay.Intersects(ref a, ref b, ref c, out float d) && (tBest < 0 || d < tBestT))
                {
                    tBest = t;
                    tBestT = d;
                }
            }
            if (tBest < 0) return false;
            Vector3 World(int i) => Vector3.TransformCoordinate(Positions[Indices[tBest + i]], modelMatrix);
            (hits ??= new List<HitTestResult>()).Add(Result(tBestT * w.Direction.Length(), w.Position + w.Direction * tBestT, World(0), World(1), World(2), originalSource));
            return true;
        }

        HitTestResult Result(float distance, Vector3 point, Vector3 a, Vector3 b, Vector3 c, object source) => new HitTestResult
        {
            Distance = distance,
            PointHit = point,
            NormalAtHit = Vector3.Normalize(Vector3.Cross(b - a, c - a)),
            Geometry = this,
            ModelHit = source,
        };

        /// <summary>Brute-force nearest surface point over all triangles.</summary>
        sealed class NearestSearch : IOctreeBasic
        {
            readonly MeshGeometry3D _mesh;
            public NearestSearch(MeshGeometry3D mesh) { _mesh = mesh; }

            public bool FindNearestPointFromPoint(HitTestContext context, ref Vector3 point, ref List<HitTestResult> hits, float heuristicSearchFactor = 1f)
            {
                var p = _mesh.Positions;
                var idx = _mesh.Indices;
                HitTestResult tBest = null;
                for (int t = 0; p != null && idx != null && t + 2 < idx.Count; t += 3)
                {
                    Vector3 a = p[idx[t]], b = p[idx[t + 1]], c = p[idx[t + 2]];
                    Collision.ClosestPointPointTriangle(ref point, ref a, ref b, ref c, out Vector3 q);
                    float d = Vector3.Distance(point, q);
                    if (tBest == null || d < tBest.Distance) tBest = _mesh.Result(d, q, a, b, c, _mesh);
                }
                if (tBest == null) return false;
                (hits ??= new List<HitTestResult>()).Add(tBest);
                return true;
            }
        }
    }

    public interface IOctreeBasic
    {
        bool FindNearestPointFromPoint(HitTestContext context, ref Vector3 point, ref List<HitTestResult> hits, float heuristicSearchFactor = 1f);
    }

    public interface IRenderMatrices { }

    public class HitTestContext
    {
        public HitTestContext(IRenderMatrices metrices, ref Ray rayWS)
        {
            RenderMatrices = metrices;
            RayWS = rayWS;
        }
        public IRenderMatrices RenderMatrices { get; }
        public Ray RayWS { get; }
    }

    public class HitTestResult
    {
        public double Distance { get; set; }
        public object ModelHit { get; set; }
        public Vector3 PointHit { get; set; }
        public Vector3 NormalAtHit { get; set; }
        public Geometry3D Geometry { get; set; }
    }
}
