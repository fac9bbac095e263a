/*
 * Measures two roughly concentric circles in a grayscale image and reports their center distance
 * and diameters as tool outputs. Inspection4 finds both circles itself. It stretches the image
 * contrast and thresholds it to a dark, hole-filled blob. The bright area inside that blob gives
 * the inner circle, from its smallest enclosing circle. The long border segments of the blob near
 * the hole give the outer circle, through an algebraic circle fit. Inspection4exa does no image
 * processing and uses inner and outer circle values already held in fields. Both methods clear
 * earlier outputs, draw crosses in the dialog or main window depending on UI state, publish the
 * same named output params, and fill the returned Result only at the end of the try block.
 */
using System;
using HalconDotNet;
using System.Windows.Forms;
using Halcon_Eslov;
using VisionCore363;
//初体验 功能模块 散件备注直接备注功能模块名字即可 
namespace ZenviNo
{
    public partial class CircleAOI : ToolBase
    {    
        //处理方法主体
        internal Result Inspection4(HImage ho_Image, double ratio)
        {
            // The Result keeps its default values unless the try block runs to its end, so any
            // exception returns a Result with no measurement set.
            Result result = new Result();//保存计算结果的结构体
            // Clears earlier output params so the AddOutPutParam calls below start from an empty
            // list for this run.
            base.DelectOutput();
            try
            {
                // Each iconic object is created empty below and disposed before every
                // reassignment, because HALCON objects hold native memory that Dispose releases.
                HObject ho_ImageInvert, ho_ImageSub, ho_Region;
                HObject ho_RegionFillUp, ho_ConnectedRegions;
                HObject ho_SelectedRegions, ho_ImageReduced, ho_Region1;
                HObject ho_ConnectedRegions1, ho_SelectedRegions1, ho_RegionTrans;
                HObject ho_ErosionCircle, ho_ErosionCircle1;
                HObject ho_Contours;
                HObject ho_Pheripheral, ho_CircleO;
                HObject ho_Contours1, ho_ContoursSmooth, ho_ContoursSplit;
                HObject ho_ContoursSelected = null;
                HObject ho_ContourConcat, ho_ContourCirO;

                // Local control variables 

                HTuple hv_Width = new HTuple(), hv_Height = new HTuple(), hv_Threshold = new HTuple();
                HTuple hv_MinArea = new HTuple(), hv_Row = new HTuple(), hv_Column = new HTuple();
                HTuple hv_MinArea1 = new HTuple();
                HTuple hv_Circularity = new HTuple(), hv_Radius = new HTuple(), hv_CircularityCO = new HTuple();
                HTuple hv_Distance = new HTuple();
                HTuple hv_ContourCountO = new HTuple(), hv_ContourXi = new HTuple();
                HTuple hv_ContourYi = new HTuple(), hv_ContourX = new HTuple(), hv_ContourY = new HTuple();
                HTuple hv_RowCirO = new HTuple(), hv_ColumnCirO = new HTuple(), hv_RadiusCO = new HTuple();
                HTuple hv_StartPhiCO = new HTuple(), hv_EndPhiCO = new HTuple();
                HTuple hv_PointOrderCO = new HTuple(), hv_i = new HTuple();
                // Initialize local and output iconic variables 



                HOperatorSet.GenEmptyObj(out ho_ImageInvert);
                HOperatorSet.GenEmptyObj(out ho_ImageSub);
                HOperatorSet.GenEmptyObj(out ho_Region);
                HOperatorSet.GenEmptyObj(out ho_RegionFillUp);
                HOperatorSet.GenEmptyObj(out ho_ConnectedRegions);
                HOperatorSet.GenEmptyObj(out ho_SelectedRegions);
                HOperatorSet.GenEmptyObj(out ho_ImageReduced);
                HOperatorSet.GenEmptyObj(out ho_Region1);
                HOperatorSet.GenEmptyObj(out ho_ConnectedRegions1);
                HOperatorSet.GenEmptyObj(out ho_SelectedRegions1);
                HOperatorSet.GenEmptyObj(out ho_RegionTrans);
                HOperatorSet.GenEmptyObj(out ho_ErosionCircle);
                HOperatorSet.GenEmptyObj(out ho_ErosionCircle1);
                HOperatorSet.GenEmptyObj(out ho_Contours);
                HOperatorSet.GenEmptyObj(out ho_Pheripheral);
                HOperatorSet.GenEmptyObj(out ho_CircleO);
                HOperatorSet.GenEmptyObj(out ho_Contours1);
                HOperatorSet.GenEmptyObj(out ho_ContoursSmooth);
                HOperatorSet.GenEmptyObj(out ho_ContoursSplit);
                HOperatorSet.GenEmptyObj(out ho_ContoursSelected);
                HOperatorSet.GenEmptyObj(out ho_ContourConcat);
                HOperatorSet.GenEmptyObj(out ho_ContourCirO);

                //处理前先删除这个step 中的缓存 
                DelectOutput();   //在方法体里加这一行代码  删除当前运算的历史结果
                //  获取图像大小
                HOperatorSet.GetImageSize(ho_Image, out hv_Width, out hv_Height);
                //这部分对图像做取反和灰度化 展示重要特征区域  重要代码
                ho_ImageInvert.Dispose();
                // For a byte image, inversion gives 255 - g for each gray value g.
                HOperatorSet.InvertImage(ho_Image, out ho_ImageInvert);
                ho_ImageSub.Dispose();
                // SubImage computes (g - (255 - g)) * 1 + 0 = 2g - 255, clipped to 0..255 for byte
                // images, which doubles contrast around mid-gray: an original 100 becomes 0, 200
                // becomes 145, and 240 becomes 225.
                HOperatorSet.SubImage(ho_Image, ho_ImageInvert, out ho_ImageSub, 1, 0);
                //阈值化
                hv_Threshold = 55;
                ho_Region.Dispose();
                // The range 0..55 in the stretched image keeps original gray values up to 155 (2 *
                // 155 - 255 = 55), which are the darker parts.
                HOperatorSet.Threshold(ho_ImageSub, out ho_Region, 0, hv_Threshold);
                //填充空洞
                ho_RegionFillUp.Dispose();
                HOperatorSet.FillUp(ho_Region, out ho_RegionFillUp);
                ho_ConnectedRegions.Dispose();
                // Splits the filled region into separate blobs, then keeps only blobs of 5000 to
                // 1000000 pixels so small specks are dropped.
                HOperatorSet.Connection(ho_RegionFillUp, out ho_ConnectedRegions);
                hv_MinArea = 5000;
                ho_SelectedRegions.Dispose();
                HOperatorSet.SelectShape(ho_ConnectedRegions, out ho_SelectedRegions, "area",
                    "and", hv_MinArea, 1000000);
                ho_ImageReduced.Dispose();
                // Limits the bright threshold below to the kept blobs. FillUp already closed their
                // holes, so a bright hole inside a blob lies in this domain.
                HOperatorSet.ReduceDomain(ho_ImageSub, ho_SelectedRegions, out ho_ImageReduced
                    );
                ho_Region1.Dispose();
                // The range 200..255 in the stretched image means an original gray of 228 or more
                // (2 * 228 - 255 = 201), which is the bright area enclosed by the blob.
                HOperatorSet.Threshold(ho_ImageReduced, out ho_Region1, 200, 255);
                ho_ConnectedRegions1.Dispose();
                HOperatorSet.Connection(ho_Region1, out ho_ConnectedRegions1);
                hv_MinArea1 = 5000;
                ho_SelectedRegions1.Dispose();
                // Keeps bright areas of 5000 to 500000 pixels. Their circularity is only shown in
                // the dialog later and does not affect the measurement.
                HOperatorSet.SelectShape(ho_ConnectedRegions1, out ho_SelectedRegions1,
                    "area", "and", hv_MinArea1, 500000);
                hv_Circularity.Dispose();
                HOperatorSet.Circularity(ho_SelectedRegions1, out hv_Circularity);
                //获取圆心
                ho_RegionTrans.Dispose();
                // The convex hull bridges notches along the bright area's edge, so the enclosing
                // circle follows the outer shape of the hole.
                HOperatorSet.ShapeTrans(ho_SelectedRegions1, out ho_RegionTrans, "convex");
                //先收缩一点点
                {
                    HObject ExpTmpOutVar_0;
                    // A 1.5 pixel erosion trims the hull border before measuring. The temporary
                    // variable lets the old region be disposed before it is replaced.
                    HOperatorSet.ErosionCircle(ho_RegionTrans, out ExpTmpOutVar_0, 1.5);
                    ho_RegionTrans.Dispose();
                    ho_RegionTrans = ExpTmpOutVar_0;
                }
                hv_Row.Dispose(); hv_Column.Dispose(); hv_Radius.Dispose();
                // The smallest enclosing circle of the trimmed hull gives the inner center (row,
                // column) and radius in pixels.
                HOperatorSet.SmallestCircle(ho_RegionTrans, out hv_Row, out hv_Column, out hv_Radius);
                ho_ErosionCircle.Dispose();
                // Erodes further by Ccerror4 * 100 pixels; for example, 0.05 gives 5 pixels. This
                // region feeds only the check below, not the measurement.
                HOperatorSet.ErosionCircle(ho_RegionTrans, out ho_ErosionCircle, Ccerror4 *
                    100);
                // The reduction uses the original image, not the stretched one.
                HOperatorSet.ReduceDomain(ho_Image, ho_ErosionCircle, out reimg4);
                HImage re=new HImage(reimg4) ;
                // Multiplies gray values by cdirty4 with offset 0; for example, a factor of 1.5
                // turns 100 into 150. The scaled image goes to checkestarved, and its result is
                // kept in starvedbool4.
                re = re.ScaleImage(cdirty4, 0);
                starvedbool4 = checkestarved(re);
                // Stores the inner diameter times ratio; for example, a radius of 250 pixels at
                // ratio 5 gives 2500.
                BMdila = hv_Radius * ratio * 2;//2022 11 11 添加

                ho_Contours.Dispose();
                // Builds a cross of size 36, rotated by π/4, at the inner center. It is used only
                // for display and output.
                HOperatorSet.GenCrossContourXld(out ho_Contours, hv_Row, hv_Column, 36, 0.785398);

                //上一步计算完成内圆的轮廓
                //——————————————————————————————————————————————————————————————————————
                ho_ErosionCircle1.Dispose();
                // Grows the inner region by 190 pixels, then intersects it with the filled dark
                // blob, so only material within that band around the hole is kept. The variable
                // ho_ErosionCircle now holds this intersection.
                HOperatorSet.DilationCircle(ho_RegionTrans, out ho_ErosionCircle1, 190);
                ho_ErosionCircle.Dispose();
                HOperatorSet.Intersection(ho_ErosionCircle1, ho_RegionFillUp, out ho_ErosionCircle);
                ho_Pheripheral.Dispose();
                HOperatorSet.OpeningCircle(ho_ErosionCircle, out ho_Pheripheral, 13.5);
                //通过开运算消除粘连区域
                ho_CircleO.Dispose();
                HOperatorSet.GenContourRegionXld(ho_Pheripheral, out ho_CircleO, "border");
                hv_CircularityCO.Dispose();
                HOperatorSet.CircularityXld(ho_CircleO, out hv_CircularityCO);
                ho_Contours1.Dispose();
                HOperatorSet.SmoothContoursXld(ho_CircleO, out ho_Contours1, 55);
                ho_ContoursSmooth.Dispose();
                // Splits the smoothed border into line and elliptic segments. Only segments with a
                // length of 550 to 99999 are kept, so short pieces are left out of the circle fit.
                HOperatorSet.SegmentContoursXld(ho_Contours1, out ho_ContoursSmooth, "lines_ellipses",
                    5, 14, 2);
                ho_ContoursSplit.Dispose();
                HOperatorSet.SelectShapeXld(ho_ContoursSmooth, out ho_ContoursSplit, "contlength",
                    "and", 550, 99999);

                HOperatorSet.CountObj(ho_ContoursSplit, out hv_ContourCountO);

                hv_ContourXi = new HTuple();
                hv_ContourYi = new HTuple();
                HTuple end_ContourCountO = hv_ContourCountO;
                HTuple step_ContourCountO = new HTuple(1);
                // HALCON object indices start at 1, so the loop runs from 1 to the count
                // inclusive. With a count of 0 it does not run, and both tuples stay empty.
                for (hv_i = 1; hv_i.Continue(end_ContourCountO, step_ContourCountO); hv_i = hv_i.TupleAdd(step_ContourCountO))
                {
                    ho_ContoursSelected.Dispose();
                    HOperatorSet.SelectObj(ho_ContoursSplit, out ho_ContoursSelected, hv_i);
                    hv_ContourX.Dispose(); hv_ContourY.Dispose();
                    HOperatorSet.GetContourXld(ho_ContoursSelected, out hv_ContourX, out hv_ContourY);
                    {
                        // Appends each kept segment's points. The circle fit weighs every point
                        // the same, so the order across segments does not change the result.
                        HTuple ExpTmpLocalVar_ContourXi = hv_ContourXi.TupleConcat(hv_ContourX);
                        hv_ContourXi.Dispose();
                        hv_ContourXi = ExpTmpLocalVar_ContourXi;
                    }
                    {
                        HTuple ExpTmpLocalVar_ContourYi = hv_ContourYi.TupleConcat(hv_ContourY);
                        hv_ContourYi.Dispose();
                        hv_ContourYi = ExpTmpLocalVar_ContourYi;
                    }
                }

                ho_ContourConcat.Dispose();
                // Joins all collected points into one contour so a single circle is fitted through
                // every kept segment.
                HOperatorSet.GenContourPolygonXld(out ho_ContourConcat, hv_ContourXi, hv_ContourYi);
                hv_RowCirO.Dispose(); hv_ColumnCirO.Dispose(); hv_RadiusCO.Dispose(); hv_StartPhiCO.Dispose(); hv_EndPhiCO.Dispose();
                // Fits algebraically using all points (-1), with no end points clipped. It returns
                // the outer center and radius in pixels.
                HOperatorSet.FitCircleContourXld(ho_ContourConcat, "algebraic", -1, 0, 0, 3,
                    2, out hv_RowCirO, out hv_ColumnCirO, out hv_RadiusCO, out hv_StartPhiCO,
                    out hv_EndPhiCO, out hv_PointOrderCO);
                ho_CircleO.Dispose();
                // Replaces the border contour with a filled region of the fitted circle. This
                // region is what showXld draws and what is exported as the outer contour.
                HOperatorSet.GenCircle(out ho_CircleO, hv_RowCirO, hv_ColumnCirO, hv_RadiusCO);
                PGdila = hv_RadiusCO * ratio * 2;
                ho_ContourCirO.Dispose();
                HOperatorSet.GenCrossContourXld(out ho_ContourCirO, hv_RowCirO, hv_ColumnCirO,
                    36, 0.785398);

                ////——————————————— —外圆运算完成，计算距离 距离单位为 um 做与直径一样的转换用 与X Y方向一致——————————————————
                hv_Distance.Dispose();
                // Gives the distance in pixels between the inner and outer centers. Multiplied by
                // ratio, 4 pixels at ratio 5 gives 20, shown as 0.02 after division by 1000.
                HOperatorSet.DistancePp(hv_Row, hv_Column, hv_RowCirO, hv_ColumnCirO, out hv_Distance);
                BMPGdis = hv_Distance * ratio;
                //显示部分
                if (UI_CircleAOI.Instance.Visible)
                {
                    // Draws in the dialog only when this tool's job is the node selected in the
                    // job tree.
                    if (unitCell.jobName == Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).jobName)
                    {
                        if (showXld)
                            UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_RegionTrans, "blue");
                        if (Showcircleo)
                            UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_Contours, "blue");
                        if (Showcircleo)
                            UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_ContourCirO, "green");
                        if (showXld)
                            UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_CircleO, "green");
                    }
                    // PCirdila receives the same value as BMPGdis.
                    PCirdila = hv_Distance * ratio;
                    // Dialog values are divided by 1000 and rounded to 5 decimals. Diameters are 2
                    // * radius * ratio / 1000; for example, a radius of 250 at ratio 5 gives 2.5.
                    UI_CircleAOI.Instance.cNumeric7.Value = Math.Round((double)hv_Distance * ratio/1000, 5).ToString();
                    UI_CircleAOI.Instance.cNumeric14.Value = Math.Round((double)hv_Circularity, 5).ToString();
                    UI_CircleAOI.Instance.cNumeric11.Value = Math.Round((double)hv_CircularityCO, 5).ToString();
                    UI_CircleAOI.Instance.cNumeric10.Value = Math.Round((double)hv_RadiusCO * 2 * ratio / 1000, 5).ToString();
                    UI_CircleAOI.Instance.cNumeric12.Value = Math.Round((double)hv_Radius * 2 * ratio / 1000, 5).ToString();
                }
                /////————————————————————————————————————流程部分————————————————————————————
                if (Solution.starfrom)
                {
                    // Draws in the main image window only when Solution.starfrom is set and
                    // Operatoolrun is clear.
                    if (!Operatoolrun)
                    {
                        if (showXld)
                            GetImageWindowControl().hwc_imageWindow.DispObj(ho_RegionTrans, "blue");
                        if (Showcircleo)
                            GetImageWindowControl().hwc_imageWindow.DispObj(ho_Contours, "blue");
                        if (Showcircleo)
                            GetImageWindowControl().hwc_imageWindow.DispObj(ho_ContourCirO, "green");
                        if (showXld)
                            GetImageWindowControl().hwc_imageWindow.DispObj(ho_CircleO, "green");
                    }
                }

                // The same three values are published as Float outputs, using the same division
                // and rounding as the dialog.
                AddOutPutParam("同心距", DataType.Float.ToString(), Math.Round((double)hv_Distance * ratio / 1000, 5));
                AddOutPutParam("外圆孔径", DataType.Float.ToString(), Math.Round((double)hv_RadiusCO * 2 * ratio / 1000, 5));
                AddOutPutParam("内圆孔径", DataType.Float.ToString(), Math.Round((double)hv_Radius * 2 * ratio / 1000, 5));

                // String outputs with leading semicolon-separated fields, followed by a label and
                // the value ending in "mm".
                AddOutPutParam("显示圆心距", DataType.String.ToString(), "100;0;green;20;同心距：" + Math.Round((double)hv_Distance * ratio / 1000, 5) + "mm");
                AddOutPutParam("显示外圆孔径", DataType.String.ToString(), "120;0;green;20;外圆孔径：" + Math.Round((double)hv_RadiusCO * 2 * ratio / 1000, 5) + "mm");
                AddOutPutParam("显示内圆孔径", DataType.String.ToString(), "140;0;green;20;内圆孔径：" + Math.Round((double)hv_Radius * 2 * ratio / 1000, 5) + "mm");




                //这里都是放CORE中的  拿来做通讯输出与显示　
                HRegion innerRegion = new HRegion(ho_RegionTrans);
                HXLD innerCross = new HXLD(ho_Contours);
                HXLD outerCross = new HXLD(ho_ContourCirO);
                HRegion outerCircle = new HRegion(ho_CircleO);

                if (Showcircleo)
                {
                    base.AddOutPutParam("外圆圆心", DataType.发送图片XLD1.ToString(), outerCross);
                    base.AddOutPutParam("内圆圆心", DataType.发送图片XLD2.ToString(), innerCross);
                }

                if (showXld)
                {
                    base.AddOutPutParam("内圆轮廓", DataType.发送图片Region1.ToString(), innerRegion);
                    base.AddOutPutParam("外圆轮廓", DataType.发送图片Region2.ToString(), outerCircle);
                }
                // Paints the inner region green and the outer circle blue, whatever the display
                // flags.
                PaintRgb(innerRegion, 0, 255, 0);//内圆改为绿色
                PaintRgb(outerCircle, 0, 0, 255);//外圆改为蓝色

                //返回的结果
                result.circleCenterDist = hv_Distance * ratio;
                result.innerCircleRadius = hv_Radius * ratio;
                result.outterCircleRadius = hv_RadiusCO * ratio;
            }
            catch (Exception ex)
            {
                //赋值错误
                try
                {
                    // If setting the dialog text throws, the exception is logged in the inner
                    // catch and again after it, so it can be logged twice.
                    UI_CircleAOI.Instance.Checkresult.Text = "检测错误，请检查参数设置！";
                }
                catch
                {
                    Log.SaveError(ex);
                }
                Log.SaveError(ex);
            }
            return result;
        }

        /// <summary>
        /// 中心孔位置一致性（关联）：内外圆取自 Getdata 读入的两个“圆形测量”工具的结果
        /// </summary>
        internal Result Inspection4exa(HImage ho_Image, double ratio)
        {
            // Like Inspection4, the Result stays at its defaults unless the final block below
            // fills it.
            Result result = new Result();
            base.DelectOutput();
            try
            {
                HTuple hv_Distance;
                HObject ho_Contours, ho_ContourCirO;
                // The center distance is computed from the field coordinates without checking
                // them. The validity check applies only to filling the Result.
                HOperatorSet.DistancePp(intcirclerow, intcirclecol, outcirclerow, outcirclecol, out hv_Distance);
                ccircledistance = hv_Distance * ratio;
                // Stores diameters as radius * ratio * 2, in the same fields Inspection4 uses.
                BMdila = intcircleradiu * ratio * 2;
                PGdila = outcircleradiu * ratio * 2;
                BMPGdis = ccircledistance;
                HOperatorSet.GenCrossContourXld(out ho_Contours, intcirclerow, intcirclecol, 36, 0.785398);
                HOperatorSet.GenCrossContourXld(out ho_ContourCirO, outcirclerow, outcirclecol, 36, 0.785398);
                //显示部分
                if (UI_CircleAOI.Instance.Visible)
                {
                    // Here the job match and Showcircleo are both required. Only the two crosses
                    // are drawn, since no regions exist in this path.
                    if (unitCell.jobName == Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).jobName && Showcircleo)
                    {
                        UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_Contours, "blue");
                        UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_ContourCirO, "green");
                    }
                    // Uses the same division by 1000 and rounding to 5 decimals as Inspection4.
                    UI_CircleAOI.Instance.cNumeric7.Value = Math.Round(BMPGdis / 1000, 5).ToString();
                    UI_CircleAOI.Instance.cNumeric10.Value = Math.Round(PGdila / 1000, 5).ToString();
                    UI_CircleAOI.Instance.cNumeric12.Value = Math.Round(BMdila / 1000, 5).ToString();
                }
                if (Solution.starfrom && !Operatoolrun && Showcircleo)
                {
                    GetImageWindowControl().hwc_imageWindow.DispObj(ho_Contours, "blue");
                    GetImageWindowControl().hwc_imageWindow.DispObj(ho_ContourCirO, "green");
                }

                // Output names and formats match Inspection4, but no region or cross outputs are
                // added.
                AddOutPutParam("同心距", DataType.Float.ToString(), Math.Round(BMPGdis / 1000, 5));
                AddOutPutParam("外圆孔径", DataType.Float.ToString(), Math.Round(PGdila / 1000, 5));
                AddOutPutParam("内圆孔径", DataType.Float.ToString(), Math.Round(BMdila / 1000, 5));
                AddOutPutParam("显示圆心距", DataType.String.ToString(), "100;0;green;20;同心距：" + Math.Round(BMPGdis / 1000, 5) + "mm");
                AddOutPutParam("显示外圆孔径", DataType.String.ToString(), "120;0;green;20;外圆孔径：" + Math.Round(PGdila / 1000, 5) + "mm");
                AddOutPutParam("显示内圆孔径", DataType.String.ToString(), "140;0;green;20;内圆孔径：" + Math.Round(BMdila / 1000, 5) + "mm");

                //返回的结果，两圆心都有效时才填写
                if (intcirclerow > 0 && outcirclerow > 0 && intcirclecol > 0 && outcirclecol > 0)
                {
                    result.circleCenterDist = ccircledistance;
                    result.innerCircular = intcirclecirus;
                    // X comes from the column and Y from the row, both times ratio. Radii are not
                    // doubled here.
                    result.innerCircleX = intcirclecol * ratio;
                    result.innerCircleY = intcirclerow * ratio;
                    result.innerCircleRadius = intcircleradiu * ratio;
                    result.outterCircular = outcirclecirus;
                    result.outterCircleX = outcirclecol * ratio;
                    result.outterCircleY = outcirclerow * ratio;
                    result.outterCircleRadius = outcircleradiu * ratio;
                }
            }
            catch (Exception ex)
            {
                // The same error handling as Inspection4 applies: the dialog shows the error text,
                // and the exception may be logged twice.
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
            return result;
        }

    }
}
