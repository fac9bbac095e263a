// Stand-in for HALCON's operators (HALCON is not to be had here), part 4: contours (XLD) and tuples.
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Math;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        /// <summary>Sub-pixel Canny edges of the first channel within the domain, linked into contours.</summary>
        public static void EdgesSubPix(HObject image, out HObject edges, HTuple filter, HTuple alpha, HTuple low, HTuple high)
        {
            // Only the "canny" filter is accepted here. HALCON's edges_sub_pix also offers other
            // filters, such as "deriche1", "deriche2", "lanser1", "lanser2" and "shen", and any of
            // these makes this stub throw.
            if (filter.S != "canny") throw new HOperatorException("EdgesSubPix: unsupported filter " + filter.S);
            if (!(alpha.D > 0)) throw new HOperatorException("EdgesSubPix: alpha must be > 0");
            edges = Obj(image.All<Img>().SelectMany(i => XldOps.Canny(i, alpha.D, low.D, high.D)).ToList());
        }

        public static void LengthXld(HObject xld, out HTuple length) => length = new HTuple(xld.All<Cont>().Select(XldOps.Length).ToArray());

        /// <summary>Keeps the contours whose "contlength" (or "circularity") lies in [min, max].</summary>
        public static void SelectShapeXld(HObject xld, out HObject selectedXLD, HTuple features, HTuple operation, HTuple min, HTuple max)
        {
            string f = features.S;
            // Only one feature, "contlength" or "circularity", is read here, and the operation is
            // checked but never applied. HALCON's select_shape_xld takes tuples of many features
            // and combines their ranges with "and" or "or".
            if (f != "contlength" && f != "circularity" || operation.S != "and" && operation.S != "or") throw new HOperatorException("SelectShapeXld: unsupported " + f + " / " + operation.S);
            Func<Cont, double> v = k => f == "contlength" ? XldOps.Length(k) : XldOps.Circularity(k);
            selectedXLD = Obj(xld.All<Cont>().Where(k => v(k) >= min.D && v(k) <= max.D).ToList());
        }

        /// <summary>Algebraic (Kasa) circle per contour, refitted `iterations` times without the points beyond clippingFactor x the residuals' deviation.</summary>
        public static void FitCircleContourXld(HObject contours, HTuple algorithm, HTuple maxNumPoints, HTuple maxClosureDist, HTuple clippingEndPoints, HTuple iterations, HTuple clippingFactor,
            out HTuple row, out HTuple column, out HTuple radius, out HTuple startPhi, out HTuple endPhi, out HTuple pointOrder)
        {
            // Only "algebraic" is accepted here. HALCON also offers robust and geometric fits,
            // such as "ahuber", "atukey" and "geometric", and these throw in this stub.
            if (algorithm.S != "algebraic") throw new HOperatorException("FitCircleContourXld: unsupported algorithm " + algorithm.S);
            var res = new List<double[]>();
            foreach (var k in contours.All<Cont>())
            {
                var p = XldOps.FitPoints(k, maxNumPoints.I, maxClosureDist.D, clippingEndPoints.I, out bool closed);
                var f = XldOps.FitCircle(p.R, p.C, iterations.I, clippingFactor.D);
                var a = p.R.Select((r, i) => XldOps.Phi(r, p.C[i], f[0], f[1])).ToArray();
                double turn = a.Skip(1).Select((b, i) => XldOps.Wrap(b - a[i])).Sum(); // > 0: counter-clockwise
                res.Add(new[] { f[0], f[1], f[2], closed ? 0 : XldOps.Norm(a[0]), closed ? 2 * Math.PI : XldOps.Norm(a[a.Length - 1]), turn });
            }
            row = XldOps.Col(res, 0); column = XldOps.Col(res, 1); radius = XldOps.Col(res, 2); startPhi = XldOps.Col(res, 3); endPhi = XldOps.Col(res, 4);
            pointOrder = new HTuple(res.Select(x => (object)(x[5] >= 0 ? "positive" : "negative")).ToArray());
        }

        /// <summary>Moment-based ellipse per contour: centre the mean of the points, axes from their covariance.</summary>
        public static void FitEllipseContourXld(HObject contours, HTuple algorithm, HTuple maxNumPoints, HTuple maxClosureDist, HTuple clippingEndPoints, HTuple vossTabSize, HTuple iterations, HTuple clippingFactor,
            out HTuple row, out HTuple column, out HTuple phi, out HTuple radius1, out HTuple radius2, out HTuple startPhi, out HTuple endPhi, out HTuple pointOrder)
        {
            // The algorithm, vossTabSize, iterations and clippingFactor arguments are ignored
            // here, and every contour gets the same moment fit. HALCON chooses among fits such as
            // "fitzgibbon", "geometric" or "voss" according to the algorithm argument.
            var res = contours.All<Cont>().Select(k =>
            {
                var p = XldOps.FitPoints(k, maxNumPoints.I, maxClosureDist.D, clippingEndPoints.I, out _);
                double[] R = p.R, C = p.C;
                double mr = R.Average(), mc = C.Average(), rr = R.Average(x => (x - mr) * (x - mr)), cc = C.Average(x => (x - mc) * (x - mc));
                double rc = R.Select((x, i) => (x - mr) * (C[i] - mc)).Average(), m = (rr + cc) / 2, d = Math.Sqrt((rr - cc) * (rr - cc) / 4 + rc * rc);
                // Points spread evenly along an ellipse have the variance radius^2 / 2 along each axis.
                return new[] { mr, mc, 0.5 * Math.Atan2(-2 * rc, cc - rr), Math.Sqrt(2 * (m + d)), Math.Sqrt(2 * Math.Max(m - d, 0)), 0, 2 * Math.PI };
            }).ToList();
            row = XldOps.Col(res, 0); column = XldOps.Col(res, 1); phi = XldOps.Col(res, 2); radius1 = XldOps.Col(res, 3); radius2 = XldOps.Col(res, 4);
            // Every ellipse is reported as a full one, from 0 to 2 pi, with "positive" point
            // order, even when the contour is open or runs clockwise. HALCON reports the arc the
            // contour covers and the contour's actual point order.
            startPhi = XldOps.Col(res, 5); endPhi = XldOps.Col(res, 6); pointOrder = new HTuple(res.Select(x => (object)"positive").ToArray());
        }

        /// <summary>One arc per element: points (row - r sin a, col + r cos a) about `resolution` px apart, closed for a full circle.</summary>
        public static void GenCircleContourXld(out HObject contCircle, HTuple row, HTuple column, HTuple radius, HTuple startPhi, HTuple endPhi, HTuple pointOrder, HTuple resolution)
        {
            var el = XldOps.Zip(row, column, radius, startPhi, endPhi, resolution);
            if (el.Count > 0 && pointOrder.Length != 1 && pointOrder.Length != el.Count) throw new HOperatorException("GenCircleContourXld: tuple lengths differ");
            contCircle = Obj(el.Select((v, i) =>
            {
                string o = pointOrder.V[pointOrder.Length == 1 ? 0 : i].ToString();
                double r = v[2], sweep = v[4] - v[3];
                if (o != "positive" && o != "negative" || !(v[5] > 0) || r < 0) throw new HOperatorException("GenCircleContourXld: invalid point order, radius or resolution");
                bool full = Math.Abs(sweep) >= 2 * Math.PI - 1e-3;
                if (full || (o == "positive") != (sweep >= 0)) sweep = full ? (o == "positive" ? 2 : -2) * Math.PI : sweep + (o == "positive" ? 2 : -2) * Math.PI;
                int m = Math.Max(8, (int)Math.Ceiling(Math.Abs(sweep) * r / v[5]));
                var a = Enumerable.Range(0, m + 1).Select(j => j == m && full ? v[3] : v[3] + sweep * j / m).ToArray();
                return (object)new Cont(a.Select(x => v[0] - r * Math.Sin(x)).ToArray(), a.Select(x => v[1] + r * Math.Cos(x)).ToArray());
            }).ToList());
        }

        public static void SmallestCircleXld(HObject xld, out HTuple row, out HTuple column, out HTuple radius)
        {
            var res = xld.All<Cont>().Select(k => XldOps.MinCircle(k.R, k.C)).ToList();
            row = XldOps.Col(res, 0); column = XldOps.Col(res, 1); radius = XldOps.Col(res, 2);
        }

        /// <summary>One contour per point: across arm 1 (along angle), back to the centre, then across arm 2 (angle + pi/2).</summary>
        public static void GenCrossContourXld(out HObject cross, HTuple row, HTuple column, HTuple size, HTuple angle)
            => cross = Obj(XldOps.Zip(row, column, size, angle).Select(v =>
            {
                double r = v[0], c = v[1], ur = -Math.Sin(v[3]) * v[2] / 2, uc = Math.Cos(v[3]) * v[2] / 2; // half arm 1; arm 2 is (-uc, ur)
                return (object)new Cont(new[] { r + ur, r - ur, r, r - uc, r + uc }, new[] { c + uc, c - uc, c, c + ur, c - ur });
            }).ToList());

        public static void CircularityXld(HObject xld, out HTuple circularity) => circularity = new HTuple(xld.All<Cont>().Select(XldOps.Circularity).ToArray());

        public static void SmoothContoursXld(HObject contours, out HObject smoothedContours, HTuple numRegrPoints)
            => smoothedContours = Obj(contours.All<Cont>().Select(k => XldOps.Smooth(k, numRegrPoints.I)).ToList());

        /// <summary>Splits contours into straight lines and circular arcs (an ellipse becomes several circular arcs).</summary>
        public static void SegmentContoursXld(HObject contours, out HObject contoursSplit, HTuple mode, HTuple smoothCont, HTuple maxLineDist1, HTuple maxLineDist2)
        {
            string m = mode.S;
            if (m != "lines_ellipses" && m != "lines_circles" && m != "lines") throw new HOperatorException("SegmentContoursXld: unknown mode " + m);
            // In "lines_ellipses" mode the pieces are only lines or circular arcs, just as in
            // "lines_circles". HALCON fits elliptic arcs in that mode.
            contoursSplit = Obj(contours.All<Cont>().SelectMany(k => XldOps.Segment(k, smoothCont.I, maxLineDist1.D, maxLineDist2.D, m != "lines")).ToList());
        }

        public static void GetContourXld(HObject contour, out HTuple row, out HTuple col)
        {
            var k = contour.One<Cont>();
            row = new HTuple(k.R.ToArray()); col = new HTuple(k.C.ToArray());
        }

        public static void GenContourPolygonXld(out HObject contour, HTuple row, HTuple col)
        {
            if (row.Length != col.Length) throw new HOperatorException("GenContourPolygonXld: rows and columns differ in number");
            contour = Obj(new object[] { new Cont(row.DArr, col.DArr) });
        }

        public static void DistancePp(HTuple row1, HTuple column1, HTuple row2, HTuple column2, out HTuple distance)
            => distance = new HTuple(XldOps.Zip(row1, column1, row2, column2).Select(v => XldOps.Dist(v[0], v[1], v[2], v[3])).ToArray());

        public static void TupleMax(HTuple tuple, out HTuple max) => max = tuple.TupleMax();
        public static void TupleMin(HTuple tuple, out HTuple min) => min = tuple.TupleMin();
        public static void TupleMean(HTuple tuple, out HTuple mean) => mean = tuple.TupleMean();
        public static void TupleSortIndex(HTuple tuple, out HTuple indices) => indices = tuple.TupleSortIndex();
    }

    /// <summary>The geometry behind the contour operators.</summary>
    internal static class XldOps
    {
        internal static bool Closed(Cont k) { int n = k.R.Length; return n > 2 && k.R[0] == k.R[n - 1] && k.C[0] == k.C[n - 1]; }
        internal static double Dist(double r1, double c1, double r2, double c2) => Sqrt((r1 - r2) * (r1 - r2) + (c1 - c2) * (c1 - c2));
        internal static HTuple Col(List<double[]> rows, int i) => new HTuple(rows.Select(x => x[i]).ToArray());

        /// <summary>The elements of tuples that broadcast a single value, one double[] per element; none when a tuple is empty.</summary>
        internal static List<double[]> Zip(params HTuple[] ts)
        {
            if (ts.Any(t => t.Length == 0)) return new List<double[]>();
            int n = ts.Max(t => t.Length);
            if (ts.Any(t => t.Length != 1 && t.Length != n)) throw new HOperatorException("tuple lengths differ");
            var a = ts.Select(t => t.DArr).ToArray();
            return Enumerable.Range(0, n).Select(i => a.Select(x => x[x.Length == 1 ? 0 : i]).ToArray()).ToList();
        }

        internal static double Length(Cont k)
        {
            double s = 0;
            for (int i = 1; i < k.R.Length; i++) s += Dist(k.R[i], k.C[i], k.R[i - 1], k.C[i - 1]);
            return s;
        }

        /// <summary>Angle about (r0, c0), counter-clockwise from the column axis.</summary>
        internal static double Phi(double r, double c, double r0, double c0) => Atan2(-(r - r0), c - c0);
        internal static double Wrap(double a) => a - 2 * PI * Round(a / (2 * PI));
        internal static double Norm(double a) { a %= 2 * PI; if (a < 0) a += 2 * PI; return a >= 2 * PI - 1e-12 ? 0 : a; }

        /// <summary>Enclosed area / (pi * (largest distance from the area centroid to a point)^2), at most 1.</summary>
        internal static double Circularity(Cont k)
        {
            int n = k.R.Length;
            double a = 0, cr = 0, cc = 0, d = 0;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                double x = k.C[i] * k.R[j] - k.C[j] * k.R[i];
                a += x; cr += (k.R[i] + k.R[j]) * x; cc += (k.C[i] + k.C[j]) * x;
            }
            if (n < 3 || Abs(a) < 1e-12) return 0;
            cr /= 3 * a; cc /= 3 * a;
            for (int i = 0; i < n; i++) d = Max(d, Dist(k.R[i], k.C[i], cr, cc));
            return Min(1, Abs(a / 2) / (PI * d * d));
        }

        /// <summary>Each point the mean of the num points centred on it: wrapping round a closed contour, the window shrunk at an open one's ends.</summary>
        internal static Cont Smooth(Cont k, int num)
        {
            int n = k.R.Length, half = num / 2;
            bool closed = Closed(k);
            int m = closed ? n - 1 : n;
            if (half < 1 || m < 3) return k;
            if (closed) half = Min(half, (m - 1) / 2);
            var r = new double[n]; var c = new double[n];
            for (int i = 0; i < m; i++)
            {
                int h = closed ? half : Min(half, Min(i, m - 1 - i));
                for (int j = i - h; j <= i + h; j++) { int q = (j % m + m) % m; r[i] += k.R[q]; c[i] += k.C[q]; }
                r[i] /= 2 * h + 1; c[i] /= 2 * h + 1;
            }
            if (closed) { r[m] = r[0]; c[m] = c[0]; }
            return new Cont(r, c);
        }

        /// <summary>The points a fit uses: a closed contour's repeated end dropped, an open one's ends clipped, at most maxNum of them.</summary>
        internal static Cont FitPoints(Cont k, int maxNum, double maxClosure, int clipEnds, out bool closed)
        {
            int n = k.R.Length;
            closed = Closed(k) || (n > 2 && maxClosure > 0 && Dist(k.R[0], k.C[0], k.R[n - 1], k.C[n - 1]) <= maxClosure);
            var idx = Enumerable.Range(0, Closed(k) ? n - 1 : n).ToList();
            if (!closed && clipEnds > 0) idx = idx.Skip(clipEnds).Take(idx.Count - 2 * clipEnds).ToList();
            if (maxNum >= 3 && idx.Count > maxNum) idx = Enumerable.Range(0, maxNum).Select(i => idx[(int)Round(i * (idx.Count - 1.0) / (maxNum - 1))]).ToList();
            if (idx.Count < 3) throw new HOperatorException("fit needs at least 3 points");
            return new Cont(idx.Select(i => k.R[i]).ToArray(), idx.Select(i => k.C[i]).ToArray());
        }

        /// <summary>Kasa fit { row, col, radius } of the points idx; false when they are fewer than 3 or (nearly) collinear.</summary>
        internal static bool Kasa(double[] R, double[] C, int[] idx, out double[] circle)
        {
            circle = null;
            if (idx.Length < 3) return false;
            double mr = idx.Average(i => R[i]), mc = idx.Average(i => C[i]), suu = 0, svv = 0, suv = 0, suuu = 0, svvv = 0, suvv = 0, suuv = 0;
            foreach (int i in idx)
            {
                double u = R[i] - mr, v = C[i] - mc, uu = u * u, vv = v * v;
                suu += uu; svv += vv; suv += u * v; suuu += uu * u; svvv += vv * v; suvv += u * vv; suuv += uu * v;
            }
            double det = suu * svv - suv * suv, b1 = 0.5 * (suuu + suvv), b2 = 0.5 * (svvv + suuv);
            double uc = (b1 * svv - b2 * suv) / det, vc = (suu * b2 - suv * b1) / det;
            circle = new[] { mr + uc, mc + vc, Sqrt(uc * uc + vc * vc + (suu + svv) / idx.Length) };
            return det > 1e-12 * (suu + svv) * (suu + svv);
        }

        internal static double MaxDev(double[] R, double[] C, int[] idx, double[] c) => idx.Max(i => Abs(Dist(R[i], C[i], c[0], c[1]) - c[2]));

        /// <summary>Kasa fit, then `iterations` refits on the points within clip x the residuals' root mean square.</summary>
        internal static double[] FitCircle(double[] R, double[] C, int iterations, double clip)
        {
            var idx = Enumerable.Range(0, R.Length).ToArray();
            if (!Kasa(R, C, idx, out var c)) throw new HOperatorException("circle fit failed: the points are collinear");
            for (int it = 0; it < iterations && clip > 0; it++)
            {
                var d = Enumerable.Range(0, R.Length).Select(i => Abs(Dist(R[i], C[i], c[0], c[1]) - c[2])).ToArray();
                double lim = clip * Sqrt(idx.Average(i => d[i] * d[i]));
                var next = Enumerable.Range(0, R.Length).Where(i => d[i] <= lim).ToArray();
                if (lim < 1e-12 || !Kasa(R, C, next, out var c2)) break;
                idx = next; c = c2;
            }
            return c;
        }

        /// <summary>Smallest enclosing circle as { row, col, radius } (randomised incremental, Welzl style).</summary>
        internal static double[] MinCircle(double[] R, double[] C)
        {
            if (R.Length == 0) throw new HOperatorException("SmallestCircleXld: empty contour");
            var rnd = new Random(1);
            var p = Enumerable.Range(0, R.Length).OrderBy(i => rnd.Next()).ToArray();
            double[] c = { R[p[0]], C[p[0]], 0 };
            Func<int, bool> outside = q => Dist(R[q], C[q], c[0], c[1]) > c[2] * (1 + 1e-12) + 1e-9;
            for (int i = 1; i < p.Length; i++)
            {
                if (!outside(p[i])) continue;
                c = new[] { R[p[i]], C[p[i]], 0 };
                for (int j = 0; j < i; j++)
                {
                    if (!outside(p[j])) continue;
                    int a = p[i], b = p[j];
                    c = new[] { (R[a] + R[b]) / 2, (C[a] + C[b]) / 2, Dist(R[a], C[a], R[b], C[b]) / 2 };
                    for (int k = 0; k < j; k++)
                    {
                        if (!outside(p[k])) continue;
                        double br = R[b] - R[a], bc = C[b] - C[a], qr = R[p[k]] - R[a], qc = C[p[k]] - C[a], d = 2 * (br * qc - bc * qr), b2 = br * br + bc * bc, q2 = qr * qr + qc * qc;
                        if (Abs(d) < 1e-12) continue; // collinear with a and b: not outside but for rounding
                        double ur = (qc * b2 - bc * q2) / d, uc = (br * q2 - qr * b2) / d;
                        c = new[] { R[a] + ur, C[a] + uc, Sqrt(ur * ur + uc * uc) };
                    }
                }
            }
            return c;
        }

        /// <summary>Lines and circular arcs: split at the largest deviation from the chord, first down to maxLineDist1, then until a line or
        /// circle fits within maxLineDist2; then neighbouring pieces are joined again while their union still fits.</summary>
        internal static List<Cont> Segment(Cont k, int smooth, double d1, double d2, bool arcs)
        {
            bool closed = Closed(k);
            int m = closed ? k.R.Length - 1 : k.R.Length;
            if (m < 3) return new List<Cont> { k };
            var s = smooth >= 3 ? Smooth(k, smooth) : k;
            double[] R = s.R, C = s.C;
            Func<int, int, Tuple<int, double>> chord = (a, b) =>
            {
                double r0 = R[a % m], c0 = C[a % m], dr = R[b % m] - r0, dc = C[b % m] - c0, l = Sqrt(dr * dr + dc * dc), bd = -1;
                int best = a + 1;
                for (int i = a + 1; i < b; i++)
                {
                    double x = R[i % m] - r0, y = C[i % m] - c0, dd = l > 1e-9 ? Abs(x * dc - y * dr) / l : Sqrt(x * x + y * y);
                    if (dd > bd) { bd = dd; best = i; }
                }
                return Tuple.Create(best, bd);
            };
            Func<int, int, int[]> span = (a, b) => Enumerable.Range(a, b - a + 1).Select(i => i % m).ToArray();
            Func<int, int, bool> fits = (a, b) => b - a < 2 || chord(a, b).Item2 <= d2 || arcs && Kasa(R, C, span(a, b), out var c) && MaxDev(R, C, span(a, b), c) <= d2;
            var pieces = new List<int[]>();
            Action<int, int> refine = null, ramer = null;
            refine = (a, b) =>
            {
                if (fits(a, b)) { pieces.Add(new[] { a, b }); return; }
                int q = chord(a, b).Item1; refine(a, q); refine(q, b);
            };
            ramer = (a, b) =>
            {
                var t = chord(a, b);
                if (b - a >= 2 && t.Item2 > d1) { ramer(a, t.Item1); ramer(t.Item1, b); } else refine(a, b);
            };
            if (closed)
            {
                int f = Enumerable.Range(1, m - 1).OrderByDescending(i => Dist(R[i], C[i], R[0], C[0])).First();
                ramer(0, f); ramer(f, m);
            }
            else ramer(0, m - 1);
            var joined = new List<int[]> { pieces[0] };
            foreach (var p in pieces.Skip(1))
            {
                var last = joined[joined.Count - 1];
                if (fits(last[0], p[1])) last[1] = p[1]; else joined.Add(p);
            }
            var end = joined[joined.Count - 1];
            if (closed && joined.Count > 1 && fits(end[0], joined[0][1] + m)) { joined[0] = new[] { end[0], joined[0][1] + m }; joined.Remove(end); }
            if (closed && joined.Count == 1 && joined[0][1] - joined[0][0] >= m) return new List<Cont> { k };
            return joined.Select(p => new Cont(span(p[0], p[1]).Select(i => k.R[i]).ToArray(), span(p[0], p[1]).Select(i => k.C[i]).ToArray())).ToList();
        }

        static int Mirror(int i, int n)
        {
            while (i < 0 || i >= n) i = i < 0 ? -i - 1 : 2 * n - 1 - i;
            return i;
        }

        /// <summary>Dilation of a w x h mask by dr rows and dc columns (a box).</summary>
        static bool[] Dilate(bool[] m, int w, int h, int dr, int dc) => Dilate1(Dilate1(m, h, w, w, 1, dc), w, h, 1, w, dr);
        static bool[] Dilate1(bool[] m, int lines, int len, int lineStep, int step, int d)
        {
            var o = new bool[m.Length]; var cnt = new int[len + 1];
            for (int l = 0; l < lines; l++)
            {
                for (int i = 0; i < len; i++) cnt[i + 1] = cnt[i] + (m[l * lineStep + i * step] ? 1 : 0);
                for (int i = 0; i < len; i++) o[l * lineStep + i * step] = cnt[Min(len, i + d + 1)] > cnt[Max(0, i - d)];
            }
            return o;
        }

        static float At(float[] a, int w, int h, int y, int x) => a[Min(h - 1, Max(0, y)) * w + Min(w - 1, Max(0, x))];
        static double Bilinear(float[] a, int w, int h, double fy, double fx)
        {
            int y = (int)Floor(fy), x = (int)Floor(fx);
            double ty = fy - y, tx = fx - x;
            return (1 - ty) * ((1 - tx) * At(a, w, h, y, x) + tx * At(a, w, h, y, x + 1)) + ty * ((1 - tx) * At(a, w, h, y + 1, x) + tx * At(a, w, h, y + 1, x + 1));
        }

        /// <summary>Canny on the domain's bounding box plus a margin; the smoothing sees the whole image, mirrored at its borders.</summary>
        internal static List<Cont> Canny(Img img, double sigma, double low, double high)
        {
            var outp = new List<Cont>();
            if (!img.Dom.Bounds(out int r0, out int c0, out int r1, out int c1)) return outp;
            int W = img.W, H = img.H, rad = Max(1, (int)Ceiling(3 * sigma)), n = 2 * rad + 1;
            int ya = Max(0, r0 - rad - 3), xa = Max(0, c0 - rad - 3), h = Min(H - 1, r1 + rad + 3) - ya + 1, w = Min(W - 1, c1 + rad + 3) - xa + 1;
            // Smoothed only where needed: the domain + 2 px, the row pass rad rows more.
            var dom = img.Dom.ToMask(ya, xa, h, w);
            bool[] n2 = Dilate(dom, w, h, 2, 2), n3 = Dilate(n2, w, h, rad, 0);
            var ker = Enumerable.Range(-rad, n).Select(j => Exp(-j * j / (2 * sigma * sigma))).ToArray();
            double ks = ker.Sum();
            var hs = new float[w * h]; var sm = new float[w * h]; var line = new double[w + n];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w + n - 1; x++) { int q = (y + ya) * W + Mirror(x + xa - rad, W); line[x] = img.B != null ? img.B[0][q] : img.F[0][q]; }
                for (int x = 0; x < w; x++)
                    if (n3[y * w + x]) { double s = 0; for (int j = 0; j < n; j++) s += ker[j] * line[x + j]; hs[y * w + x] = (float)(s / ks); }
            }
            var rows = Enumerable.Range(0, h + n).Select(i => Min(h - 1, Max(0, Mirror(i - rad + ya, H) - ya)) * w).ToArray();
            for (int p = 0; p < w * h; p++)
                if (n2[p]) { double s = 0; for (int j = 0; j < n; j++) s += ker[j] * hs[rows[p / w + j] + p % w]; sm[p] = (float)(s / ks); }
            // Central differences (clamped: the image is mirrored), scaled so that a step of height h peaks at about h, as a
            // smoothed step's slope is h / (sigma sqrt(2 pi)). Amplitudes are right within 1 px of the domain, all that is read.
            double norm = Max(sigma * Sqrt(2 * PI), 2);
            Func<int, double> gy = p => (At(sm, w, h, p / w + 1, p % w) - At(sm, w, h, p / w - 1, p % w)) / 2, gx = p => (At(sm, w, h, p / w, p % w + 1) - At(sm, w, h, p / w, p % w - 1)) / 2;
            var amp = new float[w * h];
            for (int p = 0; p < w * h; p++) if (n2[p]) { double u = gy(p), v = gx(p); amp[p] = (float)(Sqrt(u * u + v * v) * norm); }
            // Non-maximum suppression along the gradient; the sub-pixel point is the vertex of the parabola through the three amplitudes.
            var isEdge = new bool[w * h]; var er = new double[w * h]; var ec = new double[w * h]; var keep = new bool[w * h];
            var seeds = new Stack<int>();
            for (int p = 0; p < w * h; p++)
            {
                double a = amp[p];
                if (!dom[p] || a < low || a <= 0) continue;
                double dy = gy(p) * norm / a, dx = gx(p) * norm / a, y = p / w, x = p % w;
                double ap = Bilinear(amp, w, h, y + dy, x + dx), am = Bilinear(amp, w, h, y - dy, x - dx), den = ap - 2 * a + am;
                if (!(a > am && a >= ap)) continue;
                double t = den < 0 ? Max(-0.5, Min(0.5, (am - ap) / (2 * den))) : 0;
                isEdge[p] = true; er[p] = y + ya + t * dy; ec[p] = x + xa + t * dx;
                if (a >= high) { keep[p] = true; seeds.Push(p); }
            }
            int[] oy = { -1, 0, 0, 1, -1, -1, 1, 1 }, ox = { 0, -1, 1, 0, -1, 1, -1, 1 };
            Func<int, int, int> nb = (p, k) => { int y = p / w + oy[k], x = p % w + ox[k]; return y >= 0 && y < h && x >= 0 && x < w ? y * w + x : -1; };
            // Hysteresis: points above low joined by 8-neighbours to one above high.
            while (seeds.Count > 0)
            {
                int p = seeds.Pop();
                for (int k = 0; k < 8; k++) { int q = nb(p, k); if (q >= 0 && isEdge[q] && !keep[q]) { keep[q] = true; seeds.Push(q); } }
            }
            // Linking into polylines: a free neighbour that leads on is preferred to a dead end, a 4-neighbour to a diagonal one.
            var used = new bool[w * h];
            Func<int, int, int> free = (p, k) => { int q = nb(p, k); return q >= 0 && keep[q] && !used[q] ? q : -1; };
            Func<int, List<int>> trace = p =>
            {
                for (var l = new List<int>(); ; )
                {
                    int best = -1, score = -1;
                    for (int k = 0; k < 8; k++)
                    {
                        int q = free(p, k);
                        if (q < 0) continue;
                        used[q] = true;
                        int sc = (Enumerable.Range(0, 8).Any(k2 => free(q, k2) >= 0) ? 2 : 0) + (k < 4 ? 1 : 0);
                        used[q] = false;
                        if (sc > score) { score = sc; best = q; }
                    }
                    if (best < 0) return l;
                    used[best] = true; l.Add(best); p = best;
                }
            };
            for (int p = 0; p < w * h; p++)
            {
                if (!keep[p] || used[p]) continue;
                used[p] = true;
                var f = trace(p); var b = trace(p);
                b.Reverse(); b.Add(p); b.AddRange(f);
                int e = b[b.Count - 1];
                if (b[0] == p && b.Count > 3 && Abs(e / w - p / w) <= 1 && Abs(e % w - p % w) <= 1) b.Add(p); // a loop
                if (b.Count > 1) outp.Add(new Cont(b.Select(q => er[q]).ToArray(), b.Select(q => ec[q]).ToArray()));
            }
            return outp;
        }
    }
}
