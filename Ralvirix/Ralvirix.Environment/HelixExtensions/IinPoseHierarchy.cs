

/*
 * Gives an object a local Pose and a parent of the same kind, which forms a chain of poses.
 */
namespace Ralvirix.Environment.HelixExtensions {
    public interface IinPoseHierarchy {
        Pose PoseLocal { get; set; }
        IinPoseHierarchy PoseParent { get; set; }
    }
}
