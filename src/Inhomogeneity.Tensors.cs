/*
 * Tensor helpers for the inhomogeneity code. They cover double contraction of a curried
 * fourth-order tensor with a second-order one, shifting a global point into a frame at a given
 * origin, and an elastic-constant record. With origin (2, -1, 0.5), the point (4, 0.2, 0.9) has
 * local coordinates (2, 1.2, 0.4).
 */
using System;
using Microsoft.FSharp.Core;
using Tensor1 = Microsoft.FSharp.Core.FSharpFunc<int, double>;
using Tensor2 = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, double>>;
using Tensor4 = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, double>>>>;

namespace FunMuMech
{
    public static partial class Inhomogeneity
    {
        /// Double contraction T_ijkl eps_kl
        public static double contract(Tensor4 tens, Tensor2 eps, int i, int j)
        {
            // All nine (k, l) pairs are summed. InvokeFast passes the four indices to the curried
            // tensor in one call.
            double sum = 0.0;
            for (int k = 0; k < 3; k++)
                for (int l = 0; l < 3; l++)
                    sum += FSharpFunc<int, int>.InvokeFast(tens, i, j, k, l) * FSharpFunc<int, int>.InvokeFast(eps, k, l);
            return sum;
        }

        /// Coordinate i of the global point x in the frame whose origin is at origin
        public static double globalToLocalX<T>(FSharpFunc<T, double> origin, FSharpFunc<T, double> x, T i)
            => x.Invoke(i) - origin.Invoke(i);

        public partial class ElasticConst
        {
            public ElasticConst(double E, double nu)
            {
                youngsModulus = E;
                poissonsRatio = nu;
            }

            /// Poisson's ratio
            public double nu => poissonsRatio;
        }
    }
}
