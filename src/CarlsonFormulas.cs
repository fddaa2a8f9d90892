/*
 * Computes the symmetric elliptic integrals R_F and R_J by the duplication method. Each method
 * repeatedly replaces its arguments by quarter-sums that share one lambda, until they lie within a
 * tolerance of their mean. It then finishes with a truncated series in the relative deviations. Rj
 * adds an Rc term at every duplication step and calls Rf at the end. For non-positive p, Rj first
 * maps the problem onto a positive parameter and combines the pieces afterwards.
 */
using System;
using static System.Math;

namespace FunMuMech
{
    public static partial class CarlsonFormulas
    {
        public static double Rf(double x, double y, double z)
        {
            Func<double, double, double> min = Math.Min;
            Func<double, double, double> max = Math.Max;
            Func<double, double> abs = Math.Abs;
            Func<double, double> sqrt = Math.Sqrt;

            // The loop stops once every relative deviation is at most 0.08; the series below
            // absorbs the remaining error.
            const double err_tol = 0.08;
            const double LoLimit = 5.0 * double.Epsilon;
            const double UpLimit = double.MaxValue / 5.0;

            const double c_1d3 = 1.0 / 3.0;
            const double c_1d24 = 1.0 / 24.0;
            const double c_0d1 = 0.1;
            const double c_3d44 = 3.0 / 44.0;
            const double c_1d14 = 1.0 / 14.0;

            // Rejects any negative argument, two arguments that are both near zero (a pair sum
            // under LoLimit), and any argument above UpLimit.
            if (min(min(x, y), z) < 0.0 ||
                min(min(x + y, x + z), y + z) < LoLimit|| max(max(x, y), z) > UpLimit)
            {
                throw new ArgumentException("Invalid arguments in Rf", "x, y or z");
            }

            double s;
            double sqrtx, sqrty, sqrtz;
            double mu = 0.0;
            double e2, e3;
            double result;

            // Seeding the deviations with UpLimit forces at least one duplication pass.
            var tupX = new Tuple<double, double, double>(UpLimit, UpLimit, UpLimit);
            var tupZ = new Tuple<double, double, double>(x, y, z);

            while (max(max(abs(tupX.Item1), abs(tupX.Item2)), abs(tupX.Item3)) > err_tol)
            {
                sqrtx = sqrt(tupZ.Item1);
                sqrty = sqrt(tupZ.Item2);
                sqrtz = sqrt(tupZ.Item3);
                // s is the shared lambda of the duplication step, sqrt(xy) + sqrt(xz) + sqrt(yz).
                s = sqrtx * (sqrty + sqrtz) + sqrty * sqrtz;

                tupZ = new Tuple<double, double, double>(0.25 * (tupZ.Item1 + s),
                                            0.25 * (tupZ.Item2 + s),
                                            0.25 * (tupZ.Item3 + s));

                // mu is the mean of the updated triple; the deviations are taken relative to it,
                // so they sum to zero.
                mu = c_1d3 * (tupZ.Item1 + tupZ.Item2 + tupZ.Item3);
                tupX = new Tuple<double, double, double>((mu - tupZ.Item1) / mu,
                                            (mu - tupZ.Item2) / mu,
                                            (mu - tupZ.Item3) / mu);
            }

            // Example: Rf(1,1,1) gives s = 3 and every argument stays 1, so all deviations are 0,
            // the loop exits after one pass, and the result is 1/sqrt(1) = 1.
            e2 = tupX.Item1 * tupX.Item2 - tupX.Item3 * tupX.Item3;
            e3 = tupX.Item1 * tupX.Item2 * tupX.Item3;
            result = 1.0 + (c_1d24 * e2 - c_0d1 - c_3d44 * e3) * e2 + c_1d14 * e3;
            result /= sqrt(mu);

            return result;
        }

        public static double Rj(double x, double y, double z, double p)
        {
            Func<double, double, double> min = Math.Min;
            Func<double, double, double> max = Math.Max;
            Func<double, double> abs = Math.Abs;
            Func<double, double> sqrt = Math.Sqrt;
            Func<double, double> sq = v => v * v;

            const double err_tol = 0.05;
            const double LoLimit = 2.5e-13;
            const double UpLimit = 9e11;

            const double c_3d14 = 3.0 / 14.0;
            const double c_1d3 = 1.0 / 3.0;
            const double c_3d22 = 3.0 / 22.0;
            const double c_3d26 = 3.0 / 26.0;
            const double c_0d75c_3d22 = 0.75 * c_3d22;
            const double c_1d5_3d26 = 1.5 * c_3d26;
            const double c_0d5_1d3 = 0.5 * c_1d3;

            var c_3d22_c_3d22 = c_3d22 + c_3d22;

            // p may be negative because only abs(p) is checked, but p cannot be zero: an abs(p)
            // under LoLimit throws.
            if (min(min(x, y), z) < 0.0 ||
                min(min(x + y, x + z), min(y + z, abs(p))) < LoLimit || max(max(x, y), max(z, abs(p))) > UpLimit)
            {
                throw new ArgumentException("invalid arguments in rj", "x, y, z or p");
            }

            double a = 0.0;
            double b = 0.0;
            double alfa;
            double beta;
            double sigma = 0.0;
            double result;
            double e2, e3;
            double ea, eb, ec;
            double lambda;
            double sqrtx, sqrty, sqrtz;
            double xt, yt, zt, pt;
            double xn = UpLimit, yn = UpLimit, zn = UpLimit, pn = UpLimit;
            double rcx = 0.0, rho, tau;
            double sum = 0.0;
            double fac = 1.0;

            // For p <= 0 (in practice p < 0), the arguments are sorted so that xt <= yt <= zt, and
            // p is replaced by a positive pt. The pair-sum check keeps the middle value yt above
            // zero, so the divisions by yt are defined. rcx, a and b are kept for the final
            // combination.
            if (p > 0.0)
            {
                xt = x;
                yt = y;
                zt = z;
                pt = p;
            }
            else
            {
                xt = min(min(x, y), z);
                zt = max(max(x, y), z);
                yt = x + y + z - xt - zt;
                a = 1.0 / (yt - p);
                b = a * (zt - yt) * (yt - xt);
                pt = yt + b;
                rho = xt * zt / yt;
                tau = p * pt / yt;
                rcx = Rc(rho, tau);
            }

            // The UpLimit starting values force at least one pass. Each pass adds fac * Rc(alfa,
            // beta) to sum and quarters fac. It then applies the duplication step to all four
            // arguments and measures their deviations from sigma, the mean in which pt is counted
            // twice.
            while (max(max(abs(xn), abs(yn)), max(abs(zn), abs(pn))) > err_tol)
            {
                sqrtx = sqrt(xt);
                sqrty = sqrt(yt);
                sqrtz = sqrt(zt);
                lambda = sqrtx * (sqrty + sqrtz) + sqrty * sqrtz;
                alfa = sq(pt * (sqrtx + sqrty + sqrtz) + sqrtx * sqrty * sqrtz);
                beta = pt * sq(pt + lambda);
                sum += fac * Rc(alfa, beta);
                fac = 0.25 * fac;
                xt = 0.25 * (xt + lambda);
                yt = 0.25 * (yt + lambda);
                zt = 0.25 * (zt + lambda);
                pt = 0.25 * (pt + lambda);
                sigma = 0.2 * (xt + yt + zt + pt + pt);
                xn = (sigma - xt) / sigma;
                yn = (sigma - yt) / sigma;
                zn = (sigma - zt) / sigma;
                pn = (sigma - pt) / sigma;
            }

            // ea, eb, ec, e2 and e3 are the symmetric combinations of the deviations that feed the
            // series.
            ea = xn * (yn + zn) + yn * zn;
            eb = xn * yn * zn;
            ec = pn * pn;
            e2 = ea - 3.0 * ec;
            e3 = eb + 2.0 * pn * (ea - ec);

            // The series is scaled by fac and by sigma^(-3/2), then added to three times the
            // accumulated Rc terms.
            result = 3.0 * sum + fac * (1.0 + e2 * (-c_3d14 + c_0d75c_3d22 * e2 - c_1d5_3d26 * e3)
                                           + eb * (c_0d5_1d3 + pn * (-c_3d22_c_3d22 + pn * c_3d26))
                                           + pn * ea * (c_1d3 - pn * c_3d22)
                                           - c_1d3 * pn * ec) / (sigma * sqrt(sigma));

            // The loop applied the same duplication step that Rf performs, so Rf on the reduced
            // xt, yt and zt continues the sequence Rf would follow from the sorted originals.
            if (p <= 0.0)
            {
                // definition of rj containing rc, rf
                result = a * (b * result + 3.0 * (rcx - Rf(xt, yt, zt)));
            }

            return result;
        }
    }
}
