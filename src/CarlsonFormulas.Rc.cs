/*
 * Computes R_C by repeated duplication until the iterates are nearly equal, then sums a fixed
 * series in s.
 */
using System;
using static System.Math;

namespace FunMuMech
{
    public static partial class CarlsonFormulas
    {
        // Carlson's degenerate integral R_C(x, y) = R_F(x, y, y), by the duplication theorem;
        // for y < 0 it is the Cauchy principal value.
        public static double Rc(double x, double y)
        {
            const double err_tol = 0.0012;
            const double c_1d7 = 1.0 / 7.0;
            const double c_9d22 = 9.0 / 22.0;

            // x must be non-negative and y must be nonzero; any other input throws.
            if (x < 0.0 || y == 0.0)
            {
                throw new ArgumentException("Invalid arguments in Rc", "x or y");
            }

            // For y < 0 the pair moves to (x - y, -y) with weight sqrt(x)/sqrt(x - y). For
            // example, x = 1 and y = -3 give (4, 3) and w = 0.5.
            double xt = y > 0.0 ? x : x - y;
            double yt = y > 0.0 ? y : -y;
            double w = y > 0.0 ? 1.0 : Sqrt(x) / Sqrt(xt);
            double mu, s;

            // Each pass replaces xt and yt by (value + lambda)/4, which shrinks s until |s| <=
            // 0.0012.
            do
            {
                double lambda = 2.0 * Sqrt(xt) * Sqrt(yt) + yt;
                xt = 0.25 * (xt + lambda);
                yt = 0.25 * (yt + lambda);
                mu = (xt + yt + yt) / 3.0;
                s = (yt - mu) / mu;
            } while (Abs(s) > err_tol);

            return w * (1.0 + s * s * (0.3 + s * (c_1d7 + s * (0.375 + s * c_9d22)))) / Sqrt(mu);
        }
    }
}
