using g3;

namespace Ralvirix.Environment.G3Extensions;

public static class ExtrudeExtensions
{
    /// <summary>
    /// see <see cref="ExtrudeInSteps(g3.EdgeLoop,Vector3d,double)"/>, for usage and parameters see <see cref="ExtrudeInSteps(MeshExtrudeLoop,double,double)"/>
    /// </summary>
    public static void ExtrudeInSteps(this MeshExtrudeLoop op, double target, double step)
    {
        // Extrudes ceil(target/step) times, and each extrusion moves the new loop by a fixed
        // offset. Step must be positive, or the loop never ends.
        for (double i = 0; i < target; i += step)
        {
            op.Extrude(-1);
            op.Loop = op.NewLoop;
        }
    }

    /// <summary>
    /// start here, ignore the other methods
    /// </summary>
    /// <param name="step">how far does the loop move together before extruding further. smaller numbers result in slower processing, bigger numbers in bad results</param>
    /// <param name="target">how far does the loop move together overall</param>
    public static MeshExtrudeLoop ExtrudeInSteps(this EdgeLoop loop, Vector3d target, double step)
    {
        // targetStep is the per-extrusion offset over a whole number of steps. For example, a
        // target of length 10 with step 3 gives 4 steps, each moving target/4.
        var steps = System.Math.Ceiling(target.Length / step);
        var targetStep = target / steps;
        var l = new MeshExtrudeLoop(loop.Mesh, loop) {PositionF = (pos,_,_) => pos + targetStep};
        ExtrudeInSteps(l,steps,1);
        return l;
    }
}
