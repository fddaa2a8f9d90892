/*
 * Estimates partial derivatives of functions over F# lists of doubles. Three difference quotients
 * with increment h shift only coordinate i, and a curried central difference is exposed as diff.
 * For mixed higher derivatives on three coordinates, diffn_hod uses sumIdx to count how often each
 * axis 0..2 is requested. It then wraps f once per axis in hod_spatial, which freezes the other
 * two coordinates and hands a one-variable function to hod.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Collections.ListModule;
using static Microsoft.FSharp.Core.Operators;

namespace FunMuMech
{
    public static partial class Differentiation
    {
        /// <summary>
        /// Forward difference: two calls to f, with an error that shrinks linearly in h.
        /// </summary>
        internal static double diff_naive(int i, FSharpFunc<FSharpList<double>, double> f, FSharpList<double> x) =>
            (f.Invoke(MapIndexed(FuncConvert.FromFunc((int index, double x_) => (index == i) ? x_ + h : x_), x)) - f.Invoke(x)) / h;

        /// <summary>
        /// Central difference along coordinate i, second-order in h.
        /// </summary>
        internal static double diff_mid(int i, FSharpFunc<FSharpList<double>, double> f, FSharpList<double> x) =>
            (f.Invoke(MapIndexed(FuncConvert.FromFunc((int index, double x_) => (index == i) ? x_ + h : x_), x))
           - f.Invoke(MapIndexed(FuncConvert.FromFunc((int index, double x_) => (index == i) ? x_ - h : x_), x))) / 2.0 / h;

        /// <summary>
        /// Five-point central stencil: fourth-order in h, at the cost of four calls to f.
        /// </summary>
        internal static double diff_fps(int i, FSharpFunc<FSharpList<double>, double> f, FSharpList<double> x) =>
            (
                -f.Invoke(MapIndexed(FuncConvert.FromFunc((int index, double x_) => (index == i) ? x_ + 2.0 * h : x_), x))
              + 8.0 * f.Invoke(MapIndexed(FuncConvert.FromFunc((int index, double x_) => (index == i) ? x_ + h : x_), x))
              - 8.0 * f.Invoke(MapIndexed(FuncConvert.FromFunc((int index, double x_) => (index == i) ? x_ - h : x_), x))
              + f.Invoke(MapIndexed(FuncConvert.FromFunc((int index, double x_) => (index == i) ? x_ - 2.0 * h : x_), x))
              ) / 12.0 / h;

        /// <summary>
        /// Curried form of diff_mid, so callers can partially apply the index and the function.
        /// </summary>
        static readonly FSharpFunc<int, FSharpFunc<FSharpFunc<FSharpList<double>, double>, FSharpFunc<FSharpList<double>, double>>> diffMid =
            FuncConvert.FromFunc<int, FSharpFunc<FSharpList<double>, double>, FSharpList<double>, double>(diff_mid);

        internal static FSharpFunc<int, FSharpFunc<FSharpFunc<FSharpList<double>, double>, FSharpFunc<FSharpList<double>, double>>> diff => diffMid;

        /// <summary>
        /// Example: idx [0, 0, 2] yields [(0, 2), (1, 0), (2, 1)]. Every axis appears, with count
        /// zero if it is absent, and any index outside 0..2 throws.
        /// </summary>
        internal static FSharpList<Tuple<int, int>> sumIdx(FSharpList<int> idx)
        {
            if (Exists(FuncConvert.FromFunc((int i) => i < 0 || i > 2), idx))
            {
                throw new ArgumentException("Some index is out of range.", "idx");
            }

            return Map(FuncConvert.FromFunc((int i) => new Tuple<int, int>(i, Length(Filter(FuncConvert.FromFunc((int x) => (x == i)), idx)))),
                       Microsoft.FSharp.Collections.SeqModule.ToList(CreateSequence(OperatorIntrinsics.RangeInt32(0, 1, 2))));
        }

        internal static double hod_spatial(double h, int i, int n, FSharpFunc<FSharpList<double>, double> f, FSharpList<double> x)
        {
            // x must hold at least three values; the default branch raises only when f_ is
            // invoked.
            FSharpFunc<double, double> f_ = FuncConvert.FromFunc((double xx) =>
                {
                    switch (i)
                    {
                        case 0: return f.Invoke(FSharpList<double>.Cons(xx, FSharpList<double>.Cons(x[1], FSharpList<double>.Cons(x[2], FSharpList<double>.Empty))));
                        case 1: return f.Invoke(FSharpList<double>.Cons(x[0], FSharpList<double>.Cons(xx, FSharpList<double>.Cons(x[2], FSharpList<double>.Empty))));
                        case 2: return f.Invoke(FSharpList<double>.Cons(x[0], FSharpList<double>.Cons(x[1], FSharpList<double>.Cons(xx, FSharpList<double>.Empty))));
                        default: return Raise<double>(new ArgumentException("Index i out of range", "i"));
                    }
                });

            return hod(h, n, f_, x[i]);
        }

        /// <summary>
        /// The fold order makes axis 0 innermost and axis 2 outermost; axes with count zero are
        /// still wrapped, with n = 0.
        /// </summary>
        internal static double diffn_hod(FSharpList<int> idx, FSharpFunc<FSharpList<double>, double> f, FSharpList<double> x)
        {
            var idx_arr = sumIdx(idx);

            return Fold(FuncConvert.FromFunc((FSharpFunc<FSharpList<double>, double> f_, Tuple<int, int> vars) =>
                            FuncConvert.FromFunc((FSharpList<double> xx) => hod_spatial(h, vars.Item1, vars.Item2, f_, xx))),
                        f, idx_arr).Invoke(x);
        }
    }
}
