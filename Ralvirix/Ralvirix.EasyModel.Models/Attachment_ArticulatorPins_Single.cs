/*
 * Builds an articulator-pin attachment with one round holder and one pin for each jaw bone, kept
 * in two-element arrays indexed by JawBoneTypeId. GeneratePhysical places every holder and pin on
 * its bone's base pose and merges all four into one preview mesh. AttachPre unions only the holder
 * of the bone this attachment sits on into the target mesh, and AttachPost then unions that bone's
 * pin. Changes to PoseLocal or ParamA, cache invalidation and geometry toggles clear the cached
 * geometry of the attachment or its parts.
 */
using HelixToolkit.SharpDX.Core;
using HelixToolkit.SharpDX.Core.Model.Scene;
using SharpDX;
using at2.DotNet;
using Ralvirix.Models;
using Ralvirix.Environment.HelixExtensions;
using System.Linq;
using Ralvirix.EasyModel.Localization;
using At2MeshDllWrapper;
using Ralvirix.EasyModel.Models.Operations;
using System.ComponentModel;
using g3;

namespace Ralvirix.EasyModel.Models
{
	public class Attachment_ArticulatorPins_Single : Attachment_ArticulatorPins
	{
		/// <summary>
		/// Element order matters: each index equals that part's JawBoneTypeId, so
		/// Pins[JawBoneTypeId] and Holders[JawBoneTypeId] only work when JawBoneTypeId is 0 or 1.
		/// </summary>
		protected Pin[] Pins { get; } = new Pin[] { new Pin() { JawBoneTypeId = 0 }, new Pin() { JawBoneTypeId = 1 }, };
		protected HolderRoundOneDirection[] Holders { get; } = new HolderRoundOneDirection[] { new HolderRoundOneDirection() { JawBoneTypeId = 0 }, new HolderRoundOneDirection() { JawBoneTypeId = 1 }, };

		public Attachment_ArticulatorPins_Single()
		{
			Name = "Halterung ein Stift";

			ParamA_Name = "Basis Breite";
			ParamA = 10;
			// The holder radius is half of ParamA, so this minimum keeps the holder strictly wider
			// than the pin; a pin radius of 1.5, for example, gives a minimum of 3.00001.
			ParamA_Min = Pins[0].Radius * 2 + 0.00001f;
			ParamA_Max = 20;

			foreach (var holder in Holders)
			{
				holder.PoseParent = this;
				holder.Parent = this;
			}
			foreach (var pin in Pins)
			{
				pin.PoseParent = this;
				pin.Parent = this;
			}
		}

		protected override void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			base.OnPropertyChanged(args);

			var invalid = false;
			if (args.From(nameof(PoseLocal)))
				invalid = true;
			if (args.From(nameof(ParamA)))
				invalid = true;
			if (invalid)
				Physical = null;
		}

		/// <summary>
		/// The parts' geometry is cleared as well, because GeneratePhysical resizes and re-poses
		/// the parts and then reads their geometry.
		/// </summary>
		protected override void InvalidateCaches()
		{
			base.InvalidateCaches();
			foreach (var i in Holders)
				i.Physical = null;
			foreach (var i in Pins)
				i.Physical = null;
		}
		/// <summary>
		/// The second flag is passed on to every part, and when it is false the combined geometry
		/// is dropped too.
		/// </summary>
		protected override void HasGeometriesChanged(bool arg1, bool arg2)
		{
			base.HasGeometriesChanged(arg1, arg2);
			foreach (var i in Pins)
				i.HasGeometries = arg2;
			foreach (var i in Holders)
				i.HasGeometries = arg2;
			if (!arg2)
				Physical = null;
		}

		public override void AttachPre(ref MeshHandle to)
		{
			base.AttachPre(ref to);
			var holder = Holders[JawBoneTypeId];
			// The holder mesh is placed by the bone base pose plus the holder's total pose, while
			// the target mesh keeps the identity transform.
			to = BooleanOperations.TriangleMeshBooleanUnion(new BooleanOperations.Parameters(to, Constants.IDENTITY_ARRAY, holder.Physical.At2Mesh, (InJawBone.BasePose + holder.PoseTotal()).ToMatrix().ToArray(), Constants.ERROR_TOLERANCE_GAP));
		}
		public override void AttachPost(ref MeshHandle to)
		{
			base.AttachPost(ref to);
			var pin = Pins[JawBoneTypeId];
			to = BooleanOperations.TriangleMeshBooleanUnion(new BooleanOperations.Parameters(to, Constants.IDENTITY_ARRAY, pin.Physical.At2Mesh, (InJawBone.BasePose + pin.PoseTotal()).ToMatrix().ToArray(), Constants.ERROR_TOLERANCE_GAP));
		}

		protected override PhysicalGeometry GeneratePhysical()
		{
			if (InOrder == null)
				return null;

			var pose = PoseLocal;
			// Y is forced to 0, so the attachment only moves in the X-Z plane.
			pose.Position = new Vector3(pose.Position.X, 0, pose.Position.Z);
			PoseLocal = pose;

			var p0 = Pose.Default;

			var builder = new MeshBuilder(false, false, false);

			foreach (var holder in Holders)
			{
				// ParamA is a width, so half of it is the radius: a ParamA of 10 gives a radius of
				// 5.
				holder.Radius = (float)ParamA * 0.5f;
				holder.PoseLocal = p0 + InJaw.Bones[holder.JawBoneTypeId].BasePose;
				// The length is determined only after the radius and pose have been set on the
				// holder that is passed in.
				holder.Length = DetermineLengthForFullOverlap(holder, 0);

				var mat = holder.PoseLocal.ToMatrix();

				// Vertices are moved by the part's local pose before they are appended, so all
				// parts end up in one mesh in this attachment's frame.
				builder.Append(
					holder.Physical.Geometry.Positions.Transform(v => Vector3.Transform(v, mat)).ToList(),
					holder.Physical.Geometry.Indices);
			}

			foreach (var pin in Pins)
			{
				// Each pin sits exactly at its bone's base pose.
				pin.PoseLocal = InJaw.Bones[pin.JawBoneTypeId].BasePose;

				var mat = pin.PoseLocal.ToMatrix();

				builder.Append(
					pin.Physical.Geometry.Positions.Transform(v => Vector3.Transform(v, mat)).ToList(),
					pin.Physical.Geometry.Indices);
			}

			return new PhysicalGeometry(builder.ToMeshGeometry3D());
		}
	}
}
