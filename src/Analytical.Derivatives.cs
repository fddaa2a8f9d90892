using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace FunMuMech
{
  public static partial class Analytical
  {
    public partial class Inclusion
    {
      public Inclusion(double nu, FSharpFunc<int, double> a, FSharpFunc<int, double> x)
      {
        this.x_in = x;
        this.nu = nu;
        this.a = a;
        var aa = ListModule.Initialize(3, a);
        var xx = ListModule.Initialize(3, x);
        // Axes are compared exactly, so (1.2, 1.2, 1.2) takes the sphere path while (1.2, 1.2,
        // 1.2000001) takes the ellipsoid path.
        if (aa[0] == aa[1] && aa[1] == aa[2])
          shape = Analytical.Shape.NewSphere(new FunMuMech.Sphere.Inclusion(aa[0], nu));
        else
          shape = Analytical.Shape.NewEllipsoid(new FunMuMech.Ellipsoid.Inclusion(aa, nu));
        // The boundary counts as inside. For axes (1, 0.8, 0.5) and x = (0.5, 0.4, 0) the sum is
        // 0.25 + 0.25 = 0.5, which is inside.
        isInterior = Enumerable.Range(0, 3).Sum(i => xx[i] * xx[i] / aa[i] / aa[i]) <= 1.0;
        isCenterPoint = xx.All(xi => xi == 0.0);
        // Lambda is fixed at 0 inside, so later uses of lambda need no branch of their own.
        lambda = isInterior ? 0.0 : getLambda_ext(a, x);
        S = Enumerable.Range(0, 3).Sum(j => this.x(j) * this.x(j) / b(j) / b(j));
        // For a unit sphere, mult = -2 pi.
        mult = -2.0 * Math.PI * List.product(aa);
      }

      internal double getLambdaS(double a, FSharpList<double> x) => x.Sum(xi => xi * xi) - a * a;

      // How often 0, 1 and 2 stand in idx.
      internal FSharpList<int> idxFreq(FSharpList<int> idx) =>
        ListModule.Initialize(3, FuncConvert.FromFunc((int i) => idx.Count(j => j == i)));

      internal double dS(int l) =>
        2.0 * x(l) / b(l) / b(l) - 2.0 * Enumerable.Range(0, 3).Sum(j => x(j) * x(j) / Math.Pow(b(j), 3)) * dLambda(l);

      internal double d2I(FSharpList<int> idx, int k, int l)
      {
        // For idx [0, 0, 2] the counts are n = [2, 0, 1].
        var n = idxFreq(idx);
        double product = 1.0;
        double sum = 0.0;
        for (int i = 0; i <= 2; i++)
        {
          // Each factor has exponent -(n_i + 1/2), and sum collects the same weights divided by
          // b_i. With n = [2, 0, 1] the weights are 2.5, 0.5 and 1.5.
          product *= System.Math.Pow(b(i), -n[i] - 0.5);
          sum += (n[i] + 0.5) / b(i);
        }
        return mult * product * (d2Lambda(k, l) - dLambda(k) * dLambda(l) * sum);
      }

      internal double V(FSharpList<int> idx) =>
        0.5 * (I(idx) - Enumerable.Range(0, 3).Sum(r => x(r) * x(r) * I(FSharpList<int>.Cons(r, idx))));

      internal double phi(int n) => a.Invoke(n) * a.Invoke(n) * x(n) * V(ListModule.OfArray(new[] { n }));

      internal double d1phi(int n, int q) =>
        a.Invoke(n) * a.Invoke(n) *
        (Common.delta(n, q) * V(ListModule.OfArray(new[] { n })) - x(n) * x(q) * I(ListModule.OfArray(new[] { n, q })));

      internal double d1psi(int n, int i)
      {
        var an2 = a.Invoke(n) * a.Invoke(n);
        var sum1 = Enumerable.Range(0, 3).Sum(r => x(r) * x(r) * V(ListModule.OfArray(new[] { r })));
        var sum2 = Enumerable.Range(0, 3).Sum(r => x(r) * x(r) * V(ListModule.OfArray(new[] { r, n })));
        return -0.25 * Common.delta(i, n) * an2 * (V(FSharpList<int>.Empty) - sum1 - an2 * (V(ListModule.OfArray(new[] { n })) - sum2))
          + an2 * x(n) * x(i) * W(n, i);
      }

      internal double d2psi(int n, int i, int j)
      {
        var an2 = a.Invoke(n) * a.Invoke(n);
        return an2 * (Common.delta(i, n) * x(j) * W(n, j) + Common.delta(n, j) * x(i) * W(n, i) + Common.delta(i, j) * x(n) * W(n, i)
          - x(n) * x(i) * x(j) * (I(ListModule.OfArray(new[] { i, j })) - an2 * I(ListModule.OfArray(new[] { i, j, n }))));
      }

      // W_p = V_p - a_n^2 V_pn
      private double W(int n, int p) =>
        V(ListModule.OfArray(new[] { p })) - a.Invoke(n) * a.Invoke(n) * V(ListModule.OfArray(new[] { p, n }));

      // Inside, D_ijklq is linear in x: zero at the centre, else its gradient there (getDijklqs_x0) times x.
      internal double getDijklq(int i, int j, int k, int l, int q)
      {
        if (isCenterPoint) return 0.0;
        if (!isInterior) return getDijklq_ex(i, j, k, l, q);
        var centre = new Inclusion(nu, a, FuncConvert.FromFunc((int _) => 0.0));
        // Every call builds a new instance with x fixed at zero, and that instance's gradient is
        // weighted by the original coordinates.
        return Enumerable.Range(0, 3).Sum(m => centre.getDijklqs_x0(i, j, k, l, q, m) * x_in.Invoke(m));
      }
    }
  }
}
