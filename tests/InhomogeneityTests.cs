/*
 * Checks a first-type ellipsoidal inhomogeneity. Its eigenstrain must satisfy the
 * equivalent-inclusion stress balance. Strains queried at a global point must equal the local
 * strains at that point minus the centre.
 */
using System;
using Xunit;
using static FunMuMech.Tests.Helpers;

namespace FunMuMech.Tests
{
    public class InhomogeneityTests
    {
        /// <summary>
        /// The remote strain is eps_00 = 0.3, eps_01 = eps_10 = 0.5 and eps_22 = -0.2, with zero
        /// elsewhere.
        /// </summary>
        private static readonly Func<int, int, double> Loading = (i, j) => i == 0 && j == 0 ? 0.3 : i + j == 1 ? 0.5 : i == 2 && j == 2 ? -0.2 : 0.0;

        /// <summary>
        /// Axes (1.2, 1.0, 0.8); matrix E = 1 and nu = 0.4; inhomogeneity E = 5.5 and nu = 0.3.
        /// </summary>
        private static Inhomogeneity.FirstTypeInhomogeneity Ellipsoidal(params double[] centre) =>
            new Inhomogeneity.FirstTypeInhomogeneity(List(1.2, 1.0, 0.8), List(centre),
                new Inhomogeneity.ElasticConst(1.0, 0.4), new Inhomogeneity.ElasticConst(5.5, 0.3), Tensor2(Loading));

        [Fact]
        public void EigenstrainSatisfiesTheEquivalentInclusionCondition()
        {
            // C_h : (eps_0 + S : eps*) = C_m : (eps_0 + S : eps* - eps*), shear included
            var ih = Ellipsoidal(0.0, 0.0, 0.0);
            var s = ih.Incl.Dijkl;
            var strain = Tensor2((i, j) => Loading(i, j) + Inhomogeneity.contract(s, ih.EpsTau, i, j));
            var cm = Inhomogeneity.getStiffnessTensor(1.0, 0.4);
            var ch = Inhomogeneity.getStiffnessTensor(5.5, 0.3);
            // The matrix side uses the elastic part, which is the total strain minus the
            // eigenstrain.
            var elastic = Tensor2((i, j) => At(strain, i, j) - At(ih.EpsTau, i, j));
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    Close(Inhomogeneity.contract(cm, elastic, i, j), Inhomogeneity.contract(ch, strain, i, j), 1e-10);
            Assert.NotEqual(0.0, At(ih.EpsTau, 0, 1));
        }

        [Fact]
        public void GlobalStrainsAreLocalStrainsShiftedByTheCentre()
        {
            var ih = Ellipsoidal(2.0, -1.0, 0.5);
            var global = Vector(4.0, 0.2, 0.9);
            // The local point is the global point minus the centre: (4, 0.2, 0.9) - (2, -1, 0.5) =
            // (2, 1.2, 0.4).
            var local = Vector(2.0, 1.2, 0.4);
            var star = ih.EpsStar_g(global);
            var fin = ih.EpsFin_g(global);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    Close(At(ih.EpsStar_l.Invoke(local), i, j), At(star, i, j), 1e-12);
                    Close(At(ih.EpsFin_l.Invoke(local), i, j), At(fin, i, j), 1e-12);
                    // The final strain is the remote strain plus EpsStar, component by component.
                    Close(Loading(i, j) + At(star, i, j), At(fin, i, j), 1e-12);
                }
            Assert.NotEqual(0.0, At(star, 0, 0));
        }
    }
}
