using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace FunMuMech
{
    public static partial class Sphere
    {
        [Serializable]
        public partial class Inclusion
        {
            internal double nu;

            /// <summary>
            /// A single radius, unlike the ellipsoid's list with one length per axis.
            /// </summary>
            internal double a;

            /// <summary>
            /// Unlike the ellipsoid version, this does not check the point's length before
            /// LambdaImpl runs.
            /// </summary>
            internal double lambda(FSharpList<double> x)
            {
                return new Sphere.LambdaImpl(this).Invoke(x);
            }

        }

        [Serializable]
        internal partial class IsInteriorFunc : FSharpFunc<FSharpList<double>,bool>
        {
            /// <summary>
            /// Each wrapper below only stores the inclusion it was built from, for its Invoke to
            /// call through.
            /// </summary>
            public Sphere.Inclusion _this;

            internal IsInteriorFunc(Sphere.Inclusion this_)
            {
                this._this = this_;
            }

        }

        [Serializable]
        internal partial class GetLambdaFunc : FSharpFunc<FSharpList<double>,double>
        {
            public Sphere.Inclusion _this;

            internal GetLambdaFunc(Sphere.Inclusion this_)
            {
                this._this = this_;
            }

        }

        [Serializable]
        internal partial class GetIFunc : OptimizedClosures.FSharpFunc<FSharpList<int>,double,double>
        {
            public Sphere.Inclusion _this;

            internal GetIFunc(Sphere.Inclusion this_)
            {
                this._this = this_;
            }

        }

        [Serializable]
        internal partial class InteriorFunc : FSharpFunc<FSharpList<double>,bool>
        {
            public Sphere.Inclusion _this;

            internal InteriorFunc(Sphere.Inclusion this_)
            {
                this._this = this_;
            }

        }

        [Serializable]
        internal partial class LambdaFunc : FSharpFunc<FSharpList<double>,double>
        {
            public Sphere.Inclusion _this;

            internal LambdaFunc(Sphere.Inclusion this_)
            {
                this._this = this_;
            }

        }

        [Serializable]
        internal partial class IFunc : OptimizedClosures.FSharpFunc<FSharpList<int>,double,double>
        {
            public Sphere.Inclusion _this;

            internal IFunc(Sphere.Inclusion this_)
            {
                this._this = this_;
            }

        }

        [Serializable]
        internal partial class DTensorFunc : OptimizedClosures.FSharpFunc<FSharpList<int>,FSharpList<double>,double>
        {
            /// <summary>
            /// The constructor takes `a` as a list even though Sphere.Inclusion stores a scalar
            /// radius, so whoever builds this must supply the list form.
            /// </summary>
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

        }

        /// <summary>
        /// Returns x*x; SquareB computes the same value.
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

        [Serializable]
        internal class SquareB : FSharpFunc<double,double>
        {
            internal SquareB()
            {
            }

            public override double Invoke(double x)
            {
                return x * x;
            }

        }

        [Serializable]
        internal partial class LambdaImpl : FSharpFunc<FSharpList<double>,double>
        {
            /// <summary>
            /// Set to the inclusion that Sphere.Inclusion.lambda passes in when it builds this
            /// object.
            /// </summary>
            public Sphere.Inclusion @this;

        }
    }
}
