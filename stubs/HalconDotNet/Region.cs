// Stand-in for HALCON's operators (HALCON is not to be had here), part 3: regions.
// Regions are runs (Rgn); operators that need neighbourhoods work on a mask of the bounding box.
using System;
using System.Collections.Generic;
using System.Linq;
using RA = HalconDotNet.RegionAlg;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        // 8-connected components, ordered by their first run.
        public static void Connection(HObject region, out HObject connectedRegions) => connectedRegions = new HObject(RA.Of(region).SelectMany(g => RA.Components(g, 1)).ToList());

        // Features "area" and "contlength", combined by "and" or "or".
        public static void SelectShape(HObject regions, out HObject selectedRegions, HTuple features, HTuple operation, HTuple min, HTuple max)
        {
            var f = features.V.Select(x => x.ToString()).ToArray(); double[] lo = min.DArr, hi = max.DArr; string op = operation.S;
            if (f.Length == 0 || lo.Length != f.Length || hi.Length != f.Length || f.Any(x => x != "area" && x != "contlength") || op != "and" && op != "or")
                throw new HOperatorException("SelectShape: unsupported features or operation");
            bool Ok(Rgn g, int i) { double v = f[i] == "area" ? g.Area : RA.Length(RA.Border(g)); return v >= lo[i] && v <= hi[i]; }
            var idx = Enumerable.Range(0, f.Length);
            selectedRegions = new HObject(RA.Of(regions).Where(g => op == "and" ? idx.All(i => Ok(g, i)) : idx.Any(i => Ok(g, i))).ToList());
        }

        // "max_area": the regions of at least percent % of the largest area.
        public static void SelectShapeStd(HObject regions, out HObject selectedRegions, HTuple shape, HTuple percent)
        {
            if (shape.S != "max_area") throw new HOperatorException("SelectShapeStd: unsupported shape " + shape.S);
            var rs = RA.Of(regions).ToList();
            double lim = rs.Count == 0 ? 0 : rs.Max(g => g.Area) * percent.D / 100;
            selectedRegions = new HObject(rs.Where(g => g.Area >= lim).ToList());
        }

        public static void FillUp(HObject region, out HObject regionFillUp) => regionFillUp = RA.Each(region, g => RA.FillHoles(g, 0, double.MaxValue));

        // Fills the holes whose area is in [min, max].
        public static void FillUpShape(HObject region, out HObject regionFillUp, HTuple feature, HTuple min, HTuple max)
        {
            if (feature.S != "area") throw new HOperatorException("FillUpShape: unsupported feature " + feature.S);
            regionFillUp = RA.Each(region, g => RA.FillHoles(g, min.D, max.D));
        }

        public static void ErosionCircle(HObject region, out HObject regionErosion, HTuple radius) => regionErosion = RA.Morph(region, radius.D, false);
        public static void DilationCircle(HObject region, out HObject regionDilation, HTuple radius) => regionDilation = RA.Morph(region, radius.D, true);
        public static void OpeningCircle(HObject region, out HObject regionOpening, HTuple radius) => regionOpening = RA.Morph(region, radius.D, false, true);
        public static void ClosingCircle(HObject region, out HObject regionClosing, HTuple radius) => regionClosing = RA.Morph(region, radius.D, true, false);

        // "convex" hull, "outer_circle" smallest enclosing circle, "rectangle2" smallest rotated rectangle (of the pixel centres).
        public static void ShapeTrans(HObject region, out HObject regionTrans, HTuple type)
        {
            Func<Rgn, Rgn> f = type.S switch
            {
                "convex" => g => RA.FillPoly(RA.Hull(g)),
                "outer_circle" => g => { var c = RA.Sec(RA.Hull(g)); return RA.Circle(c.r, c.c, c.rad); },
                "rectangle2" => g => { var b = RA.MinRect(RA.Hull(g)); return RA.Rect2(b.r, b.c, b.phi, b.l1, b.l2); },
                _ => throw new HOperatorException("ShapeTrans: unsupported type " + type.S),
            };
            regionTrans = RA.Each(region, f);
        }

        // Each region minus the union of sub.
        public static void Difference(HObject region, HObject sub, out HObject regionDifference) => regionDifference = RA.Combine(region, sub, false);

        // Each region of region1 intersected with the union of region2.
        public static void Intersection(HObject region1, HObject region2, out HObject regionIntersection) => regionIntersection = RA.Combine(region1, region2, true);

        // area / (π · max distance² from the centre to a pixel), at most 1.
        public static void Circularity(HObject regions, out HTuple circularity)
        {
            circularity = RA.Of(regions).Select(g =>
            {
                if (g.Count == 0) return 0.0;
                RA.Moments(g, out long a, out double r, out double c);
                double d2 = RA.Hull(g).Max(p => (p.r - r) * (p.r - r) + (p.c - c) * (p.c - c));
                return Math.Min(1.0, a / (Math.PI * d2));
            }).ToArray();
        }

        public static void SmallestCircle(HObject regions, out HTuple row, out HTuple column, out HTuple radius)
        {
            var s = RA.Of(regions).Select(g => g.Count == 0 ? default : RA.Sec(RA.Hull(g))).ToList();
            row = RA.T(s, x => x.r); column = RA.T(s, x => x.c); radius = RA.T(s, x => x.rad);
        }

        // Smallest rotated rectangle of the pixels (as unit squares): centre, angle of the long side, half lengths; all 0 when empty.
        public static void SmallestRectangle2(HObject regions, out HTuple row, out HTuple column, out HTuple phi, out HTuple length1, out HTuple length2)
        {
            var s = RA.Of(regions).Select(g => g.Count == 0 ? default : RA.MinRect(RA.Hull(g), 0.5)).ToList();
            row = RA.T(s, x => x.r); column = RA.T(s, x => x.c); phi = RA.T(s, x => x.phi); length1 = RA.T(s, x => x.l1); length2 = RA.T(s, x => x.l2);
        }

        // Rows and columns of all pixels, row by row.
        public static void GetRegionPoints(HObject region, out HTuple rows, out HTuple columns)
        {
            var p = region.One<Rgn>().Points().ToList();
            rows = p.Select(x => x.r).ToArray(); columns = p.Select(x => x.c).ToArray();
        }

        // One pixel wide, 8-connected skeleton (topology-preserving thinning).
        public static void Skeleton(HObject region, out HObject skeleton) => skeleton = RA.Each(region, RA.Thin);

        public static void AreaCenter(HObject regions, out HTuple area, out HTuple row, out HTuple column)
        {
            var m = RA.Of(regions).Select(g => { RA.Moments(g, out long a, out double r, out double c); return (a, r, c); }).ToList();
            area = new HTuple(m.Select(x => (object)x.a).ToArray()); row = RA.T(m, x => x.r); column = RA.T(m, x => x.c);
        }

        public static void Contlength(HObject regions, out HTuple contLength) => contLength = RA.Of(regions).Select(g => RA.Length(RA.Border(g))).ToArray();

        public static void GenCircle(out HObject circle, HTuple row, HTuple column, HTuple radius)
        {
            double[] r = row.DArr, c = column.DArr, rad = radius.DArr;
            circle = new HObject(Enumerable.Range(0, RA.Count(r, c, rad)).Select(i => RA.Circle(RA.At(r, i), RA.At(c, i), RA.At(rad, i))).ToList());
        }

        // "border": one closed contour through the centres of the outer border pixels.
        public static void GenContourRegionXld(HObject regions, out HObject contours, HTuple mode)
        {
            if (mode.S != "border") throw new HOperatorException("GenContourRegionXld: unsupported mode " + mode.S);
            contours = new HObject(RA.Of(regions).Select(RA.Border).ToList());
        }

        public static void GenRectangle2(out HObject rectangle, HTuple row, HTuple column, HTuple phi, HTuple length1, HTuple length2)
        {
            double[] r = row.DArr, c = column.DArr, p = phi.DArr, l1 = length1.DArr, l2 = length2.DArr;
            rectangle = new HObject(Enumerable.Range(0, RA.Count(r, c, p, l1, l2)).Select(i => RA.Rect2(RA.At(r, i), RA.At(c, i), RA.At(p, i), RA.At(l1, i), RA.At(l2, i))).ToList());
        }
    }

    // The algorithms behind the region operators.
    internal static class RegionAlg
    {
        internal static IEnumerable<Rgn> Of(HObject o) => o.All<Rgn>();
        internal static HObject Each(HObject o, Func<Rgn, Rgn> f) => new HObject(Of(o).Select(g => g.Count == 0 ? g : f(g)).ToList());
        internal static HObject Morph(HObject o, double radius, params bool[] dilate) => Each(o, g => dilate.Aggregate(g, (x, d) => Morph(x, radius, d)));
        internal static int Count(params double[][] t) => t.Any(x => x.Length == 0) ? 0 : t.Max(x => x.Length);
        internal static double At(double[] t, int i) => t[Math.Min(i, t.Length - 1)];
        internal static HTuple T<TS>(IEnumerable<TS> s, Func<TS, double> f) => s.Select(f).ToArray();
        static double Dist((double r, double c) a, (double r, double c) b) => Math.Sqrt((a.r - b.r) * (a.r - b.r) + (a.c - b.c) * (a.c - b.c));

        // Mask of the bounding box grown by pad.
        static bool[] Mask(Rgn g, int pad, out int r0, out int c0, out int h, out int w)
        {
            g.Bounds(out r0, out c0, out int r1, out int c1);
            r0 -= pad; c0 -= pad; h = r1 + pad - r0 + 1; w = c1 + pad - c0 + 1;
            return g.ToMask(r0, c0, h, w);
        }

        // Runs of the pixels whose centres lie in [lo, hi] per row.
        static Rgn Rows(double y0, double y1, Func<int, (double lo, double hi)> span)
        {
            var row = new List<int>(); var a = new List<int>(); var b = new List<int>();
            for (int y = (int)Math.Ceiling(y0 - 1e-9); y <= y1 + 1e-9; y++)
            {
                var (lo, hi) = span(y);
                int c0 = (int)Math.Ceiling(lo - 1e-9), c1 = (int)Math.Floor(hi + 1e-9);
                if (c0 <= c1) { row.Add(y); a.Add(c0); b.Add(c1); }
            }
            return new Rgn(row.ToArray(), a.ToArray(), b.ToArray());
        }

        // 8- (k8 = 1) or 4-connected (k8 = 0) components: union-find over runs touching in the same or the previous row.
        internal static List<Rgn> Components(Rgn g, int k8)
        {
            int n = g.Count;
            var par = Enumerable.Range(0, n).ToArray();
            int Find(int x) { while (par[x] != x) x = par[x] = par[par[x]]; return x; }
            for (int s = 0, ps = 0, pe = 0, e; s < n; ps = s, pe = e, s = e)
            {
                for (e = s + 1; e < n && g.Row[e] == g.Row[s]; e++) if (g.C0[e] <= g.C1[e - 1] + 1) par[Find(e)] = Find(e - 1);
                if (pe > ps && g.Row[ps] == g.Row[s] - 1)
                    for (int i = ps, j = s; i < pe && j < e;)
                    {
                        if (g.C0[i] <= g.C1[j] + k8 && g.C1[i] >= g.C0[j] - k8) par[Find(i)] = Find(j);
                        if (g.C1[i] < g.C1[j]) i++; else j++;
                    }
            }
            return Enumerable.Range(0, n).GroupBy(Find).Select(l => new Rgn(l.Select(i => g.Row[i]).ToArray(), l.Select(i => g.C0[i]).ToArray(), l.Select(i => g.C1[i]).ToArray())).ToList();
        }

        // Adds the holes (4-connected background parts not reaching the outside) whose area is in [lo, hi].
        internal static Rgn FillHoles(Rgn g, double lo, double hi)
        {
            var m = Mask(g, 0, out int r0, out int c0, out int h, out int w);
            foreach (var x in Components(Combine(Rgn.Rect(r0 - 1, c0 - 1, r0 + h, c0 + w), g, false), 0).Skip(1)) // the first is the outside
                if (x.Area >= lo && x.Area <= hi)
                    foreach (var p in x.Points()) m[(p.r - r0) * w + p.c - c0] = true;
            return Rgn.FromMask(m, r0, c0, h, w);
        }

        // Dilation: pixels within radius of the region; erosion: region pixels farther than radius from the rest.
        internal static Rgn Morph(Rgn g, double radius, bool dilate)
        {
            int pad = dilate ? (int)Math.Ceiling(Math.Max(radius, 0)) + 2 : 1;
            var m = Mask(g, pad, out int r0, out int c0, out int h, out int w);
            var d = Edt(m, dilate, h, w);
            var o = new bool[h * w];
            for (int i = 0; i < o.Length; i++) o[i] = dilate ? d[i] <= radius * radius : m[i] && d[i] > radius * radius;
            return Rgn.FromMask(o, r0, c0, h, w);
        }

        // Squared distance to the nearest pixel where m is val: column distances, then per row the lower envelope of parabolas (Felzenszwalb–Huttenlocher).
        static double[] Edt(bool[] m, bool val, int h, int w)
        {
            const int Inf = 1 << 28;
            var g = new int[h * w];
            for (int i = 0; i < g.Length; i++) g[i] = m[i] == val ? 0 : i >= w && g[i - w] < Inf ? g[i - w] + 1 : Inf;
            for (int i = g.Length - w - 1; i >= 0; i--) g[i] = Math.Min(g[i], g[i + w] + 1);
            var d = new double[h * w]; var v = new int[w]; var z = new double[w]; var f = new double[w];
            for (int o = 0; o < g.Length; o += w)
            {
                int k = -1;
                for (int q = 0; q < w; q++)
                {
                    if (g[o + q] >= Inf) continue;
                    f[q] = (double)g[o + q] * g[o + q];
                    double s = 0;
                    for (; k >= 0; k--)
                    {
                        s = (f[q] + (double)q * q - f[v[k]] - (double)v[k] * v[k]) / (2.0 * (q - v[k]));
                        if (s > z[k]) break;
                    }
                    k++; v[k] = q; z[k] = k == 0 ? double.NegativeInfinity : s;
                }
                for (int q = 0, j = 0; q < w; q++)
                {
                    while (j < k && z[j + 1] < q) j++;
                    d[o + q] = k < 0 ? double.MaxValue : (double)(q - v[j]) * (q - v[j]) + f[v[j]];
                }
            }
            return d;
        }

        // Convex hull of the pixel centres (monotone chain, no collinear points); 1 or 2 points if degenerate.
        internal static List<(double r, double c)> Hull(Rgn g)
        {
            var p = g.Row.SelectMany((r, i) => new[] { (r: (long)r, c: (long)g.C0[i]), (r, c: (long)g.C1[i]) }).Distinct().OrderBy(x => x.r).ThenBy(x => x.c).ToList();
            var h = new (long r, long c)[2 * p.Count + 1];
            int k = 0;
            long Cross((long r, long c) o, (long r, long c) a, (long r, long c) b) => (a.r - o.r) * (b.c - o.c) - (a.c - o.c) * (b.r - o.r);
            for (int i = 0; i < p.Count; i++) { while (k >= 2 && Cross(h[k - 2], h[k - 1], p[i]) <= 0) k--; h[k++] = p[i]; }
            for (int i = p.Count - 2, t = k + 1; i >= 0; i--) { while (k >= t && Cross(h[k - 2], h[k - 1], p[i]) <= 0) k--; h[k++] = p[i]; }
            return h.Take(p.Count < 3 ? p.Count : k - 1).Select(x => ((double)x.r, (double)x.c)).ToList();
        }

        // The pixels whose centres lie in the convex polygon (vertices in order; 1 or 2 vertices allowed).
        internal static Rgn FillPoly(IList<(double r, double c)> p)
            => Rows(p.Min(x => x.r), p.Max(x => x.r), y =>
            {
                double lo = double.MaxValue, hi = double.MinValue;
                for (int i = 0; i < p.Count; i++)
                {
                    var s = p[i]; var e = p[(i + 1) % p.Count];
                    if (y < Math.Min(s.r, e.r) - 1e-9 || y > Math.Max(s.r, e.r) + 1e-9) continue;
                    bool flat = Math.Abs(e.r - s.r) < 1e-12;
                    double x = flat ? s.c : s.c + Math.Max(0, Math.Min(1, (y - s.r) / (e.r - s.r))) * (e.c - s.c);
                    lo = Math.Min(lo, flat ? Math.Min(s.c, e.c) : x); hi = Math.Max(hi, flat ? Math.Max(s.c, e.c) : x);
                }
                return (lo, hi);
            });

        internal static Rgn Circle(double r, double c, double rad)
            => rad < 0 ? Rgn.Empty : Rows(r - rad, r + rad, y =>
            {
                double q = rad * rad + 1e-7 * (1 + rad) - (y - r) * (y - r), hw = Math.Sqrt(Math.Max(q, 0));
                return q < 0 ? (1, 0) : (c - hw, c + hw);
            });

        // Long axis along (drow, dcol) = (-sin phi, cos phi).
        internal static Rgn Rect2(double r, double c, double phi, double l1, double l2)
        {
            double ur = -Math.Sin(phi), uc = Math.Cos(phi);
            return l1 < 0 || l2 < 0 ? Rgn.Empty : FillPoly(new[] { (1, 1), (1, -1), (-1, -1), (-1, 1) }
                .Select(s => (r + s.Item1 * l1 * ur + s.Item2 * l2 * uc, c + s.Item1 * l1 * uc - s.Item2 * l2 * ur)).ToList());
        }

        // Smallest enclosing circle of hull points (Welzl, iterative, shuffled; no three of them are collinear).
        internal static (double r, double c, double rad) Sec(List<(double r, double c)> pts)
        {
            var rnd = new Random(1); var p = pts.OrderBy(_ => rnd.Next()).ToList();
            bool In((double r, double c, double rad) s, (double r, double c) q) => Dist((s.r, s.c), q) <= s.rad + 1e-7;
            (double, double, double) Two((double r, double c) a, (double r, double c) b) => ((a.r + b.r) / 2, (a.c + b.c) / 2, Dist(a, b) / 2);
            (double, double, double) Three((double r, double c) a, (double r, double c) b, (double r, double c) q)
            {
                double br = b.r - a.r, bc = b.c - a.c, qr = q.r - a.r, qc = q.c - a.c, d = 2 * (br * qc - bc * qr), b2 = br * br + bc * bc, q2 = qr * qr + qc * qc;
                double cr = (qc * b2 - bc * q2) / d, cc = (br * q2 - qr * b2) / d;
                return (a.r + cr, a.c + cc, Math.Sqrt(cr * cr + cc * cc));
            }
            (double r, double c, double rad) s = (p[0].r, p[0].c, 0);
            for (int i = 1; i < p.Count; i++)
                if (!In(s, p[i]))
                {
                    s = (p[i].r, p[i].c, 0);
                    for (int j = 0; j < i; j++)
                        if (!In(s, p[j]))
                        {
                            s = Two(p[i], p[j]);
                            for (int k = 0; k < j; k++) if (!In(s, p[k])) s = Three(p[i], p[j], p[k]);
                        }
                }
            return s;
        }

        // Smallest rectangle around the hull (a side on a hull edge): centre, angle of the long side in (-π/2, π/2], half lengths + add.
        internal static (double r, double c, double phi, double l1, double l2) MinRect(List<(double r, double c)> h, double add = 0)
        {
            if (h.Count == 1) return (h[0].r, h[0].c, 0, add, add);
            double best = double.MaxValue, ur = 0, uc = 0, a0 = 0, a1 = 0, b0 = 0, b1 = 0;
            for (int i = 0; i < h.Count; i++)
            {
                var s = h[i]; var e = h[(i + 1) % h.Count];
                double len = Dist(s, e), er = (e.r - s.r) / len, ec = (e.c - s.c) / len;
                var a = h.Select(p => p.r * er + p.c * ec).ToList(); var b = h.Select(p => p.r * ec - p.c * er).ToList(); // along u = (er, ec), v = (ec, -er)
                double area = (a.Max() - a.Min()) * (b.Max() - b.Min());
                if (area < best - 1e-9) { best = area; ur = er; uc = ec; a0 = a.Min(); a1 = a.Max(); b0 = b.Min(); b1 = b.Max(); }
            }
            double am = (a0 + a1) / 2, bm = (b0 + b1) / 2, la = (a1 - a0) / 2, lb = (b1 - b0) / 2;
            double pu = Norm(Math.Atan2(-ur, uc)), pv = Norm(Math.Atan2(-uc, -ur));
            double phi = Math.Abs(la - lb) < 1e-9 ? (Math.Abs(pu) <= Math.Abs(pv) ? pu : pv) : la > lb ? pu : pv;
            return (am * ur + bm * uc, am * uc - bm * ur, phi, Math.Max(la, lb) + add, Math.Min(la, lb) + add);
        }

        static double Norm(double a) => a > Math.PI / 2 + 1e-12 ? Norm(a - Math.PI) : a <= -Math.PI / 2 + 1e-12 ? Norm(a + Math.PI) : a;

        internal static void Moments(Rgn g, out long area, out double row, out double col)
        {
            area = g.Area; row = col = 0;
            for (int i = 0; i < g.Count; i++) { row += (double)g.Row[i] * (g.C1[i] - g.C0[i] + 1); col += (g.C0[i] + g.C1[i]) * 0.5 * (g.C1[i] - g.C0[i] + 1); }
            if (area > 0) { row /= area; col /= area; }
        }

        // Union of regions as sorted, merged runs.
        internal static Rgn Union(IEnumerable<Rgn> rs)
        {
            var row = new List<int>(); var a = new List<int>(); var b = new List<int>();
            foreach (var t in rs.SelectMany(g => g.Row.Select((r, i) => (r, a: g.C0[i], b: g.C1[i]))).OrderBy(t => t.r).ThenBy(t => t.a))
            {
                int k = row.Count - 1;
                if (k >= 0 && row[k] == t.r && t.a <= b[k] + 1) b[k] = Math.Max(b[k], t.b);
                else { row.Add(t.r); a.Add(t.a); b.Add(t.b); }
            }
            return new Rgn(row.ToArray(), a.ToArray(), b.ToArray());
        }

        internal static HObject Combine(HObject a, HObject b, bool intersect) { var u = Union(Of(b)); return new HObject(Of(a).Select(g => Combine(g, u, intersect)).ToList()); }

        // g ∩ u (intersect) or g \ u, for u with merged runs.
        internal static Rgn Combine(Rgn g, Rgn u, bool intersect)
        {
            var row = new List<int>(); var a = new List<int>(); var b = new List<int>();
            void Add(int r, int x0, int x1) { if (x0 <= x1) { row.Add(r); a.Add(x0); b.Add(x1); } }
            for (int i = 0, j0 = 0; i < g.Count; i++)
            {
                int r = g.Row[i], x0 = g.C0[i], x1 = g.C1[i], cur = x0;
                while (j0 < u.Count && u.Row[j0] < r) j0++;
                for (int j = j0; j < u.Count && u.Row[j] == r && u.C0[j] <= x1; j++)
                {
                    if (u.C1[j] < x0) continue;
                    if (intersect) Add(r, Math.Max(x0, u.C0[j]), Math.Min(x1, u.C1[j]));
                    else { Add(r, cur, u.C0[j] - 1); cur = u.C1[j] + 1; }
                }
                if (!intersect) Add(r, cur, x1);
            }
            return new Rgn(row.ToArray(), a.ToArray(), b.ToArray());
        }

        static readonly int[] DR = { 0, 1, 1, 1, 0, -1, -1, -1 }, DC = { 1, 1, 0, -1, -1, -1, 0, 1 }; // E, SE, S, SW, W, NW, N, NE (clockwise)

        // Moore-neighbour tracing (clockwise) of the outer border of the first pixel's component, until it leaves the start as it first did.
        internal static Cont Border(Rgn g)
        {
            if (g.Count == 0) return new Cont(new double[0], new double[0]);
            var m = Mask(g, 1, out int r0, out int c0, out int h, out int w);
            int pr = 1, pc = g.C0[0] - c0, d = 0, first = -1;
            var R = new List<double> { g.Row[0] }; var C = new List<double> { g.C0[0] };
            while (true)
            {
                int st = (d + 6 - d % 2) % 8, nd = -1; // start the sweep at the background pixel last passed
                for (int k = 0; k < 8 && nd < 0; k++) if (m[(pr + DR[(st + k) % 8]) * w + pc + DC[(st + k) % 8]]) nd = (st + k) % 8;
                if (nd < 0 || pr == 1 && pc == g.C0[0] - c0 && nd == first) break;
                if (first < 0) first = nd;
                pr += DR[nd]; pc += DC[nd]; d = nd;
                R.Add(pr + r0); C.Add(pc + c0);
            }
            return new Cont(R.ToArray(), C.ToArray());
        }

        internal static double Length(Cont k) => Enumerable.Range(1, Math.Max(k.R.Length - 1, 0)).Sum(i => Dist((k.R[i], k.C[i]), (k.R[i - 1], k.C[i - 1])));

        // Thinning in N, S, E, W sub-passes: removes, one by one, border pixels of that side that are simple and not line ends.
        internal static Rgn Thin(Rgn g)
        {
            var m = Mask(g, 1, out int r0, out int c0, out int h, out int w);
            int[] off = { -w, -w + 1, 1, w + 1, w, w - 1, -1, -w - 1 }; // N, NE, E, SE, S, SW, W, NW
            bool Removable(int p)
            {
                int b = 0, n8 = 0;
                for (int k = 0; k < 8; k++) if (m[p + off[k]]) b++;
                for (int k = 0; k < 8; k += 2) if (!m[p + off[k]] && (m[p + off[k + 1]] || m[p + off[(k + 2) % 8]])) n8++;
                return b >= 2 && n8 == 1; // not a line end, and simple (8-connectivity number 1)
            }
            // pixels to look at: all at first, then the neighbours of removed ones
            var act = Enumerable.Range(0, m.Length).Where(p => m[p]).ToList();
            while (act.Count > 0)
            {
                var next = new List<int>();
                foreach (int dir in new[] { 0, 4, 2, 6 })
                    foreach (int p in act.Where(p => m[p] && !m[p + off[dir]]).ToList()) // the side is fixed per sub-pass
                    {
                        if (!Removable(p)) continue;
                        m[p] = false;
                        foreach (int o in off) if (m[p + o]) next.Add(p + o);
                    }
                next.Sort(); act = next.Where((p, i) => i == 0 || p != next[i - 1]).ToList();
            }
            return Rgn.FromMask(m, r0, c0, h, w);
        }
    }
}
