/*
 * Articulator attachment with two pins per jaw bone, one on each side of the centre, and one
 * half-round holder per bone. GeneratePhysical sizes and places these parts from ParamA (holder
 * width) and ParamB (pin gap) and combines them into one display mesh. AttachPre unions the
 * holder, and AttachPost the two pins, of the attachment's own bone into the jaw mesh. Any change
 * to the pose, ParamA or ParamB drops Physical, which also clears every part's mesh, so the next
 * read rebuilds with current values.
 */
using at2.DotNet;
using g3;
using Ralvirix.Environment.HelixExtensions;
using System.ComponentModel;
using System.Linq;
using Ralvirix.EasyModel.Models.Operations;

namespace Ralvirix.EasyModel.Models
{
    public class Attachment_ArticulatorPins_Double : Attachment_ArticulatorPins
    {
        /// <summary>
        /// Indices 0 and 1 (bones 0 and 1) sit on the +X side and indices 2 and 3 on the -X side,
        /// so Pins[id] and Pins[id + 2] are the two pins of one bone.
        /// </summary>
        protected Pin[] Pins { get; } = {
            new Pin
            {
                JawBoneTypeId = 0
            },
            new Pin
            {
                JawBoneTypeId = 1
            }, new Pin
            {
                JawBoneTypeId = 0
            },
            new Pin
            {
                JawBoneTypeId = 1
            }};

        /// <summary>
        /// One holder per bone, indexed by bone id; the radius 10 set here is replaced by ParamA /
        /// 2 during generation.
        /// </summary>
        protected HolderRoundOneDirection[] Holders { get; } =
        {
            new HolderRoundOneDirection
            {
                JawBoneTypeId = 0,
                Radius = 10f,
            },
            new HolderRoundOneDirection
            {
                JawBoneTypeId = 1,
                Radius = 10f,
            }
        };

        public Attachment_ArticulatorPins_Double()
        {
            Name = "Halterung zwei Stifte";
            ParamA_Name = "Basis Breite";
            ParamA = 16d;
            // Two pin diameters plus a tiny margin: 2.5 * 2 * 2 + 0.00001 = 10.00001.
            ParamA_Min = Pins[0].Radius * 2f * 2f + 1e-5f;
            ParamA_Max = 30d;
            ParamB_Name = "Pins Abstand";
            ParamB_Max = 20d;

            // Parts need Parent set before their meshes are generated, because their geometry
            // reads Parent.InJaw.
            foreach (var h in Holders)
            {
                h.PoseParent = this;
                h.Parent = this;
            }

            foreach (var p in Pins)
            {
                p.PoseParent = this;
                p.Parent = this;
            }
        }

        #region caches

        protected override void InvalidateCaches()
        {
            base.InvalidateCaches();
            foreach (var c in Holders)
                c.Physical = null;
            foreach (var c in Pins)
                c.Physical = null;
        }

        #endregion

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            var invalid = false;

            // These values feed into the sizes and placement of the parts, so a change to any of
            // them drops the combined mesh.
            if (args.From(nameof(PoseLocal)))
                invalid = true;
            if (args.From(nameof(ParamA)))
                invalid = true;
            if (args.From(nameof(ParamB)))
                invalid = true;
            if (invalid)
            {
                Physical = null;
            }
        }

        protected override void HasGeometriesChanged(bool arg1, bool arg2)
        {
            base.HasGeometriesChanged(arg1, arg2);
            // Passes the flag to every part, and each part drops its mesh when the flag turns
            // false.
            foreach (var p in Pins)
                p.HasGeometries = arg2;
            foreach (var h in Holders)
                h.HasGeometries = arg2;
            if (!arg2)
                Physical = null;
        }

        public override void AttachPre(ref At2MeshDllWrapper.MeshHandle to)
        {
            base.AttachPre(ref to);

            // Uses the holder of the attachment's own bone, placed at the bone base pose plus the
            // holder's total pose; the union result replaces the mesh passed in.
            var holder = Holders[JawBoneTypeId];
            to = At2MeshDllWrapper.BooleanOperations.TriangleMeshBooleanUnion(new At2MeshDllWrapper.BooleanOperations.Parameters(
                to,
                Constants.IDENTITY_ARRAY,
                holder.Physical.At2Mesh,
                (InJawBone.BasePose + holder.PoseTotal()).ToMatrix().ToArray(),
                Constants.ERROR_TOLERANCE_GAP));
        }

        public override void AttachPost(ref At2MeshDllWrapper.MeshHandle to)
        {
            base.AttachPost(ref to);

            var pin = Pins[JawBoneTypeId];
            to = At2MeshDllWrapper.BooleanOperations.TriangleMeshBooleanUnion(new At2MeshDllWrapper.BooleanOperations.Parameters(
                to,
                Constants.IDENTITY_ARRAY,
                pin.Physical.At2Mesh,
                (InJawBone.BasePose + pin.PoseTotal()).ToMatrix().ToArray(),
                Constants.ERROR_TOLERANCE_GAP));


            // Second pin of the same bone, on the opposite side of X.
            pin = Pins[JawBoneTypeId + 2];
            to = At2MeshDllWrapper.BooleanOperations.TriangleMeshBooleanUnion(new At2MeshDllWrapper.BooleanOperations.Parameters(
                to,
                Constants.IDENTITY_ARRAY,
                pin.Physical.At2Mesh,
                (InJawBone.BasePose + pin.PoseTotal()).ToMatrix().ToArray(),
                Constants.ERROR_TOLERANCE_GAP));
        }

        protected override PhysicalGeometry GeneratePhysical()
        {
            if (InOrder == null) return default;

            // ignore height parameter
            var pose = PoseLocal;
            // The attachment's local Y is forced to 0 before the parts are placed.
            pose.Position.Y = 0;
            PoseLocal = pose;

            // all displayed in the current bone space
            var total = Pose.Default;
            var mb = new HelixToolkit.SharpDX.Core.MeshBuilder(false, false, false);
            foreach (var h in Holders)
            {
                // ParamA is the full width, so the default 16 gives each holder a radius of 8.
                h.Radius = (float)ParamA * 0.5f;
                h.PoseLocal = total + InJaw.Bones[h.JawBoneTypeId].BasePose;
                // Length is measured from the holder pose just set, so this step must come after
                // PoseLocal is assigned.
                h.Length = DetermineLengthForFullOverlap(h);
                var matrix = h.PoseLocal.ToMatrix();
                mb.Append(h.Physical.Geometry.Positions.Transform(v => SharpDX.Vector3.Transform(v, matrix)).ToList(), h.Physical.Geometry.Indices);
            }

            for (int p = 0; p < Pins.Length; p++)
            {
                var pin = Pins[p];
                // Pins are offset along X by ±(ParamB / 2 + pin radius). ParamB 10 puts them at x
                // = ±7.5 from the bone base pose, so ParamB is the gap between their inner edges.
                pin.PoseLocal = total + InJaw.Bones[pin.JawBoneTypeId].BasePose +
                                new Pose(SharpDX.Vector3.UnitX * (p < 2 ? 1 : -1) * ((float)ParamB * 0.5f + pin.Radius), SharpDX.Quaternion.Identity);
                var matrix = pin.PoseLocal.ToMatrix();
                mb.Append(pin.Physical.Geometry.Positions.Transform(v => SharpDX.Vector3.Transform(v, matrix)).ToList(), pin.Physical.Geometry.Indices);
            }
            // This is only a display mesh; the union into the jaw happens in AttachPre and
            // AttachPost.
            return new PhysicalGeometry(mb.ToMeshGeometry3D());
        }
    }
}
