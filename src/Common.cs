using System;
using System.Linq;

using Microsoft.FSharp.Core;

namespace FunMuMech
{
	public static class Common
	{
		public static double delta<a>(a i, a j)
		{
			if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<a>(i, j)) return 1.0;
			return 0.0;
		}

		public static int factorial(int n)
		{
			if (n < 0) throw new ArgumentException("Argument of factorial must be non-negative.", "n");
			FSharpFunc<int, FSharpFunc<int, int>> fSharpFunc = new FactorialLoop();
			return FSharpFunc<int, int>.InvokeFast<int>(fSharpFunc, 1, n);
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
					var num = checked(acc * n);
					n--;
					acc = num;
				}
				return acc;
			}
		}
	}
}
