using System;
using System.Linq;
using Microsoft.FSharp.Core;

namespace FunMuMech
{
    using Microsoft.FSharp.Collections;

    public static partial class Ellipsoid
    {
        public partial class Inclusion
        {
            public Inclusion(FSharpList<double> a, double nu)
            {
                this.a = a;
                this.nu = nu;
            }

            internal bool interior(FSharpList<double> x)
            {
                // The point is inside when the three NormalizedSquare terms sum to at most 1, so
                // the boundary counts as inside.
                return ListModule.Initialize<double>(3, new Ellipsoid.NormalizedSquare(this, x)).Sum() <= 1d;
            }

            // I integral of the index list idx at lambda (Mura's notation).
            internal double I(FSharpList<int> idx, double lam)
            {
                FSharpList<double> b = ListModule.Map<double,double>(new Ellipsoid.ShiftedSquare(lam), this.a);
                double c = 2d * Math.PI * List.product(this.a);
                double delta = Math.Sqrt(List.product(b));
                int n = ListModule.Length<int>(idx);
                // Zero and one index have closed forms; more than three indices fail.
                if (n == 0)
                {
                    return 2d * c * CarlsonFormulas.Rf(b[0], b[1], b[2]);
                }
                if (n == 1)
                {
                    return 2d * c / 3d * CarlsonFormulas.Rj(b[0], b[1], b[2], b[idx.Head]);
                }
                if (n > 3)
                {
                    return Operators.FailWith<double>("Unsupported number of indices in I() for ellipsoid.");
                }
                FSharpList<int> sorted = ListModule.Sort<int>(idx);
                int p = sorted.Head;
                int q = ListModule.Last<int>(sorted);
                // After sorting, p != q means the indices are not all equal. For [2, 0] the result
                // is (I[2] - I[0]) / (b0 - b2). For [0, 1, 2] the middle index is kept, giving
                // (I[2, 1] - I[0, 1]) / (b0 - b2).
                if (p != q)
                {
                    FSharpList<int> rest = ListModule.Take<int>(n - 2, sorted.Tail);
                    return (this.I(FSharpList<int>.Cons(q, rest), lam) - this.I(FSharpList<int>.Cons(p, rest), lam)) / (b[p] - b[q]);
                }
                // Here every index equals p, so [p, p] and [p, p, p] are solved from the pair or
                // triple sums.
                if (n == 2)
                {
                    FSharpFunc<int,FSharpList<FSharpList<int>>> pairs = new Ellipsoid.PairIndices();
                    return (2d * c / b[p] / delta - ListModule.Map<FSharpList<int>,double>(new Ellipsoid.IOfPairIndex(this, lam), pairs.Invoke(p)).Sum()) / 3d;
                }
                FSharpFunc<int,FSharpList<FSharpList<int>>> triples = new Ellipsoid.TripleIndices();
                return (2d * c / b[p] / b[p] / delta - ListModule.Map<FSharpList<int>,double>(new Ellipsoid.IOfTripleIndex(this, lam), triples.Invoke(p)).Sum()) / 5d;
            }
        }

        internal partial class NormalizedSquare
        {
            internal NormalizedSquare(Ellipsoid.Inclusion @this, FSharpList<double> x)
            {
                this.@this = @this;
                this.x = x;
            }
        }

        internal partial class LambdaImpl
        {
            internal LambdaImpl(Ellipsoid.Inclusion @this)
            {
                this.@this = @this;
            }
        }

        internal partial class IOfPairIndex
        {
            /// <summary>
            /// Lam is captured so that each mapped index list is integrated at the same lambda.
            /// </summary>
            internal IOfPairIndex(Ellipsoid.Inclusion @this, double lam)
            {
                this.@this = @this;
                this.lam = lam;
            }
        }

        internal partial class IOfTripleIndex
        {
            internal IOfTripleIndex(Ellipsoid.Inclusion @this, double lam)
            {
                this.@this = @this;
                this.lam = lam;
            }
        }
    }
}
