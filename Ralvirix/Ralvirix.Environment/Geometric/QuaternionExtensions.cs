using SharpDX;

namespace Ralvirix.Environment.Geometric;

public static class QuaternionExtensions
{
    /// <summary>
    /// The orientation of an object that looks along forward (its ForwardRH, -Z) with its Up turned toward up.
    /// SharpDX's look-at gives the view rotation, which is the inverse of this.
    /// </summary>
    public static Quaternion LookAtCorrect(Vector3 forward, Vector3 up)
    {
        return Quaternion.Invert(Quaternion.RotationLookAtRH(forward, up));
    }
}
