/*
 * Maps each job name to a method of FunMuMech.Main and runs the one named by the first argument,
 * returning the process exit code.
 */
using System;
using System.Collections.Generic;

namespace FunMuMech
{
    // Entry point: runs the job of FunMuMech.Main named by the first argument.
    public static class Program
    {
        public static int Main(string[] args)
        {
            var jobs = new Dictionary<string, Action>
            {
                ["mainTest"] = FunMuMech.Main.mainTest,
                ["testD_ellipsoid"] = FunMuMech.Main.testD_ellipsoid,
                ["testD_sphere"] = FunMuMech.Main.testD_sphere,
                ["create2Ddata"] = FunMuMech.Main.create2Ddata,
                ["create1Ddata"] = FunMuMech.Main.create1Ddata,
                ["testInhomogeneity"] = FunMuMech.Main.testInhomogeneity,
                ["testBalancing"] = FunMuMech.Main.testBalancing,
            };
            // Lookup is case-sensitive and extra arguments are ignored. An empty or unknown name
            // prints every job and returns 1.
            if (args.Length == 0 || !jobs.TryGetValue(args[0], out Action job))
            {
                Console.Error.WriteLine("Usage: FunMuMech JOB, where JOB is one of: " + string.Join(", ", jobs.Keys));
                return 1;
            }
            // An exception from the job propagates, so 0 is returned only after the job finishes.
            job();
            return 0;
        }
    }
}
