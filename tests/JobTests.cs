/*
 * Runs each job through Program.Main and checks its printed values and written files. Run switches
 * the current directory to a fresh temporary folder and sends both console streams into one
 * buffer, then restores all three. Because these settings are process-wide, parallel tests are
 * switched off for the assembly. Rows and Number read the comma-separated files using
 * invariant-culture numbers. ComparedD checks each analytical D against its numerical counterpart.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FunMuMech;
using Xunit;
using static FunMuMech.Tests.Helpers;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FunMuMech.Tests
{
    // Each job as the program starts it, in a folder of its own.
    public class JobTests
    {
        internal static (int Code, string Output, string Folder) Run(params string[] args)
        {
            // Each call gets its own folder, so files from one job never satisfy another job's
            // checks. The folder is not deleted and is returned so the test can read it.
            string folder = Directory.CreateTempSubdirectory("funmumech").FullName;
            string before = Directory.GetCurrentDirectory();
            TextWriter stdout = Console.Out, stderr = Console.Error;
            var output = new StringWriter();
            try
            {
                // Jobs write their files relative to the current directory, so the directory must
                // change before Main runs.
                Directory.SetCurrentDirectory(folder);
                Console.SetOut(output);
                // Errors go to the same buffer, so the usage text is captured too.
                Console.SetError(output);
                int code = Program.Main(args);
                // The buffer is read before the finally block restores the console.
                return (code, output.ToString(), folder);
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
                Directory.SetCurrentDirectory(before);
            }
        }

        internal static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// Empty lines are skipped, and each line is split on comma and space. A row "0.5, 0, 1.2"
        /// becomes [0.5, 0, 1.2].
        /// </summary>
        internal static double[][] Rows(string folder, string file) =>
            File.ReadAllLines(Path.Combine(folder, file)).Where(l => l.Length > 0)
                .Select(l => l.Split(", ").Select(Number).ToArray()).ToArray();

        // "D [0; 1; 0; 1] = analytical (numerical)" lines of testD_ellipsoid and testD_sphere
        private static (string Idx, double Analytical, double Numerical)[] ComparedD(string output)
        {
            var rows = Regex.Matches(output, @"D \[([0-9; ]+)\] = (\S+) \((\S+)\)")
                .Select(m => (m.Groups[1].Value, Number(m.Groups[2].Value), Number(m.Groups[3].Value))).ToArray();
            // The job must print exactly 144 comparison lines; any other count fails before a
            // value is checked.
            Assert.Equal(36 + 108, rows.Length);
            foreach (var (idx, analytical, numerical) in rows)
            {
                // When both values are below 1e-6 the check is absolute; otherwise it is relative
                // to the larger magnitude. For example, analytical 0.5 and numerical 0.5004 differ
                // by 4e-4, which is under 5e-4, so they pass.
                bool ok = Math.Abs(analytical) < 1e-6 && Math.Abs(numerical) < 1e-6
                    ? Math.Abs(analytical - numerical) < 1e-6
                    : Math.Abs(analytical - numerical) < 1e-3 * Math.Max(Math.Abs(analytical), Math.Abs(numerical));
                Assert.True(ok, $"D [{idx}] = {analytical} ({numerical})");
            }
            return rows;
        }

        [Fact]
        public void UnknownOrMissingJobPrintsTheJobsAndFails()
        {
            // Both an unknown name and no arguments must fail and list every job.
            foreach (var args in new[] { new[] { "nosuchjob" }, new string[0] })
            {
                var (code, output, _) = Run(args);
                Assert.NotEqual(0, code);
                foreach (var job in new[] { "mainTest", "testD_ellipsoid", "testD_sphere", "create2Ddata", "create1Ddata", "testInhomogeneity", "testBalancing" })
                    Assert.Contains(job, output);
            }
        }

        [Fact]
        public void MainTestPrintsIntegralDerivativesAndWritesTheSpherePlot()
        {
            var (code, output, folder) = Run("mainTest");
            Assert.Equal(0, code);
            var values = Regex.Matches(output, @"^I\[[0-9; ]*\],\[[0-9; ]*\] = (\S+)$", RegexOptions.Multiline)
                .Select(m => Number(m.Groups[1].Value)).ToArray();
            Assert.Equal(169, values.Length);
            Assert.All(values, v => Assert.True(double.IsFinite(v)));
            var lines = File.ReadAllLines(Path.Combine(folder, "Data2D.txt"));
            // Data2D.txt holds 51 blocks of 52 lines, and each block ends in a blank line. For row
            // 1 that blank line is at index 51.
            Assert.Equal(51 * 52, lines.Length);
            Assert.All(Enumerable.Range(1, 51), row => Assert.Equal("", lines[row * 52 - 1]));
            Assert.All(Rows(folder, "Data2D.txt"), r => Assert.True(r.Length == 3 && double.IsFinite(r[2])));
        }

        [Fact]
        public void TestDEllipsoidAnalyticalAgreesWithNumerical()
        {
            var (code, output, _) = Run("testD_ellipsoid");
            Assert.Equal(0, code);
            ComparedD(output);
        }

        [Fact]
        public void TestDSphereAgreesWithNumericalAndReference()
        {
            var (code, output, _) = Run("testD_sphere");
            Assert.Equal(0, code);
            var d = ComparedD(output).ToDictionary(r => r.Idx, r => r.Analytical);
            Assert.Equal(-0.473315555556, d["0; 0; 0; 0"], 8);
            Assert.Equal(0.179768888889, d["1; 1; 0; 0"], 8);
            Assert.Equal(0.192284444444, d["1; 1; 1; 1"], 8);
            Assert.Equal(-0.0193422222222, d["0; 1; 0; 1"], 8);
            Assert.Equal(-0.224694857143, d["0; 0; 0; 0; 0"], 8);
            Assert.Equal(0.0795794285714, d["1; 1; 0; 0; 0"], 8);
            Assert.Equal(0.128731428571, d["1; 1; 1; 1; 0"], 8);
        }

        [Fact]
        public void Create2DdataWritesFiniteFieldLinearInside()
        {
            var (code, _, folder) = Run("create2Ddata");
            Assert.Equal(0, code);
            var rows = Rows(folder, "Data2D.txt");
            // With the blank lines removed, 51 x 51 points remain.
            Assert.Equal(51 * 51, rows.Length);
            Assert.All(rows, r => Assert.True(double.IsFinite(r[2])));
            // inside, D_00000 = D_000000 x_0, with the slope of the numerical D at (0.5, 0, 0)
            double slope = new Sphere.Inclusion(1.0, 0.5).getD.Invoke(List(0, 0, 0, 0, 0)).Invoke(List(0.5, 0.0, 0.0)) / 0.5;
            // Rows inside the unit circle, taken over the first two columns, must equal slope
            // times x_0 within 1e-5.
            Assert.All(rows.Where(r => r[0] * r[0] + r[1] * r[1] < 1.0), r => Close(slope * r[0], r[2], 1e-5));
            // Guards against an all-zero field passing the linear check.
            Assert.Contains(rows, r => r[2] != 0.0);
        }

        [Fact]
        public void Create1DdataIsConstantInsideInhomogeneity()
        {
            var (code, _, folder) = Run("create1Ddata");
            Assert.Equal(0, code);
            var rows = Rows(folder, "Data1D.txt");
            Assert.Equal(501, rows.Length);
            Assert.All(rows, r => Assert.True(double.IsFinite(r[1])));
            // Every point within 1.2 of x = 100 must carry the same value, -0.649708 to six
            // places.
            Assert.All(rows.Where(r => Math.Abs(r[0] - 100.0) < 1.2), r => Assert.Equal(-0.649708, r[1], 6));
        }

        [Fact]
        public void TestInhomogeneityPrintsEigenstrainAndPerturbation()
        {
            var (code, output, _) = Run("testInhomogeneity");
            Assert.Equal(0, code);
            // Lines holding only a number are collected. Twelve are expected, and each is matched
            // to five places.
            var values = Regex.Matches(output, @"^\s*(-?[0-9.eE+-]+)\s*$", RegexOptions.Multiline).Select(m => Number(m.Groups[1].Value)).ToArray();
            double[] expected = { -1.27654944015, 0.267686484782, 0.267686484782, 0, 0, 0,
                0.412258531657, -0.128116200119, -0.148445994365, 0.0135531961643, 0.0774871736036, 0.154974347207 };
            Assert.Equal(expected.Length, values.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], values[i], 5);
        }

        [Fact]
        public void TestBalancingPrintsApproximationAndWritesStages()
        {
            var (code, output, folder) = Run("testBalancing");
            Assert.Equal(0, code);
            foreach (var file in new[] { "DataFstStage_0", "DataFstStage_1", "DataSndStage_0", "DataSndStage_1" })
            {
                var rows = Rows(folder, file);
                // Each stage file must have 201 rows with finite values.
                Assert.Equal(201, rows.Length);
                Assert.All(rows, r => Assert.True(double.IsFinite(r[1])));
            }
            // Inhomogeneity 0 sits at 100 and inhomogeneity 1 at 103, matching the Balancer
            // centres 100 + 3i. Each must be constant inside, with the same value.
            Assert.All(Rows(folder, "DataFstStage_0").Where(r => Math.Abs(r[0] - 100.0) < 1.2), r => Assert.Equal(-0.649708, r[1], 6));
            Assert.All(Rows(folder, "DataFstStage_1").Where(r => Math.Abs(r[0] - 103.0) < 1.2), r => Assert.Equal(-0.649708, r[1], 6));
            // inside, D_ijklq is linear in x, and so is the second stage
            var inside = Rows(folder, "DataSndStage_0").Where(r => Math.Abs(r[0] - 100.0) < 1.2).ToArray();
            // The slope comes from the first and last inside rows. It must be nonzero to three
            // places, and every inside row must lie within 1e-6 of that line.
            double slope = (inside[^1][1] - inside[0][1]) / (inside[^1][0] - inside[0][0]);
            Assert.NotEqual(0.0, slope, 3);
            Assert.All(inside, r => Close(inside[0][1] + slope * (r[0] - inside[0][0]), r[1], 1e-6));

            // a and bi: the first-stage field of inhomogeneity 1 at the centre of inhomogeneity 0 and its gradient
            double a = Number(Regex.Match(output, @"a = (\S+)").Groups[1].Value);
            double[] bi = Regex.Match(output, @"bi = \[(.*)\]").Groups[1].Value.Split("; ").Select(Number).ToArray();
            // A new Balancer recomputes the first-stage field of inhomogeneity 1, read as
            // component 00 along the x axis.
            var field = new Balancing.Balancer().EpsPert1stStage.Invoke(1);
            Func<double, double> at = x => field.Invoke(Vector(x, 0.0, 0.0)).Invoke(0).Invoke(0);
            Assert.Equal(at(100.0), a, 8);
            // bi is a forward difference with step 0.001
            Close((at(100.0 + 1e-5) - at(100.0 - 1e-5)) / 2e-5, bi[0], 1e-3);
            Assert.Equal(0.0, bi[1], 3);
        }
    }
}
