/*
 * Builds lazily evaluated tensors as curried F# functions and approximates a tensor field and its
 * gradient by forward differences. approxTensorField turns each component (i,j) of a tensor-valued
 * field into a scalar field and passes it to approxScalarField, which returns the value and one
 * difference quotient per direction. EpsilonPartly holds a list of inhomogeneities. For one of
 * them, it evaluates the partner's perturbation strain and its gradient at that one's centre, adds
 * its own EpsTau and combines the result with the Dijkl and Dijklq tensors of an
 * Analytical.Inclusion. Values are not cached, so reading an entry re-evaluates the fields behind
 * it.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Vector = Microsoft.FSharp.Core.FSharpFunc<int, double>;
using Tensor2 = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, double>>;
using Tensor3 = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, double>>>;
using Tensor4 = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, double>>>>;
using Tensor5 = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, double>>>>>;

namespace FunMuMech
{
    public static partial class Balancing
    {
        /// <summary>
        /// Adapts a C# delegate to FSharpFunc so lambdas can be passed where the F# code expects
        /// functions.
        /// </summary>
        private static FSharpFunc<T, TResult> Fun<T, TResult>(Converter<T, TResult> f)
        {
            return FSharpFunc<T, TResult>.FromConverter(f);
        }

        /// <summary>
        /// Curries a two-index function into a Tensor2, so t.Invoke(i).Invoke(j) calls f(i, j); At
        /// reads entries back the same way.
        /// </summary>
        private static Tensor2 Fun2(Func<int, int, double> f)
        {
            return Fun<int, Vector>(i => Fun<int, double>(j => f(i, j)));
        }

        private static double At(Tensor2 t, int i, int j)
        {
            return t.Invoke(i).Invoke(j);
        }

        // Forward difference approximation of a scalar field
        // and of its first order derivatives
        public static Tuple<double, Vector> approxScalarField(Vector x, double dx, FSharpFunc<Vector, double> f)
        {
            // Row i of pertPoints is x with dx added to component i only; for example, x=(0,2,0)
            // with dx=0.01 gives row 1 = (0,2.01,0).
            Vector centralPoint = Fun<int, double>(j => x.Invoke(j));
            Tensor2 pertPoints = Fun2((i, j) => i == j ? x.Invoke(j) + dx : x.Invoke(j));

            double value = f.Invoke(centralPoint);
            // Entry i is (f(x + dx e_i) - f(x)) / dx, with error of order dx; it is computed only
            // when indexed, and each read calls f twice.
            Vector derivative = Fun<int, double>(i => (f.Invoke(pertPoints.Invoke(i)) - f.Invoke(centralPoint)) / dx);

            return Tuple.Create(value, derivative);
        }

        // Forward difference approximation of a tensor field and of its gradient
        public static Tuple<Tensor2, Tensor3> approxTensorField(Vector x, double dx, FSharpFunc<Vector, Tensor2> f)
        {
            Tensor2 approximation = Fun2((i, j) =>
            {
                // Picks component (i,j) of f as a scalar field so the scalar routine serves every
                // component; Item1 is then just f(x)[i][j].
                FSharpFunc<Vector, double> f_ij = Fun<Vector, double>(y => At(f.Invoke(y), i, j));
                // extracting the function value
                return approxScalarField(x, dx, f_ij).Item1;
            });

            // gradient approximation
            Tensor3 grad = Fun<int, Tensor2>(h => Fun2((i, j) =>
            {
                // grad is indexed by direction first: grad.Invoke(h) is the Tensor2 of partial
                // derivatives of every component with respect to x_h.
                FSharpFunc<Vector, double> f_ij = Fun<Vector, double>(y => At(f.Invoke(y), i, j));
                return approxScalarField(x, dx, f_ij).Item2.Invoke(h);
            }));

            return Tuple.Create(approximation, grad);
        }

        // A tensor function that maps R^3 -> R^3x3
        private static FSharpFunc<Vector, Tensor2> testTensor()
        {
            // Only entry (0,0) is nonzero and equals x1 squared, so its derivative in direction 1
            // is 2*x1.
            return Fun<Vector, Tensor2>(x => Fun2((i, j) => i == 0 && j == 0 ? x.Invoke(1) * x.Invoke(1) : 0.0));
        }

        public static void testIt()
        {
            FSharpFunc<Vector, Tensor2> psi = testTensor();
            Vector x = Fun<int, double>(i => i == 1 ? 2.0 : 0.0);
            Tuple<Tensor2, Tensor3> approximation = approxTensorField(x, 0.01, psi);
            Tensor2 gradient = approximation.Item2.Invoke(1);
            // With x1 = 2 and dx = 0.01 the quotient is (2.01^2 - 4)/0.01 = 4.01, against the
            // exact value 4.
            double derivative = At(gradient, 0, 0);
        }

        internal static Vector epsPertLinTerm(Tensor5 Dijklq, Tuple<Tensor2, Tensor3> approx, int i, int j, int k, int l)
        {
            // Entry q is Dijklq[i][j][k][l][q] times the derivative of component (k,l) in
            // direction q; q comes first in approx.Item2 because the gradient is direction-first.
            return Fun<int, double>(q =>
                Dijklq.Invoke(i).Invoke(j).Invoke(k).Invoke(l).Invoke(q)
                * approx.Item2.Invoke(q).Invoke(k).Invoke(l));
        }

        /// <summary>
        /// Pairs each inhomogeneity with other(iIh), so the pairing only works on indices 0 and 1.
        /// </summary>
        [Serializable]
        public class EpsilonPartly
        {
            internal FSharpList<Inhomogeneity.FirstTypeInhomogeneity> ihs;

            public EpsilonPartly(FSharpFunc<int, Inhomogeneity.FirstTypeInhomogeneity> f)
            {
                // The list length comes from EshelbyShapeMatrixN.Length of the first element, and
                // f is then called again for every index, including 0.
                int count = f.Invoke(0).EshelbyShapeMatrixN.Length;
                ihs = ListModule.Initialize(count, f);
            }

            public FSharpFunc<int, Tuple<Tensor2, Tensor3>> Approx
            {
                // Each property wraps an internal method as an F# function that recomputes on
                // every invocation.
                get { return Fun<int, Tuple<Tensor2, Tensor3>>(iIh => approx(iIh)); }
            }

            public FSharpFunc<int, FSharpFunc<Vector, Tensor2>> EpsPert1stStage
            {
                get { return Fun<int, FSharpFunc<Vector, Tensor2>>(iIh => epsPert1stStage(iIh)); }
            }

            public FSharpFunc<int, FSharpFunc<Vector, Tensor2>> EpsPert2ndStage
            {
                get { return Fun<int, FSharpFunc<Vector, Tensor2>>(iIh => Fun<Vector, Tensor2>(xg => epsPert2ndStage(iIh, xg))); }
            }

            internal static double eps_0(int i, int j)
            {
                return i == 0 && j == 0 ? 1.0 : 0.0;
            }

            internal Tensor2 epsPert(Inhomogeneity.FirstTypeInhomogeneity ih, Vector xg)
            {
                Tensor2 tau = ih.EpsTau;
                Vector origin = Fun<int, double>(i => ih.Xc[i]);
                Vector lTransform = Fun<int, double>(i => Inhomogeneity.globalToLocalX(origin, xg, i));
                Vector axes = Fun<int, double>(i => ih.A[i]);

                // The Inclusion is built once per call, for xg mapped into the inhomogeneity's
                // local frame, from matrixMat.nu and the axes A; each entry contracts Dijkl with
                // EpsTau through Inhomogeneity.contract.
                Tensor4 Dijkl = new Analytical.Inclusion(ih.matrixMat.nu, axes, lTransform).Dijkl;

                return Fun2((i, j) => Inhomogeneity.contract(Dijkl, tau, i, j));
            }

            internal int other(int i)
            {
                // Swaps 0 and 1.
                return 1 - i;
            }

            internal FSharpFunc<Vector, Tensor2> epsPert1stStage(int iIh)
            {
                // The inhomogeneity is fetched once here, not on each evaluation of the returned
                // field.
                Inhomogeneity.FirstTypeInhomogeneity ih = ihs[iIh];
                // what we want to differentiate
                return Fun<Vector, Tensor2>(xg => epsPert(ih, xg));
            }

            internal Tuple<Tensor2, Tensor3> approx(int iIh)
            {
                int otherIh = other(iIh);
                Vector x = Fun<int, double>(i => ihs[iIh].Xc[i]);
                // Value and gradient of the partner's perturbation strain at this inhomogeneity's
                // centre Xc, by forward differences with step 0.001.
                return approxTensorField(x, 0.001, epsPert1stStage(otherIh));
            }

            internal Tensor2 epsPert2ndStage(int iIh, Vector xg)
            {
                Inhomogeneity.FirstTypeInhomogeneity ih = ihs[iIh];
                Vector origin = Fun<int, double>(i => ih.Xc[i]);
                Vector lTransform = Fun<int, double>(i => Inhomogeneity.globalToLocalX(origin, xg, i));

                Analytical.Inclusion inclusion = new Analytical.Inclusion(ih.matrixMat.nu, Fun<int, double>(i => ih.A[i]), lTransform);
                Tensor4 Dijkl = inclusion.Dijkl;
                Tensor5 Dijklq = inclusion.Dijklq;

                // Recomputed on every call, since approx caches nothing.
                Tuple<Tensor2, Tensor3> approx = this.approx(iIh);

                // Strain acting on this inhomogeneity: the partner's field value at the centre
                // plus its own EpsTau.
                Tensor2 eps = Fun2((i, j) => At(approx.Item1, i, j) + At(ih.EpsTau, i, j));
                Tensor2 eps_pert_const = Fun2((i, j) => Inhomogeneity.contract(Dijkl, eps, i, j));
                Tensor2 eps_pert_lin = epsPertLin(Dijklq, approx);

                // Sums the constant term from Dijkl and the first-order term built from the
                // partner's gradient and Dijklq.
                return Fun2((i, j) => At(eps_pert_const, i, j) + At(eps_pert_lin, i, j));
            }
        }
    }
}
