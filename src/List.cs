/*
 * Multiplies all elements of an F# list by folding from 1, so an empty list yields 1.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Collections.ListModule;

namespace FunMuMech
{
    public static class List
    {
        public static double product(FSharpList<double> list) => Fold<double, double>(FuncConvert.FromFunc((double x, double y) => x * y), 1, list);
    }
}
