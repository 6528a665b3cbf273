/*
 * Interpolates four equally spaced samples with a cubic; the bicubic form runs it on four rows at
 * y, then on the four results at x.
 */
using MyGeometry;
namespace FunctionalSubstructure
{
    public class CubicInterpolator
    {
        public static double getValue(double[] p, double x)
        {
            // Gives p[1] at x=0 and p[2] at x=1, since at x=1 the outer bracket reduces to
            // 2(p[2]-p[1]).
            return p[1] + 0.5 * x * (p[2] - p[0] + x * (2.0 * p[0] - 5.0 * p[1] + 4.0 * p[2] - p[3] + x * (3.0 * (p[1] - p[2]) + p[3] - p[0])));
        }  
    }

    public class BicubicInterpolator : CubicInterpolator
    {
        private double[] arr = new double[4];

        public double getValue( double[][] p, double x, double y)
        {
            arr[0] = getValue(p[0], y);
            arr[1] = getValue(p[1], y);
            arr[2] = getValue(p[2], y);
            arr[3] = getValue(p[3], y);
            return getValue(arr, x);
        }
    }
}
