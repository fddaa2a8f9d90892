/*
 * Small numeric helpers: a delta that gives 1.0 when two values are equal under F# generic
 * equality and 0.0 otherwise, a factorial run by an iterative F# closure, and a binomial
 * coefficient built as a running product.
 */
using System;
using System.Linq;

using Microsoft.FSharp.Core;

namespace FunMuMech
{
	public static class Common
	{
		public static double delta<T>(T i, T j)
		{
			if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<T>(i, j)) return 1.0;
			return 0.0;
		}

		public static int factorial(int n)
		{
			if (n < 0) throw new ArgumentException("Argument of factorial must be non-negative.", "n");
			// The accumulator starts at 1, so n of 0 or 1 returns 1.
			return FSharpFunc<int, int>.InvokeFast(new FactorialLoop(), 1, n);
		}

		public static int binomialCoefficient(int n, int k)
		{
			if (n < k) throw new ArgumentException("Parameter n must be greater then k.", "n, k");
			// C(n - k + i, i) = C(n - k + i - 1, i - 1) (n - k + i) / i stays exact; n! overflows int from 13! on.
			return Enumerable.Range(1, k).Aggregate(1, (c, i) => c * (n - k + i) / i);
		}

		[Serializable]
		internal class FactorialLoop : OptimizedClosures.FSharpFunc<int, int, int>
		{
			internal FactorialLoop()
			{
			}

			public override int Invoke(int acc, int n)
			{
				while (true)
				{
					if (n <= 1) break;
					// Overflow throws OverflowException rather than wrapping.
					acc = checked(acc * n);
					n--;
				}
				return acc;
			}
		}
	}
}
