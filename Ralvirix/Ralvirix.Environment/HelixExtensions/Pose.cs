using System.Runtime.Serialization;
using Media3D = System.Windows.Media.Media3D;
using SharpDX;

namespace Ralvirix.Environment.HelixExtensions;

/// <summary>
/// Rigid placement: rotation, then translation. A mutable value; parent + local gives the total pose.
/// </summary>
[DataContract]
public struct Pose
{
    [DataMember(Name = "position")] public Vector3 Position;
    [DataMember(Name = "rotation")] public Quaternion Rotation;

    public Pose(Vector3 position, Quaternion rotation)
    {
        Position = position;
        Rotation = rotation;
    }

    /// <summary>
    /// Takes rotation and translation of the matrix; a scale is dropped.
    /// </summary>
    public Pose(Matrix matrix)
    {
        matrix.Decompose(out _, out Rotation, out Position);
    }

    public static Pose Default => new Pose(Vector3.Zero, Quaternion.Identity);

    public Pose Inverse
    {
        get
        {
            var r = Quaternion.Invert(Rotation);
            return new Pose(-Vector3.Transform(Position, r), r);
        }
    }

    /// <summary>
    /// The local pose applied within the parent pose.
    /// </summary>
    public static Pose operator +(Pose parent, Pose local)
    {
        return new Pose(parent.Position + Vector3.Transform(local.Position, parent.Rotation), parent.Rotation * local.Rotation);
    }

    public Matrix ToMatrix() => Matrix.RotationQuaternion(Rotation) * Matrix.Translation(Position);

    public Media3D.Transform3D ToTransform3D()
    {
        var m = ToMatrix();
        return new Media3D.MatrixTransform3D(new Media3D.Matrix3D(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
            m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44));
    }
}
