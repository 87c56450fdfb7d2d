/*
 * Small numeric helpers for linearly remapping a value between ranges and swapping two doubles.
 */
namespace Graph3D
{
    public static class Helper
    {
        public static float MapRange(float value, float leftMin, float leftMax, float rightMin, float rightMax)
        {
            // Example: 5 in [0,10] mapped to [100,200] gives 0.5*100+100 = 150; equal leftMin and
            // leftMax divide by zero, giving infinity or NaN.
            return ((value - leftMin) / (leftMax - leftMin)) * (rightMax - rightMin) + rightMin;
        }

        public static void Swap(ref double v1, ref double v2)
        {
            double c = v1;
            v1 = v2;
            v2 = c;
        }
    }
}
