/*
 * Computes the strain field of an inhomogeneity with the given axes and centre, set in an
 * isotropic matrix under a uniform loading strain eps_0. Tensors are curried F# functions of their
 * indices, and the Voigt helpers turn them into 6-component MathNet vectors and 6x6 matrices. The
 * constructor builds both stiffness tensors, takes the Eshelby tensor at the local origin and
 * solves once for the eigenstrain eps_tau. Every later strain query reuses eps_tau: it builds a
 * new Inclusion at the query point, contracts that point's Dijkl with eps_tau, and for the total
 * strain adds eps_0.
 */
using System;
using System.IO;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Tensor1 = Microsoft.FSharp.Core.FSharpFunc<int, double>;
using Tensor2 = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, double>>;
using Tensor4 = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, double>>>>;

namespace FunMuMech
{
    public static partial class Inhomogeneity
    {
        public static double delta(int i, int j)
        {
            if (i == j)
                return 1.0;
            return 0.0;
        }

        /// <summary>
        /// Converts the tensor 4. order index to the voigt index
        /// tensor components with index 1,2 occur in Matrix (tensor) notation first
        /// </summary>
        public static int toVoigt(int i, int j)
        {
            // Operators.FailWith throws, so indices outside 0..2 never reach the switch.
            if (i < 0 || j < 0 || i > 2 || j > 2)
            {
                Operators.FailWith<Unit>("Function toVoight: Index out of range.");
            }
            switch (new Tuple<int, int>(i, j))
            {
                // Diagonal pairs come first and map to 0, 1 and 2. Both orders of an off-diagonal
                // pair share one slot: (1,2) and (2,1) give 3, (0,2) and (2,0) give 4, (0,1) and
                // (1,0) give 5.
                case Tuple<int, int> a when a.Item1 == a.Item2:
                    return a.Item2;
                case Tuple<int, int> a when a.Item1 == 0 && a.Item2 == 1:
                    return 5;
                case Tuple<int, int> a when a.Item1 == 0 && a.Item2 == 2:
                    return 4;
                case Tuple<int, int> a when a.Item1 == 1 && a.Item2 == 2:
                    return 3;
                case Tuple<int, int> a when a.Item1 == 1 && a.Item2 == 0:
                    return 5;
                case Tuple<int, int> a when a.Item1 == 2 && a.Item2 == 0:
                    return 4;
                case Tuple<int, int> a when a.Item1 == 2 && a.Item2 == 1:
                    return 3;
                default:
                    return Operators.FailWith<int>("Function toVoight: Index i and j not matched.");
            }
        }

        /// <summary>
        /// Converts the Voigt index to Matrix (tensor) index for a fourth order tensor
        /// </summary>
        public static Tuple<int, int> fromVoigt(int i)
        {
            if (i < 0 || i > 5)
            {
                Operators.FailWith<Unit>("Function fromVoight: Index out of range.");
            }
            // Inverse of toVoigt for the upper triangle only, so fromVoigt(toVoigt(2,1)) returns
            // (1,2).
            switch (i) {
                case int a when a < 3:
                    return new Tuple<int, int>(a, a);
                case int a when a == 3:
                    return new Tuple<int, int>(1, 2);
                case int a when a == 4:
                    return new Tuple<int, int>(0, 2);
                case int a when a == 5:
                    return new Tuple<int, int>(0, 1);
                default:
                    return Operators.FailWith<Tuple<int, int>>("Function fromVoight: Index a not matched.");
            }
        }

        public static Vector<double> initVector(int m, Tensor1 f) 
            => DenseVector.Create(m, f.Invoke);

        public static Matrix<double> initMatrix(int m, int n, Tensor2 f)
            => DenseMatrix.Create(m, n, (i, j) => FSharpFunc<int, int>.InvokeFast(f, i, j));

        /// <summary>
        /// Shear entries are copied unscaled, so vector[5] is tens(0,1), not twice that value.
        /// </summary>
        public static Vector<double> tens2toVec(Tensor2 tens)
        {
            Tensor1 reduceTens = Closure<int, double>(a =>
            {
                Tuple<int, int> indices = fromVoigt(a);
                var i = indices.Item1;
                var j = indices.Item2;
                return FSharpFunc<int, int>.InvokeFast(tens, i, j);
            });
            return initVector(6, reduceTens);
        }
        /// <summary>
        /// Entry (a,b) is the component at fromVoigt(a), fromVoigt(b). For example, (3,5) reads
        /// tens(1,2,0,1), with no shear factors applied.
        /// </summary>
        public static Matrix<double> tens4toMat(Tensor4 tens)
        {
            Tensor2 reduceTens = Closure2((a, b) =>
            {
                Tuple<int, int> indicesI = fromVoigt(a);
                var i = indicesI.Item1;
                var j = indicesI.Item2;
                Tuple<int, int> indicesJ = fromVoigt(b);
                var k = indicesJ.Item1;
                var l = indicesJ.Item2;
                return FSharpFunc<int, int>.InvokeFast(tens, i, j, k, l);
            });
            return initMatrix(6, 6, reduceTens);
        }

        /// <summary>
        /// Isotropic stiffness from the Lamé constants. For E=200 and nu=0.25, lambda=80 and mu=80,
        /// giving C0000=240, C0011=80 and C0101=80.
        /// </summary>
        public static Tensor4 getStiffnessTensor(double E, double nu)
        {
            Tensor2 deltaF = Closure2((i, j) => i == j ? 1.0 : 0.0);
            // At nu=0.5 or nu=-1 a denominator becomes zero, so the double division gives infinity
            // or NaN.
            double lambda = E * nu / (1.0 + nu) / (1.0 - 2.0 * nu);
            double mu = E / 2.0 / (1.0 + nu);
            Func<int, int, double> d = (p, q) => FSharpFunc<int, int>.InvokeFast(deltaF, p, q);
            return Closure4((i, j, k, l) =>
                lambda * d(i, j) * d(k, l) + mu * (d(i, k) * d(j, l) + d(i, l) * d(j, k)));
        }

        /// <summary>
        /// Wraps a delegate as an F# function so the curried tensor aliases can be built from C#
        /// lambdas. Nothing is cached: each call re-runs the lambda.
        /// </summary>
        private static FSharpFunc<T, TResult> Closure<T, TResult>(Func<T, TResult> f)
            => FSharpFunc<T, TResult>.FromConverter(arg => f(arg));

        private static Tensor2 Closure2(Func<int, int, double> f)
            => Closure<int, Tensor1>(i => Closure<int, double>(j => f(i, j)));

        /// <summary>
        /// Nests Closure three times, so a Tensor4 is int -&gt; int -&gt; int -&gt; int -&gt;
        /// double, and InvokeFast with four indices reaches f.
        /// </summary>
        private static Tensor4 Closure4(Func<int, int, int, int, double> f)
            => Closure<int, FSharpFunc<int, Tensor2>>(i => Closure<int, Tensor2>(j => Closure2((k, l) => f(i, j, k, l))));

        public class FirstTypeInhomogeneity
        {
            internal FSharpList<double> xci;
            internal ElasticConst mg;
            internal ElasticConst mh;
            internal Tensor2 eps_0;
            internal FSharpList<double> ai;
            internal Tensor4 c0;
            internal Matrix<double> cMat0;
            internal Matrix<double> cMat;
            internal Tensor4 c_star;
            internal Matrix<double> cMat_star;
            internal Analytical.Inclusion incl;
            internal Tensor4 s;
            internal Matrix<double> sMat;
            internal Tensor2 eps_tau;

            public FirstTypeInhomogeneity(FSharpList<double> axes, FSharpList<double> center, ElasticConst matrix, ElasticConst inhomogeneity, Tensor2 loading)
            {
                ai = axes;
                xci = center;
                mg = matrix;
                mh = inhomogeneity;
                eps_0 = loading;
                c0 = getStiffnessTensor(mg.youngsModulus, mg.nu);
                cMat0 = tens4toMat(c0);
                c_star = getStiffnessTensor(mh.youngsModulus, mh.nu);
                cMat_star = tens4toMat(c_star);
                // The point passed is all zeros, so S is the Dijkl tensor taken at the local
                // origin, computed with the matrix's Poisson ratio.
                incl = new Analytical.Inclusion(mg.nu, Closure<int, double>(a), Closure<int, double>(i => 0.0));
                s = incl.Dijkl;
                sMat = tens4toMat(s);
                // C_h : (eps_0 + S : eps_tau) = C_m : (eps_0 + S : eps_tau - eps_tau), so
                // eps_tau = -[(C_h - C_m) : S + C_m]^-1 : (C_h - C_m) : eps_0
                Tensor4 cDiff = Closure4((i, j, k, l) => FSharpFunc<int, int>.InvokeFast(c_star, i, j, k, l) - FSharpFunc<int, int>.InvokeFast(c0, i, j, k, l));
                // cSystem is (C_h - C_m) : S + C_m. It is evaluated lazily, so each component
                // re-runs contract over cDiff and S.
                Tensor4 cSystem = Closure4((i, j, k, l) =>
                    contract(cDiff, Closure2((m, n) => FSharpFunc<int, int>.InvokeFast(s, m, n, k, l)), i, j) + FSharpFunc<int, int>.InvokeFast(c0, i, j, k, l));
                // Kept only for printLog.
                cMat = tens4toMat(cSystem);
                Tensor4 cSystemInv = invertTens4(cSystem);
                Tensor2 rhs = Closure2((i, j) => -contract(cDiff, eps_0, i, j));
                // Evaluated eagerly into a 3x3 matrix, so later eps_tau lookups read stored
                // numbers instead of re-running the contractions and the inverse mapping.
                Matrix<double> tau = DenseMatrix.Create(3, 3, (i, j) => contract(cSystemInv, rhs, i, j));
                eps_tau = Closure2((i, j) => tau[i, j]);
            }

            /// Eshelby tensor in Voigt matrix form
            public double[,] EshelbyShapeMatrixN => sMat.ToArray();

            public Tensor2 EpsTau => eps_tau;

            /// <summary>
            /// The returned function takes local coordinates, measured from the centre.
            /// </summary>
            public FSharpFunc<Tensor1, Tensor2> EpsStar_l
                => Closure<Tensor1, Tensor2>(getEpsStar);

            public FSharpFunc<Tensor1, Tensor2> EpsFin_l
                => Closure<Tensor1, Tensor2>(x => Closure2((i, j) => getEpsFin(x, i, j)));

            public Tensor2 EpsStar_g(Tensor1 x)
            {
                // The centre xc serves as the origin that globalToLocalX uses to move the global
                // point x into local coordinates.
                Tensor1 origin = Closure<int, double>(xc);
                Tensor1 xgToXl = Closure<int, double>(i => globalToLocalX(origin, x, i));
                return getEpsStar(xgToXl);
            }

            public Tensor2 EpsFin_g(Tensor1 x)
            {
                Tensor1 origin = Closure<int, double>(xc);
                Tensor1 xgToXl = Closure<int, double>(i => globalToLocalX(origin, x, i));
                // The local point is itself a lazy closure, so each strain component maps the
                // coordinates again.
                return Closure2((i, j) => getEpsFin(xgToXl, i, j));
            }

            public FSharpList<double> Xc => xci;

            /// Get A
            public FSharpList<double> A => ai;

            public Analytical.Inclusion Incl => incl;

            /// Material tensor of matrix
            public ElasticConst matrixMat => mg;

            /// Material tensor of inhomgeniety
            public ElasticConst inhomMat => mh;

            internal double a(int i) => ai[i];

            internal double xc(int i) => xci[i];

            /// <summary>
            /// Inverts through the 6x6 Voigt matrix, then rebuilds the tensor. Each index pair that
            /// is off-diagonal halves the entry, so component (0,1,0,1) is 0.25 * matInv[5,5] and
            /// (0,0,1,2) is 0.5 * matInv[0,3].
            /// </summary>
            internal Tensor4 invertTens4(Tensor4 tens)
            {
                Matrix<double> mat = tens4toMat(tens);
                // MathNet Inverse works on the dense 6x6 matrix, so a singular system tensor
                // surfaces here.
                Matrix<double> matInv = mat.Inverse();
                Func<Matrix<double>, Tensor4> reduceTens = m => Closure4((i, j, k, l) =>
                {
                    int row = toVoigt(i, j);
                    int col = toVoigt(k, l);
                    double fac1 = i == j ? 1.0 : 0.5;
                    double fac2 = k == l ? 1.0 : 0.5;
                    return fac1 * fac2 * m.At(row, col);
                });
                return reduceTens(matInv);
            }

            internal Tensor2 getEpsStar(Tensor1 x)
            {
                double nu = mg.nu;
                // A new Inclusion is built for every call, using the matrix Poisson ratio and the
                // stored axes, so each point's Dijkl comes from that point x.
                var incl_ = new Analytical.Inclusion(nu, Closure<int, double>(a), x);
                Tensor4 dijkl = incl_.Dijkl;
                return Closure2((i, j) => contract(dijkl, eps_tau, i, j));
            }

            /// <summary>
            /// getEpsStar runs once per requested component, so reading all nine components builds
            /// nine Inclusion objects.
            /// </summary>
            internal double getEpsFin(Tensor1 x, int i, int j)
                => FSharpFunc<int, int>.InvokeFast(eps_0, i, j) + FSharpFunc<int, int>.InvokeFast(getEpsStar(x), i, j);

            internal void printLog()
            {
                // Prints the system, matrix and inhomogeneity stiffness, their difference and the
                // Eshelby matrix, in that order.
                PrintValue(cMat.ToString());
                PrintValue(cMat0.ToString());
                PrintValue(cMat_star.ToString());
                PrintValue((cMat - cMat0).ToString());
                PrintValue(sMat.ToString());
            }

            private static void PrintValue(string text)
            {
                // The format is F#'s "%A", so each matrix string is printed as a quoted string
                // value followed by a newline.
                var format = new PrintfFormat<FSharpFunc<string, Unit>, TextWriter, Unit, Unit, string>("%A");
                ExtraTopLevelOperators.PrintFormatLine<FSharpFunc<string, Unit>>(format).Invoke(text);
            }
        }

        public partial class ElasticConst
        {
            /// <summary>
            /// Read by the constructor together with nu to build each stiffness tensor.
            /// </summary>
            internal double youngsModulus;
            internal double poissonsRatio;
        }
    }
}
