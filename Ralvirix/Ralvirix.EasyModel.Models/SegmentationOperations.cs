/*
 * Builds a closed seam around a detected stump. The stump region found from the start vertices is
 * dilated once, the path along its border is mapped through space, and the resulting points are
 * written into target.
 */
using at2.DotNet;
using At2MeshDllWrapper;
using At2MeshDllWrapper.CommonTypes;
using At2MeshDllWrapper.Editing;
using At2MeshDllWrapper.Special;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.Models;
using SharpDX;

namespace Ralvirix.EasyModel.Models
{
	public static class SegmentationOperations
	{
		public static void SegmentCylindrical(SurfaceSeam target, MeshHandle mesh, int[] start,Matrix space)
		{
				Array_float pos = Mesh.ReadTriangleMeshVertexPosition(mesh.Value);
				var sel = Stumps.DetectTriangleMeshStump(mesh, start, Stumps.DetectParamsNamed(0.4f, 0.03f, 0.6f, -0.3f, 0.01f, 0.333f));
				sel = Selection.TriangleMeshSelectionVertexDilate(mesh, sel, 1);
				sel = Selection.TriangleMeshSelectWayFromVertexSelectionBorder(mesh, sel);
				// An empty path makes sel[0] throw before the seam is cleared.
				var p = new SurfaceSample {Position = (Vector3)Vector3.Transform(pos.Vector3At(sel[0]), space)};
				target.Clear();
				var points = target.Points;
				points.Add(p);
				for (int i = 1; i < sel.Length; i++)
				{
					var tresholdPoints = 3f;
					p = new SurfaceSample {Position = (Vector3)Vector3.Transform(pos.Vector3At(sel[i]), space)};
					SurfaceSample last = points[points.Count - 1];
					var d = last.Position - p.Position;
					// Keeps a point only when it lies at least 3 units from the last kept one; the
					// first path point is always kept.
					if (d.Length() >= tresholdPoints)
					{
						points.Add(p);
					}
				}
				// The join from the last point back to the first is not distance-checked.
				target.Closed = true;
		}
	}
}
