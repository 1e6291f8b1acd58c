/*
 * Builds a flat-floored gingiva cut as a box swept along the jaw ridge from Start to End.
 * PrepareGingivaStep samples the ridge, interpolates the angles per sample, builds a four-corner
 * cross section, joins neighbouring sections with quads and caps both ends, then subdivides the
 * mesh and merges duplicate vertices. GenerateKeepShape calls it twice: without inset for Analogue
 * and with the Spacing inset for the returned keep shape. GenerateAnalogue only reads KeepShape,
 * so Analogue is filled as a side effect. Instantiate sets the bone and pose, and UpdateName
 * labels the cut by jaw and percentage range.
 */
using at2.DotNet;
using HelixToolkit.SharpDX.Core;
using Ralvirix.Environment;
using Ralvirix.Environment.G3Extensions;
using Ralvirix.Environment.Helpers;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.EasyModel.Localization;
using Ralvirix.EasyModel.Models.Operations;
using Ralvirix.Environment.Models;
using Ralvirix.Models;
using System;
using System.Linq;
using System.Windows;
using SharpDX;
using At2MeshDllWrapper;
using At2MeshDllWrapper.Editing;
using At2MeshDllWrapper.CommonTypes;
using g3;
using At2MeshDllWrapper.Special;

namespace Ralvirix.EasyModel.Models
{
    public class GingivaCut_Flat : GingivaCut
    {
        #region Kept

        protected PhysicalGeometry PrepareGingivaStep(JawRidge pRidge, float spacingInside = 0f)
        {
            var height = (float)Height;



            var builder = new MeshBuilder(true, false, false);
            Vector3[] corners = new Vector3[4];
            Vector3[] cornersLast = new Vector3[4];

            // Example: Rounded with Start 0.2 and End 0.5 gives (int)(36 × 0.3) = 10 sections; a
            // short or inverted range, or Rounded off, gives 2 sections, so only the ends are
            // sampled.
            var howMany = this.Rounded ? Math.Max(2, (int)(36 * (End - Start))) : 2;
            for (int p = 0; p < howMany; p++)
            {
                // t runs from 0 to 1 inclusive; howMany is at least 2, so the divisor is never
                // zero.
                double t = (double)p / (howMany - 1);
                var along = Start + (End - Start) * t;

                var angle = (StartAngle * (1 - t) + EndAngle * t);
                var rollAngle = (StartRollAngle * (1 - t) + EndRollAngle * t);

                // Item1 is the point the corners are offset from; Item2 and Item3 are the
                // directions combined below.
                var triple = pRidge.Evaluate3D(along);

                // Corner 0 lies WidthIn and corner 1 lies WidthOut from the ridge point, both
                // reduced by the inset, along Item2 tilted by Item3 times the tangent of the
                // interpolated angle.
                corners[0] = triple.Item1 - (triple.Item2 + triple.Item3 * angle.TangentOfAngle()) * ((float)WidthIn - spacingInside);
                corners[1] = triple.Item1 + (triple.Item2 + triple.Item3 * angle.TangentOfAngle()) * ((float)WidthOut - spacingInside);

                // flared deepens the corner 2 side when positive and the corner 3 side when
                // negative; flaredx scales |FloorAngleAlong| by t or 1 − t, e.g. −2 gives 2 at
                // Start and 0 at End.
                var flared = FloorAngle.TangentOfAngle() * (float)(WidthOut + WidthIn);
                var flaredx = (float)(Math.Abs(FloorAngleAlong) * (FloorAngleAlong > 0 ? t : (1 - t)));

                var roll = (triple.Item3 * rollAngle.TangentOfAngle()) * height;

                // Floor corners drop along −Y by height plus flare and are shifted by the roll
                // term.
                corners[2] = corners[1] - new Vector3(0, height + MathF.Max(0, +flared) + flaredx, 0) + roll;
                corners[3] = corners[0] - new Vector3(0, height + MathF.Max(0, -flared) + flaredx, 0) + roll;

                var spacingVector = Vector3.Up * spacingInside;

                // Top corners move down and floor corners move up by the inset, shrinking the
                // section vertically.
                for (int q = 0; q < 2; q++)
                {
                    corners[q] -= spacingVector;
                    corners[q + 2] += spacingVector;
                }

                // The first section is pushed along Item3 by the inset and capped; the last is
                // pushed the other way and capped with reversed winding. Because the shifted
                // corners are copied into cornersLast, the side quads use the shifted ends too.
                if (p == 0)
                {
                    for (int q = 0; q < corners.Length; q++) corners[q] += triple.Item3 * spacingInside;

                    builder.AddQuad(corners[0], corners[1], corners[2], corners[3]);
                }
                if (p == howMany - 1)
                {
                    for (int q = 0; q < corners.Length; q++) corners[q] -= triple.Item3 * spacingInside;

                    builder.AddQuad(corners[1], corners[0], corners[3], corners[2]);
                }
                // Four side quads join this section to the previous one.
                if (p > 0)
                {
                    builder.AddQuad(corners[3], corners[0], cornersLast[0], cornersLast[3]);
                    builder.AddQuad(corners[1], corners[2], cornersLast[2], cornersLast[1]);
                    builder.AddQuad(corners[2], corners[3], cornersLast[3], cornersLast[2]);
                    builder.AddQuad(corners[0], corners[1], cornersLast[1], cornersLast[0]);
                }
                for (int q = 0; q < corners.Length; q++) cornersLast[q] = corners[q];
            }

            // Four rounds of linear subdivision refine the coarse quads.
            for (int c = 0; c < 4; ++c) builder.SubdivideLinear(false);

            var geometry = new PhysicalGeometry(builder.ToMeshGeometry3D());
            // Merges vertices closer than DUPLICATE_EPSILON in the native mesh, then copies
            // positions and triangles back into the geometry.
            Editing.Merge.DeleteTriangleMeshEpsilonDuplicateVertices(geometry.At2Mesh, Constants.DUPLICATE_EPSILON);
            geometry.SyncFromSource_PositionsAndTriangles();

            return geometry;
        }
        #endregion

        protected override At2MeshDllWrapper.MeshHandle GenerateAnalogue()
        {
            // Reading KeepShape runs GenerateKeepShape when nothing is cached, and that assigns
            // Analogue.
            _ = this.KeepShape;
            return this._Analogue;
        }

        protected override PhysicalGeometry GenerateKeepShape()
        {
            // Without a jaw bone there is no ridge, so nothing is built and Analogue stays unset.
            if (InJawBone == null) return null;

            this.Analogue = this.PrepareGingivaStep(InJawBone.Ridge).At2Mesh;

            // The keep shape is the same sweep inset by Spacing, so it lies inside the analogue.
            return PrepareGingivaStep(InJawBone.Ridge, (float)Spacing);
        }

        protected override PhysicalGeometry GenerateKept()
        {
            return base.GenerateKept();
        }


        #region factory
        public static GingivaCut_Flat Instantiate(OrderPrintCreatable context, int jawBoneTypeId)
        {
            var res = new GingivaCut_Flat
            {
                JawBoneTypeId = jawBoneTypeId,
            };

            res.PoseLocal = context.EditJaw.Bones[jawBoneTypeId].BasePose;

            return res;
        }
        #endregion
        #region Combinatorial Engine

        protected override void JawBoneTypeIdChanged(int from, int to)
        {
            base.JawBoneTypeIdChanged(from, to);
        }

        protected override void UpdateName()
        {
            base.UpdateName();
            // Bone type 0 is named as maxilla and any other id as mandible; Start 0.25 and End 0.5
            // give "<jaw> 25.0 - 50.0".
            string jawName = this.JawBoneTypeId == 0 ? Strings.Catalogue_ScanType_Maxilla : Strings.Catalogue_ScanType_Mandible;
            Name = String.Format("{0} {1:f1} - {2:f1}", jawName, Start * 100, End * 100);


        }

        #endregion




    }
}
