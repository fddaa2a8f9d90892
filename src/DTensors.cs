using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using VFunc = Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<int>, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<double>, double>>;

namespace FunMuMech
{
    public static partial class DTensors
    {
        /// <summary>
        /// The interior flag is fixed from this x alone, so every later use of V, Phi and Psi in
        /// this call sees the same flag. idx needs at least four entries or DFunction throws.
        /// </summary>
        public static double getDTensor(FSharpList<double> a, double nu, FSharpFunc<FSharpList<double>, bool> interior, FSharpFunc<FSharpList<double>, double> lambda, FSharpFunc<FSharpList<int>, FSharpFunc<double, double>> I, FSharpList<int> idx, FSharpList<double> x)
        {
            bool isInterior = interior.Invoke(x);
            VFunc V = new Potential(lambda, I, isInterior);
            VFunc phi = new Phi(a, V);
            FSharpFunc<FSharpList<int>, FSharpFunc<int, FSharpFunc<FSharpList<double>, double>>> psi = new Psi(a, V);
            var D = new DFunction(nu, phi, psi);
            return D.Invoke(idx, x);
        }

        /// <summary>
        /// With no arguments this gives the empty list, which Eval uses for the unindexed value of
        /// V.
        /// </summary>
        private static FSharpList<int> ListOf(params int[] items)
        {
            return ListModule.OfArray(items);
        }

        private static double Eval(VFunc V, FSharpList<double> x, params int[] idx)
        {
            // V is curried: the index list is applied first, then the point.
            return V.Invoke(ListOf(idx)).Invoke(x);
        }

        internal class InteriorTerm : FSharpFunc<int, double>
        {
            public FSharpFunc<FSharpList<int>, FSharpFunc<double, double>> I;
            public FSharpList<int> idx;
            public FSharpList<double> x;
            public double lambda;

            internal InteriorTerm(FSharpFunc<FSharpList<int>, FSharpFunc<double, double>> I, FSharpList<int> idx, FSharpList<double> x, double lambda)
            {
                this.I = I;
                this.idx = idx;
                this.x = x;
                this.lambda = lambda;
            }

            public override double Invoke(int r)
            {
                // The F# list indexer walks from the head, so each x[r] costs O(r), and an r
                // beyond the end of x throws.
                return x[r] * x[r] * I.Invoke(FSharpList<int>.Cons(r, idx)).Invoke(lambda);
            }
        }

        internal partial class Potential : OptimizedClosures.FSharpFunc<FSharpList<int>, FSharpList<double>, double>
        {
            public FSharpFunc<FSharpList<double>, double> lambda;
            public FSharpFunc<FSharpList<int>, FSharpFunc<double, double>> I;
            public bool isInterior;

            internal Potential(FSharpFunc<FSharpList<double>, double> lambda, FSharpFunc<FSharpList<int>, FSharpFunc<double, double>> I, bool isInterior)
            {
                this.lambda = lambda;
                this.I = I;
                this.isInterior = isInterior;
            }
        }

        internal class Ex1Term : OptimizedClosures.FSharpFunc<int, int, int, double>
        {
            public FSharpList<double> a;
            public VFunc V;
            public FSharpList<double> x;

            internal Ex1Term(FSharpList<double> a, VFunc V, FSharpList<double> x)
            {
                this.a = a;
                this.V = V;
                this.x = x;
            }

            /// <summary>
            /// a_m² times x_m x_n a_n² V_{m,n}, plus a quarter of Common.delta(m, n) times the
            /// bracket; only the first product remains when delta returns 0. The single index r is
            /// not summed here.
            /// </summary>
            public override double Invoke(int m, int n, int r)
            {
                return a[m] * a[m] *
                    (x[m] * x[n] * a[n] * a[n] * Eval(V, x, m, n)
                    + 0.25 * Common.delta(m, n) * (Eval(V, x) - x[r] * x[r] * Eval(V, x, r) - a[m] * a[m] * (Eval(V, x, m) - x[r] * x[r] * Eval(V, x, r, m))));
            }
        }

        internal partial class Phi : OptimizedClosures.FSharpFunc<FSharpList<int>, FSharpList<double>, double>
        {
            /// <summary>
            /// Phi and Psi are built on the same V in getDTensor.
            /// </summary>
            public FSharpList<double> a;
            public VFunc V;

            internal Phi(FSharpList<double> a, VFunc V)
            {
                this.a = a;
                this.V = V;
            }
        }

        internal class Ex2Term : OptimizedClosures.FSharpFunc<int, int, int, double>
        {
            public FSharpList<double> a;
            public VFunc V;
            public FSharpList<double> x;

            internal Ex2Term(FSharpList<double> a, VFunc V, FSharpList<double> x)
            {
                this.a = a;
                this.V = V;
                this.x = x;
            }

            /// <summary>
            /// Uses the same bracket as Ex1Term with m replaced by n, scaled by -0.25·delta(i,
            /// n)·a_n², and adds a_n² x_n x_i (V_i − a_n² V_{i,n}).
            /// </summary>
            public override double Invoke(int n, int i, int r)
            {
                return -0.25 * Common.delta(i, n) * a[n] * a[n] * (Eval(V, x) - x[r] * x[r] * Eval(V, x, r) - a[n] * a[n] * (Eval(V, x, n) - x[r] * x[r] * Eval(V, x, r, n)))
                    + a[n] * a[n] * x[n] * x[i] * (Eval(V, x, i) - a[n] * a[n] * Eval(V, x, i, n));
            }
        }

        internal class SumTerm : FSharpFunc<int, double>
        {
            public VFunc V;
            public FSharpList<double> x;

            internal SumTerm(VFunc V, FSharpList<double> x)
            {
                this.V = V;
                this.x = x;
            }

            /// <summary>
            /// Gives the x_r² V_r term that Ex1Term and Ex2Term use for a single r and that Ex3Term
            /// takes in as sum1.
            /// </summary>
            public override double Invoke(int r)
            {
                return x[r] * x[r] * Eval(V, x, r);
            }
        }

        internal class IndexedSumTerm : FSharpFunc<int, double>
        {
            public VFunc V;
            public FSharpList<double> x;
            public int n;

            internal IndexedSumTerm(VFunc V, FSharpList<double> x, int n)
            {
                this.V = V;
                this.x = x;
                this.n = n;
            }

            /// <summary>
            /// n is fixed at construction and comes second in the index list, matching the x_r²
            /// V_{r,n} terms; Ex3Term's sum2(n) stands where this term stands in Ex2Term.
            /// </summary>
            public override double Invoke(int r)
            {
                return x[r] * x[r] * Eval(V, x, r, n);
            }
        }

        internal partial class AuxiliarySumTerm : FSharpFunc<int, double>
        {
            public VFunc V;
            public FSharpList<double> x;

            internal AuxiliarySumTerm(VFunc V, FSharpList<double> x)
            {
                this.V = V;
                this.x = x;
            }
        }

        internal class Ex3Term : OptimizedClosures.FSharpFunc<int, int, double>
        {
            public FSharpList<double> a;
            public VFunc V;
            public FSharpList<double> x;
            /// <summary>
            /// sum1 is one precomputed number, while sum2 is called with n on each Invoke.
            /// </summary>
            public double sum1;
            public FSharpFunc<int, double> sum2;

            internal Ex3Term(FSharpList<double> a, VFunc V, FSharpList<double> x, double sum1, FSharpFunc<int, double> sum2)
            {
                this.a = a;
                this.V = V;
                this.x = x;
                this.sum1 = sum1;
                this.sum2 = sum2;
            }

            /// <summary>
            /// Same expression as Ex2Term.Invoke, with x_r² V_r replaced by sum1 and x_r² V_{r,n}
            /// by sum2(n), so only n and i are needed.
            /// </summary>
            public override double Invoke(int n, int i)
            {
                return -0.25 * Common.delta(i, n) * a[n] * a[n] * (Eval(V, x) - sum1 - a[n] * a[n] * (Eval(V, x, n) - sum2.Invoke(n)))
                    + a[n] * a[n] * x[n] * x[i] * (Eval(V, x, i) - a[n] * a[n] * Eval(V, x, i, n));
            }
        }

        internal class Ex4Term : OptimizedClosures.FSharpFunc<int, int, int, int, double>
        {
            public FSharpList<double> a;
            public VFunc V;
            public FSharpList<double> x;

            internal Ex4Term(FSharpList<double> a, VFunc V, FSharpList<double> x)
            {
                this.a = a;
                this.V = V;
                this.x = x;
            }

            /// <summary>
            /// The first group, scaled by a_m² a_n², mixes delta(m, i) x_n and delta(n, i) x_m
            /// terms with a triple product x_m x_n x_i. The second group applies only through
            /// delta(m, n) and uses a_i⁴, taken with Math.Pow.
            /// </summary>
            public override double Invoke(int m, int n, int i, int r)
            {
                return a[m] * a[m] * a[n] * a[n] * (-0.25 * (Common.delta(m, i) * x[n] + Common.delta(n, i) * x[m]) * (Eval(V, x, m) - x[r] * x[r] * Eval(V, x, r, m) - a[n] * a[n] * (Eval(V, x, n, m) - x[r] * x[r] * Eval(V, x, r, m, n)))
                    + x[m] * x[n] * x[i] * (Eval(V, x, m, n) - a[i] * a[i] * Eval(V, x, i, m, n)))
                    + 0.25 * a[m] * a[m] * Common.delta(m, n) * x[i] * (Eval(V, x) - x[r] * x[r] * Eval(V, x, r) - (a[i] * a[i] + a[m] * a[m]) * (Eval(V, x, m) - x[r] * x[r] * Eval(V, x, r, m)) + Math.Pow(a[i], 4) * (Eval(V, x, m, i) - x[r] * x[r] * Eval(V, x, r, m, i)));
            }
        }

        internal partial class Psi : OptimizedClosures.FSharpFunc<FSharpList<int>, int, FSharpList<double>, double>
        {
            /// <summary>
            /// DFunction calls psi with the trailing index list, then the index k, then the point.
            /// </summary>
            public FSharpList<double> a;
            public VFunc V;

            internal Psi(FSharpList<double> a, VFunc V)
            {
                this.a = a;
                this.V = V;
            }
        }

        internal class DFunction : OptimizedClosures.FSharpFunc<FSharpList<int>, FSharpList<double>, double>
        {
            public double nu;
            public VFunc phi;
            public FSharpFunc<FSharpList<int>, FSharpFunc<int, FSharpFunc<FSharpList<double>, double>>> psi;

            internal DFunction(double nu, VFunc phi, FSharpFunc<FSharpList<int>, FSharpFunc<int, FSharpFunc<FSharpList<double>, double>>> psi)
            {
                this.nu = nu;
                this.phi = phi;
                this.psi = psi;
            }

            public override double Invoke(FSharpList<int> idx, FSharpList<double> x)
            {
                // TailOrNull is null only on the empty list, so this holds when idx has at least
                // four entries. With [0; 1; 2; 3], i..l are 0..3 and rest is empty; with [0; 1;
                // 2], FailWith throws.
                if (idx.TailOrNull != null && idx.TailOrNull.TailOrNull != null && idx.TailOrNull.TailOrNull.TailOrNull != null && idx.TailOrNull.TailOrNull.TailOrNull.TailOrNull != null)
                {
                    int i = idx.HeadOrDefault;
                    int j = idx.TailOrNull.HeadOrDefault;
                    int k = idx.TailOrNull.TailOrNull.HeadOrDefault;
                    int l = idx.TailOrNull.TailOrNull.TailOrNull.HeadOrDefault;
                    FSharpList<int> rest = idx.TailOrNull.TailOrNull.TailOrNull.TailOrNull;
                    // phiRest is taken once and reused in the five diffn calls on Phi below.
                    FSharpFunc<FSharpList<double>, double> phiRest = phi.Invoke(rest);

                    // diffn on psi(rest)(k) with (l, i, j), less 2·nu·delta(k, l) times diffn on
                    // Phi with (i, j), less (1 − nu) times four delta-weighted diffn terms on Phi
                    // with index pairs taken from k, l and i, j.
                    double num = Differentiation.diffn(ListOf(l, i, j), psi.Invoke(rest).Invoke(k), x)
                        - 2.0 * nu * Common.delta(k, l) * Differentiation.diffn(ListOf(i, j), phiRest, x)
                        - (1 - nu) * (
                            Differentiation.diffn(ListOf(k, j), phiRest, x) * Common.delta(i, l)
                            + Differentiation.diffn(ListOf(k, i), phiRest, x) * Common.delta(j, l)
                            + Differentiation.diffn(ListOf(l, j), phiRest, x) * Common.delta(i, k)
                            + Differentiation.diffn(ListOf(l, i), phiRest, x) * Common.delta(j, k));
                    // Successive division gives num / (8π(1 − nu)); with nu = 1 the double
                    // division yields an infinity or NaN rather than an exception.
                    return num / 8.0 / Math.PI / (1 - nu);
                }
                else
                    return Operators.FailWith<double>("Unsuported number if indexes in function D.");
            }
        }
    }
}
