// Plain stand-in for g3's mesh constraints, which only the plain Reducer stand-in receives.
namespace g3
{
    public class MeshConstraints
    {
    }
}
