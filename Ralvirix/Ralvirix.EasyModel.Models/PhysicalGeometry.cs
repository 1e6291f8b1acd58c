using System;
using HelixToolkit.SharpDX.Core;
using SharpDX;
using Ralvirix.Environment.Models;
using At2MeshDllWrapper;
using at2.DotNet;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.Models;

namespace Ralvirix.EasyModel.Models
{
    /// <summary>
    /// Core geometary including At2Mesh and (A)Octree
    /// </summary>
    public class PhysicalGeometry : ModelBase
	{
        #region Factories
        /// <summary>
        /// Used mostly for the visual reference structure of a bone
        /// </summary>
		/// <param name="pInitialGeometry"></param>
        public PhysicalGeometry(MeshGeometry3D pInitialGeometry)
		{
			// The native mesh is built from the render data, so the positions and indices must
			// already be filled in.
			Geometry = pInitialGeometry;

			// create At2Mesh part
			At2Mesh = Mesh.CreateTriangleMesh(Geometry.Positions.ToFloatArray(), Geometry.Indices.ToIntArray());
		}


        /// <summary>
        /// Used for resizable work (maintained by At2Mesh)
        /// </summary>
        /// <param name="pInitialAt2Mesh"></param>
        public PhysicalGeometry(MeshHandle pInitialAt2Mesh)
        {
            // create At2Mesh part
            At2Mesh = pInitialAt2Mesh;      // buffer sizes are not yet known

            // create Geometry part
            Geometry = new MeshGeometry3D();
            // Empty collections are required because the sync method below fills them in place.
            Geometry.Positions = new Vector3Collection();                          // model shape
            Geometry.Indices = new IntCollection();

            // The render geometry is filled from the native mesh, which is the source in this
            // constructor.
            SyncFromSource_PositionsAndTriangles();
        }
        #endregion


        #region Core
        /// <summary>
        /// Geometry#1
        /// </summary>
        public MeshGeometry3D Geometry { get; }


        /// <summary>
        /// Geometry#2 - the VI-Optimized equivalent - created always.
        /// </summary>
        public MeshHandle At2Mesh { get; }


        /// <summary>
        /// Geometry#3 - the geometry search optimized comp structure - created only on demand
        /// </summary>
        public GraphHandle At2MeshGraph { get; protected set; }
        #endregion

        #region Search Optimizations
        /// <summary>
        /// On deciding to be space search later (model marching search, intersections)
        /// </summary>
        bool _IsSpaceSearchOptimized;
        /// <summary>
        /// Write-only switch for both search structures together.
        /// </summary>
        public bool IsSearchOptimized
        {
            set
            {
                IsSpaceSearchOptimized = value;
                IsSurfaceSearchOptimized = value;
            }
        }

        /// <summary>
        /// space leading search optimization (Octree / AOctree)
        /// </summary>
        public bool IsSpaceSearchOptimized
        {
            get => _IsSpaceSearchOptimized;
            set => SetProperty(ref _IsSpaceSearchOptimized, value, OnIsSpaceSearchOptimizedChanged);
        }
        void OnIsSpaceSearchOptimizedChanged()
        {
            // Rebuilds or drops the octree on the render geometry.
            if (IsSpaceSearchOptimized)
                Geometry.UpdateOctree(true);
            else
                Geometry.ClearOctree();
        }
        
        
        /// <summary>
        /// On deciding to be surface search later (vertex walks, meandering)
        /// </summary>
        bool _IsSurfaceSearchOptimized;
        /// <summary>
        /// surface leading search optimization (Graph / TriangleGraph)
        /// </summary>
        public bool IsSurfaceSearchOptimized
        {
            get => _IsSurfaceSearchOptimized;
            set => SetProperty(ref _IsSurfaceSearchOptimized, value, OnIsSurfaceSearchOptimizedChanged);
        }
        void OnIsSurfaceSearchOptimizedChanged(bool from, bool to)
        {
            if (IsSurfaceSearchOptimized)
            {
                // The graph is created on first use and updated in place afterwards, always with
                // GRAPH_SUBDIV.
                if (At2MeshGraph == null)
                    At2MeshGraph = Graph.CreateTriangleGraph(At2Mesh, GRAPH_SUBDIV);
                else
                    Graph.UpdateTriangleGraph(At2MeshGraph, GRAPH_SUBDIV, At2Mesh);
            }
            else
            {
                // Dropping the graph frees it only when no other reference holds it.
                At2MeshGraph = null;
            }
        }
        #endregion
        /// <summary>
        /// Subdivision level used both when creating and when updating the triangle graph.
        /// </summary>
        public const int GRAPH_SUBDIV = 2;

		#region support
		/// <summary>
		/// Raised only after a full positions-and-triangles sync, not after a positions-only sync.
		/// </summary>
		public event Action<PhysicalGeometry> GeometryIndicesChanged;

		/// <summary>
		/// Update Geometry to match At2Mesh vertex positions
		/// </summary>
		public void SyncFromSource_Positions()
		{
			try
			{
				// Positions only: triangles are unchanged, so the native mesh's vertex count must
				// still match the indices.
				Geometry.Positions.SetFromFloatArray(Mesh.ReadTriangleMeshVertexPosition(At2Mesh.Value));
				Geometry.UpdateVertices();
				// Normals are recomputed after the positions change and before the bounds update.
				Geometry.Normals = MeshGeometryHelper.CalculateNormals(Geometry);
				Geometry.UpdateBounds();
			}
			catch (Exception e)
			{
				// Errors are reported here and not rethrown, so the geometry may stay half
				// updated.
				e.DealMessageError();
			}
		}


		/// <summary>
		/// Update At2Mesh to match Geometry vertex positions / triangles
		/// </summary>
		public void SyncToSource_PositionsAndTriangles()
		{
			try
			{
				Mesh.UpdateTriangleMesh(At2Mesh, Geometry.Positions.ToFloatArray(), Geometry.Indices.ToIntArray());
                // Runs after the update so the memory pressure reflects the new buffer sizes.
                At2Mesh.UpdateMemoryPressure();
            }
            catch (Exception e)
			{
				e.DealMessageError();
			}
		}


		/// <summary>
		/// Update Geometry to match At2Mesh vertex positions / triangles
		/// </summary>
		public void SyncFromSource_PositionsAndTriangles()
		{
			try
			{
				Geometry.Positions.SetFromFloatArray(Mesh.ReadTriangleMeshVertexPosition(At2Mesh.Value));
				Geometry.UpdateVertices();

				Geometry.Indices.SetFromIntArray(Mesh.ReadTriangleMeshTriangleIndices(At2Mesh.Value));
				Geometry.UpdateTriangles();

				Geometry.Normals = MeshGeometryHelper.CalculateNormals(Geometry);
				Geometry.UpdateBounds();
				// Raised last, after normals and bounds are current, so dependents read a finished
				// geometry.
				GeometryIndicesChanged?.Invoke(this);                       // publish dirty of HasRenderParameterUpdated for dependents
			}
			catch(Exception e)
			{
				e.DealMessageError();
			}
		}
    }
    #endregion
}
