using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CALVINEX.GltfExport
{
	/// <summary>
	/// Holds the type, shape, element count and bounds of one slice of buffer data.
	/// </summary>
	public class GltfAccessor : GltfBaseItem
	{
		public GltfBufferView BufferView;

		private readonly GltfAccessorAttributeType attributeType;

		private readonly GltfComponentType componentType;

		private readonly int count;

		private readonly float[] max;

		private readonly float[] min;

		public GltfAccessor(CALVINEX.GltfExport.GltfBufferView bufferView, CALVINEX.GltfExport.GltfComponentType componentType, System.Int32 count, CALVINEX.GltfExport.GltfAccessorAttributeType attributeType, System.Collections.Generic.IList<System.Single> min, System.Collections.Generic.IList<System.Single> max)
		{
			this.BufferView = bufferView;
			this.componentType = componentType;
			this.count = count;
			this.attributeType = attributeType;
			// min and max are copied with ToArray, so later changes to the caller's lists do not
			// alter this accessor; a null list throws ArgumentNullException here.
			this.min = min.ToArray();
			this.max = max.ToArray();
		}

		public CALVINEX.GltfExport.GltfAccessorAttributeType AttributeType
		{
			get
			{
				return this.attributeType;
			}
		}

		public CALVINEX.GltfExport.GltfComponentType ComponentType
		{
			get
			{
				return this.componentType;
			}
		}

		public System.Int32 Count
		{
			get
			{
				return this.count;
			}
		}

		/// <summary>
		/// Returns the stored array itself, so a caller writing to it changes the bounds this
		/// accessor reports.
		/// </summary>
		public System.Single[] Max
		{
			get
			{
				return this.max;
			}
		}

		public System.Single[] Min
		{
			get
			{
				return this.min;
			}
		}
	}
}
