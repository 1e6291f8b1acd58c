// Stand-in for geometry3Sharp (g3): the clamping helpers its callers use.
namespace g3
{
    public static class MathUtil
    {
        public static double Clamp(double f, double low, double high) => f < low ? low : (f > high ? high : f);

        public static int Clamp(int f, int low, int high) => f < low ? low : (f > high ? high : f);
    }
}
