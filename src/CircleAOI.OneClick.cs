/*
 * Measures two nested circles in one image and reports their sizes, roundness and centre offset.
 * `Inspection5` builds one threshold region from a dark-emphasised copy of the image. The inner
 * circle comes from the area-filtered blobs of that region, opened heavily; the outer circle comes
 * from the whole region with its holes filled. A circle is fitted to the smoothed border of each
 * region. Pixel results are scaled by `ratio` and written to fields, tool outputs, form fields and
 * a returned `Result`, while overlays are drawn only when the display flags and window state allow
 * it. A separate check on an eroded copy of the inner area sets `starvedbool5`.
 */
using Adapter;
using CCWin;
using HalconDotNet;
using Kintai.Algorithm;
using QT.VisionWindow;
using Prilatix.ExceptionHelper;
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using VisionControls;
using Xml4ExtensionSerializer;

namespace ZenviNo
{
    public partial class CircleAOI : ToolBase
    {
        #region 函数
        #region CircleAOI
        /// <summary>
        /// `ratio` multiplies every pixel length. The returned `Result` keeps its default contents
        /// when anything throws or when a fitted centre has a coordinate that is not positive.
        /// </summary>
        internal Result Inspection5(HImage hImage, double ratio)
        {
            DelectOutput();
            Result result = new Result();
            try
            {
                // Set before any HALCON call can throw, so a failure before the check at
                // `checkestarved` leaves the flag true.
                starvedbool5 = true;
                HObject ho_Image1, ho_ImageInvert1, ho_RegionDynThresh1;
                HObject ho_ConnectedRegions1, ho_SelectedRegions1, ho_RegionOpening;
                HObject ho_Contours, ho_DstContours;
                HObject ho_Cross, ho_Circle1, ho_RegionClosing, ho_RegionFillUp;
                HObject ho_RegionOpening1, ho_OutCircleBorder, ho_OutCircle;
                HObject ho_Circle, ho_Cross1;
                HObject ho_ero2;
                // Local control variables
                HTuple hv_Row = new HTuple(), hv_Column = new HTuple();
                HTuple hv_Radius = new HTuple(), hv_StartPhi = new HTuple();
                HTuple hv_EndPhi = new HTuple(), hv_PointOrder = new HTuple();
                HTuple hv_Row1 = new HTuple(), hv_Column1 = new HTuple();
                HTuple hv_Radius1 = new HTuple(), hv_StartPhi1 = new HTuple();
                HTuple hv_EndPhi1 = new HTuple(), hv_PointOrder1 = new HTuple();
                HTuple hv_circulatity = new HTuple(), hv_circulatity1 = new HTuple();
                HTuple hv_Distance = new HTuple();
                //Intialize the Empty Objects
                HOperatorSet.GenEmptyObj(out ho_Image1);
                // Each object starts empty so that every later `Dispose` before reuse acts on a
                // valid object, even on the first pass.
                HOperatorSet.GenEmptyObj(out ho_ImageInvert1);
                HOperatorSet.GenEmptyObj(out ho_RegionDynThresh1);
                HOperatorSet.GenEmptyObj(out ho_ConnectedRegions1);
                HOperatorSet.GenEmptyObj(out ho_SelectedRegions1);
                HOperatorSet.GenEmptyObj(out ho_RegionOpening);
                HOperatorSet.GenEmptyObj(out ho_Contours);
                HOperatorSet.GenEmptyObj(out ho_ero2);
                HOperatorSet.GenEmptyObj(out ho_DstContours);
                HOperatorSet.GenEmptyObj(out ho_Cross);
                HOperatorSet.GenEmptyObj(out ho_Circle1);
                HOperatorSet.GenEmptyObj(out ho_RegionClosing);
                HOperatorSet.GenEmptyObj(out ho_RegionFillUp);
                HOperatorSet.GenEmptyObj(out ho_RegionOpening1);
                HOperatorSet.GenEmptyObj(out ho_OutCircleBorder);
                HOperatorSet.GenEmptyObj(out ho_OutCircle);
                HOperatorSet.GenEmptyObj(out ho_Circle);
                HOperatorSet.GenEmptyObj(out ho_Cross1);
                DelectOutput();
                #region 内圆
                ho_ImageInvert1.Dispose();
                // For a byte image, inverting and then subtracting the original gives 255 − 2g,
                // clipped at 0. For example, g = 50 becomes 155 and g = 200 becomes 0, so only
                // pixels darker than about 128 survive and the darkest become brightest.
                HOperatorSet.InvertImage(hImage, out ho_ImageInvert1);
                ho_Image1.Dispose();
                HOperatorSet.SubImage(ho_ImageInvert1, hImage, out ho_Image1, 1, 0);
                ho_RegionDynThresh1.Dispose();
                // This one region feeds both circles: the inner path filters and opens it, and the
                // outer path closes and fills it.
                HOperatorSet.Threshold(ho_Image1, out ho_RegionDynThresh1, thremin1, thremax1);
                ho_ConnectedRegions1.Dispose();
                HOperatorSet.Connection(ho_RegionDynThresh1, out ho_ConnectedRegions1);
                ho_SelectedRegions1.Dispose();
                // Keeps only connected blobs whose area lies between `incircleminarcea` and 500000
                // pixels; smaller specks and oversized regions are dropped before the inner fit.
                HOperatorSet.SelectShape(ho_ConnectedRegions1, out ho_SelectedRegions1, "area",
                    "and", incircleminarcea, 500000);
                ho_RegionOpening.Dispose();
                // An opening with radius 23.5 removes any part of the blobs narrower than about 47
                // pixels, which leaves the round body for circularity and contour extraction.
                HOperatorSet.OpeningCircle(ho_SelectedRegions1, out ho_RegionOpening, 23.5);
                hv_circulatity.Dispose();
                HOperatorSet.Circularity(ho_RegionOpening, out hv_circulatity);
                intcirclecirus = hv_circulatity;
                ho_Contours.Dispose();
                HOperatorSet.GenContourRegionXld(ho_RegionOpening, out ho_Contours, "border");
                // Shrinks the inner region by `Ccerror5` × 100 pixels, so 0.2 gives a 20-pixel
                // margin, and only the gray values inside that shrunken area reach the check.
                HOperatorSet.ErosionCircle(ho_RegionOpening, out ho_ero2, Ccerror5 * 100);
                HOperatorSet.ReduceDomain(hImage, ho_ero2, out reimg5);
                HImage hi = new HImage(reimg5);
               // Multiplies every gray value by `cdirty5` with no offset before the check; for
               // example, 1.5 turns 100 into 150.
               HImage tempimage = hi.ScaleImage(cdirty5, 0);
                starvedbool5 = checkestarved(tempimage);
                // `reimg5` and both wrappers are released right after the check, because nothing
                // later in the method reads them.
                reimg5.Dispose();
                hi.Dispose();
                tempimage.Dispose();
                ho_DstContours.Dispose();
                // Smoothing over 55 contour points evens out the pixel staircase of the region
                // border before the circle fit.
                HOperatorSet.SmoothContoursXld(ho_Contours, out ho_DstContours, 55);
                hv_Row1.Dispose(); hv_Column1.Dispose(); hv_Radius1.Dispose(); hv_StartPhi1.Dispose(); hv_EndPhi1.Dispose(); hv_PointOrder1.Dispose();
                // Algebraic circle fit over all contour points; the fitted row, column and radius
                // become the inner-circle fields.
                HOperatorSet.FitCircleContourXld(ho_DstContours, "algebraic", -1, 0, 0, 3, 2,out hv_Row1, out hv_Column1, out hv_Radius1, out hv_StartPhi1, out hv_EndPhi1, out hv_PointOrder1);
                intcirclerow = hv_Row1;
                intcirclecol = hv_Column1;
                intcircleradiu =  hv_Radius1;
                // Diameter in scaled units, for example radius 400 px with `ratio` 2.5 gives 2000.
                // The form and outputs divide this by 1000 and label the result mm, here 2.
                intcirclemeandis = hv_Radius1 * ratio * 2;
                ho_Cross.Dispose();
                // A 26-pixel cross turned by π/4 rad, which draws as an X on the centre.
                HOperatorSet.GenCrossContourXld(out ho_Cross, hv_Row1, hv_Column1,
                    26, 0.785398);
                ho_Circle1.Dispose();
                HOperatorSet.GenCircle(out ho_Circle1, hv_Row1, hv_Column1, hv_Radius1);

                #endregion

                ho_RegionClosing.Dispose();
                // The outer path starts from the full threshold region, not the area-filtered one.
                // The closing with radius 1.5 bridges one-pixel gaps so that `FillUp` can fill
                // every enclosed hole, including the inner opening, and the border then traces the
                // outer edge only.
                HOperatorSet.ClosingCircle(ho_RegionDynThresh1, out ho_RegionClosing, 1.5);
                ho_RegionFillUp.Dispose();
                HOperatorSet.FillUp(ho_RegionClosing, out ho_RegionFillUp);
                ho_RegionOpening1.Dispose();
                // The small opening with radius 3.5 trims thin spurs that the closing and filling
                // may have left on the outer edge.
                HOperatorSet.OpeningCircle(ho_RegionFillUp, out ho_RegionOpening1, 3.5);
                hv_circulatity1.Dispose();
                HOperatorSet.Circularity(ho_RegionOpening1, out hv_circulatity1);
                outcirclecirus = hv_circulatity1;
                ho_OutCircleBorder.Dispose();
                HOperatorSet.GenContourRegionXld(ho_RegionOpening1, out ho_OutCircleBorder,
                    "border");
                ho_OutCircle.Dispose();
                HOperatorSet.SmoothContoursXld(ho_OutCircleBorder, out ho_OutCircle,
                    55);
                hv_Row.Dispose(); hv_Column.Dispose(); hv_Radius.Dispose(); hv_StartPhi.Dispose(); hv_EndPhi.Dispose(); hv_PointOrder.Dispose();
                HOperatorSet.FitCircleContourXld(ho_OutCircle, "algebraic", -1, 0, 0, 3, 2,out hv_Row, out hv_Column, out hv_Radius, out hv_StartPhi, out hv_EndPhi, out hv_PointOrder);
                ho_Cross1.Dispose();
                HOperatorSet.GenCrossContourXld(out ho_Cross1, hv_Row, hv_Column, 26, 0.785398);
                ho_Circle.Dispose();
                HOperatorSet.GenCircle(out ho_Circle, hv_Row, hv_Column, hv_Radius);
                outcirclerow = hv_Row;
                outcirclecol = hv_Column;
                outcircleradiu = hv_Radius;
                outcirclemeandis = hv_Radius * ratio * 2;
                hv_Distance.Dispose();
                // Distance between the two fitted centres in pixels; the field holds it scaled by
                // `ratio`, and the form and outputs divide it further by 1000.
                HOperatorSet.DistancePp(hv_Row, hv_Column, hv_Row1, hv_Column1, out hv_Distance);
                ccircledistance5 = hv_Distance * ratio;

                #region 界面设置参数

                // The form values update whenever the form is visible, but the overlays appear
                // only if this tool's job is the one selected in the job tree.
                if (UI_CircleAOI.Instance.Visible)
                {
                    if (unitCell.jobName== Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).jobName)
                    {
                        //内外圆显示
                        if (Showcircleo)
                            UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_Cross, "#f300f0");
                        if (Showcircleo)
                            UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_Cross1, "green");
                        if (showBing)
                        {
                            UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_RegionOpening, "#f300f0");
                            UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_RegionOpening1, "green");
                        }
                    }
                    // Diameters and centre distance are shown as `ratio`-scaled pixel values
                    // divided by 1000 and rounded to 5 decimals; circularities are shown unscaled.
                    UI_CircleAOI.Instance.cNumeric5.Value = Math.Round((double)hv_Radius * 2 * ratio / 1000, 5).ToString();
                    UI_CircleAOI.Instance.cNumeric17.Value = Math.Round(hv_circulatity1.D, 5).ToString();
                    UI_CircleAOI.Instance.cNumeric8.Value = Math.Round((double)hv_Radius1 * 2 * ratio / 1000, 5).ToString();
                    UI_CircleAOI.Instance.cNumeric9.Value = Math.Round(hv_circulatity.D, 5).ToString();
                    UI_CircleAOI.Instance.cNumeric15.Value = Math.Round((double)hv_Distance * ratio / 1000, 5).ToString();
                }
#endregion
                #region 全局显示
                // Main-window overlays need `Solution.starfrom` to be set and `Operatoolrun` to be
                // false; colours match the form: magenta for inner, green for outer.
                if (Solution.starfrom)
                {
                    if (!Operatoolrun)
                    {
                        if (Showcircleo)
                            GetImageWindowControl().hwc_imageWindow.DispObj(ho_Cross, "#f300f0");
                        if (Showcircleo)
                            GetImageWindowControl().hwc_imageWindow.DispObj(ho_Cross1, "green");
                        if (showBing)
                        {
                            GetImageWindowControl().hwc_imageWindow.DispObj(ho_RegionOpening, "#f300f0");
                            GetImageWindowControl().hwc_imageWindow.DispObj(ho_RegionOpening1, "green");
                        }
                    }
                }
                #endregion

                #region 输出参数
                // Same five values as the form, in the same /1000 units, published as float
                // outputs.
                AddOutPutParam("外圆孔径", DataType.Float.ToString(), Math.Round((double)hv_Radius * 2 * ratio / 1000, 5));
                AddOutPutParam("同心距", DataType.Float.ToString(), Math.Round((double)hv_Distance * ratio / 1000, 5));
                AddOutPutParam("外圆相似度", DataType.Float.ToString(), Math.Round(outcirclecirus, 5));
                AddOutPutParam("内圆孔径", DataType.Float.ToString(), Math.Round((double)hv_Radius1 * 2 * ratio / 1000, 5));
                AddOutPutParam("内圆相似度", DataType.Float.ToString(), Math.Round(intcirclecirus, 5));
                #region 显示在主窗口
                // Each string packs semicolon-separated fields ending in the label text; the
                // leading number steps by 20 from 100 to 180 across the five lines.
                AddOutPutParam("显示外圆孔径", DataType.String.ToString(), "100;0;green;20;外圆孔径：" + Math.Round((double)hv_Radius * 2 * ratio / 1000, 5) + "mm");
                AddOutPutParam("显示圆心距", DataType.String.ToString(), "120;0;green;20;同心距：" + Math.Round((double)hv_Distance * ratio / 1000, 5) + "mm");
                AddOutPutParam("显示外圆圆度", DataType.String.ToString(), "140;0;green;20;外圆圆度：" + Math.Round(outcirclecirus, 5));
                AddOutPutParam("显示内圆孔径", DataType.String.ToString(), "160;0;green;20;内圆孔径：" + Math.Round((double)hv_Radius1 * 2 * ratio / 1000, 5) + "mm");
                AddOutPutParam("显示内圆圆度", DataType.String.ToString(), "180;0;green;20;内圆圆度：" + Math.Round(intcirclecirus, 5));
                #endregion

                #region 对应产品界面显示
                // Guards against a failed or degenerate fit; when any centre coordinate is zero or
                // negative, `result` stays default even though the outputs above were already
                // published.
                if (intcirclerow > 0 && outcirclerow > 0 && intcirclecol > 0 && outcirclecol > 0)
                {
                    // Recomputes the centre offset from the stored coordinates. It equals
                    // hv_Distance, but this value is in ratio units without the /1000.
                    double distance = (intcirclerow - outcirclerow) * (intcirclerow - outcirclerow) + (intcirclecol - outcirclecol) * (intcirclecol - outcirclecol);
                    double circledis = Math.Sqrt(distance);
                    // Unlike the outputs, these values are scaled by `ratio` only, without the
                    // /1000, and the radius fields hold radii rather than diameters.
                    result.circleCenterDist = circledis * ratio;
                    result.innerCircular = intcirclecirus;
                    result.innerCircleX = intcirclecol * ratio;
                    result.innerCircleY = intcirclerow * ratio;
                    result.innerCircleRadius = intcircleradiu * ratio;
                    result.outterCircular = outcirclecirus;
                    result.outterCircleX = outcirclecol * ratio;
                    result.outterCircleY = outcirclerow * ratio;
                    result.outterCircleRadius = outcircleradiu * ratio;

                }
                #endregion
                // These wrappers are created from the HALCON objects before the originals are
                // disposed in the cleanup below, and they are what goes to the outputs and
                // PaintRgb.
                HXLD innerCross = new HXLD(ho_Cross), outerCross = new HXLD(ho_Cross1);
                // The outer region is the filled, opened one; the inner region is the
                // area-filtered, heavily opened one.
                HRegion outerRegion = new HRegion(ho_RegionOpening1), innerRegion = new HRegion(ho_RegionOpening);
                if (showBing)
                {
                    AddOutPutParam("外胶体", DataType.Region.ToString(), outerRegion);
                    AddOutPutParam("内胶体", DataType.Region.ToString(), innerRegion);
                }
                if (Showcircleo)
                {
                    AddOutPutParam("内圆圆心", DataType.XLD.ToString(), innerCross);
                    AddOutPutParam("外圆圆心", DataType.XLD.ToString(), outerCross);
                }
                // Both regions are painted on every successful run, whether or not `showBing`
                // published them as outputs.
                PaintRgb(outerRegion, 0, 255, 0);
                PaintRgb(innerRegion, 255, 255, 0);
                #endregion
                #region 资源清理
                // Cleanup runs only on the success path, after every wrapper that outlives the
                // method has been built.
                ho_Image1.Dispose();
                ho_ImageInvert1.Dispose();
                ho_RegionDynThresh1.Dispose();
                ho_ConnectedRegions1.Dispose();
                ho_SelectedRegions1.Dispose();
                ho_RegionOpening.Dispose();
                ho_Contours.Dispose();
                ho_DstContours.Dispose();
                ho_Cross.Dispose();
                ho_Circle1.Dispose();
                ho_ero2.Dispose();
                ho_RegionClosing.Dispose();
                ho_RegionFillUp.Dispose();
                ho_RegionOpening1.Dispose();
                ho_OutCircleBorder.Dispose();
                ho_OutCircle.Dispose();
                ho_Circle.Dispose();
                ho_Cross1.Dispose();
                hv_Row.Dispose();
                hv_Column.Dispose();
                hv_Radius.Dispose();
                hv_StartPhi.Dispose();
                hv_EndPhi.Dispose();
                hv_PointOrder.Dispose();
                hv_Row1.Dispose();
                hv_Column1.Dispose();
                hv_Radius1.Dispose();
                hv_StartPhi1.Dispose();
                hv_EndPhi1.Dispose();
                hv_PointOrder1.Dispose();
                hv_circulatity.Dispose();
                hv_circulatity1.Dispose();
                hv_Distance.Dispose();
                #endregion
            }
            catch (Exception ex)
            {
                // If writing the message to the form throws as well, that failure is swallowed and
                // the exception is logged there. The outer log call then records the same
                // exception again.
                try
                {
                   UI_CircleAOI.Instance.Checkresult.Text = "检测错误，请检查参数设置！";
                }
                catch
                {
                    Log.SaveError(ex); 
                }
                Log.SaveError(ex);
            }
            // After a caught exception this is the freshly constructed `Result`, with none of its
            // fields set.
            return result;
        }
        #endregion
        #endregion

    }
}
