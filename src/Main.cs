/*
 * Runs a set of numerical experiments on inclusion models. Each public method builds its model
 * objects from fixed numbers, evaluates them, and either prints the results with F# printf-style
 * %A formatting or passes a function to Postprocessing.gnuplot2D or gnuplot1D over fixed ranges.
 * The private helpers turn C# arrays and lambdas into F# lists and curried F# functions, because
 * the model methods called here take those types. The methods share no state and can be called in
 * any order.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace FunMuMech
{
    public static class Main
    {
        /// <summary>
        /// Plots one getD component of the sphere over a plane, then prints derivatives of the
        /// ellipsoid's getI values at one fixed point.
        /// </summary>
        public static void mainTest()
        {
            double nu = 0.25;
            FSharpList<double> axes = Values(1.2, 1.0, 0.8);
            var ellipsoid = new Ellipsoid.Inclusion(axes, nu);
            var sphere = new Sphere.Inclusion(1.0, nu);

            FSharpList<int> indexRange = IndexRange();
            // The combination list starts with the empty list, then 3 single indices, 9 pairs and
            // 27 triples: 40 lists in all.
            var singles = ListModule.Map(Fun<int, FSharpList<int>>(i => Indices(i)), indexRange);
            var pairs = ListModule.Collect(
                Fun<int, FSharpList<FSharpList<int>>>(i => ListModule.Map(Fun<int, FSharpList<int>>(j => Indices(i, j)), indexRange)),
                indexRange);
            var triples = ListModule.OfSeq(from i in IndexRange() from j in IndexRange() from k in IndexRange() select Indices(i, j, k));
            var indexCombinations = ListModule.Append(
                ListModule.OfArray(new[] { FSharpList<int>.Empty }),
                ListModule.Append(singles, ListModule.Append(pairs, triples)));

            Action<FSharpList<double>> printIntegralDerivatives = x =>
            {
                // Keeping only lists shorter than 3 leaves the empty list, the singles and the
                // pairs, which is 13 entries. The nested loops below therefore print 13 × 13 = 169
                // lines.
                var comb = ListModule.Filter(Fun<FSharpList<int>, bool>(c => ListModule.Length(c) < 3), indexCombinations);
                // integral(idx) is a function of the point y. It passes idx and getLambda(y) to
                // getI, so differentiating it by position goes through getLambda.
                Func<FSharpList<int>, FSharpFunc<FSharpList<double>, double>> integral = idx =>
                    Fun<FSharpList<double>, double>(y =>
                        FSharpFunc<FSharpList<int>, double>.InvokeFast(ellipsoid.getI, idx, ellipsoid.getLambda.Invoke(y)));
                // Every idx is paired with every didx, and the empty list can appear in either
                // place.
                foreach (var didx in comb)
                {
                    foreach (var idx in comb)
                    {
                        PrintLine("I%A,%A = %A", idx, didx, Differentiation.diffn(didx, integral(idx), x));
                    }
                }
            };

            FSharpList<double> position = Values(1.1, 0.3, 0.2);

            // A grid point has two coordinates. Appending 0.0 makes it a three-coordinate point on
            // the plane where the third coordinate is zero. getD is then evaluated with the
            // five-index list (0,0,0,0,0).
            var plotFunction = Fun<FSharpList<double>, double>(x =>
                FSharpFunc<FSharpList<int>, FSharpList<double>>.InvokeFast(
                    sphere.getD, Indices(0, 0, 0, 0, 0), ListModule.Append(x, Values(0.0))));
            double plotRange = 1.5;
            int points = 50;
            // The grid runs from -1.5 to 1.5 with 50 points along each of the two axes.
            Postprocessing.gnuplot2D(-plotRange, plotRange, points, -plotRange, plotRange, points, plotFunction);

            printIntegralDerivatives(position);
        }

        /// <summary>
        /// The same axes and point reach both models. The ellipsoid takes them as lists, and
        /// Analytical.Inclusion takes them as index functions. CompareD prints the two results side
        /// by side.
        /// </summary>
        public static void testD_ellipsoid()
        {
            PrintLine("Function testD_ellipsoid started.");
            PrintLine("Comparison of Dijkl and Dijklq components computed with analytical and numerical (in brackets) derivatives.");
            double nu = 0.3;
            FSharpList<double> axes = Values(1.0, 0.8, 0.5);
            // a and xi index into the three-element lists, so any index outside 0..2 throws.
            var a = Fun<int, double>(i => axes[i]);
            FSharpList<double> position = Values(1.1, 0.4, 0.2);
            var xi = Fun<int, double>(i => position[i]);
            var ellipsoid = new Ellipsoid.Inclusion(axes, nu);
            var inclusion = new Analytical.Inclusion(nu, a, xi);
            CompareD(inclusion, ellipsoid.getD, position);
            PrintLine("Function testD_ellipsoid completed.");
        }

        /// <summary>
        /// Three equal axes let Analytical.Inclusion describe the same body as the Sphere model,
        /// which takes only the first axis value. The point lies on the first coordinate axis.
        /// </summary>
        public static void testD_sphere()
        {
            PrintLine("Function testD_sphere started.");
            PrintLine("Comparison of Dijkl and Dijklq components computed with analytical and numerical (in brackets) derivatives.");
            double nu = 0.4;
            FSharpList<double> axes = Values(1.2, 1.2, 1.2);
            var a = Fun<int, double>(i => axes[i]);
            FSharpList<double> position = Values(1.5, 0.0, 0.0);
            var xi = Fun<int, double>(i => position[i]);
            var sphere = new Sphere.Inclusion(axes[0], nu);
            var inclusion = new Analytical.Inclusion(nu, a, xi);
            CompareD(inclusion, sphere.getD, position);
            PrintLine("Function testD_sphere completed.");
        }

        public static void create2Ddata()
        {
            PrintLine("Function create2Ddata() started.");
            double nu = 0.5;
            FSharpList<double> axes = Values(1.0, 1.0, 1.0);
            var a = Fun<int, double>(i => axes[i]);
            // The plotted value comes from inclusion.D at the five-index list (0,0,0,0,0),
            // evaluated on the plane where the third coordinate is zero.
            var plotFunction = Fun<FSharpList<double>, double>(x =>
            {
                var xi = Fun<int, double>(k =>
                {
                    switch (k)
                    {
                        case 0: return x[0];
                        case 1: return x[1];
                        case 2: return 0.0;
                        default: throw new Exception("Wrong index.");
                    }
                });
                // xi is fixed when an Analytical.Inclusion is built, so a new instance is created
                // for every grid point.
                var inclusion = new Analytical.Inclusion(nu, a, xi);
                return inclusion.D.Invoke(Indices(0, 0, 0, 0, 0));
            });
            double plotRange = 1.5;
            int points = 50;
            Postprocessing.gnuplot2D(-plotRange, plotRange, points, -plotRange, plotRange, points, plotFunction);
            PrintLine("Function create2Ddata() completed.");
        }

        public static void create1Ddata()
        {
            PrintLine("Function create1Ddata() started.");
            var bal = new Balancing.Balancer();
            // Uses the first-stage function with first argument 0, over 500 points from 95 to 108.
            var plotFunction = Fun<double, double>(x => FirstComponent(bal.EpsPert1stStage, 0, x));
            Postprocessing.gnuplot1D(95.0, 108.0, 500, plotFunction, "Data1D.txt");
            PrintLine("Function create1Ddata() completed.");
        }

        public static void testInhomogeneity()
        {
            FSharpList<double> axes = Values(1.2, 1.2, 1.2);
            FSharpList<double> center = Values(0.0, 0.0, 0.0);
            var matrix = new Inhomogeneity.ElasticConst(1.0, 0.4);
            var inhomogeneity = new Inhomogeneity.ElasticConst(5.5, 0.3);
            FSharpList<double> position = Values(1.5, 0.4, 0.2);
            var a = Fun<int, double>(i => axes[i]);
            var xi = Fun<int, double>(i => position[i]);
            // The loading has 1 in the (0,0) component and 0 in every other component.
            var loading = Fun<int, FSharpFunc<int, double>>(i => Fun<int, double>(j => i == 0 && j == 0 ? 1.0 : 0.0));
            var problem = new Inhomogeneity.FirstTypeInhomogeneity(axes, center, matrix, inhomogeneity, loading);

            PrintLine("Eps_tau =");
            PrintLine("%A", Inhomogeneity.tens2toVec(problem.EpsTau).ToString());

            var inclusion = new Analytical.Inclusion(matrix.nu, a, xi);
            var dijkl = inclusion.Dijkl;
            var epsTau = problem.EpsTau;
            // epsPert is evaluated lazily: each (i, j) entry calls contract on dijkl and EpsTau
            // when it is read.
            var epsPert = Fun<int, FSharpFunc<int, double>>(i => Fun<int, double>(j => Inhomogeneity.contract(dijkl, epsTau, i, j)));

            PrintLine("Eps_pert(x) =");
            PrintLine("%A", Inhomogeneity.tens2toVec(epsPert).ToString());
        }

        public static void testBalancing()
        {
            var bal = new Balancing.Balancer();
            // Approx(0) returns a tuple. Item1 is read at (0,0), and Item2 is read at (i,0,0) for
            // i = 0..2.
            var approx = bal.Approx.Invoke(0);
            var bi = approx.Item2;
            var coefficient = approx.Item1;

            PrintLine("a = %A", FSharpFunc<int, int>.InvokeFast(coefficient, 0, 0));
            PrintLine("bi = %A", ListModule.Map(Fun<int, double>(i => FSharpFunc<int, int>.InvokeFast(bi, i, 0, 0)), IndexRange()));

            // Each call writes a separate file whose name ends in the first argument. Four plots
            // are produced in total, for 0 and 1 of each stage.
            Action<int> plotFirstStage = iIh =>
            {
                var plotFunction = Fun<double, double>(x => FirstComponent(bal.EpsPert1stStage, iIh, x));
                Postprocessing.gnuplot1D(95.0, 108.0, 200, plotFunction, "DataFstStage_" + iIh);
            };
            Action<int> plotSecondStage = iIh =>
            {
                var plotFunction = Fun<double, double>(x => FirstComponent(bal.EpsPert2ndStage, iIh, x));
                Postprocessing.gnuplot1D(95.0, 108.0, 200, plotFunction, "DataSndStage_" + iIh);
            };

            plotFirstStage(0);
            plotFirstStage(1);
            plotSecondStage(0);
            plotSecondStage(1);
        }

        /// <summary>
        /// Prints 144 lines. Each line shows inclusion.D for an index list next to getD at the same
        /// index list and position.
        /// </summary>
        private static void CompareD(
            Analytical.Inclusion inclusion,
            FSharpFunc<FSharpList<int>, FSharpFunc<FSharpList<double>, double>> getD,
            FSharpList<double> position)
        {
            var vectorNotation = VectorNotation();
            // Concatenating every pair of the six index pairs gives 36 four-index lists. For
            // example, (0,1) followed by (2,2) gives (0,1,2,2).
            var fourIndices = ListModule.Collect(
                Fun<FSharpList<int>, FSharpList<FSharpList<int>>>(i => ListModule.Map(Fun<FSharpList<int>, FSharpList<int>>(j => ListModule.Append(i, j)), vectorNotation)),
                vectorNotation);
            // Adding each of the three indices 0, 1 and 2 to every four-index list gives 108
            // five-index lists.
            var fiveIndices = ListModule.Collect(
                Fun<FSharpList<int>, FSharpList<FSharpList<int>>>(i => ListModule.Map(Fun<int, FSharpList<int>>(j => ListModule.Append(i, Indices(j))), IndexRange())),
                fourIndices);

            foreach (var idx in ListModule.Append(fourIndices, fiveIndices))
            {
                PrintLine("D %A = %A (%A)", idx, inclusion.D.Invoke(idx),
                    FSharpFunc<FSharpList<int>, FSharpList<double>>.InvokeFast(getD, idx, position));
            }
        }

        /// <summary>
        /// Builds a loading whose first component is x and whose other components are 0, applies
        /// epsPert to iIh and that loading, and returns the (0,0) component.
        /// </summary>
        private static double FirstComponent(
            FSharpFunc<int, FSharpFunc<FSharpFunc<int, double>, FSharpFunc<int, FSharpFunc<int, double>>>> epsPert,
            int iIh,
            double x)
        {
            var loading = Fun<int, double>(i => i == 0 ? x : 0.0);
            var eps = FSharpFunc<int, FSharpFunc<int, double>>.InvokeFast(epsPert, iIh, loading);
            return FSharpFunc<int, int>.InvokeFast(eps, 0, 0);
        }

        /// <summary>
        /// The order of these six pairs sets the order of the lines that CompareD prints.
        /// </summary>
        private static FSharpList<FSharpList<int>> VectorNotation()
        {
            return ListModule.OfArray(new[]
            {
                Indices(0, 0),
                Indices(1, 1),
                Indices(2, 2),
                Indices(0, 1),
                Indices(1, 2),
                Indices(2, 0)
            });
        }

        private static FSharpList<int> IndexRange()
        {
            // Gives the list 0, 1, 2, the three coordinate indices used throughout.
            return ListModule.OfSeq(Enumerable.Range(0, 3));
        }

        private static FSharpList<int> Indices(params int[] values)
        {
            return ListModule.OfArray(values);
        }

        private static FSharpList<double> Values(params double[] values)
        {
            return ListModule.OfArray(values);
        }

        /// <summary>
        /// Wraps a C# lambda as an F# function value so it can be passed where the F# code expects
        /// curried functions.
        /// </summary>
        private static FSharpFunc<T, TResult> Fun<T, TResult>(Converter<T, TResult> function)
        {
            return FSharpFunc<T, TResult>.FromConverter(function);
        }

        /// <summary>
        /// The format string is parsed only when this runs, not at compile time. The number of %A
        /// specifiers must therefore match the arguments of the overload used.
        /// </summary>
        private static void PrintLine(string text)
        {
            ExtraTopLevelOperators.PrintFormatLine<Unit>(
                new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>(text));
        }

        private static void PrintLine<T>(string format, T value)
        {
            ExtraTopLevelOperators.PrintFormatLine<FSharpFunc<T, Unit>>(
                new PrintfFormat<FSharpFunc<T, Unit>, TextWriter, Unit, Unit, T>(format)).Invoke(value);
        }

        private static void PrintLine<T1, T2, T3>(string format, T1 arg1, T2 arg2, T3 arg3)
        {
            var print = ExtraTopLevelOperators.PrintFormatLine<FSharpFunc<T1, FSharpFunc<T2, FSharpFunc<T3, Unit>>>>(
                new PrintfFormat<FSharpFunc<T1, FSharpFunc<T2, FSharpFunc<T3, Unit>>>, TextWriter, Unit, Unit, Tuple<T1, T2, T3>>(format));
            // Applies the curried printer to all three arguments in one call.
            FSharpFunc<T1, T2>.InvokeFast(print, arg1, arg2, arg3);
        }
    }
}
