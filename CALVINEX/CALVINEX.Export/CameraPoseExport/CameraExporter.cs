using System.Numerics;
using SolidWorks.Interop.sldworks;
using static CALVINEX.Export.Lib.PrjMath;

namespace CameraPoseExport
{
    /// <summary>
    /// One camera's glTF pose and perspective, read from a SolidWorks camera.
    /// </summary>
    internal class CameraExporter
    {
        public string Name { get; set; }

        public float AspectRatio { get; private set; }

        public float YFov { get; private set; }

        public float ZNear { get; private set; }

        public float ZFar { get; private set; }

        public float[] Translation { get; private set; }

        public float[] Rotation { get; private set; }

        /// <summary>
        /// The near plane lies at the chord tolerance (mm, as metres), the far plane a hundred target distances away.
        /// </summary>
        public bool GetData(ISldWorks app, Camera camera, double tolerance)
        {
            if (camera == null)
                return false;

            var position = ToVector3(camera.Position);
            var target = ToVector3(camera.Target);
            var rotation = LookAtRotation(position, target, ToVector3(camera.Up));
            Name = camera.Name;
            AspectRatio = (float)camera.AspectRatio;
            YFov = (float)camera.FieldOfViewAngle;
            ZNear = (float)(tolerance / 1000d);
            ZFar = ZNear + 100f * Vector3.Distance(position, target);
            Translation = new[] { position.X, position.Y, position.Z };
            Rotation = new[] { rotation.X, rotation.Y, rotation.Z, rotation.W };
            return true;
        }
    }
}
