// Stand-in for HALCON's operators (HALCON is not to be had here), part 2: images.
// Point operators and filters work on the whole pixel array and keep the domain; byte results
// are rounded and clipped to 0..255, float results are not clipped.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        public static void InvertImage(HObject image, out HObject imageInvert)
            => imageInvert = Obj(image.All<Img>().Select(i => Pix.Map(i, i.Dom, (c, k) => i.B != null ? 255 - i.B[c][k] : -i.F[c][k])));

        /// <summary>(a - b) * mult + add; the domain is the intersection of both domains.</summary>
        public static void SubImage(HObject imageMinuend, HObject imageSubtrahend, out HObject imageSub, HTuple mult, HTuple add)
        {
            double m = mult.D, a0 = add.D;
            imageSub = Obj(Pix.Pairs(imageMinuend, imageSubtrahend).Select(p =>
            {
                Img a = p.Item1, b = p.Item2;
                Pix.SameSize(a, b);
                if (a.Channels != b.Channels || a.Type != b.Type) throw new HOperatorException("SubImage: channels or types differ");
                var dom = ReferenceEquals(a.Dom, b.Dom) ? a.Dom : RegionAlg.Combine(a.Dom, b.Dom, true);
                return Pix.Map(a, dom, (c, k) => (Pix.Get(a, c, k) - Pix.Get(b, c, k)) * m + a0);
            }));
        }

        public static void ScaleImage(HObject image, out HObject imageScaled, HTuple mult, HTuple add)
        {
            double m = mult.D, a = add.D;
            imageScaled = Obj(image.All<Img>().Select(i => Pix.Map(i, i.Dom, (c, k) => Pix.Get(i, c, k) * m + a)));
        }

        /// <summary>Mean over a w x h box centred on each pixel, the image mirrored at its borders.</summary>
        public static void MeanImage(HObject image, out HObject imageMean, HTuple maskWidth, HTuple maskHeight)
            => imageMean = Obj(image.All<Img>().Select(i => { var mean = Pix.Means(i, maskWidth.I, maskHeight.I); return Pix.Map(i, i.Dom, (c, k) => mean[c][k]); }));

        /// <summary>round((g - mean) * factor) + g.</summary>
        public static void Emphasize(HObject image, out HObject imageEmphasize, HTuple maskWidth, HTuple maskHeight, HTuple factor)
        {
            double f = factor.D;
            imageEmphasize = Obj(image.All<Img>().Select(i =>
            {
                var mean = Pix.Means(i, maskWidth.I, maskHeight.I);
                return Pix.Map(i, i.Dom, (c, k) => { double g = Pix.Get(i, c, k), d = (g - mean[c][k]) * f; return (i.B != null ? Math.Round(d) : d) + g; });
            }));
        }

        /// <summary>One region: the domain pixels whose first channel has min &lt;= g &lt;= max.</summary>
        public static void Threshold(HObject image, out HObject region, HTuple minGray, HTuple maxGray)
        {
            double lo = minGray.D, hi = maxGray.D;
            region = Obj(image.All<Img>().Select(i =>
            {
                var m = i.DomainMask();
                for (int k = 0; k < m.Length; k++) m[k] = m[k] && Pix.Get(i, 0, k) >= lo && Pix.Get(i, 0, k) <= hi;
                return Rgn.FromMask(m, 0, 0, i.H, i.W);
            }));
        }

        /// <summary>The image with the regions painted ("fill": all pixels, "margin": pixels with a 4-neighbour outside); full domain.</summary>
        public static void PaintRegion(HObject region, HObject image, out HObject imageResult, HTuple grayval, HTuple type)
        {
            string t = type.S;
            if (t != "fill" && t != "margin") throw new HOperatorException("PaintRegion: unknown type " + t);
            var regs = region.All<Rgn>().ToList();
            imageResult = Obj(image.All<Img>().Select(i =>
            {
                int w = i.W + 2, h = i.H + 2; // one pixel around the image, so the margin is right at its border
                var on = new bool[i.W * i.H];
                foreach (var r in regs)
                {
                    var m = r.ToMask(-1, -1, h, w);
                    for (int y = 1; y < h - 1; y++)
                        for (int x = 1, k = y * w + 1; x < w - 1; x++, k++)
                            if (m[k] && (t == "fill" || !m[k - 1] || !m[k + 1] || !m[k - w] || !m[k + w])) on[(y - 1) * i.W + x - 1] = true;
                }
                return Pix.Paint(i, on, grayval, null);
            }));
        }

        /// <summary>The image with the pixels along each contour's polyline painted; the domain is kept.</summary>
        public static void PaintXld(HObject xld, HObject image, out HObject imageResult, HTuple grayval)
        {
            var conts = xld.All<Cont>().ToList();
            imageResult = Obj(image.All<Img>().Select(i =>
            {
                var on = new bool[i.W * i.H];
                void Put(double r, double c)
                {
                    int y = (int)Math.Round(r), x = (int)Math.Round(c);
                    if (y >= 0 && y < i.H && x >= 0 && x < i.W) on[y * i.W + x] = true;
                }
                foreach (var ct in conts)
                    for (int k = 0; k < ct.R.Length; k++)
                    {
                        int j = Math.Max(k - 1, 0); // segment j..k; a first "segment" of the start point alone
                        double dr = ct.R[k] - ct.R[j], dc = ct.C[k] - ct.C[j], n = Math.Max(1, Math.Ceiling(Math.Max(Math.Abs(dr), Math.Abs(dc))));
                        for (int s = 0; s <= n; s++) Put(ct.R[j] + dr * s / n, ct.C[j] + dc * s / n);
                    }
                return Pix.Paint(i, on, grayval, i.Dom);
            }));
        }

        public static void Compose3(HObject image1, HObject image2, HObject image3, out HObject multiChannelImage)
        {
            var l = new[] { image1, image2, image3 }.Select(o => o.All<Img>().ToList()).ToList();
            if (l[1].Count != l[0].Count || l[2].Count != l[0].Count) throw new HOperatorException("Compose3: object counts differ");
            multiChannelImage = Obj(l[0].Select((a, k) =>
            {
                var all = l.Select(x => x[k]).ToList();
                foreach (var x in all)
                {
                    Pix.SameSize(a, x);
                    if (x.Channels != 1 || x.Type != a.Type) throw new HOperatorException("Compose3: needs one-channel images of one type");
                }
                return a.B != null ? new Img(a.W, a.H, all.Select(x => x.B[0]).ToArray(), a.Dom) : new Img(a.W, a.H, a.Type, all.Select(x => x.F[0]).ToArray(), a.Dom);
            }));
        }

        public static void CountChannels(HObject multiChannelImage, out HTuple channels)
            => channels = new HTuple(multiChannelImage.All<Img>().Select(i => i.Channels).ToArray());

        /// <summary>"argb": one byte channel, per pixel the 4 bytes of a Format32bppArgb bitmap in memory (B, G, R, A).</summary>
        public static void InterleaveChannels(HObject multichannelImage, out HObject interleavedImage, HTuple pixelFormat, HTuple rowBytes, HTuple alpha)
        {
            if (pixelFormat.S != "argb") throw new HOperatorException("InterleaveChannels: unsupported format " + pixelFormat.S);
            byte al = Img.Clip(alpha.D);
            interleavedImage = Obj(multichannelImage.All<Img>().Select(i =>
            {
                if (i.B == null || i.Channels != 1 && i.Channels != 3) throw new HOperatorException("InterleaveChannels: needs 1 or 3 byte channels");
                int stride = rowBytes.Length == 1 && rowBytes.V[0] is string s ? (s == "match" ? 4 * i.W : -1) : rowBytes.I;
                if (stride < 4 * i.W) throw new HOperatorException("InterleaveChannels: bad row bytes " + rowBytes.ToString());
                byte[] r = i.B[0], g = i.B[i.Channels == 3 ? 1 : 0], b = i.B[i.Channels == 3 ? 2 : 0];
                var o = new byte[stride * i.H];
                for (int y = 0; y < i.H; y++)
                    for (int x = 0, k = y * i.W, p = y * stride; x < i.W; x++, k++, p += 4) { o[p] = b[k]; o[p + 1] = g[k]; o[p + 2] = r[k]; o[p + 3] = al; }
                return new Img(stride, i.H, new[] { o }, null);
            }));
        }

        /// <summary>Pointer to the pinned pixels of the first channel (rows packed); pinned once, released when the image is collected.</summary>
        public static void GetImagePointer1(HObject image, out HTuple pointer, out HTuple type, out HTuple width, out HTuple height)
        {
            var i = image.One<Img>();
            lock (i)
                if (!i.Pin.IsAllocated)
                {
                    i.Pin = GCHandle.Alloc(i.B != null ? (object)i.B[0] : i.F[0], GCHandleType.Pinned);
                    Pix.Pins.Add(i, new Pix.Unpin { H = i.Pin });
                }
            pointer = new HTuple(i.Pin.AddrOfPinnedObject());
            type = i.Type; width = i.W; height = i.H;
        }

        /// <summary>Writes a grey or colour picture file; pixels outside the domain get fillColor (one value, or one per channel).</summary>
        public static void WriteImage(HObject image, HTuple format, HTuple fillColor, HTuple fileName)
        {
            var i = image.One<Img>();
            string fmt = format.S.ToLowerInvariant(), name = fileName.S;
            var f = fmt == "jpg" || fmt == "jpeg" ? ImageFormat.Jpeg : fmt == "png" ? ImageFormat.Png : fmt == "bmp" ? ImageFormat.Bmp
                : throw new HOperatorException("WriteImage: unsupported format " + fmt);
            string ext = Path.GetExtension(name.Replace('\\', '/')).TrimStart('.').ToLowerInvariant(); // callers write backslash paths
            if (ext != fmt && !(f == ImageFormat.Jpeg && (ext == "jpg" || ext == "jpeg"))) name += "." + fmt;
            var fill = fillColor.DArr;
            if (i.Channels != 1 && i.Channels != 3 || i.Type == "complex" || fill.Length != 1 && fill.Length != i.Channels)
                throw new HOperatorException("WriteImage: needs 1 or 3 channels and 1 fill value or 1 per channel");
            var dom = i.DomainMask();
            using (var bmp = new Bitmap(i.W, i.H, PixelFormat.Format24bppRgb))
            {
                var data = bmp.LockBits(new Rectangle(0, 0, i.W, i.H), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                var raw = new byte[data.Stride * i.H];
                for (int c = 0; c < 3; c++)
                {
                    int ch = i.Channels == 3 ? c : 0;
                    byte fv = Img.Clip(fill[fill.Length == 1 ? 0 : ch]);
                    for (int y = 0; y < i.H; y++)
                        for (int x = 0, k = y * i.W; x < i.W; x++, k++)
                            raw[y * data.Stride + x * 3 + 2 - c] = dom[k] ? Img.Clip(Pix.Get(i, ch, k)) : fv; // stored B, G, R
                }
                Marshal.Copy(raw, 0, data.Scan0, raw.Length);
                bmp.UnlockBits(data);
                using (var s = File.Create(name)) bmp.Save(s, f);
            }
        }

        /// <summary>Plain 2-D DFT. "to_freq": real image to its W/2+1 first spectrum columns (complex); "from_freq": back to a width x H image.</summary>
        public static void RftGeneric(HObject image, out HObject imageFFT, HTuple direction, HTuple norm, HTuple resultType, HTuple width)
        {
            string dir = direction.S, rt = resultType.S, nm = norm.S;
            bool fwd = dir == "to_freq";
            if (!fwd && dir != "from_freq") throw new HOperatorException("RftGeneric: unknown direction " + dir);
            if (fwd ? rt != "complex" : rt != "byte" && rt != "real") throw new HOperatorException("RftGeneric: unsupported result type " + rt);
            imageFFT = Obj(image.All<Img>().Select(i =>
            {
                int w = fwd ? i.W : width.I, h = i.H, cw = w / 2 + 1, n = w * h;
                if (fwd == (i.Type == "complex") || !fwd && i.W != cw) throw new HOperatorException("RftGeneric: wrong input type or width");
                double s = nm == "none" ? 1 : nm == "sqrt" ? 1 / Math.Sqrt(n) : nm == "n" ? 1.0 / n : throw new HOperatorException("RftGeneric: unknown norm " + nm);
                var chans = Enumerable.Range(0, i.Channels).Select(c =>
                {
                    double[] re = new double[n], im = new double[n];
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++)
                            if (fwd) re[y * w + x] = Pix.Get(i, c, y * w + x);
                            else
                            {   // the missing columns by Hermitian symmetry: X[y, x] = conj(X[-y, -x])
                                int k = x < cw ? y * cw + x : (h - y) % h * cw + w - x;
                                re[y * w + x] = i.F[c][2 * k]; im[y * w + x] = x < cw ? i.F[c][2 * k + 1] : -i.F[c][2 * k + 1];
                            }
                    Pix.Dft2(re, im, w, h, fwd ? -1 : 1);
                    if (!fwd) return re.Select(v => (float)(v * s)).ToArray();
                    var o = new float[2 * cw * h];
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < cw; x++) { o[2 * (y * cw + x)] = (float)(re[y * w + x] * s); o[2 * (y * cw + x) + 1] = (float)(im[y * w + x] * s); }
                    return o;
                }).ToArray();
                return fwd ? new Img(cw, h, "complex", chans, null) : rt == "real" ? new Img(w, h, "real", chans, null)
                    : new Img(w, h, chans.Select(ch => ch.Select(v => Img.Clip(v)).ToArray()).ToArray(), null);
            }));
        }

        /// <summary>Real (width/2+1) x height image in "rft" layout: the spectrum of a Gaussian, 1 at frequency 0 (sigma 0: all ones).</summary>
        public static void GenGaussFilter(out HObject imageGauss, HTuple sigma1, HTuple sigma2, HTuple phi, HTuple norm, HTuple mode, HTuple width, HTuple height)
        {
            if (mode.S != "rft") throw new HOperatorException("GenGaussFilter: unsupported mode " + mode.S);
            int w = width.I, h = height.I, cw = w / 2 + 1;
            double s1 = sigma1.D, s2 = sigma2.D, cp = Math.Cos(phi.D), sp = Math.Sin(phi.D);
            double sc = norm.S == "none" ? 1 : norm.S == "n" ? 1.0 / (w * h) : throw new HOperatorException("GenGaussFilter: unknown norm " + norm.S);
            var o = new float[cw * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < cw; x++)
                {
                    double fr = (y <= h / 2 ? y : y - h) / (double)h, fc = x / (double)w;
                    double u = fc * cp - fr * sp, v = fc * sp + fr * cp; // frequency along phi (rows point down) and across
                    o[y * cw + x] = (float)(sc * Math.Exp(-2 * Math.PI * Math.PI * (s1 * s1 * u * u + s2 * s2 * v * v)));
                }
            imageGauss = Obj(new[] { new Img(cw, h, "real", new[] { o }, null) });
        }

        /// <summary>Complex spectrum times a real one-channel filter of the same size, pixel by pixel.</summary>
        public static void ConvolFft(HObject imageFFT, HObject imageFilter, out HObject imageConvol)
            => imageConvol = Obj(Pix.Pairs(imageFFT, imageFilter).Select(p =>
            {
                Img a = p.Item1, f = p.Item2;
                if (a.Type != "complex" || f.Type == "complex" || f.Channels != 1) throw new HOperatorException("ConvolFft: needs a complex image and a real filter");
                Pix.SameSize(a, f);
                return Pix.Map(a, a.Dom, (c, k) => a.F[c][k] * Pix.Get(f, 0, k / 2));
            }));

        static class Pix
        {
            internal static double Get(Img i, int c, int k) => i.B != null ? i.B[c][k] : i.F[c][k];

            internal static void SameSize(Img a, Img b) { if (a.W != b.W || a.H != b.H) throw new HOperatorException("image sizes differ"); }

            /// <summary>The images of a and b in pairs; a single b goes with every a.</summary>
            internal static IEnumerable<Tuple<Img, Img>> Pairs(HObject a, HObject b)
            {
                var la = a.All<Img>().ToList(); var lb = b.All<Img>().ToList();
                if (lb.Count != la.Count && lb.Count != 1) throw new HOperatorException("object counts differ");
                return la.Select((x, k) => Tuple.Create(x, lb[lb.Count == 1 ? 0 : k]));
            }

            /// <summary>An image like i with values f(channel, index) (byte: rounded, clipped) and domain dom (null: full).</summary>
            internal static Img Map(Img i, Rgn dom, Func<int, int, double> f)
            {
                if (i.B != null) return new Img(i.W, i.H, i.B.Select((ch, c) => { var o = new byte[ch.Length]; for (int k = 0; k < o.Length; k++) o[k] = Img.Clip(f(c, k)); return o; }).ToArray(), dom);
                return new Img(i.W, i.H, i.Type, i.F.Select((ch, c) => { var o = new float[ch.Length]; for (int k = 0; k < o.Length; k++) o[k] = (float)f(c, k); return o; }).ToArray(), dom);
            }

            /// <summary>A copy of i with the pixels marked in on set to grayval (one value, or one per channel).</summary>
            internal static Img Paint(Img i, bool[] on, HTuple grayval, Rgn dom)
            {
                var v = grayval.DArr;
                if (v.Length != 1 && v.Length != i.Channels || i.Type == "complex") throw new HOperatorException("paint: bad grey values or complex image");
                return Map(i, dom, (c, k) => on[k] ? v[v.Length == 1 ? 0 : c] : Get(i, c, k));
            }

            /// <summary>Box means of every channel: running sums along rows, then down the columns; borders mirrored (-1 -> 1).</summary>
            internal static double[][] Means(Img i, int mw, int mh)
            {
                if (mw < 1 || mh < 1 || i.Type == "complex") throw new HOperatorException("mean: bad mask size or complex image");
                int w = i.W, h = i.H;
                int[] cols = Enumerable.Range(0, w + mw).Select(k => Mirror(k - (mw - 1) / 2, w)).ToArray(), rows = Enumerable.Range(0, h + mh).Select(k => Mirror(k - (mh - 1) / 2, h)).ToArray();
                return Enumerable.Range(0, i.Channels).Select(c =>
                {
                    var t = new double[w * h];
                    for (int y = 0; y < h; y++)
                    {
                        int o = y * w; double s = 0;
                        for (int k = 0; k < mw; k++) s += Get(i, c, o + cols[k]);
                        for (int x = 0; x < w; x++) { t[o + x] = s; s += Get(i, c, o + cols[x + mw]) - Get(i, c, o + cols[x]); }
                    }
                    var sum = new double[w]; var res = new double[w * h]; double q = 1.0 / (mw * mh);
                    for (int k = 0; k < mh; k++) for (int x = 0; x < w; x++) sum[x] += t[rows[k] * w + x];
                    for (int y = 0; y < h; y++)
                    {
                        int o = y * w, add = rows[y + mh] * w, sub = rows[y] * w;
                        for (int x = 0; x < w; x++) { res[o + x] = sum[x] * q; sum[x] += t[add + x] - t[sub + x]; }
                    }
                    return res;
                }).ToArray();
            }

            static int Mirror(int i, int n)
            {
                int p = Math.Max(2 * (n - 1), 1);
                i = (i % p + p) % p;
                return i < n ? i : p - i;
            }

            /// <summary>2-D DFT of a w x h complex array in place (sign -1 forward, +1 backward), O(n^2) per row and column.</summary>
            internal static void Dft2(double[] re, double[] im, int w, int h, int sign)
            {
                Lines(re, im, h, w, 1, w, sign);
                Lines(re, im, w, h, w, 1, sign);
            }

            /// <summary>1-D DFTs of count lines of length n; element j of line l at l * step + j * stride.</summary>
            static void Lines(double[] re, double[] im, int count, int n, int stride, int step, int sign)
            {
                double[] cs = new double[n], sn = new double[n], xr = new double[n], xi = new double[n];
                for (int j = 0; j < n; j++) { cs[j] = Math.Cos(2 * Math.PI * j / n); sn[j] = sign * Math.Sin(2 * Math.PI * j / n); }
                for (int l = 0; l < count; l++)
                {
                    for (int j = 0; j < n; j++) { xr[j] = re[l * step + j * stride]; xi[j] = im[l * step + j * stride]; }
                    for (int k = 0; k < n; k++)
                    {
                        double sr = 0, si = 0;
                        for (int j = 0, p = 0; j < n; j++, p = p + k < n ? p + k : p + k - n) { sr += xr[j] * cs[p] - xi[j] * sn[p]; si += xr[j] * sn[p] + xi[j] * cs[p]; }
                        re[l * step + k * stride] = sr; im[l * step + k * stride] = si;
                    }
                }
            }

            // Pinned pixel arrays (GetImagePointer1) are released once their image is garbage.
            internal static readonly ConditionalWeakTable<Img, Unpin> Pins = new ConditionalWeakTable<Img, Unpin>();
            internal sealed class Unpin { internal GCHandle H; ~Unpin() { if (H.IsAllocated) H.Free(); } }
        }
    }
}
