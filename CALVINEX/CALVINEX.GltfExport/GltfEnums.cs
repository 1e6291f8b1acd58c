/*
 * Defines glTF enums for accessor element shapes, sampler interpolation, animation target paths
 * and component types, plus an extension that converts a target path to the glTFLoader schema enum
 * by casting its integer value.
 */
using System;
using glTFLoader.Schema;
using CALVINEX.GltfExport;

namespace CALVINEX.GltfExport
{
	public enum GltfAccessorAttributeType
	{
		Scalar,
		Vec2,
		Vec3,
		Vec4,
		Mat2,
		Mat3,
		Mat4
	}
}

namespace CALVINEX.GltfExport
{
	public enum GltfAnimationSamplerInterpolation
	{
		Linear,
		Step,
		Cubicspline
	}
}

namespace CALVINEX.GltfExport
{
	public enum GltfAnimationChannelTargetPath
	{
		Translation,
		Rotation,
		Scale,
		Weights
	}
}

namespace CALVINEX.GltfExport
{
	/// <summary>
	/// Values are the glTF componentType numeric codes, so a cast yields the code directly.
	/// </summary>
	public enum GltfComponentType
	{
		Byte = 5120,
		UnsignedByte = 5121,
		Short = 5122,
		UnsignedShort = 5123,
		UnsignedInt = 5125,
		Float = 5126
	}
}

namespace CALVINEX.GltfExport
{
	public static class GltfAnimationChannelTargetPathExtensions
	{
		/// <summary>
		/// Both enums list translation, rotation, scale and weights in the same order.
		/// </summary>
		public static AnimationChannelTarget.PathEnum ToEnum(this GltfAnimationChannelTargetPath path)
		{
			// The cast keeps the integer, so Rotation (1) becomes the PathEnum member whose value
			// is 1.
			return (AnimationChannelTarget.PathEnum)path;
		}
	}
}
