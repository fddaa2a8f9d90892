/*
 * Turns the part of an eigenstrain that is linear in x into a perturbation strain by summing
 * epsPertLinTerm over k, l and q. Balancer fixes a default row of identical spherical
 * inhomogeneities for EpsilonPartly.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Vector = Microsoft.FSharp.Core.FSharpFunc<int, double>;
using Tensor2 = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, double>>;
using Tensor3 = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, double>>>;
using Tensor5 = Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<int, double>>>>>;

namespace FunMuMech
{
    public static partial class Balancing
    {
        // Perturbation strain of the part of the eigenstrain that is linear in x
        internal static Tensor2 epsPertLin(Tensor5 Dijklq, Tuple<Tensor2, Tensor3> approx)
        {
            // The tensor is lazy: every (i, j) lookup reruns all 27 terms, and nothing is cached.
            return Fun2((i, j) =>
            {
                double sum = 0.0;
                for (int k = 0; k < 3; k++)
                    for (int l = 0; l < 3; l++)
                        for (int q = 0; q < 3; q++)
                            sum += epsPertLinTerm(Dijklq, approx, i, j, k, l).Invoke(q);
                return sum;
            });
        }

        // The default problem: spheres of radius 1.2 centred at (100 + 3i, 0, 0),
        // matrix E = 1, nu = 0.4, inhomogeneities E = 5.5, nu = 0.3, remote strain eps_0
        [Serializable]
        public class Balancer : EpsilonPartly
        {
            /// <summary>
            /// Inhomogeneity i sits at x_0 = 100 + 3i, so neighbours are 3 apart with radius 1.2,
            /// which leaves a 0.6 gap. The same material pair and remote strain serve every i.
            /// </summary>
            public Balancer()
                : base(Fun<int, Inhomogeneity.FirstTypeInhomogeneity>(i => new Inhomogeneity.FirstTypeInhomogeneity(
                    ListModule.OfArray(new[] { 1.2, 1.2, 1.2 }),
                    ListModule.OfArray(new[] { 100.0 + 3.0 * i, 0.0, 0.0 }),
                    new Inhomogeneity.ElasticConst(1.0, 0.4),
                    new Inhomogeneity.ElasticConst(5.5, 0.3),
                    Fun2(eps_0))))
            {
            }
        }
    }
}
