/*
 * Builds the printable pieces of a jaw model from scanned meshes. Base copies a jaw bone's scan,
 * moves the copy by the whole pose hierarchy and has the native library add a socket. The Lid
 * overloads cut a surface piece out of a scan along a seam and keep it on the object. Removable
 * ensures its lid, brings a copy into its own frame and builds a stump from it. Lid and Removable
 * return early once their result exists.
 */
using System;
using System.Linq;
using OG = Ralvirix.EasyModel.Models.Operations;
using Ralvirix.EasyModel.Models.Operations;
using At2MeshDllWrapper;
using At2MeshDllWrapper.Editing;
using Ralvirix.Models;
using Ralvirix.Environment.Models;
using g3;
using Ralvirix.EasyModel.Localization;
using At2MeshDllWrapper.CommonTypes;
using SharpDX;

namespace Ralvirix.EasyModel.Models.GeometryOperations
{
    using at2.DotNet;
    using Ralvirix.Environment.HelixExtensions;

    public static class PartPreparations
    {
        public static void Base(JawBone p, OrderPrintCreatable order, IProgress<ProgressUpdateValue_Text> progressCallback = null)
        {
            // With no file for this jaw bone type there is nothing to build, and p.Base keeps its
            // old value.
            if (order.JawBoneFiles[p.JawBoneTypeId] == null)
            {
                return;
            }
            ProgressReporter<ProgressUpdateValue_Text> progress = new ProgressReporter<ProgressUpdateValue_Text>(progressCallback, new ProgressUpdateValue_Text("Sockelgenerierung"))
            {
                Steps = 3
            };
            try
            {
                ExceptionErrorHandling.Require(p.Scan, "Scan");
                // Working on a copy leaves the scan itself unmoved and unextruded.
                MeshHandle result = Copy.CopyTriangleMesh(p.Scan.At2Mesh);
                Pose pose = p.BasePose + p.PoseTotal(); // apply pose for the complete hierarchy to the base
                Transform.TransformMesh(result, pose.ToMatrix().ToArray());

                progress.StepDone(null);

                // Both settings are narrowed to float for the native call.
                At2MeshDllWrapper.Special.Jaws.CreateBase(result, (float)p.SocketHeight, (float)order.TheManufacturingSettings.SocketExpansion);

                PhysicalGeometry newObj = new PhysicalGeometry(result);

                progress.StepDone(null);

                newObj.IsSpaceSearchOptimized = true;

                progress.StepDone(null);

                p.Base = newObj;
            }
            catch (Exception e)
            {
                // A failure is reported and p.Base stays unchanged; the reporter is still disposed
                // below.
                ExceptionErrorHandling.DealMessageError(e);
            }
            progress.Dispose();
        }

        public static void Lid(JawBone p, OrderPrintCreatable order)
        {
            if (p.Lid != null)
            {
                return;
            }
            try
            {
                PhysicalGeometry scan = p.Scan;
                // Errors are reported here and leave Lid null, so a later call tries again.
                p.Lid = GeometryOperationHelpers.CutAndExtractAlongSeam(p.TheSurfaceSeam, scan);
            }
            catch (Exception e)
            {
                ExceptionErrorHandling.DealMessageError(e);
            }
        }

        public static void Removable(RemovableBase p, OrderPrintCreatable order, IProgress<ProgressUpdateValueBase> progressCallback = null)
        {
            if (p.Physical != null)
            {
                return;
            }

            using (ProgressReporter<ProgressUpdateValueBase> progress = new ProgressReporter<ProgressUpdateValueBase>(progressCallback, null) { Steps = 3 })
            {
                MeshHandle result = null;

                // The order must hold a jaw bone of this removable's type, because Lid reads its
                // scan.
                ExceptionErrorHandling.Require(order.EditJaw.Bones[p.JawBoneTypeId], "jawBone");
                // Resolves to the RemovableBase overload, whose exceptions are not caught and end
                // this method.
                Lid(p, order);

                progress.StepDone(null);

                result = Copy.CopyTriangleMesh(p.Lid);
                // The inverse local pose moves the lid from scan coordinates into the removable's
                // own frame before the stump is built.
                Transform.TransformMesh(result, p.PoseLocal.Inverse.ToMatrix().ToArray());


                DebugExport.Do(new MeshOutputEventArgs(result, "LastRemovableLid", null, "obj"));

                var parameters = p.AllParametersToArray();

                try
                {
                    p.Analogue = At2MeshDllWrapper.Special.Stumps.CreateStump(result, parameters);
                }
                catch (Exception)
                {
                    // Any failure in the native stump builder surfaces as
                    // ExternalCreateFailedException, without the inner exception.
                    throw new ExternalCreateFailedException();
                }

                progress.StepDone(null);

                ExceptionErrorHandling.Require(result?.OwnsValue, "editMesh defined and owned");

                p.Physical = new PhysicalGeometry(result);

                progress.StepDone(null);
            }
        }

        public static void Lid(RemovableBase p, OrderPrintCreatable order)
        {
            if (p.Lid != null)
            {
                return;
            }

            ExceptionErrorHandling.Require(p.Spot, "spot defined");
            // The lid is cut from the scan of the jaw bone that matches this removable's type.
            PhysicalGeometry scan = order.EditJaw.Bones[p.JawBoneTypeId].Scan;
            p.Lid = GeometryOperationHelpers.CutAndExtractAlongSeam(p.TheSurfaceSeam, scan);
        }
    }
}
