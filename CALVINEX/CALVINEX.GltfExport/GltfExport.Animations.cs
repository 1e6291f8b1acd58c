using System.Collections.Generic;
using System.Linq;
using glTFLoader.Schema;

namespace CALVINEX.GltfExport
{
    /// <summary>
    /// Describes animation properties to animate.
    /// </summary>
    public class GltfAnimationChannelTarget
    {
        readonly GltfNode node;
        readonly GltfAnimationChannelTargetPath path;

        public GltfAnimationChannelTarget( GltfNode node, GltfAnimationChannelTargetPath path )
        {
            this.node = node;
            this.path = path;
        }

        /// <summary>
        /// Node to animate.
        /// </summary>
        public GltfNode Node => node;

        /// <summary>
        /// Type of transformation.
        /// </summary>
        public GltfAnimationChannelTargetPath Path => path;

        /// <summary>
        /// Construct target object.
        /// </summary>
        public AnimationChannelTarget GetTarget()
        {
            AnimationChannelTarget target = new AnimationChannelTarget();
            // Node.Index is read when this runs, so the node's index must already be set.
            // Otherwise the target refers to the wrong node.
            target.Node = Node.Index;
            target.Path = Path.ToEnum();
            return target;
        }
    }

    /// <summary>
    /// Gltf collection of cameras.
    /// </summary>
    public class GltfCameras
    {
        readonly List<GltfCamera> cameras;

        /// <summary>
        /// All cameras.
        /// </summary>
        public List<GltfCamera> Cameras => cameras;

        /// <summary>
        /// Returns number of cameras.
        /// </summary>
        public int Count => cameras.Count;

        /// Construct collection of cameras.
        public GltfCameras()
        {
            cameras = new List<GltfCamera>();
        }

        /// <summary>
        /// Construct camera object.
        /// </summary>
        public GltfCamera CreateCamera( string name )
        {
            GltfCamera camera = new GltfCamera( name );
            cameras.Add( camera );
            return camera;
        }

        /// <summary>
        /// Construct camera objects array.
        /// </summary>
        public Camera[] GetCameras()
        {
            // The capacity is preset to the camera count, since exactly one schema camera is
            // produced per camera.
            List<Camera> schemaCameras = new List<Camera>( cameras.Count );
            foreach ( var camera in cameras )
            {
                Camera schemaCamera = new Camera();
                schemaCamera.Name = camera.Name;
                schemaCamera.Type = camera.Type;
                schemaCamera.Perspective = camera.GetCameraPerspective();
                
                schemaCameras.Add( schemaCamera );
            }
            // The array keeps list order, so the camera at position i matches the Index that
            // SetIndex gave it. With no cameras, this returns an empty array, not null.
            return schemaCameras.ToArray();
        }

        /// <summary>
        /// Set index in collection.
        /// </summary>
        public void SetIndex()
        {
            // Indices follow list order, starting at 0. Call this after the last CreateCamera and
            // before any export that reads camera.Index, or new cameras keep a stale index.
            int i = 0;
            foreach ( var camera in cameras )
                camera.SetIndex(i++);
        }
    }

    /// <summary>
    /// Collection of animations.
    /// </summary>
    public class GltfAnimations
    {
        readonly GltfAccessors accessors;
        readonly List<GltfAnimation> animations;

        /// <summary>
        /// All animations.
        /// </summary>
        public List<GltfAnimation> Animations => animations;

        /// <summary>
        /// Returns number of animations.
        /// </summary>
        public int Count => animations.Count;

        /// Construct collection of animations.
        /// <param name="accessors">accessors that contain the animation keyframe data</param>
        public GltfAnimations( GltfAccessors accessors )
        {
            animations = new List<GltfAnimation>();
            this.accessors = accessors;
        }

        /// <summary>
        /// Construct animation object.
        /// </summary>
        public GltfAnimation CreateAnimation( string name )
        {
            // Every animation shares the accessors passed to this collection, so their keyframe
            // data ends up in one accessor list.
            GltfAnimation animation = new GltfAnimation( name, accessors );
            animations.Add(animation);
            return animation;
        }

        /// <summary>
        /// Construct animation objects array.
        /// </summary>
        public Animation[] GetAnimations()
        {
            List<Animation> schemaAnimations = new List<Animation>( animations.Count );
            foreach ( var animation in animations )
            {
                // Animations with no channels are skipped, so the exported array can be shorter
                // than Count. A channel-less animation may still own samplers, which are dropped
                // with it.
                if ( animation.Channels.Count > 0 )
                {
                    Animation schemaAnimation = new Animation();
                    schemaAnimation.Name = animation.Name;
                    // Channels and samplers are converted in list order. A channel's sampler
                    // reference is a position in the Samplers array, so reordering either list
                    // would break that link.
                    schemaAnimation.Channels = animation.GetChannels();
                    schemaAnimation.Samplers = animation.GetSamplers();
                    schemaAnimations.Add(schemaAnimation);
                }
            }
            return schemaAnimations.ToArray();
        }

        /// <summary>
        /// Set index in animation.
        /// </summary>
        public void SetIndex()
        {
            // Each animation assigns its own indices, so numbering restarts inside every animation
            // rather than running across the whole collection.
            foreach ( var anim in animations )
                anim.SetIndex();
        }
    }

    /// <summary>
    /// Gltf animation Sampler.
    /// </summary>
    public class GltfAnimationSampler : GltfBaseItem
    {
        /// <summary>
        /// Input and output come from the same accessor collection, and they are paired by
        /// keyframe: the input holds the times and the output holds the values.
        /// </summary>
        readonly GltfAccessor input;
        readonly GltfAnimationSamplerInterpolation interpolation;
        readonly GltfAccessor output;

        /// <summary>
        /// keyframe timings
        /// </summary>
        public GltfAccessor Input => input;

        /// <summary>
        /// interpolating algorithm
        /// </summary>
        public GltfAnimationSamplerInterpolation Interpolation => interpolation;

        /// <summary>
        /// keyframe values
        /// </summary>
        public GltfAccessor Output => output;

        /// <summary>
        /// Construct sampler
        /// </summary>
        public GltfAnimationSampler( GltfAccessor input, GltfAccessor output, GltfAnimationSamplerInterpolation interpolation )
        {
            this.input = input;
            this.output = output;
            this.interpolation = interpolation;
        }
    }
}
