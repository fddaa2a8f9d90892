/*
 * Checks epsPertLin against the analytical D tensor using a gradient with a single nonzero entry.
 */
using System;
using Microsoft.FSharp.Core;
using Xunit;
using static FunMuMech.Tests.Helpers;

namespace FunMuMech.Tests
{
    public class BalancingTests
    {
        [Fact]
        public void LinearTermContractsDijklqWithTheGradient()
        {
            var inclusion = new Analytical.Inclusion(0.4, Vector(1.2, 1.2, 1.2), Vector(2.0, 0.5, 0.1));
            // only d eps_02 / d x_1 = 1
            var gradient = Fun<int, FSharpFunc<int, FSharpFunc<int, double>>>(q => Tensor2((k, l) => q == 1 && k == 0 && l == 2 ? 1.0 : 0.0));
            var linear = Balancing.epsPertLin(inclusion.Dijklq, Tuple.Create(Tensor2((k, l) => 0.0), gradient));
            // Because d eps_02 / d x_1 is the only nonzero entry, the sum for component (0, 1)
            // leaves one term, D_01021.
            Close(inclusion.D.Invoke(List(0, 1, 0, 2, 1)), At(linear, 0, 1), 1e-12);
            // Guards against both sides being zero.
            Assert.NotEqual(0.0, At(linear, 0, 1));
        }
    }
}
