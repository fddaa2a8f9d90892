using System;
using System.Linq;
using Microsoft.FSharp.Core;

namespace FunMuMech
{
    using Microsoft.FSharp.Collections;

    public static partial class Ellipsoid
    {
        [Serializable]
        public partial class Inclusion
        {
            /// <summary>
            /// Passed unchanged to DTensors.getDTensor through getD; nothing else shown here reads
            /// it.
            /// </summary>
            internal double nu;

            /// <summary>
            /// Semi-axis lengths, read by index 0, 1 and 2 in LambdaImpl and NormalizedSquare, so
            /// the list must hold at least three values. lambda checks only the point's length, not
            /// this list's.
            /// </summary>
            internal FSharpList<double> a;

            /// <summary>
            /// Each access builds a new closure bound to this instance, so its calls read the
            /// instance's fields at call time.
            /// </summary>
            public FSharpFunc<FSharpList<double>,bool> isInterior
            {
                get
                {
                    return new Ellipsoid.IsInteriorFunc(this);
                }
            }

            public FSharpFunc<FSharpList<double>,double> getLambda
            {
                get
                {
                    return new Ellipsoid.GetLambdaFunc(this);
                }
            }

            /// <summary>
            /// Returned as a two-argument optimized closure. F# callers can apply the index list
            /// alone and get back a function of lambda, or pass both arguments at once.
            /// </summary>
            public FSharpFunc<FSharpList<int>,FSharpFunc<double,double>> getI
            {
                get
                {
                    return new Ellipsoid.GetIFunc(this);
                }
            }

            public FSharpFunc<FSharpList<int>,FSharpFunc<FSharpList<double>,double>> getD
            {
                get
                {
                    FSharpFunc<FSharpList<double>,bool> interior = new Ellipsoid.InteriorFunc(this);
                    FSharpFunc<FSharpList<double>,double> lambda = new Ellipsoid.LambdaFunc(this);
                    FSharpFunc<FSharpList<int>,FSharpFunc<double,double>> I = new Ellipsoid.IFunc(this);
                    return new Ellipsoid.DTensorFunc(this.a, this.nu, interior, lambda, I);
                }
            }

            /// <summary>
            /// The length check runs first because LambdaImpl reads x[0], x[1] and x[2]: a shorter
            /// list would fail inside the indexer, and a longer one would have its extra entries
            /// ignored. Operators.FailWith raises an exception, so a point of the wrong length
            /// never reaches the computation.
            /// </summary>
            internal double lambda(FSharpList<double> x)
            {
                if (ListModule.Length<double>(x) != 3)
                {
                    Operators.FailWith<Unit>("Point does not have three coorinates.");
                }
                return new Ellipsoid.LambdaImpl(this).Invoke(x);
            }

        }

        /// <summary>
        /// Wraps the instance's interior test as an F# function; it behaves the same as
        /// InteriorFunc.
        /// </summary>
        [Serializable]
        internal class IsInteriorFunc : FSharpFunc<FSharpList<double>,bool>
        {
            public Ellipsoid.Inclusion _this;

            internal IsInteriorFunc(Ellipsoid.Inclusion this_)
            {
                this._this = this_;
            }

            public override bool Invoke(FSharpList<double> x)
            {
                return this._this.interior(x);
            }

        }

        /// <summary>
        /// Forwards to lambda, including its length check and its failures; it behaves the same as
        /// LambdaFunc.
        /// </summary>
        [Serializable]
        internal class GetLambdaFunc : FSharpFunc<FSharpList<double>,double>
        {
            public Ellipsoid.Inclusion _this;

            internal GetLambdaFunc(Ellipsoid.Inclusion this_)
            {
                this._this = this_;
            }

            public override double Invoke(FSharpList<double> x)
            {
                return this._this.lambda(x);
            }

        }

        [Serializable]
        internal class GetIFunc : OptimizedClosures.FSharpFunc<FSharpList<int>,double,double>
        {
            public Ellipsoid.Inclusion _this;

            internal GetIFunc(Ellipsoid.Inclusion this_)
            {
                this._this = this_;
            }

            public override double Invoke(FSharpList<int> idx, double lam)
            {
                return this._this.I(idx, lam);
            }

        }

        [Serializable]
        internal class InteriorFunc : FSharpFunc<FSharpList<double>,bool>
        {
            public Ellipsoid.Inclusion _this;

            internal InteriorFunc(Ellipsoid.Inclusion this_)
            {
                this._this = this_;
            }

            public override bool Invoke(FSharpList<double> x)
            {
                return this._this.interior(x);
            }

        }

        [Serializable]
        internal class LambdaFunc : FSharpFunc<FSharpList<double>,double>
        {
            public Ellipsoid.Inclusion _this;

            internal LambdaFunc(Ellipsoid.Inclusion this_)
            {
                this._this = this_;
            }

            public override double Invoke(FSharpList<double> x)
            {
                return this._this.lambda(x);
            }

        }

        [Serializable]
        internal class IFunc : OptimizedClosures.FSharpFunc<FSharpList<int>,double,double>
        {
            public Ellipsoid.Inclusion _this;

            internal IFunc(Ellipsoid.Inclusion this_)
            {
                this._this = this_;
            }

            public override double Invoke(FSharpList<int> idx, double lam)
            {
                return this._this.I(idx, lam);
            }

        }

        /// <summary>
        /// Holds everything DTensors.getDTensor needs, so the tensor can be requested as a curried
        /// function of an index list and then a point.
        /// </summary>
        [Serializable]
        internal class DTensorFunc : OptimizedClosures.FSharpFunc<FSharpList<int>,FSharpList<double>,double>
        {
            public FSharpList<double> a;

            public double nu;

            public FSharpFunc<FSharpList<double>,bool> interior;

            public FSharpFunc<FSharpList<double>,double> lambda;

            public FSharpFunc<FSharpList<int>,FSharpFunc<double,double>> I;

            internal DTensorFunc(FSharpList<double> a, double nu, FSharpFunc<FSharpList<double>,bool> interior, FSharpFunc<FSharpList<double>,double> lambda, FSharpFunc<FSharpList<int>,FSharpFunc<double,double>> I)
            {
                this.a = a;
                this.nu = nu;
                this.interior = interior;
                this.lambda = lambda;
                this.I = I;
            }

            /// <summary>
            /// The index list comes first, so a caller can apply one index list and reuse the
            /// result over many points.
            /// </summary>
            public override double Invoke(FSharpList<int> idx, FSharpList<double> x)
            {
                return DTensors.getDTensor(this.a, this.nu, this.interior, this.lambda, this.I, idx, x);
            }

        }

        [Serializable]
        internal partial class NormalizedSquare : FSharpFunc<int,double>
        {
            public Ellipsoid.Inclusion @this;

            public FSharpList<double> x;

            /// <summary>
            /// Returns x[i]²/a[i]²; for example, x[i]=2 and a[i]=4 give 0.25. Summed over i=0..2,
            /// these terms form the left side of the ellipsoid equation, which is below 1 for
            /// points inside.
            /// </summary>
            public override double Invoke(int i)
            {
                return this.x[i] * this.x[i] / this.@this.a[i] / this.@this.a[i];
            }

        }

        /// <summary>
        /// Squaring function used by LambdaImpl on coordinates, semi-axes and coefficients.
        /// </summary>
        [Serializable]
        internal class Square : FSharpFunc<double,double>
        {
            internal Square()
            {
            }

            public override double Invoke(double x)
            {
                return x * x;
            }

        }

        /// <summary>
        /// Takes a tupled pair so it can be invoked with one argument; it returns the first value
        /// raised to the second through Math.Pow.
        /// </summary>
        [Serializable]
        internal class Power : FSharpFunc<Tuple<double,double>,double>
        {
            internal Power()
            {
            }

            public override double Invoke(Tuple<double,double> tupledArg)
            {
                double a = tupledArg.Item1;
                double b = tupledArg.Item2;
                return Math.Pow(a, b);
            }

        }

        [Serializable]
        internal partial class LambdaImpl : FSharpFunc<FSharpList<double>,double>
        {
            public Ellipsoid.Inclusion @this;

            /// <summary>
            /// Squares the coordinates into r, s, t and the semi-axes into r_, s_, t_. It then
            /// expands (r_+λ)(s_+λ)(t_+λ) − r(s_+λ)(t_+λ) − s(r_+λ)(t_+λ) − t(r_+λ)(s_+λ) = 0 into
            /// λ³ + Bλ² + Cλ + D. This is x²/(a0²+λ) + y²/(a1²+λ) + z²/(a2²+λ) = 1 with the
            /// denominators cleared.
            /// </summary>
            public override double Invoke(FSharpList<double> x)
            {
                FSharpFunc<double,double> square = new Ellipsoid.Square();
                FSharpFunc<Tuple<double,double>,double> power = new Ellipsoid.Power();
                double r = square.Invoke(x[0]);
                double s = square.Invoke(x[1]);
                double t = square.Invoke(x[2]);
                double r_ = square.Invoke(this.@this.a[0]);
                double s_ = square.Invoke(this.@this.a[1]);
                double t_ = square.Invoke(this.@this.a[2]);
                double A = 1d;
                // For a=[1;2;3] and x at the origin, r=s=t=0, so B=14, C=49 and D=36, which is
                // (λ+1)(λ+4)(λ+9).
                double B = r_ + s_ + t_ - r - s - t;
                double C = r_ * s_ + r_ * t_ + s_ * t_ - r * s_ - r * t_ - s * r_ - s * t_ - t * r_ - t * s_;
                double D = r_ * s_ * t_ - r * s_ * t_ - s * r_ * t_ - t * r_ * s_;
                // Cubic discriminant; a positive value means three distinct real roots, which the
                // trigonometric formula below needs. With all three semi-axes equal, the cubic
                // always has a double root at minus that squared axis, so delta is 0 and the call
                // fails. For example, a=[1;1;1] and x=(2,0,0) give (λ+1)²(λ−3).
                double delta = 18d * A * B * C * D - 4d * power.Invoke(new Tuple<double,double>(B, 3d)) * D + square.Invoke(B) * square.Invoke(C) - 4d * A * power.Invoke(new Tuple<double,double>(C, 3d)) - 27d * square.Invoke(A) * square.Invoke(D);
                if (delta <= 0d)
                {
                    Operators.FailWith<Unit>("Negative or zero discriminant in lambda() for ellipsoid.");
                }
                // Substituting λ = u − B/3 gives the depressed cubic u³ + pu + q = 0; since A is
                // 1, the divisions by A change nothing. In the origin example, p = −49/3 and q =
                // 286/27.
                double p = (3d * A * C - square.Invoke(B)) / 3d / square.Invoke(A);
                double q = (2d * power.Invoke(new Tuple<double,double>(B, 3d)) - 9d * A * B * C + 27d * square.Invoke(A) * D) / 27d / power.Invoke(new Tuple<double,double>(A, 3d));
                // The root formula takes Math.Sqrt(−p/3) and Math.Sqrt(−3/p), so a positive p
                // raises here instead.
                if (p > 0d)
                {
                    Operators.FailWith<Unit>("Coeficient pp has to be positive in lambda() for ellipsoid.");
                }
                // These are the three real roots u_k = 2√(−p/3)·cos(⅓·arccos((3q/2p)·√(−3/p)) −
                // 2πk/3) for k = 0, 1, 2; the 0d factor marks k = 0. In the origin example they
                // are 11/3, 2/3 and −13/3.
                double an = 2d * Math.Sqrt(-p / 3d) * Math.Cos(1d / 3d * Math.Acos(3d * q / 2d / p * Math.Sqrt(-3d / p)) - 0d * 2d * Math.PI / 3d);
                double bn = 2d * Math.Sqrt(-p / 3d) * Math.Cos(1d / 3d * Math.Acos(3d * q / 2d / p * Math.Sqrt(-3d / p)) - 1d * 2d * Math.PI / 3d);
                double cn = 2d * Math.Sqrt(-p / 3d) * Math.Cos(1d / 3d * Math.Acos(3d * q / 2d / p * Math.Sqrt(-3d / p)) - 2d * 2d * Math.PI / 3d);
                // Subtracting B/3 undoes the shift; the origin example gives −1, −4 and −9.
                double l1 = an - B / 3d;
                double l2 = bn - B / 3d;
                double l3 = cn - B / 3d;
                // In the origin example, the largest root is −1, which is minus the smallest
                // squared semi-axis.
                return Math.Max(Math.Max(l1, l2), l3);
            }

        }

        /// <summary>
        /// Computes x² + lam; for example, x=2 and lam=1 give 5.
        /// </summary>
        [Serializable]
        internal class ShiftedSquare : FSharpFunc<double,double>
        {
            public double lam;

            internal ShiftedSquare(double lam)
            {
                this.lam = lam;
            }

            public override double Invoke(double x)
            {
                return x * x + this.lam;
            }

        }

        /// <summary>
        /// Filter predicate that keeps every index other than x.
        /// </summary>
        [Serializable]
        internal class NotEqual : FSharpFunc<int,bool>
        {
            public int x;

            internal NotEqual(int x)
            {
                this.x = x;
            }

            public override bool Invoke(int y)
            {
                return this.x != y;
            }

        }

        /// <summary>
        /// RangeInt32(0, 1, 2) is the list [0; 1; 2], and filtering out i leaves the other two axes
        /// in ascending order, e.g. i=1 gives [0; 2]. An i outside 0..2 leaves all three.
        /// </summary>
        [Serializable]
        internal class OtherIndices : FSharpFunc<int,FSharpList<int>>
        {
            internal OtherIndices()
            {
            }

            public override FSharpList<int> Invoke(int i)
            {
                return ListModule.Filter<int>(new Ellipsoid.NotEqual(i), SeqModule.ToList<int>(Operators.CreateSequence<int>(Operators.OperatorIntrinsics.RangeInt32(0, 1, 2))));
            }

        }

        /// <summary>
        /// Builds the two-element index list [i; x], with the stored i first.
        /// </summary>
        [Serializable]
        internal class PairIndex : FSharpFunc<int,FSharpList<int>>
        {
            public int i;

            internal PairIndex(int i)
            {
                this.i = i;
            }

            public override FSharpList<int> Invoke(int x)
            {
                return FSharpList<int>.Cons(this.i, FSharpList<int>.Cons(x, FSharpList<int>.Empty));
            }

        }

        /// <summary>
        /// For axis i, lists [i; j] for each other axis j; for example, i=0 gives [[0;1]; [0;2]].
        /// </summary>
        [Serializable]
        internal class PairIndices : FSharpFunc<int,FSharpList<FSharpList<int>>>
        {
            internal PairIndices()
            {
            }

            public override FSharpList<FSharpList<int>> Invoke(int i)
            {
                return ListModule.Map<int,FSharpList<int>>(new Ellipsoid.PairIndex(i), new Ellipsoid.OtherIndices().Invoke(i));
            }

        }

        [Serializable]
        internal partial class IOfPairIndex : FSharpFunc<FSharpList<int>,double>
        {
            public Ellipsoid.Inclusion @this;

            public double lam;

            public override double Invoke(FSharpList<int> idx)
            {
                return this.@this.I(idx, this.lam);
            }

        }

        /// <summary>
        /// Same predicate as NotEqual, used by OtherIndicesB.
        /// </summary>
        [Serializable]
        internal class NotEqualB : FSharpFunc<int,bool>
        {
            public int x;

            internal NotEqualB(int x)
            {
                this.x = x;
            }

            public override bool Invoke(int y)
            {
                return this.x != y;
            }

        }

        [Serializable]
        internal class OtherIndicesB : FSharpFunc<int,FSharpList<int>>
        {
            internal OtherIndicesB()
            {
            }

            public override FSharpList<int> Invoke(int i)
            {
                return ListModule.Filter<int>(new Ellipsoid.NotEqualB(i), SeqModule.ToList<int>(Operators.CreateSequence<int>(Operators.OperatorIntrinsics.RangeInt32(0, 1, 2))));
            }

        }

        /// <summary>
        /// Builds [i; i; x], repeating the stored i in the first two slots.
        /// </summary>
        [Serializable]
        internal class TripleIndex : FSharpFunc<int,FSharpList<int>>
        {
            public int i;

            internal TripleIndex(int i)
            {
                this.i = i;
            }

            public override FSharpList<int> Invoke(int x)
            {
                return FSharpList<int>.Cons(this.i, FSharpList<int>.Cons(this.i, FSharpList<int>.Cons(x, FSharpList<int>.Empty)));
            }

        }

        [Serializable]
        internal class TripleIndices : FSharpFunc<int,FSharpList<FSharpList<int>>>
        {
            internal TripleIndices()
            {
            }

            /// <summary>
            /// For axis i, lists [i; i; j] for each other axis j; for example, i=2 gives [[2;2;0];
            /// [2;2;1]].
            /// </summary>
            public override FSharpList<FSharpList<int>> Invoke(int i)
            {
                return ListModule.Map<int,FSharpList<int>>(new Ellipsoid.TripleIndex(i), new Ellipsoid.OtherIndicesB().Invoke(i));
            }

        }

        [Serializable]
        internal partial class IOfTripleIndex : FSharpFunc<FSharpList<int>,double>
        {
            public Ellipsoid.Inclusion @this;

            public double lam;

            public override double Invoke(FSharpList<int> idx)
            {
                return this.@this.I(idx, this.lam);
            }

        }
    }
}
