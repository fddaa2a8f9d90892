using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace FunMuMech
{
    public static partial class Sphere
    {
        public partial class Inclusion
        {
            public Inclusion(double a, double nu)
            {
                this.a = a;
                this.nu = nu;
            }

            /// <summary>
            /// A fresh wrapper is created on each access, and the returned function stays tied to
            /// this inclusion.
            /// </summary>
            public FSharpFunc<FSharpList<double>,bool> isInterior
            {
                get
                {
                    return new Sphere.IsInteriorFunc(this);
                }
            }

            public FSharpFunc<FSharpList<double>,double> getLambda
            {
                get
                {
                    return new Sphere.GetLambdaFunc(this);
                }
            }

            public FSharpFunc<FSharpList<int>,FSharpFunc<double,double>> getI
            {
                get
                {
                    return new Sphere.GetIFunc(this);
                }
            }

            public FSharpFunc<FSharpList<int>,FSharpFunc<FSharpList<double>,double>> getD
            {
                get
                {
                    // Repeating the radius gives getDTensor three axes, all equal.
                    FSharpList<double> a = FSharpList<double>.Cons(this.a, FSharpList<double>.Cons(this.a, FSharpList<double>.Cons(this.a, FSharpList<double>.Empty)));
                    double nu = this.nu;
                    FSharpFunc<FSharpList<double>,bool> interior = new Sphere.InteriorFunc(this);
                    FSharpFunc<FSharpList<double>,double> lambda = new Sphere.LambdaFunc(this);
                    FSharpFunc<FSharpList<int>,FSharpFunc<double,double>> I = new Sphere.IFunc(this);
                    return new Sphere.DTensorFunc(a, nu, interior, lambda, I);
                }
            }

            internal bool interior(FSharpList<double> x)
            {
                // The surface, where lambda(x) = 0, counts as inside.
                return this.lambda(x) <= 0d;
            }

            // I integral of the index list idx at lambda, in closed form.
            internal double I(FSharpList<int> idx, double lam)
            {
                int m = ListModule.Length<int>(idx);
                // Only the count m of indices matters, not which indices appear. With a = 1 and
                // lam = 0, m = 0 gives 4 pi and m = 1 gives 4 pi / 3. Any lam > 0 makes the value
                // smaller.
                return 4d * Math.PI * Math.Pow(this.a, 3d) / (2d * m + 1d) / Math.Pow(this.a * this.a + lam, m + 0.5);
            }
        }

        internal partial class IsInteriorFunc
        {
            public override bool Invoke(FSharpList<double> x)
            {
                return this._this.interior(x);
            }
        }

        internal partial class GetLambdaFunc
        {
            public override double Invoke(FSharpList<double> x)
            {
                return this._this.lambda(x);
            }
        }

        internal partial class GetIFunc
        {
            public override double Invoke(FSharpList<int> idx, double lam)
            {
                return this._this.I(idx, lam);
            }
        }

        internal partial class InteriorFunc
        {
            public override bool Invoke(FSharpList<double> x)
            {
                return this._this.interior(x);
            }
        }

        internal partial class LambdaFunc
        {
            public override double Invoke(FSharpList<double> x)
            {
                return this._this.lambda(x);
            }
        }

        internal partial class IFunc
        {
            public override double Invoke(FSharpList<int> idx, double lam)
            {
                return this._this.I(idx, lam);
            }
        }

        internal partial class DTensorFunc
        {
            public override double Invoke(FSharpList<int> idx, FSharpList<double> x)
            {
                // The D tensor is evaluated afresh at each point from the values captured when
                // getD was read.
                return DTensors.getDTensor(this.a, this.nu, this.interior, this.lambda, this.I, idx, x);
            }
        }

        internal partial class LambdaImpl
        {
            internal LambdaImpl(Sphere.Inclusion @this)
            {
                this.@this = @this;
            }

            public override double Invoke(FSharpList<double> x)
            {
                FSharpFunc<double,double> square = new Sphere.Square();
                FSharpFunc<double,double> squareB = new Sphere.SquareB();
                // Square is applied to each coordinate and SquareB to the radius, and the
                // difference is returned.
                return square.Invoke(x[0]) + square.Invoke(x[1]) + square.Invoke(x[2]) - squareB.Invoke(this.@this.a);
            }
        }
    }
}
