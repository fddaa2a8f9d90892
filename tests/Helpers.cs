/*
 * Small builders for F# lists and curried functions, plus a tolerance check, shared by the tests.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;

namespace FunMuMech.Tests
{
    internal static class Helpers
    {
        internal static FSharpList<T> List<T>(params T[] items) => ListModule.OfArray(items);

        /// <summary>
        /// The array is captured, so an index outside it throws.
        /// </summary>
        internal static FSharpFunc<int, double> Vector(params double[] v) => FSharpFunc<int, double>.FromConverter(i => v[i]);

        internal static FSharpFunc<T, TResult> Fun<T, TResult>(Converter<T, TResult> f) => FSharpFunc<T, TResult>.FromConverter(f);

        internal static FSharpFunc<int, FSharpFunc<int, double>> Tensor2(Func<int, int, double> f) =>
            Fun<int, FSharpFunc<int, double>>(i => Fun<int, double>(j => f(i, j)));

        internal static double At(FSharpFunc<int, FSharpFunc<int, double>> t, int i, int j) => t.Invoke(i).Invoke(j);

        internal static void Close(double expected, double actual, double relative)
        {
            // The tolerance is relative for magnitudes above 1 and absolute below. With relative
            // 1e-6, expected 0.2 allows 1e-6 and expected 50 allows 5e-5.
            Assert.True(Math.Abs(expected - actual) <= relative * Math.Max(1.0, Math.Abs(expected)), $"expected {expected}, got {actual}");
        }
    }
}
