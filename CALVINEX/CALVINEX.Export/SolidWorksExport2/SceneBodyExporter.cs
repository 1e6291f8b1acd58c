/*
 * Captures camera poses from a SolidWorks model and converts them into glTF cameras. GetData must
 * run first. It saves the first model view's orientation, translation and scale, applies the
 * active camera and then each indexed camera to that view, records each one through a
 * CameraExporter, and then restores the view. GetCameras reads the recorded list and adds one
 * perspective camera and one scene node per entry.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Numerics;
using System.Reflection;
using SolidWorks.Interop.sldworks;
using CALVINEX.Export.Lib;
using CALVINEX.GltfExport;
using static CALVINEX.Export.Lib.PrjMath;
using log4net;
using CameraPoseExport;

namespace SolidWorksExport2
{
    internal class SceneBodyExporter
    {
        static readonly ILog _logger = LogManager.GetLogger(Const.Log4NetRepositoryName, MethodBase.GetCurrentMethod()?.DeclaringType);

        #region Data

        /// <summary>
        /// GetData fills this list and GetCameras reads it; nothing here clears it, so each further
        /// GetData call appends to the earlier entries.
        /// </summary>
        private readonly List<CameraExporter> _camerasDatas = new List<CameraExporter>();

        public bool GetData(ISldWorks app, IModelDoc2 modelDoc, TessellationOptions tessellationOptions)
        {
            _logger.Info("");

            var view = (ModelView)modelDoc.GetFirstModelView();

            // These are saved before any camera is assigned because setting view.Camera changes
            // the view; they are written back after the loop.
            MathTransform viewTransform = view.Orientation3;
            MathVector viewTranslation = view.Translation3;
            double viewScale = view.Scale2;


            var extension = modelDoc.Extension;

            var cameraCount = extension.GetCameraCount();

            var camera = extension.GetCamera() as Camera;
            view.Camera = camera;

            var currentCamera = new CameraExporter();
            // On failure no further camera is captured, and the view is still restored below.
            var captured = currentCamera.GetData(app, camera, tessellationOptions.MaxChordDeviation);

            // The active camera gets an empty name, which GetCameras also uses as its node name.
            currentCamera.Name = "";
            _camerasDatas.Add(currentCamera);
           



            //добавляем камеры    
            for (var i = 0; captured && i < cameraCount; i++)
            {
                camera = extension.GetCamera(i) as Camera;
                view.Camera = camera;

                var savedCamera = new CameraExporter();

                captured = savedCamera.GetData(app, camera, tessellationOptions.MaxChordDeviation);

                _camerasDatas.Add(savedCamera);
            }
         

            view.Camera = null;                         // restore transformation and scale
            view.Scale2 = viewScale;
            view.Orientation3 = viewTransform;
            view.Translation3 = viewTranslation;

            modelDoc.GraphicsRedraw2();

            // This reflects only the last capture attempted, so false means the export stopped
            // early.
            return captured;
        }

        #endregion Data

        #region Export

        /// <summary>
        /// Fills cameras
        /// </summary>
        /// <param name="gltfScene"></param>
        /// <param name="cameras"></param>
        /// <returns></returns>
        public bool GetCameras(GltfScene gltfScene, out GltfCameras cameras)
        {
            cameras = new GltfCameras();

            foreach (var data in _camerasDatas)
            {
                var gltfCamera = cameras.CreateCamera(data.Name);
                gltfCamera.SetPerspective(data.AspectRatio, data.YFov, data.ZNear, data.ZFar);

                // Each node shares its camera's name and carries the recorded translation and
                // rotation.
                var gltfNode = gltfScene.CreateNode("", data.Name);
                gltfNode.SetCamera(gltfCamera);
                gltfNode.SetTranslation(data.Translation);
                gltfNode.SetRotation(data.Rotation);

            }

            return true;
        }



        #endregion Export
    }
}
