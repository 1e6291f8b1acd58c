/*
 * Cuts a text label, taken from the order's Tag, into a jaw bone's base mesh. Generate picks the
 * bone from the sign of the pose's Y and walks along the bone surface with nearest-point searches.
 * At each point it places one extruded glyph per Unicode rune and joins the glyphs into one mesh.
 * AttachPost subtracts that mesh from the target. The Physical getter builds the geometry on first
 * access, and PoseLocal changes discard it.
 */
using HelixToolkit.SharpDX.Core;
using HelixToolkit.SharpDX.Core.Model.Scene;
using SharpDX;
using at2.DotNet;
using Ralvirix.Models;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.Environment.G3Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ralvirix.EasyModel.Localization;
using At2MeshDllWrapper;
using Ralvirix.EasyModel.Models.Operations;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using g3;
using System.ComponentModel;
using HitTestResult = HelixToolkit.SharpDX.Core.HitTestResult;

namespace Ralvirix.EasyModel.Models
{
	public class Attachment_Engraving : AttachmentBase
	{
		public override bool CanChangeRotationY => false;

		public Attachment_Engraving()
		{
			Name = "Gravur";
		}

		public override PhysicalGeometry Physical
		{
			// A null result is stored as null, so after a failed generation every read tries
			// again.
			get => _Physical = _Physical ?? Generate();
			set => SetProperty(ref _Physical, value);
		}
		protected override void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			base.OnPropertyChanged(args);
			if (args.From(nameof(PoseLocal)))
				Physical = null;
		}

		public override void AttachPost(ref MeshHandle to)
		{
			base.AttachPost(ref to);
			ExceptionErrorHandling.Require(InJawBone, "InJawBone");
			// Without geometry (a failed generation) the engraving subtracts nothing.
			var physical = Physical;
			if (physical == null)
				return;
			// The subtracted mesh is placed by the bone base pose plus the local pose; the target
			// keeps the identity transform.
			to = BooleanOperations.TriangleMeshBooleanDifference(new BooleanOperations.Parameters(to, Constants.IDENTITY_ARRAY, physical.At2Mesh, (InJawBone.BasePose + PoseLocal).ToMatrix().ToArray(), 1));
		}

		protected PhysicalGeometry Generate()
		{
			// Create mesh from text
			var text = InOrder.Tag;

			var sourcePosition = PoseTotal().Position;
			var hits = new List<HitTestResult>();

			// A positive Y selects bone 0, and zero or negative Y selects bone 1.
			JawBoneTypeId = sourcePosition.Y > 0 ? 0 : 1;

			try
			{
				var bone = InJaw.Bones[JawBoneTypeId];
				var search = bone.Base?.Geometry.Octree;
				ExceptionErrorHandling.Require(search, "search");

				// The point is rotated by the bone's base rotation before the nearest-point
				// search; the finished mesh is transformed by the full base pose at the end.
				sourcePosition = Vector3.Transform(sourcePosition, bone.BasePose.Rotation);
				search.FindNearestPointFromPoint(null, ref sourcePosition, ref hits);

				var mesh = new MeshEditor(new DMesh3(true, false, false, false));

				// EnumerateRunes yields whole Unicode scalar values, so a surrogate pair becomes
				// one glyph.
				foreach(var rune in text.EnumerateRunes())
				{
					var charFormatted = new FormattedText(
						rune.ToString(),
						Thread.CurrentThread.CurrentCulture,
						System.Windows.FlowDirection.LeftToRight,
						new Typeface("Arial"),
						5,
						Brushes.Black,
						1)
					{
					};

					// The outline is flattened with a 0.01 tolerance, and y is mirrored about the
					// baseline because text coordinates grow downward.
					var charMesh = charFormatted.ToG3(0.01, v => new Vector2d(v.x, charFormatted.Baseline - v.y));
					// The glyph is lifted to z = 1 and then extruded down to z = -1, which gives a
					// solid 2 units thick centred on z = 0.
					MeshTransforms.Translate(charMesh, new Vector3d(0, 0, 1));

					var extrude = new MeshExtrudeMesh(charMesh);
					extrude.ExtrudedPositionF = (pos, norm, idx) => pos - Vector3d.AxisZ * 2;
					extrude.Extrude();

					// The glyph's Z axis is turned onto the surface normal at the hit, with Y as
					// the constraint axis, and the glyph is then moved by the hit point minus the
					// first source point.
					MeshTransforms.Rotate(charMesh, Vector3d.Zero, Quaterniond.FromToConstrained(Vector3d.AxisZ, hits[0].NormalAtHit.ToG3(), Vector3d.AxisY));
					MeshTransforms.Translate(charMesh, (-sourcePosition + hits[0].PointHit).ToG3());

					mesh.AppendMesh(charMesh);

					// The advance is 1.2 times the glyph width: a width of 3 moves the next search
					// point 3.6 units from this hit, along the normal turned 90 degrees about Y.
					var offset = charFormatted.WidthIncludingTrailingWhitespace * 1.2;
					var sourcePosition2 = hits[0].PointHit + Vector3.Transform(hits[0].NormalAtHit, Quaternion.RotationAxis(Vector3.UnitY, MathF.PI / 2)) * (float)offset;

					// Clearing keeps hits[0] as the newest result; if a search finds nothing, the
					// next hits[0] access throws and ends in the catch.
					hits.Clear();
					search.FindNearestPointFromPoint(null, ref sourcePosition2, ref hits);
				}

				var meshResultG3 = mesh.Mesh;
				// Reverses the winding of every triangle before the mesh is converted.
				meshResultG3.ReverseOrientation(true);

				var meshResult = meshResultG3.ToAt2();
				Editing.Transform.TransformMesh(meshResult, bone.BasePose.ToMatrix().ToArray());

				return new PhysicalGeometry(meshResult);
			}
			catch (Exception e)
			{
				// The error is reported and null is returned, so AttachPost skips the cut.
				ExceptionErrorHandling.DealMessageError(e);
			}
			return null;
		}
	}
}
