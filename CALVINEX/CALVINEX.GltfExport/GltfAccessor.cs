/*
 * Describes one glTF accessor: the buffer view it reads, its component and attribute types, its
 * element count, and per-component min and max bounds, all fixed at construction except the public
 * BufferView field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CALVINEX.GltfExport
{
	public class GltfAccessor : GltfBaseItem
	{
		public GltfBufferView BufferView;

		private readonly GltfAccessorAttributeType attributeType;

		private readonly GltfComponentType componentType;

		private readonly int count;

		private readonly float[] max;

		private readonly float[] min;

		public GltfAccessor(GltfBufferView bufferView, GltfComponentType componentType, int count, GltfAccessorAttributeType attributeType, IList<float> min, IList<float> max)
		{
			this.BufferView = bufferView;
			this.componentType = componentType;
			this.count = count;
			this.attributeType = attributeType;
			// ToArray copies the caller's lists, so later edits to those lists do not reach this
			// accessor; a null list throws ArgumentNullException.
			this.min = min.ToArray();
			this.max = max.ToArray();
		}

		public GltfAccessorAttributeType AttributeType
		{
			get
			{
				return this.attributeType;
			}
		}

		public GltfComponentType ComponentType
		{
			get
			{
				return this.componentType;
			}
		}

		public int Count
		{
			get
			{
				return this.count;
			}
		}

		/// <summary>
		/// Returns the stored array itself, not a copy, so element changes by callers show through.
		/// </summary>
		public float[] Max
		{
			get
			{
				return this.max;
			}
		}

		public float[] Min
		{
			get
			{
				return this.min;
			}
		}
	}
}
