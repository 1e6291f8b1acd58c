/*
 * Builds a bar attachment with one flat two-direction holder per jaw bone and two pins per bone,
 * mirrored along X. Pins are ordered 0, 1, 0, 1 by JawBoneTypeId, so Pins[JawBoneTypeId] and
 * Pins[JawBoneTypeId + 2] are the pair for one bone: the first on +X, the second on -X.
 * GeneratePhysical sizes and places all parts from ParamA and ParamB and merges them into one
 * preview mesh. AttachPre unions the bone's holder into the target, and AttachPost unions both of
 * its pins. Changing PoseLocal, ParamA or ParamB drops the cached geometry.
 */
using HelixToolkit.SharpDX.Core;
using HelixToolkit.SharpDX.Core.Model.Scene;
using SharpDX;
using at2.DotNet;
using Ralvirix.Models;
using Ralvirix.Environment.HelixExtensions;
using System;
using System.Linq;
using Ralvirix.EasyModel.Localization;
using At2MeshDllWrapper;
using Ralvirix.EasyModel.Models.Operations;
using System.ComponentModel;
using g3;

namespace Ralvirix.EasyModel.Models
{
	public class Attachment_Bar : Attachment_ArticulatorPins
	{
		public override bool CanChangePose => true;

		protected Pin[] Pins { get; } = new Pin[] { new Pin() { JawBoneTypeId = 0 }, new Pin() { JawBoneTypeId = 1 }, new Pin() { JawBoneTypeId = 0 }, new Pin() { JawBoneTypeId = 1 }, };
		protected HolderFlatTwoDirections[] Holders { get; } = new HolderFlatTwoDirections[] { new HolderFlatTwoDirections() { JawBoneTypeId = 0 }, new HolderFlatTwoDirections() { JawBoneTypeId = 1 }, };

		public Attachment_Bar()
		{
			Name = "Halterung Balken";

			ParamA_Name = "Basis Breite";
			ParamA = 4;
			// The holder radius equals ParamA here, not half of it, so the minimum only has to
			// exceed one pin radius.
			ParamA_Min = Pins[0].Radius + 0.00001f;
			ParamA_Max = 10;

			ParamB_Name = "Pins Abstand";
			// Only a maximum is set for ParamB in this constructor.
			ParamB_Max = 20;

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
			if (args.From(nameof(ParamB)))
				invalid = true;
			if (invalid)
				Physical = null;
		}
		protected override void InvalidateCaches()
		{
			base.InvalidateCaches();
			foreach (var i in Holders)
				i.Physical = null;
			foreach (var i in Pins)
				i.Physical = null;
		}

		public override void AttachPre(ref MeshHandle to)
		{
			base.AttachPre(ref to);
			var holder = Holders[JawBoneTypeId];
			to = BooleanOperations.TriangleMeshBooleanUnion(new BooleanOperations.Parameters(to, Constants.IDENTITY_ARRAY, holder.Physical.At2Mesh, (InJawBone.BasePose + holder.PoseTotal()).ToMatrix().ToArray(), Constants.ERROR_TOLERANCE_GAP));
		}
		public override void AttachPost(ref MeshHandle to)
		{
			base.AttachPost(ref to);
			var pin = Pins[JawBoneTypeId];
			to = BooleanOperations.TriangleMeshBooleanUnion(new BooleanOperations.Parameters(to, Constants.IDENTITY_ARRAY, pin.Physical.At2Mesh, (InJawBone.BasePose + pin.PoseTotal()).ToMatrix().ToArray(), Constants.ERROR_TOLERANCE_GAP));
			// Adding 2 picks the same bone's pin on the opposite side of the bar.
			pin = Pins[JawBoneTypeId + 2];
			to = BooleanOperations.TriangleMeshBooleanUnion(new BooleanOperations.Parameters(to, Constants.IDENTITY_ARRAY, pin.Physical.At2Mesh, (InJawBone.BasePose + pin.PoseTotal()).ToMatrix().ToArray(), Constants.ERROR_TOLERANCE_GAP));
		}

		protected override PhysicalGeometry GeneratePhysical()
		{
			if (InOrder == null)
				return null;

			var pose = PoseLocal;
			// Y is reset to 0, so the bar moves only in X and Z.
			pose.Position = new Vector3(pose.Position.X, 0, pose.Position.Z);
			PoseLocal = pose;

			var p0 = Pose.Default;

			var builder = new MeshBuilder(false, false, false);

			foreach (var holder in Holders)
			{
				// The flat holder uses ParamA directly as its radius.
				holder.Radius = (float)ParamA;
				holder.PoseLocal = p0 + InJaw.Bones[holder.JawBoneTypeId].BasePose;
				// The lengths are measured on both sides, at -90 and +90 degrees converted to
				// radians (∓π/2).
				holder.LengthRight = DetermineLengthForFullOverlap(holder, -(float)(Math.PI * (90f / 180)));
				holder.LengthLeft = DetermineLengthForFullOverlap(holder, (float)(Math.PI * (90f / 180)));

				var mat = holder.PoseLocal.ToMatrix();

				builder.Append(
					holder.Physical.Geometry.Positions.Transform(v => Vector3.Transform(v, mat)).ToList(),
					holder.Physical.Geometry.Indices);
			}

			for (var i = 0; i < Pins.Length; i++)
			{
				var pin = Pins[i];
				// Pins 0 and 1 go to +X and pins 2 and 3 to -X, each at half the spacing plus its
				// own radius, so ParamB is the gap between the pins' inner edges: ParamB 6 with
				// radius 1 puts the centres at ±4.
				pin.PoseLocal = p0 + InJaw.Bones[pin.JawBoneTypeId].BasePose + new Pose(Vector3.UnitX * (i < 2 ? 1f : -1f) * ((float)ParamB * 0.5f + pin.Radius), Quaternion.Identity);

				var mat = pin.PoseLocal.ToMatrix();

				builder.Append(
					pin.Physical.Geometry.Positions.Transform(v => Vector3.Transform(v, mat)).ToList(),
					pin.Physical.Geometry.Indices);
			}

			return new PhysicalGeometry(builder.ToMeshGeometry3D());
		}
	}
}
