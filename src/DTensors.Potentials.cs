using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace FunMuMech
{
    public static partial class DTensors
    {
        private static double SumOverIndices(FSharpFunc<int, double> term)
        {
            // Summation over a repeated coordinate index, which always takes the values 0, 1 and
            // 2.
            return term.Invoke(0) + term.Invoke(1) + term.Invoke(2);
        }

        internal partial class Potential
        {
            // V_idx(x) = (I_idx - x_r x_r I_ridx) / 2, with lambda = 0 inside the inclusion.
            public override double Invoke(FSharpList<int> idx, FSharpList<double> x)
            {
                // lambda is evaluated only for exterior points; interior ones use 0 whatever x is.
                double lam = isInterior ? 0.0 : lambda.Invoke(x);
                return 0.5 * (I.Invoke(idx).Invoke(lam) - SumOverIndices(new InteriorTerm(I, idx, x, lam)));
            }
        }

        internal partial class Phi
        {
            // Phi for a uniform eigenstrain (idx = []) and Phi_n for the eigenstrain linear in x_n (idx = [n]).
            public override double Invoke(FSharpList<int> idx, FSharpList<double> x)
            {
                if (idx.IsEmpty)
                    return Eval(V, x);
                if (idx.Tail.IsEmpty)
                    return a[idx.Head] * a[idx.Head] * x[idx.Head] * Eval(V, x, idx.Head);
                // More than one index throws.
                return Operators.FailWith<double>("Unsupported number of indexes in function Phi.");
            }
        }

        internal partial class AuxiliarySumTerm
        {
            // x_r x_r V_rn summed over r.
            public override double Invoke(int n)
            {
                return SumOverIndices(new IndexedSumTerm(V, x, n));
            }
        }

        internal partial class Psi
        {
            // Psi_,k for a uniform eigenstrain (idx = []) and Psi_n,k for the eigenstrain linear in x_n (idx = [n]).
            public override double Invoke(FSharpList<int> idx, int k, FSharpList<double> x)
            {
                if (idx.IsEmpty)
                    return x[k] * (Eval(V, x) - a[k] * a[k] * Eval(V, x, k));
                if (idx.Tail.IsEmpty)
                    return new Ex3Term(a, V, x, SumOverIndices(new SumTerm(V, x)), new AuxiliarySumTerm(V, x)).Invoke(idx.Head, k);
                return Operators.FailWith<double>("Unsupported number of indexes in function Psi.");
            }
        }
    }
}
