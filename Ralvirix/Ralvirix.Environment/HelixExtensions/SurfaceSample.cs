using System.Runtime.Serialization;
using SharpDX;

namespace Ralvirix.Environment.HelixExtensions;

/// <summary>
/// A point on a surface with its normal; Source is the index of the point or face it came from.
/// Sums and scalings keep the Source of the left operand.
/// </summary>
[DataContract]
public class SurfaceSample
{
    [DataMember(Name = "position")] public Vector3 Position;
    [DataMember(Name = "normal")] public Vector3 Normal;
    [DataMember(Name = "source")] public int Source;

    public static SurfaceSample operator +(SurfaceSample a, SurfaceSample b)
    {
        return new SurfaceSample {Position = a.Position + b.Position, Normal = a.Normal + b.Normal, Source = a.Source};
    }

    public static SurfaceSample operator *(SurfaceSample a, float f)
    {
        return new SurfaceSample {Position = a.Position * f, Normal = a.Normal * f, Source = a.Source};
    }
}
