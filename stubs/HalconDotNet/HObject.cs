// Stand-in for HALCON's iconic objects (HALCON is not to be had here). An HObject is a tuple of
// items, each an image (Img), a region (Rgn) or a contour (Cont); items are never changed once
// made, so objects may share them. HImage, HRegion, HXLD and HXLDCont are views of an HObject
// whose methods hand on to the one implementation in HOperatorSet.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    /// <summary>A region as runs: row Row[i], columns C0[i]..C1[i] inclusive, sorted by row, then column, not overlapping.</summary>
    [Serializable]
    internal sealed class Rgn
    {
        internal readonly int[] Row, C0, C1;
        internal Rgn(int[] row, int[] c0, int[] c1) { Row = row; C0 = c0; C1 = c1; }
        internal static readonly Rgn Empty = new Rgn(new int[0], new int[0], new int[0]);
        internal int Count => Row.Length;
        internal long Area { get { long a = 0; for (int i = 0; i < Row.Length; i++) a += C1[i] - C0[i] + 1; return a; } }

        internal static Rgn Rect(int r0, int c0, int r1, int c1)
        {
            if (r1 < r0 || c1 < c0) return Empty;
            int n = r1 - r0 + 1;
            return new Rgn(Enumerable.Range(r0, n).ToArray(), Enumerable.Repeat(c0, n).ToArray(), Enumerable.Repeat(c1, n).ToArray());
        }

        /// <summary>Inclusive bounding box; false when empty.</summary>
        internal bool Bounds(out int r0, out int c0, out int r1, out int c1)
        {
            r0 = c0 = r1 = c1 = 0;
            if (Row.Length == 0) return false;
            r0 = Row[0]; r1 = Row[Row.Length - 1]; c0 = C0.Min(); c1 = C1.Max();
            return true;
        }

        internal IEnumerable<(int r, int c)> Points()
        {
            for (int i = 0; i < Row.Length; i++)
                for (int c = C0[i]; c <= C1[i]; c++) yield return (Row[i], c);
        }

        /// <summary>Mask of h x w pixels whose top left is (r0, c0); pixels outside are dropped.</summary>
        internal bool[] ToMask(int r0, int c0, int h, int w)
        {
            var m = new bool[h * w];
            for (int i = 0; i < Row.Length; i++)
            {
                int r = Row[i] - r0;
                if (r < 0 || r >= h) continue;
                int a = Math.Max(C0[i] - c0, 0), b = Math.Min(C1[i] - c0, w - 1);
                for (int c = a; c <= b; c++) m[r * w + c] = true;
            }
            return m;
        }

        internal static Rgn FromMask(bool[] m, int r0, int c0, int h, int w)
        {
            var row = new List<int>(); var a = new List<int>(); var b = new List<int>();
            for (int r = 0; r < h; r++)
                for (int c = 0; c < w; c++)
                {
                    if (!m[r * w + c]) continue;
                    int s = c;
                    while (c + 1 < w && m[r * w + c + 1]) c++;
                    row.Add(r + r0); a.Add(s + c0); b.Add(c + c0);
                }
            return new Rgn(row.ToArray(), a.ToArray(), b.ToArray());
        }
    }

    /// <summary>An image: W x H pixels, channels of bytes (Type "byte") or of floats (other types), and its domain.</summary>
    [Serializable]
    internal sealed class Img
    {
        internal int W, H;
        internal string Type = "byte";
        internal byte[][] B;
        internal float[][] F;
        internal Rgn Dom;
        [NonSerialized] internal GCHandle Pin;

        internal Img(int w, int h, byte[][] b, Rgn dom) { W = w; H = h; B = b; Dom = dom ?? Rgn.Rect(0, 0, h - 1, w - 1); }
        internal Img(int w, int h, string type, float[][] f, Rgn dom) { W = w; H = h; Type = type; F = f; Dom = dom ?? Rgn.Rect(0, 0, h - 1, w - 1); }
        internal int Channels => B != null ? B.Length : F.Length;
        internal Img WithDomain(Rgn dom) => B != null ? new Img(W, H, B, dom) : new Img(W, H, Type, F, dom);
        internal bool[] DomainMask() => Dom.ToMask(0, 0, H, W);
        internal static byte Clip(double v) => v <= 0 ? (byte)0 : v >= 255 ? (byte)255 : (byte)Math.Round(v);
    }

    /// <summary>A contour: points (R[i], C[i]) in order; closed when its last point equals its first.</summary>
    [Serializable]
    internal sealed class Cont
    {
        internal readonly double[] R, C;
        internal Cont(double[] r, double[] c) { R = r; C = c; }
    }

    [Serializable]
    public class HObject : IDisposable
    {
        internal List<object> Items;

        public HObject() { }
        public HObject(HObject obj) { Items = obj?.Items?.ToList(); }
        internal HObject(IEnumerable<object> items) { Items = items.ToList(); }

        public bool IsInitialized() => Items != null;
        public void Dispose() { Items = null; }
        public int CountObj() => Need().Count;

        internal List<object> Need() => Items ?? throw new HOperatorException("uninitialized object");
        internal IEnumerable<T> All<T>() => Need().Select(o => o is T t ? t : throw new HOperatorException("wrong object type: " + o.GetType().Name));
        internal T One<T>() { var l = All<T>().ToList(); return l.Count == 1 ? l[0] : throw new HOperatorException("expected one object, got " + l.Count); }
    }

    [Serializable]
    public class HImage : HObject
    {
        public HImage() { }
        public HImage(HObject obj) : base(obj) { }
        internal HImage(Img img) : base(new object[] { img }) { }

        /// <summary>Reads a picture file as a grey byte image.</summary>
        public HImage(string fileName)
        {
            // This stub reads the file through System.Drawing.Bitmap and always yields one grey
            // byte channel, weighting R, G and B by 299, 587 and 114 per thousand and rounding.
            // HALCON's reader instead keeps a colour file as three channels and reports a failed
            // read as HOperatorException, whereas here an unreadable file fails with Bitmap's own
            // exception.
            using (var bmp = new Bitmap(fileName))
            {
                int w = bmp.Width, h = bmp.Height;
                var data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var raw = new byte[data.Stride * h];
                Marshal.Copy(data.Scan0, raw, 0, raw.Length);
                bmp.UnlockBits(data);
                var g = new byte[w * h];
                for (int r = 0; r < h; r++)
                    for (int c = 0; c < w; c++)
                    {
                        int p = r * data.Stride + c * 4;
                        g[r * w + c] = (byte)((raw[p + 2] * 299 + raw[p + 1] * 587 + raw[p] * 114 + 500) / 1000);
                    }
                Items = new List<object> { new Img(w, h, new[] { g }, null) };
            }
        }

        public void GetImageSize(out int width, out int height) { var i = One<Img>(); width = i.W; height = i.H; }
        public HImage Clone() => new HImage(this);
        public HImage ReduceDomain(HRegion region) { HOperatorSet.ReduceDomain(this, region, out HObject o); return new HImage(o); }
        public HImage InvertImage() { HOperatorSet.InvertImage(this, out HObject o); return new HImage(o); }
        public HImage SubImage(HImage b, double mult, double add) { HOperatorSet.SubImage(this, b, out HObject o, mult, add); return new HImage(o); }
        public HImage ScaleImage(double mult, double add) { HOperatorSet.ScaleImage(this, out HObject o, mult, add); return new HImage(o); }
        public HRegion Threshold(double min, double max) { HOperatorSet.Threshold(this, out HObject o, min, max); return new HRegion(o); }
        public HImage PaintRegion(HRegion region, HTuple grayval, string type) { HOperatorSet.PaintRegion(region, this, out HObject o, grayval, type); return new HImage(o); }
        public HImage PaintRegion(HRegion region, double grayval, string type) => PaintRegion(region, new HTuple(grayval), type);
        public HImage PaintXld(HXLD xld, HTuple grayval) { HOperatorSet.PaintXld(xld, this, out HObject o, grayval); return new HImage(o); }
        public HImage PaintXld(HXLD xld, double grayval) => PaintXld(xld, new HTuple(grayval));
        public HImage Compose3(HImage g, HImage b) { HOperatorSet.Compose3(this, g, b, out HObject o); return new HImage(o); }
        public int CountChannels() { HOperatorSet.CountChannels(this, out HTuple n); return n.I; }
        public void WriteImage(string format, int fillColor, string fileName) => HOperatorSet.WriteImage(this, format, fillColor, fileName);
        public HImage RftGeneric(string direction, string norm, string resultType, int width) { HOperatorSet.RftGeneric(this, out HObject o, direction, norm, resultType, width); return new HImage(o); }
        public HImage ConvolFft(HImage filter) { HOperatorSet.ConvolFft(this, filter, out HObject o); return new HImage(o); }
        public void GenGaussFilter(double sigma1, double sigma2, double phi, string norm, string mode, int width, int height)
        {
            HOperatorSet.GenGaussFilter(out HObject o, sigma1, sigma2, phi, norm, mode, width, height);
            Items = o.Items;
        }
    }

    [Serializable]
    public class HRegion : HObject
    {
        public HRegion() { }
        public HRegion(HObject obj) : base(obj) { }

        public HRegion ClosingCircle(double radius) { HOperatorSet.ClosingCircle(this, out HObject o, radius); return new HRegion(o); }
        public HRegion OpeningCircle(double radius) { HOperatorSet.OpeningCircle(this, out HObject o, radius); return new HRegion(o); }
        public HRegion ErosionCircle(double radius) { HOperatorSet.ErosionCircle(this, out HObject o, radius); return new HRegion(o); }
        public HRegion ShapeTrans(string type) { HOperatorSet.ShapeTrans(this, out HObject o, type); return new HRegion(o); }
        public HRegion Difference(HRegion sub) { HOperatorSet.Difference(this, sub, out HObject o); return new HRegion(o); }
        public HRegion Intersection(HRegion other) { HOperatorSet.Intersection(this, other, out HObject o); return new HRegion(o); }
        public HRegion FillUp() { HOperatorSet.FillUp(this, out HObject o); return new HRegion(o); }
        public HRegion Connection() { HOperatorSet.Connection(this, out HObject o); return new HRegion(o); }
        public HRegion SelectShapeStd(string shape, double percent) { HOperatorSet.SelectShapeStd(this, out HObject o, shape, percent); return new HRegion(o); }
        public HRegion SelectShape(string features, string operation, double min, double max) { HOperatorSet.SelectShape(this, out HObject o, features, operation, min, max); return new HRegion(o); }
        public HRegion SelectObj(int index) { HOperatorSet.SelectObj(this, out HObject o, index); return new HRegion(o); }
        public HXLDCont GenContourRegionXld(string mode) { HOperatorSet.GenContourRegionXld(this, out HObject o, mode); return new HXLDCont(o); }
        public HTuple Contlength() { HOperatorSet.Contlength(this, out HTuple l); return l; }
        public HTuple AreaCenter(out HTuple row, out HTuple column) { HOperatorSet.AreaCenter(this, out HTuple a, out row, out column); return a; }
    }

    [Serializable]
    public class HXLD : HObject
    {
        public HXLD() { }
        public HXLD(HObject obj) : base(obj) { }
    }

    [Serializable]
    public class HXLDCont : HXLD
    {
        public HXLDCont() { }
        public HXLDCont(HObject obj) : base(obj) { }

        public void GenCrossContourXld(HTuple row, HTuple column, HTuple size, HTuple angle)
        {
            HOperatorSet.GenCrossContourXld(out HObject o, row, column, size, angle);
            Items = o.Items;
        }

        public void FitEllipseContourXld(string algorithm, int maxNumPoints, double maxClosureDist, int clippingEndPoints, int vossTabSize, int iterations, double clippingFactor,
            out HTuple row, out HTuple column, out HTuple phi, out HTuple radius1, out HTuple radius2, out HTuple startPhi, out HTuple endPhi, out HTuple pointOrder)
            => HOperatorSet.FitEllipseContourXld(this, algorithm, maxNumPoints, maxClosureDist, clippingEndPoints, vossTabSize, iterations, clippingFactor,
                out row, out column, out phi, out radius1, out radius2, out startPhi, out endPhi, out pointOrder);
    }

    public class HOperatorException : Exception
    {
        public HOperatorException(string message) : base(message) { }
    }

    /// <summary>Releases the temporary tuples of a block; this replacement has nothing to release.</summary>
    public class HDevDisposeHelper : IDisposable
    {
        public void Dispose() { }
    }
}
