/*
 * Checks the numeric helpers against known values: Carlson's elliptic integrals, including refusal
 * of negative arguments, binomial coefficients beyond the point where the factorial overflows int,
 * and mixed partial derivatives of a function whose derivatives are written out by hand.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;
using static FunMuMech.Tests.Helpers;

namespace FunMuMech.Tests
{
    public class NumericsTests
    {
        /// <summary>
        /// Passes when the error is within 1e-8 of the expected magnitude, so an expected value of
        /// zero would require an exact match.
        /// </summary>
        private static void Relative(double expected, double actual) =>
            Assert.True(Math.Abs(expected - actual) <= 1e-8 * Math.Abs(expected), $"expected {expected}, got {actual}");

        [Fact]
        public void CarlsonIntegralsGiveCarlsonsValues()
        {
            // R_C(0, y) = pi / (2 sqrt y), and y = 0.25 gives pi / (2 * 0.5) = pi.
            Relative(Math.PI, CarlsonFormulas.Rc(0.0, 0.25));
            Relative(Math.Log(2.0), CarlsonFormulas.Rc(2.25, 2.0));
            Relative(1.31102877714606, CarlsonFormulas.Rf(1.0, 2.0, 0.0));
            Relative(0.776886237785823, CarlsonFormulas.Rj(0.0, 1.0, 2.0, 3.0));
            Relative(0.142975796671568, CarlsonFormulas.Rj(2.0, 3.0, 4.0, 5.0));
            // p < 0: Cauchy principal value, through R_C of a negative argument
            Relative(0.247238197030516, CarlsonFormulas.Rj(2.0, 3.0, 4.0, -0.5));
        }

        [Fact]
        public void CarlsonIntegralsRefuseNegativeArguments()
        {
            Assert.Throws<ArgumentException>(() => CarlsonFormulas.Rf(-1.0, 2.0, 3.0));
            Assert.Throws<ArgumentException>(() => CarlsonFormulas.Rj(1.0, -2.0, 3.0, 4.0));
        }

        [Fact]
        public void BinomialCoefficientsStayExactPastTwelve()
        {
            // 13! overflows int
            Assert.Equal(78, Common.binomialCoefficient(13, 2));
            Assert.Equal(1716, Common.binomialCoefficient(13, 6));
            // 13! = 6227020800 exceeds int.MaxValue = 2147483647.
            Assert.Throws<OverflowException>(() => Common.factorial(13));
        }

        [Fact]
        public void MixedPartialDerivativesOfAKnownFunction()
        {
            // f = x0^2 x1 exp(x2): f_,0 = 2 x0 x1 exp(x2), f_,012 = 2 x0 exp(x2), f_,001 = 2 exp(x2)
            var f = Fun<FSharpList<double>, double>(x => x[0] * x[0] * x[1] * Math.Exp(x[2]));
            var x0 = List(0.7, -1.3, 0.4);
            double e = Math.Exp(0.4);
            // An empty index list returns f itself: 0.7^2 * -1.3 * e^0.4.
            Close(0.49 * -1.3 * e, Differentiation.diffn(FSharpList<int>.Empty, f, x0), 1e-12);
            // The third argument grows from 1e-12 to 1e-5 as the derivative order rises.
            Close(2.0 * 0.7 * -1.3 * e, Differentiation.diffn(List(0), f, x0), 1e-6);
            Close(2.0 * 0.7 * e, Differentiation.diffn(List(0, 1, 2), f, x0), 1e-5);
            // Permuting the indices to (2, 0, 1) must give the same mixed partial as (0, 1, 2).
            Close(2.0 * 0.7 * e, Differentiation.diffn_hod(List(2, 0, 1), f, x0), 1e-5);
            // Index 0 appears twice, so this is the second derivative in x0 and the first in x1.
            Close(2.0 * e, Differentiation.diffn_hod(List(0, 1, 0), f, x0), 1e-5);
        }
    }
}
