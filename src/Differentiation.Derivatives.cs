using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Collections.ListModule;

namespace FunMuMech
{
    public static partial class Differentiation
    {
        // Step of the finite differences.
        internal const double h = 5e-4;

        // n-th derivative of f at x by central differences.
        internal static double hod(double h, int n, FSharpFunc<double, double> f, double x)
        {
            double sum = 0.0;
            for (int k = 0; k <= n; k++)
            {
                sum += (k % 2 == 0 ? 1.0 : -1.0) * Common.binomialCoefficient(n, k) * f.Invoke(x + (n / 2.0 - k) * h);
            }
            return sum / Math.Pow(h, n);
        }

        // Mixed partial derivative of f at x along each index of idx in turn.
        internal static double diffn(FSharpList<int> idx, FSharpFunc<FSharpList<double>, double> f, FSharpList<double> x) =>
            Fold(FuncConvert.FromFunc((FSharpFunc<FSharpList<double>, double> f_, int i) => diff.Invoke(i).Invoke(f_)), f, idx).Invoke(x);
    }
}
