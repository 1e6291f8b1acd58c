/*
 * Gets a node's total pose by recursing up the parent chain and adding each parent's total to the
 * local pose.
 */
using HelixToolkit.SharpDX.Core;

namespace Ralvirix.Environment.HelixExtensions
{
    public static class InPoseHierarchyExtensions
    {
        public static Pose PoseTotal(this IinPoseHierarchy p)
        {
            if (p.PoseParent == null) return p.PoseLocal;
            return p.PoseParent.PoseTotal() + p.PoseLocal;
        }
    }
}
