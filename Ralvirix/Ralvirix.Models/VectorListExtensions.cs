using System.Collections.Generic;
using System.Linq;
using SharpDX;

namespace Ralvirix.Models
{
    public static class VectorListExtensions
    {
        /// <summary>
        /// The smallest axis-aligned box holding all points.
        /// </summary>
        public static BoundingBox FromPoints(this IList<Vector3> p)
        {
            return BoundingBox.FromPoints(p.ToArray());
        }
    }
}
