using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Xunit;
using static FunMuMech.Tests.Helpers;

namespace FunMuMech.Tests
{
    public class AnalyticalTests
    {
        private static readonly double[] Point = { 1.1, 0.4, 0.2 };

        private static Analytical.Inclusion At(double[] axes, double[] x) => new Analytical.Inclusion(0.3, Vector(axes), Vector(x));

        /// <summary>
        /// Digit p of a tuple is c / 3^p % 3, so with count 2, c = 5 gives [2, 1]. All 3^count
        /// tuples appear.
        /// </summary>
        private static IEnumerable<int[]> Indices(int count) =>
            Enumerable.Range(0, (int)Math.Pow(3, count)).Select(c => Enumerable.Range(0, count).Select(p => c / (int)Math.Pow(3, p) % 3).ToArray());

        // Each property equals the central difference, along its last index, of the property before it.
        private static void Derivative(double[] axes, int count, Func<Analytical.Inclusion, int[], double> before, Func<Analytical.Inclusion, int[], double> after)
        {
            const double step = 1e-5;
            var centre = At(axes, Point);
            foreach (var idx in Indices(count))
            {
                int last = idx[count - 1];
                var rest = idx.Take(count - 1).ToArray();
                // Each shift builds a fresh inclusion, so interior status and lambda are
                // recomputed at the moved point.
                Func<double, double> shifted = d => before(At(axes, Point.Select((v, i) => i == last ? v + d : v).ToArray()), rest);
                // The last index is the differentiation direction, and the remaining indices feed
                // the property before it.
                Close((shifted(step) - shifted(-step)) / 2.0 / step, after(centre, idx), 1e-6);
            }
        }

        /// <summary>
        /// The unequal axes exercise the ellipsoid branch, and the equal axes exercise the sphere
        /// branch.
        /// </summary>
        [Theory]
        [InlineData(1.0, 0.8, 0.5)]
        [InlineData(1.0, 1.0, 1.0)]
        public void EachDerivativeIsTheDerivativeOfThePropertyBefore(double a0, double a1, double a2)
        {
            double[] axes = { a0, a1, a2 };
            foreach (var length in new[] { 0, 1, 2 })
            {
                // The first length entries index the integral, and the following one or two
                // entries are derivative directions.
                Func<int[], FSharpList<int>> idx = i => List(i.Take(length).ToArray());
                Derivative(axes, length + 1, (inc, i) => inc.getI.Invoke(idx(i)), (inc, i) => inc.getDI.Invoke(idx(i)).Invoke(i[length]));
                Derivative(axes, length + 2, (inc, i) => inc.getDI.Invoke(idx(i)).Invoke(i[length]),
                    (inc, i) => inc.getD2I.Invoke(idx(i)).Invoke(i[length]).Invoke(i[length + 1]));
            }
            Derivative(axes, 2, (inc, i) => inc.getPhi.Invoke(i[0]), (inc, i) => inc.getDphi.Invoke(i[0]).Invoke(i[1]));
            Derivative(axes, 3, (inc, i) => inc.getDphi.Invoke(i[0]).Invoke(i[1]), (inc, i) => inc.getD2phi.Invoke(i[0]).Invoke(i[1]).Invoke(i[2]));
            Derivative(axes, 3, (inc, i) => inc.getD1psi.Invoke(i[0]).Invoke(i[1]), (inc, i) => inc.getD2psi.Invoke(i[0]).Invoke(i[1]).Invoke(i[2]));
            Derivative(axes, 4, (inc, i) => inc.getD2psi.Invoke(i[0]).Invoke(i[1]).Invoke(i[2]),
                (inc, i) => inc.getD3psi.Invoke(i[0]).Invoke(i[1]).Invoke(i[2]).Invoke(i[3]));
            Derivative(axes, 5, (inc, i) => inc.getD3psi.Invoke(i[0]).Invoke(i[1]).Invoke(i[2]).Invoke(i[3]),
                (inc, i) => inc.getD4psi.Invoke(i[0]).Invoke(i[1]).Invoke(i[2]).Invoke(i[3]).Invoke(i[4]));
        }

        [Fact]
        public void SphereDOffTheAxisMatchesReference()
        {
            // The arguments are nu, axes and point, in that order. The numerical getD only has to
            // agree to 1e-4.
            var inclusion = new Analytical.Inclusion(0.4, Vector(1.2, 1.2, 1.2), Vector(1.5, 0.4, 0.2));
            var numerical = new Sphere.Inclusion(1.2, 0.4).getD;
            foreach (var (idx, d) in new[] { (List(0, 0, 0, 0), -0.373592565788), (List(1, 1, 0, 0), 0.131813968821), (List(0, 1, 0, 1), -0.0201242359389),
                (List(0, 0, 0, 0, 0), -0.137640189275), (List(1, 1, 0, 0, 0), 0.0385478703664), (List(0, 1, 0, 1, 1), 0.0531296089116) })
            {
                Close(d, inclusion.D.Invoke(idx), 1e-10);
                Close(d, numerical.Invoke(idx).Invoke(List(1.5, 0.4, 0.2)), 1e-4);
            }
        }
    }
}
