/*
 * Shared base for articulator-pin attachments. It stores two serialized tuning parameters with
 * display names and limits, and measures how far a holder must reach to overlap the jaw bone.
 * Nested types build the printable pieces with g3 mesh generators: a flat holder extruded both
 * ways, a half-round holder extruded one way, and a pin with a conical tip. Each piece generates
 * its mesh lazily, is shifted down by the bone base depth, and is converted to the At2 mesh format
 * and merged by vertex proximity before being wrapped as PhysicalGeometry.
 */
using Ralvirix.EasyModel.Models.Operations;
using Ralvirix.Environment;
using Ralvirix.Environment.G3Extensions;
using Ralvirix.Environment.HelixExtensions;
using at2.DotNet;
using g3;
using HelixToolkit.SharpDX.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SharpDX;

namespace Ralvirix.EasyModel.Models
{
    [DataContract]
    public abstract class Attachment_ArticulatorPins : AttachmentBase
    {
        /// <summary>
        /// The field is serialized under a fixed name, so stored data keeps matching if the member
        /// is renamed.
        /// </summary>
        [DataMember(Name = "param-a")]
        private double _ParamA;
        [DataMember(Name = "param-b")]
        private double _ParamB;

        public Attachment_ArticulatorPins()
        {
        }

        /// <summary>
        /// Vertical position is not offered as editable for pin attachments.
        /// </summary>
        public override bool CanChangePositionY => false;

        /// <summary>
        /// Casts three parallel rays from the holder at x offsets -Radius, 0 and +Radius and at
        /// height LengthTestLocalY, and returns the farthest hit on the bone base plus the
        /// tolerance gap. With Radius 8 the rays start at x = -8, 0 and 8. Returns 0 with an info
        /// message when the bone or its geometry is missing.
        /// </summary>
        public float DetermineLengthForFullOverlap(AttachmentHolderBase p, float angleY = 0f)
        {
            var test = InJaw?.Bones[p.JawBoneTypeId];
            if (test == null)
            {
                ExceptionErrorHandling.MessageInfo("could not access test bone");
                return 0f;
            }

            var testGeometry = test.Base?.Geometry;
            if (testGeometry == null)
            {
                ExceptionErrorHandling.MessageInfo("could not determine attachment holder length because test geometry is not accessible");
                return 0f;
            }

            var length = 0f;
            for (int i = 0; i < 3; i++)
            {
                var pose = p.PoseTotal();
                // Turns the holder pose about the bone base's Y axis by angleY, in radians as
                // SharpDX expects, before the local offset is added.
                pose.Rotation = Quaternion.RotationAxis(Vector3.Transform(Vector3.UnitY, test.BasePose.Rotation), angleY) * pose.Rotation;
                pose += new Pose(new Vector3(p.Radius * (i - 1), p.LengthTestLocalY, 0f), Quaternion.Identity);
                // Rays point along the pose's forward direction, which is negative Z in
                // right-handed SharpDX.
                var ray = new Ray(pose.Position, Vector3.Transform(Vector3.ForwardRH, pose.Rotation));

                var hl = new List<HitTestResult>();
                // The bone geometry is tested in its base pose. Every hit on every ray can raise
                // the maximum, and if nothing is hit the length stays 0.
                if (testGeometry.HitTest(new HitTestContext(null, ref ray), test.BasePose.ToMatrix(), ref hl, this))
                    foreach (var result in hl)
                        length = Math.Max(length, (float)result.Distance);
            }

            return length + Constants.ERROR_TOLERANCE_GAP;
        }

        /// <summary>
        /// The setter stores the value as given and raises a change; the Min and Max properties are
        /// only published alongside it.
        /// </summary>
        public double ParamA
        {
            get => _ParamA;
            set => SetProperty(ref _ParamA, value);
        }

        public string ParamA_Name { get; protected set; }

        public double ParamA_Min { get; protected set; }

        public double ParamA_Max { get; protected set; }
        public double ParamB
        {
            get => _ParamB;
            set => SetProperty(ref _ParamB, value);
        }

        public string ParamB_Name { get; protected set; }

        public double ParamB_Min { get; protected set; }

        public double ParamB_Max { get; protected set; }

        #region parameters

        /// <summary>
        /// Block holder that reaches both ways along X, LengthRight towards +X and LengthLeft
        /// towards -X, from a central rectangle of width 2 * Radius and height 8.
        /// </summary>
        public class HolderFlatTwoDirections : AttachmentHolderBase
        {
            public void HasGeometriesChanged(bool from, bool to)
            {
                if (!to) Physical = null;
            }

            public float LengthRight { get; set; } = 1.1f;
            public float LengthLeft { get; set; } = 1.1f;

            protected override PhysicalGeometry GeneratePhysical()
            {
                // BottomHeight is read before building because it needs Parent and its jaw.
                // Lengths below 1.1 are raised to 1.1 and written back.
                var bottom = BottomHeight;
                LengthRight = Math.Max(1.1f, LengthRight);
                LengthLeft = Math.Max(1.1f, LengthLeft);

                var height = 8f;

                var bm = new TrivialRectGenerator
                {
                    Height = height,
                    Width = 2 * Radius,
                    WantUVs = false,
                    WantNormals = true,
                    Clockwise = true
                };
                // The rectangle is rotated, with the X turn applied first and then the Y turn, and
                // raised by half its height.
                var m = bm.Generate().MakeDMesh();
                MeshTransforms.Rotate(m, g3.Vector3d.Zero, Quaterniond.AxisAngleD(Vector3d.AxisY, -90) * Quaterniond.AxisAngleD(Vector3d.AxisX, -90));
                MeshTransforms.Translate(m, 0, height * 0.5f, 0);

                // Preparing the "rectangle edge loop"... 
                g3.EdgeLoop loop = new g3.MeshBoundaryLoops(m).FirstOrDefault();
                // ...and splitting it in size to be able to merge the later triangles into it
                foreach (var edge in loop.Edges)
                    m.SplitEdgeRecursive(edge, 3);

                // New edge loop made of the result of recursive splitting of the original loop
                loop = new g3.MeshBoundaryLoops(m).FirstOrDefault();

                // Extrude outwards to create the protruding part of the holder
                var result = loop.ExtrudeInSteps(g3.Vector3d.AxisX * LengthRight, height / 8);

                // Filling hole/loop to attach a new end at the extrusion end
                new g3.SimpleHoleFiller(m, result.NewLoop).Fill();

                // Triangles whose three vertices all lie on the first split loop form the original
                // rectangle face. Removing them reopens that side as a new boundary for the second
                // extrusion.
                var vsel = new MeshVertexSelection(m);
                vsel.Select(loop.Vertices);
                var farSideTriangles = new g3.MeshFaceSelection(m, vsel, 3);
                foreach (var t in farSideTriangles)
                    m.RemoveTriangle(t, true, false);

                // Prepare the second "rectangle edge loop"... 
                loop = new g3.MeshBoundaryLoops(m).FirstOrDefault();
                // ...and extrude just like before
                result = loop.ExtrudeInSteps(-g3.Vector3d.AxisX * LengthLeft, height / 8);

                // Filling hole/loop to attach a new end at the extrusion end
                new g3.SimpleHoleFiller(m, result.NewLoop).Fill();

                // Shifts the holder down by the bone base depth, then converts it to At2 and
                // merges near-duplicate vertices left by splitting and filling.
                MeshTransforms.Translate(m, 0, -bottom, 0);
                var mr = m.ToAt2();
                At2MeshDllWrapper.Editing.Merge.DeleteTriangleMeshEpsilonDuplicateVertices(mr);
                return new PhysicalGeometry(mr);
            }
        }

        /// <summary>
        /// Half-round holder: a half cylinder of radius Radius and height 8, open on its flat side
        /// and extruded along -Z by Length.
        /// </summary>
        public class HolderRoundOneDirection : AttachmentHolderBase, IHaveGeometries
        {
            public void HasGeometriesChanged(bool from, bool to)
            {
                if (!to) Physical = null;
            }

            private bool _HasGeometries;

            public bool HasGeometries
            {
                get => _HasGeometries;
                set => SetProperty(ref _HasGeometries, value, HasGeometriesChanged);
            }

            public float Length { get; set; } = 1.1f;

            protected override PhysicalGeometry GeneratePhysical()
            {
                var bottom = BottomHeight;
                // A Length below 1.1 is raised to 1.1 and kept.
                Length = Math.Max(1.1f, Length);

                int tessel = 36;
                var height = 8f;


                // Slices = 1 + 36 / 2 = 19 across the 0 to 180 degree arc.
                var cc = new CappedCylinderGenerator
                {
                    BaseRadius = Radius,
                    TopRadius = Radius,
                    Height = height,
                    NoSharedVertices = false,
                    Slices = 1 + tessel / 2,
                    WantUVs = false,
                    WantNormals = true,
                    Clockwise = true,
                    StartAngleDeg = 0,
                    EndAngleDeg = 180
                };
                var m = cc.Generate().MakeDMesh();

                // find the triangles closer than epsilon to planar
                foreach (int tid in m.TriangleIndices())
                    if (m.GetTriCentroid(tid).z < 0.01f)
                        m.RemoveTriangle(tid, true, false);

                // Preparing the "rectangle edge loop"... 
                g3.EdgeLoop loop = new g3.MeshBoundaryLoops(m).FirstOrDefault();
                // ...and splitting it in size to be able to merge the later triangles into it
                foreach (var edge in loop.Edges)
                    m.SplitEdgeRecursive(edge, 3);

                // New edge loop made of the result of recursive splitting of the original loop
                loop = new g3.MeshBoundaryLoops(m).FirstOrDefault();

                // Extrude outwards to create the protruding part of the holder
                var result = loop.ExtrudeInSteps(-g3.Vector3d.AxisZ * Length, height / 8);

                // Filling hole/loop to attach a new end at the extrusion end
                new g3.SimpleHoleFiller(m, result.NewLoop).Fill();

                // Same finishing as the flat holder: shift down by the bone base depth, convert,
                // and merge duplicate vertices.
                MeshTransforms.Translate(m, 0, -bottom, 0);
                var mr = m.ToAt2();
                At2MeshDllWrapper.Editing.Merge.DeleteTriangleMeshEpsilonDuplicateVertices(mr);
                return new PhysicalGeometry(mr);
            }
        }

        /// <summary>
        /// Single pin piece with its own pose, bone id and lazily built mesh; unlike the holders,
        /// it does not catch generation errors.
        /// </summary>
        public class Pin : ModelBase, IinPoseHierarchy, IHaveGeometries
        {
            private int _JawBoneTypeId = -1;
            private Pose _PoseLocal = Pose.Default;
            private PhysicalGeometry _Physical;
            private bool _HasGeometries;

            public int JawBoneTypeId
            {
                get => _JawBoneTypeId;
                set => SetProperty(ref _JawBoneTypeId, value);
            }

            public PhysicalGeometry Physical
            {
                // Built on the first read; setting null makes the next read rebuild it.
                get => _Physical ?? (_Physical = GeneratePhysical());
                set => SetProperty(ref _Physical, value);
            }

            public Attachment_ArticulatorPins Parent { get; internal set; }

            public float Radius = 2.5f;

            public bool HasGeometries
            {
                get => _HasGeometries;
                set => SetProperty(ref _HasGeometries, value, HasGeometriesChanged);
            }

            private double _Height;

            public Pose PoseLocal
            {
                get => _PoseLocal;
                set => SetProperty(ref _PoseLocal, value);
            }

            public IinPoseHierarchy PoseParent { get; set; }

            protected PhysicalGeometry GeneratePhysical()
            {
                // Depth of the bone base below its origin, or 1 when there is no base.
                _Height = -Parent.InJaw.Bones[JawBoneTypeId].Base?.Geometry.Bound.Minimum.Y ?? 1d;
                float bottom = 0.1f;

                // Bone id 1 selects the upper variant, which changes the ring width and the tip
                // below.
                var upper = JawBoneTypeId == 1;

                var tessel = 36;
                var height = 8f;

                // Worked example: a base whose lowest Y is -20 gives _Height 20, yHeard = 20 - 8 -
                // 0.1 = 11.9 and od = (11.9 + 4) / 2 = 7.95.
                var yHeard = (float)_Height - height - bottom;

                var od = (yHeard + height * 0.5f) * 0.5f;

                var ocg = new OpenCylinderGenerator
                {
                    BaseRadius = Radius,
                    TopRadius = Radius,
                    Height = od,
                    NoSharedVertices = false,
                    Slices = tessel,
                    WantUVs = false,
                    WantNormals = true
                };
                // The open cylinder is flipped so its faces point the other way, then moved down
                // by its own height.
                var ocd2_spit = ocg.Generate().MakeDMesh();
                ocd2_spit.ReverseOrientation(true);
                MeshTransforms.Translate(ocd2_spit, 0, -ocg.Height, 0);

                // Its lowest boundary loop is pushed down by another od in a single step and
                // capped, which closes the bottom of the pin.
                var ocds2_unten = new g3.MeshBoundaryLoops(ocd2_spit).Lowest(t => t.GetBounds().Center.y).ExtrudeInSteps(-Vector3d.AxisY * ocg.Height, ocg.Height);
                new g3.SimpleHoleFiller(ocd2_spit, ocds2_unten.NewLoop).Fill();

                // Inner radius of the top ring: with Radius 2.5 it is 1.9 for the upper pin and
                // 2.0 otherwise.
                var overload = Radius - (upper ? 0.5f + bottom : 0.5f);
                var gcg = new PuncturedDiscGenerator
                {
                    OuterRadius = Radius,
                    InnerRadius = overload,
                    Slices = tessel,
                    WantUVs = false,
                    WantNormals = true,
                };
                var geom_rand = gcg.Generate().MakeDMesh();

                var gcg_obendeckel = new TrivialDiscGenerator
                {
                    Radius = overload,
                    Slices = tessel,
                    WantUVs = false,
                    WantNormals = true,
                };
                var ncdg = gcg_obendeckel.Generate().MakeDMesh();
                // VerticesBuffer holds x, y and z per vertex, so index 1 is the y of the disc's
                // first vertex. Setting it to 1.9 or -2 turns the flat disc into a cone.
                ncdg.VerticesBuffer[1] = upper ? 2 - bottom : -2;
                if (upper)
                {
                    // For the upper pin, the cone is cut by a horizontal plane at y = 1.9 - 0.1 =
                    // 1.8 and the first cut loop is filled.
                    MeshPlaneCut dcg = new MeshPlaneCut(ncdg, new Vector3d(0, ncdg.VerticesBuffer[1] - bottom, 0), Vector3d.AxisY);
                    dcg.Cut();
                    new g3.SimpleHoleFiller(ncdg, dcg.CutLoops[0]).Fill();
                }
                MeshEditor editor = new MeshEditor(ocd2_spit);
                editor.AppendMesh(geom_rand);
                editor.AppendMesh(ncdg);
                // All three parts now share ocd2_spit, and the whole pin is turned about Y by half
                // a slice, 180 / 36 = 5 degrees.
                MeshTransforms.Rotate(ocd2_spit, Vector3d.Zero, Quaterniond.AxisAngleD(Vector3d.AxisY, 180f / ocg.Slices));

                var mt = ocd2_spit.ToAt2();
                At2MeshDllWrapper.Editing.Merge.DeleteTriangleMeshEpsilonDuplicateVertices(mt);
                return new PhysicalGeometry(mt);
            }

            public void HasGeometriesChanged(bool from, bool to)
            {
                if (!to) Physical = null;
            }
        }

        #endregion
    }
}
