/*
 * Builds one glTF animation by collecting samplers, which write keyframe arrays through a shared
 * GltfAccessors, and channels, which bind a sampler to a node property, then converts both lists
 * into glTFLoader schema arrays. Samplers are created first through the Create*Sampler methods,
 * and channels are then pointed at them through CreateChannel plus one of the channel's Create*
 * methods. SetIndex must run before GetChannels, because each exported channel refers to its
 * sampler by the index that SetIndex assigns.
 */
using System;
using System.Collections.Generic;
namespace CALVINEX.GltfExport
{
	public class GltfAnimation : GltfBaseItem
	{
		/// <summary>
		/// Shared accessor registry, so sampler data is placed with the rest of the exported
		/// accessors rather than kept per animation.
		/// </summary>
		private readonly GltfAccessors accessors;

		private readonly List<GltfAnimationChannel> channels;

		private readonly string name;

		private readonly List<GltfAnimationSampler> samplers;

		public GltfAnimation(string name, GltfAccessors accessors)
		{
			this.name = name;
			this.accessors = accessors;
			channels = new List<GltfAnimationChannel>();
			samplers = new List<GltfAnimationSampler>();
		}

		/// <summary>
		/// Exposes the live list, so anything added here is also exported by GetChannels.
		/// </summary>
		public List<GltfAnimationChannel> Channels
		{
			get
			{
				return channels;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public List<GltfAnimationSampler> Samplers
		{
			get
			{
				return samplers;
			}
		}

		/// <summary>
		/// The new channel has no target or sampler yet; one of its Create* methods must be called
		/// before GetChannels, which reads both.
		/// </summary>
		public GltfAnimationChannel CreateChannel()
		{
			GltfAnimationChannel gltfAnimationChannel = new GltfAnimationChannel();
			Channels.Add(gltfAnimationChannel);
			return gltfAnimationChannel;
		}

		/// <summary>
		/// The timeline becomes a scalar accessor and the rotations a Vec4 accessor, one quaternion
		/// per key; for example, 3 keys need 3 times and 12 rotation floats.
		/// </summary>
		public GltfAnimationSampler CreateRotationSampler(string fileName, float[] animationTimeLine, float[] animationRotation, GltfAnimationSamplerInterpolation interpolation)
		{
			GltfAccessor inputAccessor = accessors.CreateAccessor(fileName, GltfComponentType.Float, GltfAccessorAttributeType.Scalar, animationTimeLine, false);
			GltfAccessor outputAccessor = accessors.CreateAccessor(fileName, GltfComponentType.Float, GltfAccessorAttributeType.Vec4, animationRotation, false);
			return AddSampler(inputAccessor, outputAccessor, interpolation);
		}

		/// <summary>
		/// Adding to Samplers fixes the sampler's position, which SetIndex later turns into its
		/// exported index.
		/// </summary>
		private GltfAnimationSampler AddSampler(GltfAccessor inputAccessor, GltfAccessor outputAccessor, GltfAnimationSamplerInterpolation interpolation)
		{
			GltfAnimationSampler sampler = new GltfAnimationSampler(inputAccessor, outputAccessor, interpolation);
			Samplers.Add(sampler);
			return sampler;
		}

		/// <summary>
		/// Scale values are Vec3, one per key; for example, 4 keys need 4 times and 12 scale
		/// floats.
		/// </summary>
		public GltfAnimationSampler CreateScaleSampler(string fileName, float[] animationTimeLine, float[] animationScale, GltfAnimationSamplerInterpolation interpolation)
		{
			GltfAccessor inputAccessor = accessors.CreateAccessor(fileName, GltfComponentType.Float, GltfAccessorAttributeType.Scalar, animationTimeLine, false);
			GltfAccessor outputAccessor = accessors.CreateAccessor(fileName, GltfComponentType.Float, GltfAccessorAttributeType.Vec3, animationScale, false);
			return AddSampler(inputAccessor, outputAccessor, interpolation);
		}

		/// <summary>
		/// Same layout as scale, an x, y, z triple per keyframe time.
		/// </summary>
		public GltfAnimationSampler CreateTranslationSampler(string fileName, float[] animationTimeLine, float[] animationTranslation, GltfAnimationSamplerInterpolation interpolation)
		{
			GltfAccessor inputAccessor = accessors.CreateAccessor(fileName, GltfComponentType.Float, GltfAccessorAttributeType.Scalar, animationTimeLine, false);
			GltfAccessor outputAccessor = accessors.CreateAccessor(fileName, GltfComponentType.Float, GltfAccessorAttributeType.Vec3, animationTranslation, false);
			return AddSampler(inputAccessor, outputAccessor, interpolation);
		}

		public glTFLoader.Schema.AnimationChannel[] GetChannels()
		{
			List<glTFLoader.Schema.AnimationChannel> list = new List<glTFLoader.Schema.AnimationChannel>(Channels.Count);
			foreach (GltfAnimationChannel gltfAnimationChannel in Channels)
			{
				glTFLoader.Schema.AnimationChannel animationChannel = new glTFLoader.Schema.AnimationChannel();
				// The target and sampler index are taken from the channel's own objects, so the
				// sampler must already hold its index from SetIndex.
				animationChannel.Target = gltfAnimationChannel.Target.GetTarget();
				animationChannel.Sampler = gltfAnimationChannel.Sampler.Index;
				list.Add(animationChannel);
			}
			return list.ToArray();
		}

		public glTFLoader.Schema.AnimationSampler[] GetSamplers()
		{
			List<glTFLoader.Schema.AnimationSampler> list = new List<glTFLoader.Schema.AnimationSampler>(Samplers.Count);
			foreach (GltfAnimationSampler gltfAnimationSampler in Samplers)
			{
				glTFLoader.Schema.AnimationSampler animationSampler = new glTFLoader.Schema.AnimationSampler();
				animationSampler.Input = gltfAnimationSampler.Input.Index;
				animationSampler.Output = gltfAnimationSampler.Output.Index;
				// The cast goes by underlying numeric value, so the members of both interpolation
				// enums must line up.
				animationSampler.Interpolation = (glTFLoader.Schema.AnimationSampler.InterpolationEnum)gltfAnimationSampler.Interpolation;
				list.Add(animationSampler);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Numbers samplers 0, 1, 2 in list order, which equals their positions in the GetSamplers
		/// array; for example, the second sampler added gets index 1.
		/// </summary>
		public void SetIndex()
		{
			int index = 0;
			foreach (GltfAnimationSampler gltfAnimationSampler in Samplers)
			{
				gltfAnimationSampler.SetIndex(index++);
			}
		}
	}
	/// <summary>
	/// Points one node property at one sampler; calling another Create* method replaces the earlier
	/// target and sampler.
	/// </summary>
	public class GltfAnimationChannel
	{
		private GltfAnimationSampler sampler;

		private GltfAnimationChannelTarget target;

		public GltfAnimationSampler Sampler
		{
			get
			{
				return sampler;
			}
			private set
			{
				sampler = value;
			}
		}

		public GltfAnimationChannelTarget Target
		{
			get
			{
				return target;
			}
			private set
			{
				target = value;
			}
		}

		/// <summary>
		/// The rotation path expects a sampler built by CreateRotationSampler, whose output is
		/// Vec4.
		/// </summary>
		public void CreateRotation(GltfNode node, GltfAnimationSampler sampler)
		{
			Target = new GltfAnimationChannelTarget(node, GltfAnimationChannelTargetPath.Rotation);
			Sampler = sampler;
		}

		public void CreateScale(GltfNode node, GltfAnimationSampler sampler)
		{
			Target = new GltfAnimationChannelTarget(node, GltfAnimationChannelTargetPath.Scale);
			Sampler = sampler;
		}

		public void CreateTranslation(GltfNode node, GltfAnimationSampler sampler)
		{
			Target = new GltfAnimationChannelTarget(node, GltfAnimationChannelTargetPath.Translation);
			Sampler = sampler;
		}
	}
}
