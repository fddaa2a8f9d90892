using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;
using static FunMuMech.Tests.Helpers;

namespace FunMuMech.Tests
{
    public class ShapeTests
    {
        private static readonly double[] Axes = { 1.2, 1.0, 0.8 };

        /// <summary>
        /// getI is curried, taking the index list first and then lambda.
        /// </summary>
        private static double I(FSharpFunc<FSharpList<int>, FSharpFunc<double, double>> getI, double lam, params int[] idx) =>
            getI.Invoke(List(idx)).Invoke(lam);

        // I_idx(lam) = 2 pi a0 a1 a2 * int_lam^inf ds / (prod_{i in idx} (a_i^2 + s) Delta(s)), by Simpson's rule
        // after s = lam + (t / (1 - t))^2
        private static double Quadrature(double lam, int[] idx)
        {
            Func<double, double> g = t =>
            {
                // At t = 1 the mapped s is infinite, where the integrand goes to zero.
                if (t >= 1.0) return 0.0;
                double u = t / (1.0 - t), s = lam + u * u;
                double[] b = Axes.Select(a => a * a + s).ToArray();
                // The factor 2u / (1 - t)^2 is ds/dt, since ds = 2u du and du/dt = 1 / (1 - t)^2.
                // The square root of b0 b1 b2 is Delta(s).
                return 2.0 * u / Math.Pow(1.0 - t, 2) / idx.Aggregate(1.0, (p, i) => p * b[i]) / Math.Sqrt(b[0] * b[1] * b[2]);
            };
            // Simpson's rule needs an even number of intervals.
            int n = 20000;
            double sum = g(0.0) + g(1.0);
            for (int k = 1; k < n; k++)
                sum += (k % 2 == 1 ? 4.0 : 2.0) * g((double)k / n);
            // Dividing by 3n applies Simpson's h/3 with h = 1/n. The prefactor is 2 pi * 1.2 * 1.0
            // * 0.8.
            return 2.0 * Math.PI * Axes.Aggregate(1.0, (p, a) => p * a) * sum / 3.0 / n;
        }

        [Fact]
        public void EllipsoidIntegralsMatchReferenceAndQuadrature()
        {
            var getI = new Ellipsoid.Inclusion(List(Axes), 0.25).getI;
            Close(10.5715718924, I(getI, 0.3), 1e-8);
            Close(2.27061612858, I(getI, 0.3, 0), 1e-8);
            Close(2.71755139345, I(getI, 0.3, 1), 1e-8);
            Close(3.28498193316, I(getI, 0.3, 2), 1e-8);
            Close(0.823654791204, I(getI, 0.3, 0, 0), 1e-8);
            Close(1.01576196560, I(getI, 0.3, 0, 1), 1e-8);
            Close(1.25733440337, I(getI, 0.3, 1, 1), 1e-8);
            // These index sets have no hard-coded values, so they use the quadrature with a looser
            // tolerance. They include a permuted set (1, 0, 1) and triple repeats.
            foreach (var idx in new[] { new[] { 2, 2 }, new[] { 1, 2 }, new[] { 0, 0, 0 }, new[] { 2, 2, 2 }, new[] { 1, 0, 1 }, new[] { 0, 1, 2 } })
                Close(Quadrature(0.3, idx), I(getI, 0.3, idx), 1e-7);
        }

        [Fact]
        public void SphereIntegralsInsideAreMurasValues()
        {
            // A radius of 1.2 gives the a^2 = 1.44 used below.
            var getI = new Sphere.Inclusion(1.2, 0.25).getI;
            // inside (lambda = 0): I = 4 pi a^2, I_i = 4 pi / 3, I_ij = 4 pi / (5 a^2)
            Close(4.0 * Math.PI * 1.44, I(getI, 0.0), 1e-12);
            Close(4.0 * Math.PI / 3.0, I(getI, 0.0, 2), 1e-12);
            Close(4.0 * Math.PI / 5.0 / 1.44, I(getI, 0.0, 0, 1), 1e-12);
        }

        [Fact]
        public void InsideASphereBothDTensorsAreEshelbysTensor()
        {
            // c = 15 * 0.7 = 10.5, so D_0000 = (7 - 1.5) / 10.5 ≈ 0.524.
            double nu = 0.3, c = 15.0 * (1.0 - nu);
            var point = List(0.2, -0.1, 0.3);
            var sphere = new Sphere.Inclusion(1.0, nu);
            var analytical = new Analytical.Inclusion(nu, Vector(1.0, 1.0, 1.0), Vector(0.2, -0.1, 0.3));
            // The squared distance is 0.04 + 0.01 + 0.09 = 0.14 < 1, so the point is inside the
            // unit sphere.
            Assert.True(sphere.isInterior.Invoke(point));
            foreach (var (idx, s) in new[] { (List(0, 0, 0, 0), (7.0 - 5.0 * nu) / c), (List(1, 1, 0, 0), (5.0 * nu - 1.0) / c), (List(0, 1, 0, 1), (4.0 - 5.0 * nu) / c), (List(0, 1, 2, 2), 0.0) })
            {
                // The analytical value is held to 1e-12, while the sphere's getD is allowed 1e-5.
                Close(s, analytical.D.Invoke(idx), 1e-12);
                Close(s, sphere.getD.Invoke(idx).Invoke(point), 1e-5);
            }
            // D_ijklq inside is linear in x, zero only at the centre
            foreach (var idx in new[] { List(0, 0, 0, 0, 0), List(0, 1, 0, 1, 2) })
                Close(sphere.getD.Invoke(idx).Invoke(point), analytical.D.Invoke(idx), 1e-5);
        }
    }
}
