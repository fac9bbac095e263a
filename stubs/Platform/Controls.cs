// Plain stand-in of the platform's controls (the platform is not to be had here): thin Windows
// Forms subclasses, the image window HWindow_Final (it keeps what it is given and paints the
// image; it is no HALCON renderer) and the rectangle ROI it draws.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using HalconDotNet;
using ZenviNo;

namespace VisionControls
{
    public class cComboBox : ComboBox
    {
        public cComboBox() { DropDownStyle = ComboBoxStyle.DropDownList; }
        public new string[] Items => base.Items.Cast<object>().Select(o => o.ToString()).ToArray();
        public void Add(string text) => base.Items.Add(text);
        public string TextStr { get => base.Text; set => SelectedItem = value; }
    }

    public class cNumericUpDown : NumericUpDown
    {
        public cNumericUpDown() { Minimum = -10000000; Maximum = 10000000; DecimalPlaces = 2; }
        public new double Value { get => (double)base.Value; set => base.Value = (decimal)value; }
    }

    public class cNumeric : TextBox
    {
        public string Value { get => Text; set => Text = value; }
    }

    public class cCheckBox : CheckBox { }

    public class cTextBox : TextBox
    {
        public string TextStr { get => Text; set => Text = value; }
    }

    /// <summary>The box that names the output a tool is linked to, and the type of that output.</summary>
    public class LinkControls : TextBox
    {
        public DataType DataType { get; set; }
    }
}

namespace ViewWindow.Model
{
    /// <summary>A rectangle drawn on the image window.</summary>
    [Serializable]
    public class ROI
    {
        public double Row1, Column1, Row2, Column2;
        public HRegion getRegion()
        {
            HOperatorSet.GenRectangle1(out HObject rect, Row1, Column1, Row2, Column2);
            return new HRegion(rect);
        }
    }
}

namespace QT.VisionWindow
{
    using ViewWindow.Model;

    /// <summary>The ROIs of an image window.</summary>
    public class RoiView
    {
        public List<ROI> Rois = new List<ROI>();
        public void genRect1(double row1, double col1, double row2, double col2, ref List<ROI> rois)
        {
            rois.Add(new ROI { Row1 = row1, Column1 = col1, Row2 = row2, Column2 = col2 });
            Rois = rois;
        }
        public void displayROI(List<ROI> rois) => Rois = rois;
    }

    public class HWindow_Final : UserControl
    {
        public HObject Image;
        public bool DrawModel;
        public RoiView viewWindow = new RoiView();
        public List<Tuple<HObject, string>> Objects = new List<Tuple<HObject, string>>();
        public List<string> Texts = new List<string>();
        Bitmap shown;

        public HWindow_Final() { BackColor = Color.Black; DoubleBuffered = true; }

        /// <summary>Shows a new image; what was drawn over the old one is dropped.</summary>
        public void HobjectToHimage(HObject image)
        {
            Image = image; Objects.Clear(); Texts.Clear();
            shown?.Dispose(); shown = null;
            var img = image?.Items?.OfType<Img>().FirstOrDefault();
            if (img?.B != null)
            {
                shown = new Bitmap(img.W, img.H, PixelFormat.Format24bppRgb);
                var data = shown.LockBits(new Rectangle(0, 0, img.W, img.H), ImageLockMode.WriteOnly, shown.PixelFormat);
                var row = new byte[data.Stride];
                for (int r = 0; r < img.H; r++)
                {
                    for (int c = 0; c < img.W; c++)
                        for (int k = 0; k < 3; k++) row[c * 3 + k] = img.B[img.B.Length == 3 ? 2 - k : 0][r * img.W + c];
                    Marshal.Copy(row, 0, data.Scan0 + r * data.Stride, data.Stride);
                }
                shown.UnlockBits(data);
            }
            Invalidate();
        }

        public void DispObj(HObject obj, string colour) => Objects.Add(Tuple.Create(obj, colour));
        public void Dispstr(int row, int col, string colour, int size, string font, string text) => Texts.Add(text);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (shown != null) e.Graphics.DrawImage(shown, ClientRectangle);
        }
    }
}
