/*
 * Builds a model plate attachment that is merged onto one jaw bone's mesh. A base plate mesh is
 * loaded once from an archive and centred, and a copy rotated 180° about Z is derived from it.
 * Turning geometries on picks the flipped or the original plate by bone. At attach time, implant
 * and removable analogues on the same bone are cut out of the plate before it is unioned onto the
 * target mesh.
 */
using HelixToolkit.SharpDX.Core;
using HelixToolkit.SharpDX.Core.Model.Scene;
using SharpDX;
using at2.DotNet;
using Ralvirix.Models;
using Ralvirix.Models.Operations;
using Ralvirix.Environment.HelixExtensions;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Ralvirix.EasyModel.Models.Operations;
using Ralvirix.EasyModel.Localization;
using At2MeshDllWrapper;

namespace Ralvirix.EasyModel.Models
{
	[DataContract]
	public class Attachment_Plate0 : AttachmentBase
	{
		/// <summary>
		/// Plate meshes are loaded once and shared by all instances.
		/// </summary>
		private static PhysicalGeometry _OriginalPlate;
		private static PhysicalGeometry _FlippedPlate;

		public override bool CanChangeRotationY => false;

		[OnDeserialized]
		protected void Attachment_Plate0_OnDeserialized(StreamingContext streamingContext)
		{
			// The bone id is serialized separately and restored after loading, since the base
			// property is not persisted here.
			JawBoneTypeId = _SavedJawBoneTypeId;
		}
		/// <summary>
		/// Starts at -1 and is overwritten on every bone change, so an instance that never had a
		/// bone assigned restores -1 after loading.
		/// </summary>
		[DataMember(Name = "jaw-bone-type-id")]
		protected int _SavedJawBoneTypeId = -1;

		public Attachment_Plate0()
		{
			UpdateName();
		}

		protected override void JawBoneTypeIdChanged(int arg1, int arg2)
		{
			base.JawBoneTypeIdChanged(arg1, arg2);
			UpdateName();
			_SavedJawBoneTypeId = arg2;
		}
		protected override void InOrderChanged(OrderPrintCreatable arg1, OrderPrintCreatable arg2)
		{
			base.InOrderChanged(arg1, arg2);
			UpdateName();
		}

		protected void UpdateName()
		{
			Name = "Modellplatte";
			// Without a bone the name stays the bare base text.
			if (InJawBone != null)
				Name += $" {InJawBone.Name}";
		}

		public static PhysicalGeometry OriginalPlate
		{
			get
			{
				if (_OriginalPlate == null)
				{
					try
					{
						_OriginalPlate = new PhysicalGeometry(PolyhedronExchange.LoadArchiveMesh("Assets/PolyhedronDb", "Modellplatte0.stl"));
						// Centering the plate on its bounding box makes the 180° Z flip turn it in
						// place.
						_OriginalPlate.Geometry.MoveOrigin(_OriginalPlate.Geometry.Bound.Center);
						_OriginalPlate.SyncToSource_PositionsAndTriangles();
					}
					catch(Exception e)
					{
						ExceptionErrorHandling.DealMessageError(e);
					}
				}
				return _OriginalPlate;
			}
		}

		public static PhysicalGeometry FlippedPlate
		{
			get
			{
				if (_FlippedPlate == null)
				{
					// The rotation is applied to a copy, so the cached original keeps its
					// orientation.
					var mesh = Editing.Copy.CopyTriangleMesh(OriginalPlate.At2Mesh);
					Editing.Transform.TransformMesh(mesh, Matrix.RotationZ((float)Math.PI).ToArray());
					_FlippedPlate = new PhysicalGeometry(mesh);
				}
				return _FlippedPlate;
			}
		}

		protected override void HasGeometriesChanged(bool arg1, bool arg2)
		{
			base.HasGeometriesChanged(arg1, arg2);

			if (arg2)
			{
				// Bone 0 gets the plate rotated 180° about Z; any other bone gets the plate as
				// loaded.
				if (JawBoneTypeId == 0)
					Physical = FlippedPlate;
				else
					Physical = OriginalPlate;
			}
			else
			{
				Physical = null;
			}
		}

		public override void AttachPost(ref MeshHandle to)
		{
			base.AttachPost(ref to);
			ExceptionErrorHandling.Require(InJawBone, "InJawBone");
			// The plate handle is reassigned after each subtraction, so later analogues are cut
			// from the already cut result.
			var plate = Physical.At2Mesh;

			// Subtract teeth anlogues
			foreach (var t in InJaw.ToothSpotModifier.Where(t => t.JawBoneTypeId == InJawBone.JawBoneTypeId).ToArray())
			{
				try
				{
					// An exception for one analogue is reported and the loop moves on to the next
					// one, leaving earlier cuts in place.
					if (t is Implant implant)
					{
						ExceptionErrorHandling.Require(implant.Analogue, "Analogue");
						// The inverse plate pose plus the analogue's pose gives the analogue in
						// the plate's local frame, which matches the identity transform used for
						// the plate.
						plate = BooleanOperations.TriangleMeshBooleanDifference(new BooleanOperations.Parameters(plate, Constants.IDENTITY_ARRAY, implant.Analogue, (PoseTotal().Inverse + implant.PoseTotal()).ToMatrix().ToArray(), Constants.ERROR_TOLERANCE_HOLE));
					}
					if (t is RemovableBase removable)
					{
						ExceptionErrorHandling.Require(removable.Analogue, "Analogue");
						plate = BooleanOperations.TriangleMeshBooleanDifference(new BooleanOperations.Parameters(plate, Constants.IDENTITY_ARRAY, removable.Analogue, (PoseTotal().Inverse + removable.PoseTotal()).ToMatrix().ToArray(), Constants.ERROR_TOLERANCE_HOLE));
					}
				}
				catch (Exception ex)
				{
					ExceptionErrorHandling.DealMessageError(ex);
				}
			}

			// The plate is placed by the bone base pose plus its own total pose, using the hole
			// tolerance rather than the gap tolerance.
			to = BooleanOperations.TriangleMeshBooleanUnion(new BooleanOperations.Parameters(to, Constants.IDENTITY_ARRAY, plate, (InJawBone.BasePose + this.PoseTotal()).ToMatrix().ToArray(), Constants.ERROR_TOLERANCE_HOLE));
		}
	}
}
