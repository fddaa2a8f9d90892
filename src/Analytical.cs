/*
 * Represents an inclusion either as an ellipsoid or a sphere, and evaluates tensor components and
 * their spatial derivatives for one such inclusion at one point. Shape is a two-case tagged union:
 * Tag 0 is Ellipsoid and Tag 1 is Sphere, with structural equality and hashing on the wrapped
 * item. Inclusion keeps the point, Poisson ratio nu, semi-axes a, the shape, flags, and the
 * precomputed lambda, S and mult; most formulas go through b(i) = a_i² + lambda and through I,
 * which hands lambda to the shape's own getI. Public properties wrap the internal methods as
 * curried F# functions, and getD picks the rank-4 or rank-5 tensor by the number of indexes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace FunMuMech
{
  public static partial class Analytical
  {
    /// <summary>
    /// Closed union over the two inclusion kinds; the internal constructor keeps other assemblies
    /// from adding cases, so every instance is an Ellipsoid or a Sphere.
    /// </summary>
    [Serializable]
    public abstract class Shape : IEquatable<Shape>, IStructuralEquatable
    {
      internal Shape()
      {
      }

      public static Shape NewEllipsoid(FunMuMech.Ellipsoid.Inclusion item) => new Ellipsoid(item);

      public bool IsEllipsoid => this is Ellipsoid;

      public static Shape NewSphere(FunMuMech.Sphere.Inclusion item) => new Sphere(item);

      public bool IsSphere => this is Sphere;

      /// <summary>
      /// The Tag numbering, Ellipsoid 0 and Sphere 1, is what the equality and hash code compare
      /// before casting to a case.
      /// </summary>
      public int Tag => this is Sphere ? 1 : 0;

      public int GetHashCode(IEqualityComparer comp)
      {
        // The tag is mixed in as (hash << 6) + (hash >> 2): for Sphere, 1 gives 64 + 0 = 64; for
        // Ellipsoid, 0 gives 0. Equal items of different cases therefore usually hash differently.
        int hash = Tag;
        if (this is Ellipsoid ellipsoid)
          return -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, ellipsoid.item) + ((hash << 6) + (hash >> 2)));
        // Any shape that is not an Ellipsoid is taken to be a Sphere, which holds only because the
        // union has just these two cases.
        var sphere = (Sphere)this;
        return -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, sphere.item) + ((hash << 6) + (hash >> 2)));
      }

      public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      public bool Equals(object obj, IEqualityComparer comp)
      {
        var other = obj as Shape;
        if (other == null)
          return false;
        // Comparing tags first guarantees that the cast of other below matches this instance's
        // case.
        if (Tag != other.Tag)
          return false;
        if (this is Ellipsoid ellipsoid)
          return LanguagePrimitives.GenericEqualityWithComparer(comp, ellipsoid.item, ((Ellipsoid)other).item);
        return LanguagePrimitives.GenericEqualityWithComparer(comp, ((Sphere)this).item, ((Sphere)other).item);
      }

      public bool Equals(Shape obj)
      {
        if (obj == null)
          return false;
        if (Tag != obj.Tag)
          return false;
        if (this is Ellipsoid ellipsoid)
          return LanguagePrimitives.GenericEqualityER(ellipsoid.item, ((Ellipsoid)obj).item);
        return LanguagePrimitives.GenericEqualityER(((Sphere)this).item, ((Sphere)obj).item);
      }

      /// <summary>
      /// Routes object equality through the typed Equals, so any non-Shape argument, or null, gives
      /// false.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        var other = obj as Shape;
        return other != null && Equals(other);
      }

      [Serializable]
      public class Ellipsoid : Shape
      {
        internal readonly FunMuMech.Ellipsoid.Inclusion item;

        internal Ellipsoid(FunMuMech.Ellipsoid.Inclusion item)
        {
          this.item = item;
        }

        public FunMuMech.Ellipsoid.Inclusion Item => item;
      }

      [Serializable]
      public class Sphere : Shape
      {
        internal readonly FunMuMech.Sphere.Inclusion item;

        internal Sphere(FunMuMech.Sphere.Inclusion item)
        {
          this.item = item;
        }

        public FunMuMech.Sphere.Inclusion Item => item;
      }
    }

    [Serializable]
    public partial class Inclusion
    {
      /// <summary>
      /// Point coordinates by axis index; x() reads them only when the point is outside the
      /// inclusion.
      /// </summary>
      internal FSharpFunc<int, double> x_in;
      internal double nu;
      internal FSharpFunc<int, double> a;
      internal Analytical.Shape shape;
      internal bool isInterior;
      internal bool isCenterPoint;
      /// <summary>
      /// Parameter lambda is added to every a_i² in b(i) and passed to the shape's getI; dLambda
      /// and d2Lambda give its spatial derivatives.
      /// </summary>
      internal double lambda;
      internal double S;
      internal double mult;

      /// <summary>
      /// Each read builds a new curried wrapper around getDijkl, so F# callers can apply the four
      /// indexes one at a time.
      /// </summary>
      public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, double>>>> Dijkl =>
        FuncConvert.FromFunc((int i, int j, int k, int l) => getDijkl(i, j, k, l));

      public FSharpFunc<int,
        FSharpFunc<int,
        FSharpFunc<int,
        FSharpFunc<int,
        FSharpFunc<int, double>>>>> Dijklq =>
        FuncConvert.FromFunc((int i, int j, int k, int l, int q) => getDijklq(i, j, k, l, q));

      public FSharpFunc<FSharpList<int>, double> D =>
          FuncConvert.FromFunc((FSharpList<int> idx) => getD(idx));

      public FSharpFunc<FSharpList<int>, double> getI =>
          FuncConvert.FromFunc((FSharpList<int> idx) => I(idx));

      public FSharpFunc<FSharpList<int>, FSharpFunc<int, double>> getDI =>
          FuncConvert.FromFunc((FSharpList<int> idx, int k) => dI(idx, k));

      public FSharpFunc<FSharpList<int>, FSharpFunc<int, FSharpFunc<int, double>>> getD2I =>
          FuncConvert.FromFunc((FSharpList<int> idx, int k, int l) => d2I(idx, k, l));

      public double Lambda => lambda;

      public Analytical.Shape Shape => shape;

      public FSharpFunc<int, double> getPhi => FuncConvert.FromFunc((int n) => phi(n));

      public FSharpFunc<int, FSharpFunc<int, double>> getDphi =>
        FuncConvert.FromFunc((int n, int q) => d1phi(n, q));

      public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, double>>> getD2phi =>
        FuncConvert.FromFunc((int n, int q, int r) => d2phi(n, q, r));

      public FSharpFunc<int, FSharpFunc<int, double>> getD1psi =>
        FuncConvert.FromFunc((int n, int i) => d1psi(n, i));

      public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, double>>> getD2psi =>
        FuncConvert.FromFunc((int n, int i, int j) => d2psi(n, i, j));

      public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, double>>>> getD3psi =>
        FuncConvert.FromFunc((int n, int i, int j, int k) => d3psi(n, i, j, k));

      public FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, double>>>>> getD4psi =>
        FuncConvert.FromFunc((int n, int i, int j, int k, int l) => d4psi(n, i, j, k, l));

      /// <summary>
      /// Inside the inclusion every coordinate counts as 0, so every term weighted by x(i) in the
      /// derivative formulas vanishes.
      /// </summary>
      internal double x(int i) => isInterior ? 0.0 : x_in.Invoke(i);

      /// <summary>
      /// Returns the largest root of the cubic λ³ + bλ² + cλ + d = 0. The cubic comes from clearing
      /// denominators in Σ x_i²/(a_i² + λ) = 1, with a_i and x_i taken from the lists.
      /// </summary>
      internal double getLambdaE(FSharpList<double> a, FSharpList<double> x)
      {
        // A point without exactly three coordinates throws before any arithmetic.
        if (x.Length != 3)
        {
          Operators.FailWith<Unit>("Point does not have three coorinates.");
        }
        // The lambda is invoked at once on x; point and x are the same list.
        return new Func<FSharpList<double>, double>(
            point => {
              var x1 = System.Math.Pow(point[0], 2);
              var x2 = System.Math.Pow(point[1], 2);
              var x3 = System.Math.Pow(point[2], 2);
              var a1 = System.Math.Pow(a[0], 2);
              var a2 = System.Math.Pow(a[1], 2);
              var a3 = System.Math.Pow(a[2], 2);
              // Leading coefficient of the cubic, fixed at 1 so the formulas below reduce to a
              // monic cubic.
              var coef = 1.0;
              var b = a1 + a2 + a3 - x1 - x2 - x3;
              var c = a1 * a2 + a1 * a3 + a2 * a3 - x1 * a2 - x1 * a3 - x2 * a1 - x2 * a3 - x3 * a1 - x3 * a2;
              var d = a1 * a2 * a3 - x1 * a2 * a3 - x2 * a1 * a3 - x3 * a1 * a2;
              var discr = 18 * coef * b * c * d - 4 * System.Math.Pow(b, 3) * d + (b * b) * (c * c) -
                          4 * coef * System.Math.Pow(c, 3) - 27 * (coef * coef) * (d * d);
              // Positive discriminant means three distinct real roots, which the trigonometric
              // solution below needs; zero or negative discriminant throws.
              if (discr <= 0)
                Operators.FailWith<Unit>("Negative or zero discriminant in lambda() for ellipsoid.");
              // Substitution λ = t − b/3 turns the cubic into the depressed form t³ + pp·t + qq =
              // 0.
              var pp = (3 * coef * c - (b * b)) / 3 / (coef * coef);
              var qq = (2 * System.Math.Pow(b, 3) - 9 * coef * b * c + 27 * (coef * coef) * d) / 27 / System.Math.Pow(coef, 3);
              // Throws when pp > 0, since Sqrt(-pp / 3) and Sqrt(-3 / pp) below need pp to be
              // non-positive.
              if (pp > 0)
                Operators.FailWith<Unit>("Coeficient pp has to be positive in lambda() for ellipsoid.");
              // Trigonometric roots t_k = 2√(−pp/3)·cos(⅓·acos(3qq/(2pp)·√(−3/pp)) − 2πk/3) for k
              // = 0, 1, 2; the factor 0 in the first line is the k = 0 term.
              var root1 = 2 * System.Math.Sqrt(-pp / 3) * System.Math.Cos(1.0 / 3.0 * System.Math.Acos(3 * qq / 2 / pp * System.Math.Sqrt(-3 / pp)) - 0 * 2 * System.Math.PI / 3);
              var root2 = 2 * System.Math.Sqrt(-pp / 3) * System.Math.Cos(1.0 / 3.0 * System.Math.Acos(3 * qq / 2 / pp * System.Math.Sqrt(-3 / pp)) - 1 * 2 * System.Math.PI / 3);
              var root3 = 2 * System.Math.Sqrt(-pp / 3) * System.Math.Cos(1.0 / 3.0 * System.Math.Acos(3 * qq / 2 / pp * System.Math.Sqrt(-3 / pp)) - 2 * 2 * System.Math.PI / 3);
              // Undoes the shift to recover the roots in λ.
              var l1 = root1 - b / 3;
              var l2 = root2 - b / 3;
              var l3 = root3 - b / 3;
              return System.Math.Max(System.Math.Max(l1, l2), l3);
            })(x);
      }

      /// <summary>
      /// Samples the axis functions at indexes 0, 1, 2 into lists, then picks the sphere or general
      /// solution.
      /// </summary>
      internal double getLambda_ext(FSharpFunc<int, double> a, FSharpFunc<int, double> x)
      {
        var aa = ListModule.Initialize(3, a);
        var xx = ListModule.Initialize(3, x);
        // for special case of sphere call special case of calculation.
        if (aa[0] == aa[2])
        {
          return getLambdaS(aa[0], xx);
        }
        return getLambdaE(aa, xx);
      }

      /// <summary>
      /// Shifted squared semi-axis a_i² + lambda, the base of every power in dI.
      /// </summary>
      internal double b(int i) => a.Invoke(i) * a.Invoke(i) + lambda;

      /// <summary>
      /// Derivative of lambda with respect to x_i: 2·x_i / (b_i·S). It is 0 for interior points
      /// because x(i) is 0 there.
      /// </summary>
      internal double dLambda(int i) => 2.0 * x(i) / b(i) / S;

      /// <summary>
      /// Because b_i = a_i² + lambda and a_i is constant, the derivative of b_i with respect to x_j
      /// is just dLambda(j), whatever i is.
      /// </summary>
      internal double db(int i, int j) => dLambda(j);

      /// <summary>
      /// Second derivative of lambda, got by differentiating 2·x_k/(b_k·S) with respect to x_l: the
      /// Kronecker delta from x_k, then the b_k and S terms by the quotient rule.
      /// </summary>
      internal double d2Lambda(int k, int l) =>
        2.0 * (Common.delta(k, l) / b(k)
          / S - x(k) / b(k) / b(k) * db(k, l)
          / S - x(k) / b(k) / S / S * dS(l));

      internal double dI(FSharpList<int> idx, int k)
      {
        Func<FSharpList<int>, int, double> derivative = (ni, r) =>
        {
          // Example: if n is (1, 0, 0), the product is b(0)^-1.5 · b(1)^-0.5 · b(2)^-0.5.
          Func<int, int> n = i => ni[i];
          double product = 1.0;
          for (int i = 0; i <= 2; i++)
            product *= System.Math.Pow(b(i), -n(i) - 0.5);
          return mult * product * dLambda(r);
        };
        return derivative(idxFreq(idx), k);
      }

      /// <summary>
      /// Both branches call the shape's own curried getI with the index list and lambda; only the
      /// item type differs.
      /// </summary>
      internal double I(FSharpList<int> idx)
      {
        if (shape is Analytical.Shape.Sphere sphere)
          return FSharpFunc<FSharpList<int>, double>.InvokeFast(sphere.Item.getI, idx, lambda);
        var ellipsoid = (Analytical.Shape.Ellipsoid)shape;
        return FSharpFunc<FSharpList<int>, double>.InvokeFast(ellipsoid.Item.getI, idx, lambda);
      }

      /// <summary>
      /// Builds the interior tensor from the deltas and single- and double-index values of I, all
      /// divided by 8π(1 − nu). Example: i = j = k = l = 0 gives δijδkl = 1 and δikδjl + δjkδil =
      /// 2.
      /// </summary>
      internal double getSijkl(int i, int j, int k, int l)
      {
        var c = 8 * Math.PI * (1 - nu);
        var num = Common.delta(i, j) * Common.delta(k, l) *
          (2 * nu * I(ListModule.OfArray(new[] { i })) - I(ListModule.OfArray(new[] { k })) + a.Invoke(i) * a.Invoke(i) * I(ListModule.OfArray(new[] { k, i }))) +
          (Common.delta(i, k) * Common.delta(j, l) + Common.delta(j, k) * Common.delta(i, l)) *
          (a.Invoke(i) * a.Invoke(i) * I(ListModule.OfArray(new[] { i, j })) - I(ListModule.OfArray(new[] { j })) + (1 - nu) * (I(ListModule.OfArray(new[] { k })) + I(ListModule.OfArray(new[] { l }))));
        return num / c;
      }

      internal double getDijkl(int i, int j, int k, int l)
      {
        // Interior points need no gradient terms, so the base tensor is the whole result.
        if (isInterior)
          return getSijkl(i, j, k, l);
        var c = 8 * Math.PI * (1 - nu);
        // Outside the inclusion, correction terms built from dI and d2I, weighted by the
        // coordinates, are added to the same base tensor getSijkl.
        var num = 2 * nu * Common.delta(k, l) * x(i) * dI(ListModule.OfArray(new[] { i }), j) +
                  (1 - nu) * (Common.delta(i, l) * x(k) * dI(ListModule.OfArray(new[] { k }), j) +
                             Common.delta(j, l) * x(k) * dI(ListModule.OfArray(new[] { k }), i) +
                             Common.delta(i, k) * x(l) * dI(ListModule.OfArray(new[] { l }), j) +
                             Common.delta(j, k) * x(l) * dI(ListModule.OfArray(new[] { l }), i)) -
                              Common.delta(i, j) * x(k) * (dI(ListModule.OfArray(new[] { k }), l) - a.Invoke(i) * a.Invoke(i) * dI(ListModule.OfArray(new[] { k, i }), l)) -
                                (Common.delta(i, k) * x(j) + Common.delta(j, k) * x(i)) * (dI(ListModule.OfArray(new[] { j }), l) - a.Invoke(i) * a.Invoke(i) * dI(ListModule.OfArray(new[] { i, j }), l)) -
                                (Common.delta(i, l) * x(j) + Common.delta(j, l) * x(i)) * (dI(ListModule.OfArray(new[] { j }), k) - a.Invoke(i) * a.Invoke(i) * dI(ListModule.OfArray(new[] { i, j }), k)) -
                                x(i) * x(j) * (d2I(ListModule.OfArray(new[] { j }), l, k) - a.Invoke(i) * a.Invoke(i) * d2I(ListModule.OfArray(new[] { i, j }), l, k));
        return getSijkl(i, j, k, l) + num / c;
      }

      internal double d2phi(int n, int q, int r) =>
        - a.Invoke(n) * a.Invoke(n) *
        (Common.delta(n, q) * x(r) * I(ListModule.OfArray(new[] { n, r })) +
        Common.delta(n, r) * x(q) * I(ListModule.OfArray(new[] { n, q })) +
        Common.delta(q, r) * x(n) * I(ListModule.OfArray(new[] { n, q })) +
        x(n) * x(q) * dI(ListModule.OfArray(new[] { n, q }), r));

      internal double d3phi_x0(int n, int q, int r, int m) {
        // Uses deltas in place of coordinates, so it is only valid at the center and throws for
        // any other point.
        if (!isCenterPoint) {
          Operators.FailWith<Unit>("Must be evaluated at center point (0, 0, 0).");
        }
        return -a.Invoke(n) * a.Invoke(n) * (Common.delta(n, q) * Common.delta(r, m) * I(ListModule.OfArray(new[] { n, r })) +
               Common.delta(n, r) * Common.delta(q, m) * I(ListModule.OfArray(new[] { n, q })) +
               Common.delta(q, r) * Common.delta(n, m) * I(ListModule.OfArray(new[] { n, q })));
      }

      internal double d3psi(int n, int i, int j, int k) {
        var an2 = a.Invoke(n) * a.Invoke(n);

        var num1 = Common.delta(i, n) * Common.delta(j, k) * (V(ListModule.OfArray(new[] { j })) - an2 * V(ListModule.OfArray(new[] { j, n }))) -
                  Common.delta(i, n) * x(j) * x(k) * (I(ListModule.OfArray(new[] { j, k })) - an2 * I(ListModule.OfArray(new[] { n, j, k })));
        var num2 = Common.delta(j, n) * Common.delta(i, k) * (V(ListModule.OfArray(new[] { i })) - an2 * V(ListModule.OfArray(new[] { i, n }))) -
                  Common.delta(j, n) * x(i) * x(k) * (I(ListModule.OfArray(new[] { i, k })) - an2 * I(ListModule.OfArray(new[] { n, i, k })));
        var num3 = Common.delta(i, j) * Common.delta(n, k) * (V(ListModule.OfArray(new[] { i })) - an2 * V(ListModule.OfArray(new[] { i, n }))) -
                  Common.delta(i, j) * x(n) * x(k) * (I(ListModule.OfArray(new[] { i, k })) - an2 * I(ListModule.OfArray(new[] { n, i, k })));
        var num4 = (Common.delta(n, k) * x(i) * x(j) + Common.delta(i, k) * x(n) * x(j) + Common.delta(j, k) * x(n) * x(i)) *
                  (I(ListModule.OfArray(new[] { i, j })) - an2 * I(ListModule.OfArray(new[] { i, j, n })));
        var num5 = x(n) * x(i) * x(j) * (dI(ListModule.OfArray(new[] { i, j }), k) - an2 * dI(ListModule.OfArray(new[] { i, j, n }), k));
        var num = num1 + num2 + num3 - num4 - num5;
        return an2 * num;
      }

      internal double d4psi(int n, int i, int j, int k, int l) {
        var an2 = a.Invoke(n) * a.Invoke(n);

        // Shorthand for the recurring pair I[p, q] − a_n²·I[p, q, n]; dI2 is the same pair for the
        // derivative with respect to x_r.
        double I2(int p, int q) => I(ListModule.OfArray(new[] { p, q })) - an2 * I(ListModule.OfArray(new[] { p, q, n }));
        double dI2(int p, int q, int r) => dI(ListModule.OfArray(new[] { p, q }), r) - an2 * dI(ListModule.OfArray(new[] { p, q, n }), r);

        var num1 = Common.delta(j, n) * Common.delta(k, l) * I2(i, k) +
                   Common.delta(k, n) * Common.delta(j, l) * I2(i, j) +
                   Common.delta(l, n) * Common.delta(j, k) * I2(i, j);
        var num2 = Common.delta(i, n) * Common.delta(k, l) * I2(j, k) +
                   Common.delta(k, n) * Common.delta(i, l) * I2(i, j) +
                   Common.delta(l, n) * Common.delta(i, k) * I2(i, j);
        var num3 = Common.delta(i, n) * Common.delta(j, l) * I2(j, k) +
                   Common.delta(j, n) * Common.delta(i, l) * I2(i, k) +
                   Common.delta(l, n) * Common.delta(i, j) * I2(i, k);
        var num4 = Common.delta(i, n) * Common.delta(j, k) * I2(j, l) +
                   Common.delta(j, n) * Common.delta(i, k) * I2(i, l) +
                   Common.delta(k, n) * Common.delta(i, j) * I2(i, l);
        var num5 = Common.delta(i, j) * Common.delta(k, l) * I2(i, k) +
                   Common.delta(i, k) * Common.delta(j, l) * I2(j, k) +
                   Common.delta(j, k) * Common.delta(i, l) * I2(i, j);

        // Terms carrying two coordinates use first derivatives of I, and num12, which carries
        // three, uses second derivatives. Each further coordinate factor brings one more
        // derivative of I.
        var num6 = Common.delta(k, n) * dI2(i, j, l) + Common.delta(l, n) * dI2(i, j, k);
        var num7 = Common.delta(j, n) * dI2(i, k, l);
        var num8 = Common.delta(i, n) * dI2(j, k, l);
        var num9 = Common.delta(j, k) * dI2(i, j, l) + Common.delta(j, l) * dI2(i, j, k);
        var num10 = Common.delta(i, k) * dI2(i, j, l) + Common.delta(i, l) * dI2(i, j, k);
        var num11 = Common.delta(i, j) * dI2(i, k, l);

        var num12 = d2I(ListModule.OfArray(new[] { i, j }), k, l) - an2 * d2I(ListModule.OfArray(new[] { i, j, n }), k, l);
        var num =
                num1 * x(i) +
                num2 * x(j) +
                num3 * x(k) +
                num4 * x(l) +
                num5 * x(n) +
                num6 * x(i) * x(j) +
                num7 * x(i) * x(k) +
                num8 * x(j) * x(k) +
                num9 * x(i) * x(n) +
                num10 * x(j) * x(n) +
                num11 * x(k) * x(n) +
                num12 * x(i) * x(j) * x(n);

        return -an2 * num;
      }

      /// <summary>
      /// Mirrors the first five terms of d4psi with each coordinate factor x(p) replaced by δ(p,
      /// m). The terms with two or three coordinate factors are left out, and isCenterPoint must be
      /// set or this throws.
      /// </summary>
      internal double d5psi_x0(int n, int i, int j, int k, int l, int m) {
        if (!isCenterPoint) {
          Operators.FailWith<Unit>("Must be evaluated at center point (0, 0, 0).");
        }
        var an2 = a.Invoke(n) * a.Invoke(n);

        double I2(int p, int q) => I(ListModule.OfArray(new[] { p, q })) - an2 * I(ListModule.OfArray(new[] { p, q, n }));

        var num1 = Common.delta(j, n) * Common.delta(k, l) * I2(i, k) +
                   Common.delta(k, n) * Common.delta(j, l) * I2(i, j) +
                   Common.delta(l, n) * Common.delta(j, k) * I2(i, j);
        var num2 = Common.delta(i, n) * Common.delta(k, l) * I2(j, k) +
                   Common.delta(k, n) * Common.delta(i, l) * I2(i, j) +
                   Common.delta(l, n) * Common.delta(i, k) * I2(i, j);
        var num3 = Common.delta(i, n) * Common.delta(j, l) * I2(j, k) +
                   Common.delta(j, n) * Common.delta(i, l) * I2(i, k) +
                   Common.delta(l, n) * Common.delta(i, j) * I2(i, k);
        var num4 = Common.delta(i, n) * Common.delta(j, k) * I2(j, l) +
                   Common.delta(j, n) * Common.delta(i, k) * I2(i, l) +
                   Common.delta(k, n) * Common.delta(i, j) * I2(i, l);
        var num5 = Common.delta(i, j) * Common.delta(k, l) * I2(i, k) +
                   Common.delta(i, k) * Common.delta(j, l) * I2(j, k) +
                   Common.delta(j, k) * Common.delta(i, l) * I2(i, j);
        var num = num1 * Common.delta(i, m) +
                  num2 * Common.delta(j, m) +
                  num3 * Common.delta(k, m) +
                  num4 * Common.delta(l, m) +
                  num5 * Common.delta(n, m);

        return -an2 * num;
      }

      /// <summary>
      /// Rank-5 combination, indexed by q, of d4psi and d2phi with the same nu and delta weights as
      /// the rank-4 tensor, divided by 8π(1 − nu).
      /// </summary>
      internal double getDijklq_ex(int i, int j, int k, int l, int q)
      {
        var num =
          d4psi(q, k, l, i, j) - 2 * nu * Common.delta(k, l) * d2phi(q, i, j) -
          (1 - nu) * (d2phi(q, k, j) * Common.delta(i, l) + d2phi(q, k, i) * Common.delta(j, l) +
                        d2phi(q, l, j) * Common.delta(i, k) + d2phi(q, l, i) * Common.delta(j, k));

        return num / 8 / Math.PI / (1 - nu);
      }

      /// <summary>
      /// Same combination one derivative higher, using the center-only d5psi_x0 and d3phi_x0, so it
      /// throws unless isCenterPoint is set.
      /// </summary>
      internal double getDijklqs_x0(int i, int j, int k, int l, int q, int m) {
        var num =
          d5psi_x0(q, k, l, i, j, m) - 2 * nu * Common.delta(k, l) * d3phi_x0(q, i, j, m) -
          (1 - nu) * (d3phi_x0(q, k, j, m) * Common.delta(i, l) + d3phi_x0(q, k, i, m) * Common.delta(j, l) +
                       d3phi_x0(q, l, j, m) * Common.delta(i, k) + d3phi_x0(q, l, i, m) * Common.delta(j, k));

        return num / 8 / Math.PI / (1 - nu);
      }

      /// <summary>
      /// Index list length picks the tensor: four indexes go to getDijkl, five to getDijklq, and
      /// any other length throws.
      /// </summary>
      internal double getD(FSharpList<int> idx)
      {
        switch (idx.Length)
        {
          case 4:
            return getDijkl(idx[0], idx[1], idx[2], idx[3]);
          case 5:
            return getDijklq(idx[0], idx[1], idx[2], idx[3], idx[4]);
          default:
            return Operators.FailWith<double>("Wrong number of indexes in function getD(). It accepts only 4 or 5 indexes.");
        }
      }
    }
  }
}
