using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace FunMuMech
{
    public static class Postprocessing
    {
        public static void gnuplot2D(double xMin, double xMax, int xNum, double yMin, double yMax, int yNum, FSharpFunc<FSharpList<double>, double> f)
        {
            // Gives num + 1 samples, both ends included; -1.5 to 1.5 with 50 gives a step of 0.06.
            // num = 0 divides 0 by 0 and yields one NaN point, and a negative num yields none.
            Func<double, double, int, List<double>> linspace = (min, max, num) =>
                Enumerable.Range(0, Math.Max(0, num + 1)).Select(i => min + (double)i / num * (max - min)).ToList();

            // x varies in the outer list and y in the inner list.
            var points = linspace(xMin, xMax, xNum)
                .Select(x => linspace(yMin, yMax, yNum)
                    .Select(y => FSharpList<double>.Cons(x, FSharpList<double>.Cons(y, FSharpList<double>.Empty)))
                    .ToList())
                .ToList();
            // points is a list of Lists
            // each List in points is a point in the domain of the function
            var evaluatedPoints = points.Select(row => row.Select(point => new List<double> { point[0], point[1], f.Invoke(point) }).ToList()).ToList();
            // evaluatedPoints is a list of lists of lists
            // each inner-most list is of the form x, y, f(x,y), where f(x,y) is what you get when you invoke f with one of the lists in the middle lists

            //-----------------------------------------------------
            // now we put our list of points in a text document:   
            var sb = new StringBuilder();
            var format = new PrintfFormat<FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, string>>>, Unit, string, string, Tuple<double, double, double>>("%A, %A, %A");
            foreach (var row in evaluatedPoints)
            {
                foreach (var item in row)
                {
                    var res = FSharpFunc<double, double>.InvokeFast<double, string>(ExtraTopLevelOperators.PrintFormatToString(format), item[0], item[1], item[2]);
                    sb.AppendLine(res);
                }
                // A blank line after each x row separates the grid blocks, the layout gnuplot's
                // splot reads as a surface.
                sb.AppendLine();
            }
            // The file name is fixed and relative to the working directory, and each call
            // overwrites it.
            System.IO.File.WriteAllText("Data2D.txt", sb.ToString());
        }
        public static void gnuplot1D(double min, double max, int num, FSharpFunc<double, double> f, String path)
        {
            var points = from i in Enumerable.Range(0, Math.Max(0, num + 1)).ToList()
                         select min + (double)i / num * (max - min);
            var evaluatedPoints = points.Select(point => new List<double> { point, f.Invoke(point) }).ToList();
            var sb = new StringBuilder();
            var format = new PrintfFormat<FSharpFunc<double, FSharpFunc<double, string>>, Unit, string, string, Tuple<double, double>>("%A, %A");
            foreach (var res in evaluatedPoints)
            {
                sb.AppendLine(FSharpFunc<double, double>.InvokeFast<string>(ExtraTopLevelOperators.PrintFormatToString(format), res[0], res[1]));
            }
            System.IO.File.WriteAllText(path, sb.ToString());
        }

    }
}
