/*
 * Builds a freeform gingiva cut from a patch of the jaw scan bounded by TheSurfaceSeam.
 * GenerateLid cuts that patch out of the scan; GenerateKeepShape needs the lid, moves a copy into
 * bone pose, builds a stamp and two skin shells from it and intersects them, returning the keep
 * shape and assigning Analogue on the way. Height and Spacing changes clear the caches but keep
 * the lid, so only seam changes cut the scan again. Exceptions are reported and turn into a null
 * result, and Agent shows only Kept.
 */
using At2MeshDllWrapper;
using At2MeshDllWrapper.Editing;
using At2MeshDllWrapper.Special;
using at2.DotNet;
using g3;
using HelixToolkit.SharpDX.Core;
using Ralvirix.Environment.G3Extensions;
using Ralvirix.Environment.Helpers;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.EasyModel.Localization;
using Ralvirix.EasyModel.Models.Operations;
using Ralvirix.Environment.Models;
using Ralvirix.Models;
using System;
using System.ComponentModel;
using System.Linq;
using SharpDX;

namespace Ralvirix.EasyModel.Models
{
    public class GingivaCut_Freeform : GingivaCut
    {
        /// <summary>
        /// No fallback to KeepShape, so nothing is shown until Kept is assigned.
        /// </summary>
        public override MeshGeometry3D Agent { get { return Kept?.Geometry; } }

        #region Kept

        #endregion

        #region Generate Analuge 

        protected override At2MeshDllWrapper.MeshHandle GenerateAnalogue()
        {
            _ = this.KeepShape;
            return this._Analogue;
        }
        #endregion

        #region Generate KeepShape

        protected override PhysicalGeometry GenerateKeepShape()
        {
            if (InJawBone == null) return null;
            // Reading Lid runs GenerateLid when it is not cached; if the seam cut fails there is
            // nothing to build from.
            if (Lid == null) return null;

            // Example: Height 1 gives a shell thickness of about 0.707.
            var tickness = (float)Height * 0.70710677f;

            try
            {
                // do the copy once
                At2MeshDllWrapper.MeshHandle tricopy = Editing.Copy.CopyTriangleMesh(Lid);
                // The copy, not Lid itself, is moved by the bone base pose plus total pose, so the
                // cached lid stays unchanged.
                var boneMatrix = (InJawBone.BasePose + InJawBone.PoseTotal()).ToMatrix().ToArray();
                Editing.Transform.TransformMesh(tricopy, boneMatrix);
                var g3mesh = tricopy.ToG3();

                // Equal to Spacing, so the stamp receives the same value for both of its spacing
                // arguments.
                var fullSpacing = Spacing;
                // The skin is rendered inside the lid bounds grown by Height on every side.
                var skinBounds = g3mesh.CachedBounds.Expanded(Height);

                var skinFunction = new SkinSdf(g3mesh);

                At2MeshDllWrapper.MeshHandle stamp = null;
                At2MeshDllWrapper.MeshHandle touch;
                At2MeshDllWrapper.MeshHandle stampInner = null;

                // touch is a second copy of the posed lid, and stamp refers to that same handle.
                touch = Editing.Copy.CopyTriangleMesh(tricopy);
                {
                    stamp = touch;
                    
                    var longRunEps = 10f;
                    const float STAMP_DEPTH_FACTOR = 0.5f;
                    stampInner = Gingivas.CreateGingivaStamp(stamp, longRunEps, (float)(Spacing), (float)fullSpacing, STAMP_DEPTH_FACTOR);
                    // Only the hole at index 1 of each detected list is filled; if that fails,
                    // indexing included, the error is reported and the mesh is used unfilled.
                    var touchHoles = Holes.TriangleMeshDetectHoles(touch);
                    try
                    {
                        Holes.RepairTriangleMeshFillHole(touch, touchHoles[1]);
                    }
                    catch (Exception ex) { ExceptionErrorHandling.DealMessageError(ex); }
                    var stampInnerHoles = Holes.TriangleMeshDetectHoles(stampInner);
                    try
                    {
                        Holes.RepairTriangleMeshFillHole(stampInner, stampInnerHoles[1]);
                    }
                    catch (Exception ex) { ExceptionErrorHandling.DealMessageError(ex); }
                    // Two shells are rendered from the same function: the thinner one (Height 1
                    // and Spacing 0.05 give about 0.657) for the keep shape and the full 0.707 one
                    // for the analogue; Tickness is set again before the second render.
                    skinFunction.Tickness = tickness - Spacing;
                    var skinMesh = G3At2Mesh.ToAt2(skinFunction.Render(skinBounds, tickness), true);
                    skinFunction.Tickness = tickness;
                    var innerMesh = G3At2Mesh.ToAt2(skinFunction.Render(skinBounds, tickness), true);
                    {
                        // Analogue is the stamp trimmed to the thicker shell, and the returned
                        // keep shape is the lid copy trimmed to the thinner shell.
                        stampInner = At2MeshDllWrapper.BooleanOperations.TriangleMeshBooleanIntersection(new At2MeshDllWrapper.BooleanOperations.Parameters(stampInner, Constants.IDENTITY_ARRAY, innerMesh, Constants.IDENTITY_ARRAY, Constants.ERROR_TOLERANCE_GAP));
                        touch = At2MeshDllWrapper.BooleanOperations.TriangleMeshBooleanIntersection(new At2MeshDllWrapper.BooleanOperations.Parameters(touch, Constants.IDENTITY_ARRAY, skinMesh, Constants.IDENTITY_ARRAY, Constants.ERROR_TOLERANCE_GAP));
                        Analogue = stampInner;
                        return new PhysicalGeometry(touch);

                    }
                }
            }
            catch (At2MeshDllWrapper.BooleanOperations.Failed ex)
            {
                GeometryOperationHelpers.DealBooleanFailed(ex);
            }
            catch(Exception ex)
            {
                ExceptionErrorHandling.DealMessageError(ex);
            }


            return null;
        }

        protected override PhysicalGeometry GenerateKept()
        {
            return base.GenerateKept();
        }
        #endregion

        protected override At2MeshDllWrapper.MeshHandle GenerateLid()
        {
            if (InJawBone == null) return null;

            try
            {
                // On an exception the error is reported and the base generator's null is returned.
                return GeometryOperationHelpers.CutAndExtractAlongSeam(TheSurfaceSeam, this.InJawBone.Scan);
            }
            catch (Exception ex)
            {
                ExceptionErrorHandling.DealMessageError(ex);
            }

            return base.GenerateLid();
        }




        #region Surface Partitioning
        #endregion

        #region Constructor

        public GingivaCut_Freeform()
        {
            // Starts from a height of 1 instead of the base default 10.
            Height = 1;
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            // Height and Spacing affect only the shells and stamp, so the lid is kept;
            // UpdateCutMesh does nothing while InOrder is null.
            if (args.PropertyName == nameof(Height)) UpdateCutMesh(CACHE_CLEAR_KEEP_LID);
            if (args.PropertyName == nameof(Spacing)) UpdateCutMesh(CACHE_CLEAR_KEEP_LID);
        }

        #endregion

        #region factory
        /// <summary>
        /// Pose is taken from the edit jaw's bone with the same type id.
        /// </summary>
        public static GingivaCut_Freeform Instantiate(OrderPrintCreatable context, int jawBoneTypeId)
        {
            var res = new GingivaCut_Freeform
            {
                JawBoneTypeId = jawBoneTypeId,
                PoseLocal = context.EditJaw.Bones[jawBoneTypeId].BasePose,
            };

            return res;
        }
        #endregion
        #region Combinatorial Engine

        protected override void UpdateName()
        {
            base.UpdateName();
            string jawName = this.JawBoneTypeId == 0 ? Strings.Catalogue_ScanType_Maxilla : Strings.Catalogue_ScanType_Mandible;

            // Bone type 0 is named as maxilla and any other id as mandible.
            this.Name = jawName + " Freiform";
        }

        #endregion
    }
}
