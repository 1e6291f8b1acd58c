// Stand-in for geometry3Sharp (g3): an axis-aligned box.
using System;

namespace g3
{
    public struct AxisAlignedBox3d
    {
        public Vector3d Min, Max;

        public AxisAlignedBox3d(Vector3d min, Vector3d max) { Min = min; Max = max; }

        public static readonly AxisAlignedBox3d Empty = new AxisAlignedBox3d(
            new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue), new Vector3d(-double.MaxValue, -double.MaxValue, -double.MaxValue));

        public Vector3d Center => (Min + Max) * 0.5;
        public Vector3d Diagonal => Max - Min;

        public AxisAlignedBox3d Expanded(double f) => new AxisAlignedBox3d(Min - new Vector3d(f, f, f), Max + new Vector3d(f, f, f));

        public void Contain(Vector3d v)
        {
            Min = new Vector3d(Math.Min(Min.x, v.x), Math.Min(Min.y, v.y), Math.Min(Min.z, v.z));
            Max = new Vector3d(Math.Max(Max.x, v.x), Math.Max(Max.y, v.y), Math.Max(Max.z, v.z));
        }
    }
}
