/*
 * Measures a ring between an inner and an outer circle in an image with HALCON operators, and
 * separately looks for large low-gray spots. Inspection1 and Inspection3 each find both circles by
 * thresholding, morphology and a circle fit to sub-pixel Canny edges. They then lay radial spokes
 * from GenSpoke across the ring and record, per spoke, the crossing length and its two end points
 * in a Result, all multiplied by ratio. Inspection1 uses fixed thresholds inside a centre window,
 * while Inspection3 reads thremin, thremax, Pthremin, Pthremax and Pacear from the class and fits
 * both circles through FitBorderCircle. checkestarved thresholds up to DustThreshold and publishes
 * each large region as an output parameter. When UI_CircleAOI is visible, results are drawn into
 * its window, and exceptions in the measuring code are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Xml.Serialization;
using HalconDotNet;


namespace ZenviNo
{
    public partial class CircleAOI : ToolBase
    {
        /// <summary>
        /// Finds the outer circle from the convex hull of a dark band and the inner circle from the
        /// hole that band encloses, then measures the band along each spoke. Every coordinate and
        /// length is multiplied by ratio, so a ratio of 0.01 turns a 250-pixel width into 2.5. On
        /// an exception the Result is still returned, holding whatever was filled before the
        /// failure.
        /// </summary>
        private Result Inspection1(HImage ho_Image, double angleStart, double angleEnd, double angleStep, double ratio)
        {
            Result res=new Result();
            // The lists are created before the try block, so callers get empty lists rather than
            // null when the pipeline fails early.
            res._lstRingWidth = new List<double>();
            res._lstStartX = new List<double>();
            res._lstStartY = new List<double>();
            res._lstEndX = new List<double>();
            res._lstEndY = new List<double>();
            // Local iconic variables 

            HObject ho_CentreRectangle=null, ho_ImageEmphasize=null,ho_ImageMean1=null, ho_ImageInvert = null, ho_ImageSubed = null ;
            HObject ho_SelectedRegions=null;
            HObject ho_RegionDilationL=null, ho_RegionDifference2=null;
            HObject ho_RegionErosion, ho_RegionDifference3=null, ho_ImageReduced1=null;
            HObject ho_RegionClosing2 = null,ho_ConnectedRegions1, ho_SelectedRegions4, ho_ConvexRegion2;
            HObject ho_ImageReduced2, ho_RegionDynThresh3, ho_ConnectedRegions19;
            HObject ho_SelectedRegions20, ho_RegionFillUp1, ho_RegionOpening;
            HObject ho_RegionConvex, ho_RegionErosion3;
            HObject ho_RegionDilation2, ho_RegionDifference1,ho_ImageReduced9;
            HObject ho_Edges,ho_SelectedXLD, ho_Circle, ho_RegionDifference, ho_RegionOpening2;
            HObject ho_RegionErosion4, ho_RegionDilation3, ho_RegionDifference5;
            HObject ho_ImageReduced10, ho_EdgeAmplitude2;
            HObject ho_SelectedXLD2, ho_Circle2, ho_Cross, ho_Cross1, ho_Cross2, ho_Cross3;

            // Local control variables 

            HTuple hv_Width = null, hv_Height = null;
            HTuple hv_Max1 = null, hv_Row3 = null;
            HTuple hv_Column3 = null, hv_Radius3 = null, hv_StartPhi = null;
            HTuple hv_EndPhi = null, hv_PointOrder = null, hv_RectRow = new HTuple();
            HTuple hv_RectColumn = new HTuple(), hv_RectPhi = new HTuple(), hv_RectLength1 = new HTuple();
            HTuple hv_RectLength2 = new HTuple();
            HTuple hv_Length1 = new HTuple(), hv_Length2 = new HTuple();
            HTuple hv_Number = new HTuple(), hv_i = new HTuple();
            HTuple hv_Rows = new HTuple();
            HTuple hv_Columns = new HTuple(), hv_StartRow = new HTuple();
            HTuple hv_StartColumn = new HTuple(), hv_EndRow = new HTuple();
            HTuple hv_EndColumn = new HTuple();
            HTuple hv_Distance1 = new HTuple(), hv_Distance2 = new HTuple();
            HTuple hv_Info = new HTuple();

            // Every iconic variable starts as an empty object, so the Dispose call before each
            // operator and the cleanup at the end always have an object to release.
            HOperatorSet.GenEmptyObj(out ho_CentreRectangle);
            HOperatorSet.GenEmptyObj(out ho_ImageEmphasize);
            HOperatorSet.GenEmptyObj(out ho_ImageMean1);
            HOperatorSet.GenEmptyObj(out ho_ImageInvert);
            HOperatorSet.GenEmptyObj(out ho_ImageSubed);
            HOperatorSet.GenEmptyObj(out ho_SelectedRegions);
            HOperatorSet.GenEmptyObj(out ho_RegionDilationL);
            HOperatorSet.GenEmptyObj(out ho_RegionDifference2);
            HOperatorSet.GenEmptyObj(out ho_RegionErosion);
            HOperatorSet.GenEmptyObj(out ho_RegionDifference3);
            HOperatorSet.GenEmptyObj(out ho_ImageReduced1);
            HOperatorSet.GenEmptyObj(out ho_RegionClosing2);
            HOperatorSet.GenEmptyObj(out ho_ConnectedRegions1);
            HOperatorSet.GenEmptyObj(out ho_SelectedRegions4);
            HOperatorSet.GenEmptyObj(out ho_ConvexRegion2);
            HOperatorSet.GenEmptyObj(out ho_ImageReduced2);
            HOperatorSet.GenEmptyObj(out ho_RegionDynThresh3);
            HOperatorSet.GenEmptyObj(out ho_ConnectedRegions19);
            HOperatorSet.GenEmptyObj(out ho_SelectedRegions20);
            HOperatorSet.GenEmptyObj(out ho_RegionFillUp1);
            HOperatorSet.GenEmptyObj(out ho_RegionOpening);
            HOperatorSet.GenEmptyObj(out ho_RegionConvex);
            HOperatorSet.GenEmptyObj(out ho_RegionErosion3);
            HOperatorSet.GenEmptyObj(out ho_RegionDilation2);
            HOperatorSet.GenEmptyObj(out ho_RegionDifference1);
            HOperatorSet.GenEmptyObj(out ho_ImageReduced9);
            HOperatorSet.GenEmptyObj(out ho_Edges);
            HOperatorSet.GenEmptyObj(out ho_SelectedXLD);
            HOperatorSet.GenEmptyObj(out ho_Circle);
            HOperatorSet.GenEmptyObj(out ho_RegionDifference);
            HOperatorSet.GenEmptyObj(out ho_RegionOpening2);
            HOperatorSet.GenEmptyObj(out ho_RegionErosion4);
            HOperatorSet.GenEmptyObj(out ho_RegionDilation3);
            HOperatorSet.GenEmptyObj(out ho_RegionDifference5);
            HOperatorSet.GenEmptyObj(out ho_ImageReduced10);
            HOperatorSet.GenEmptyObj(out ho_EdgeAmplitude2);
            HOperatorSet.GenEmptyObj(out ho_SelectedXLD2);
            HOperatorSet.GenEmptyObj(out ho_Circle2);
            HOperatorSet.GenEmptyObj(out ho_Cross);
            HOperatorSet.GenEmptyObj(out ho_Cross1);
            HOperatorSet.GenEmptyObj(out ho_Cross2);
            HOperatorSet.GenEmptyObj(out ho_Cross3);
            try { 
            HOperatorSet.GetImageSize(ho_Image, out hv_Width, out hv_Height);
            ho_CentreRectangle.Dispose();
            // Restricts the search to a window with a margin of 200 rows at top and bottom and 250
            // columns at left and right. For a 1000 x 800 image that is rows 200 to 600 and
            // columns 250 to 750, so the part must lie inside it.
            HOperatorSet.GenRectangle1(out ho_CentreRectangle, 200, 250, hv_Height - 200, hv_Width - 250);
            ho_ImageReduced1.Dispose();
            HOperatorSet.ReduceDomain(ho_Image, ho_CentreRectangle, out ho_ImageReduced1);
            ho_ImageEmphasize.Dispose();
            // Emphasize with a 37 x 37 mask and factor 17 raises local contrast, and the 5 x 5
            // mean that follows smooths the noise this adds.
            HOperatorSet.Emphasize(ho_ImageReduced1, out ho_ImageEmphasize, 37, 37, 17);


            ho_ImageMean1.Dispose();
            HOperatorSet.MeanImage(ho_ImageEmphasize, out ho_ImageMean1, 5, 5);
            ho_ImageInvert.Dispose();
            HOperatorSet.InvertImage(ho_ImageMean1, out ho_ImageInvert);
            ho_ImageSubed.Dispose();
            // SubImage computes (mean - inverted mean) * 1 + 100. For a byte image the inverse is
            // 255 - g, so the result is 2g - 155, clipped to 0..255. A mean gray of 155 stays 155,
            // 180 becomes 205, and anything below 78 becomes 0.
            HOperatorSet.SubImage(ho_ImageMean1, ho_ImageInvert, out ho_ImageSubed, 1, 100);
            ho_RegionDynThresh3.Dispose();
            // Under that mapping, 155..255 keeps pixels whose mean gray was at least 155. This
            // bright region is reused at the intersection below before the variable is
            // overwritten.
            HOperatorSet.Threshold(ho_ImageSubed, out ho_RegionDynThresh3, 155, 255);
            ho_ConnectedRegions19.Dispose();
            HOperatorSet.Connection(ho_RegionDynThresh3, out ho_ConnectedRegions19);
            ho_SelectedRegions20.Dispose();
            HOperatorSet.SelectShapeStd(ho_ConnectedRegions19, out ho_SelectedRegions20, "max_area",
                70);
            ho_RegionFillUp1.Dispose();
            // Filling the holes of the largest bright component gives a solid area. Later steps
            // subtract it so that only material outside it is searched.
            HOperatorSet.FillUp(ho_SelectedRegions20, out ho_RegionFillUp1);
            ho_RegionDilationL.Dispose();
            HOperatorSet.DilationCircle(ho_RegionFillUp1, out ho_RegionDilationL, 53.5);
            ho_RegionDifference1.Dispose();
            // The dilation by 53.5 minus the filled area leaves a band about 53 pixels wide around
            // it. Intersecting that band with the bright threshold keeps only the bright pixels in
            // it.
            HOperatorSet.Difference(ho_RegionDilationL, ho_RegionFillUp1, out ho_RegionDifference1);
            ho_RegionDifference2.Dispose();
            HOperatorSet.Intersection(ho_RegionDifference1, ho_RegionDynThresh3, out ho_RegionDifference2);
            ho_ConnectedRegions1.Dispose();
            HOperatorSet.Connection(ho_RegionDifference2, out ho_ConnectedRegions1);
            ho_SelectedRegions4.Dispose();
            HOperatorSet.SelectShapeStd(ho_ConnectedRegions1, out ho_SelectedRegions4, "max_area",
                70);
            ho_ConvexRegion2.Dispose();
            // The convex hull of the largest bright piece, eroded by 7.5 and minus the filled
            // area, forms the annulus in which the dark ring is searched.
            HOperatorSet.ShapeTrans(ho_SelectedRegions4, out ho_ConvexRegion2, "convex");
            ho_RegionErosion.Dispose();
            HOperatorSet.ErosionCircle(ho_ConvexRegion2, out ho_RegionErosion, 7.5);
            ho_RegionDifference3.Dispose();
            HOperatorSet.Difference(ho_RegionErosion, ho_RegionFillUp1, out ho_RegionDifference3);
            ho_ImageReduced2.Dispose();
            HOperatorSet.ReduceDomain(ho_ImageSubed, ho_RegionDifference3, out ho_ImageReduced2);
            ho_RegionDynThresh3.Dispose();
            // On the remapped image, 0..55 means 2g - 155 <= 55, so only pixels with an original
            // mean gray of at most 105 inside the annulus are kept.
            HOperatorSet.Threshold(ho_ImageReduced2, out ho_RegionDynThresh3, 0, 55);
            ho_RegionFillUp1.Dispose();
            // Holes of 1 to 100 pixels are filled and the opening with radius 3.5 removes thin
            // spurs. ho_RegionOpening is the ring region that every later width measurement
            // intersects with.
            HOperatorSet.FillUpShape(ho_RegionDynThresh3, out ho_RegionFillUp1, "area",
                1, 100);
            ho_RegionOpening.Dispose();
            HOperatorSet.OpeningCircle(ho_RegionFillUp1, out ho_RegionOpening, 3.5);
            ho_RegionConvex.Dispose();
            HOperatorSet.ShapeTrans(ho_RegionOpening, out ho_RegionConvex, "convex");
            ho_RegionErosion3.Dispose();
            HOperatorSet.ErosionCircle(ho_RegionConvex, out ho_RegionErosion3, 3.5);
            ho_RegionDilation2.Dispose();
            HOperatorSet.DilationCircle(ho_RegionConvex, out ho_RegionDilation2, 3.5);
            ho_RegionDifference1.Dispose();
            // Dilation minus erosion by 3.5 around the ring's convex hull gives a band about 7
            // pixels wide on its outer border, so the edge search sees only that boundary.
            HOperatorSet.Difference(ho_RegionDilation2, ho_RegionErosion3, out ho_RegionDifference1);
            ho_ImageReduced9.Dispose();
            HOperatorSet.ReduceDomain(ho_ImageSubed, ho_RegionDifference1, out ho_ImageReduced9);
            ho_Edges.Dispose();
            HOperatorSet.EdgesSubPix(ho_ImageReduced9, out ho_Edges, "canny", 5, 20, 40);
            HOperatorSet.LengthXld(ho_Edges, out hv_Length1);
            HOperatorSet.TupleMax(hv_Length1, out hv_Max1);
            ho_SelectedXLD.Dispose();
            // The limit of the maximum length minus 1 keeps the longest contour and any contour
            // within one pixel of it, so short edge fragments do not disturb the fit.
            HOperatorSet.SelectShapeXld(ho_Edges, out ho_SelectedXLD, "contlength", "and",
                hv_Max1 - 1, 99999);
            HOperatorSet.FitCircleContourXld(ho_SelectedXLD, "algebraic", -1, 0, 0, 3, 2, out hv_Row3,
                out hv_Column3, out hv_Radius3, out hv_StartPhi, out hv_EndPhi, out hv_PointOrder);
            ho_Circle.Dispose();
            // The fitted circle is rebuilt as a full contour from 0 to 6.28318 rad. hv_Row3,
            // hv_Column3 and hv_Radius3 are overwritten by the second fit, so the outer values are
            // read back from this contour later.
            HOperatorSet.GenCircleContourXld(out ho_Circle, hv_Row3, hv_Column3, hv_Radius3,
                0, 6.28318, "positive", 1);


            ho_RegionDifference.Dispose();
            // The convex hull minus the ring itself is the hole the ring encloses, and its border
            // is the inner circle.
            HOperatorSet.Difference(ho_RegionConvex, ho_RegionOpening, out ho_RegionDifference);
            ho_RegionOpening2.Dispose();
            HOperatorSet.OpeningCircle(ho_RegionDifference, out ho_RegionOpening2, 3.5);
            ho_RegionErosion4.Dispose();
            HOperatorSet.ErosionCircle(ho_RegionOpening2, out ho_RegionErosion4, 3.5);
            ho_RegionDilation3.Dispose();
            HOperatorSet.DilationCircle(ho_RegionOpening2, out ho_RegionDilation3, 3.5);
            ho_RegionDifference5.Dispose();
            HOperatorSet.Difference(ho_RegionDilation3, ho_RegionErosion4, out ho_RegionDifference5);
            ho_ImageReduced10.Dispose();
            HOperatorSet.ReduceDomain(ho_ImageSubed, ho_RegionDifference5, out ho_ImageReduced10);
            ho_EdgeAmplitude2.Dispose();
            // The inner edge uses a Canny alpha of 3, less smoothing than the 5 used on the outer
            // border.
            HOperatorSet.EdgesSubPix(ho_ImageReduced10, out ho_EdgeAmplitude2, "canny", 3,
                20, 40);
            HOperatorSet.LengthXld(ho_EdgeAmplitude2, out hv_Length2);
            HOperatorSet.TupleMax(hv_Length2, out hv_Max1);
            ho_SelectedXLD2.Dispose();
            HOperatorSet.SelectShapeXld(ho_EdgeAmplitude2, out ho_SelectedXLD2, "contlength",
                "and", hv_Max1 - 1, 99999);
            HOperatorSet.FitCircleContourXld(ho_SelectedXLD2, "algebraic", -1, 0, 0, 3, 2,
                out hv_Row3, out hv_Column3, out hv_Radius3, out hv_StartPhi, out hv_EndPhi,
                out hv_PointOrder);
            ho_Circle2.Dispose();
            HOperatorSet.GenCircleContourXld(out ho_Circle2, hv_Row3, hv_Column3, hv_Radius3,
                0, 6.28318, "positive", 1);

            // SmallestCircleXld on the drawn contour recovers the outer centre and radius, since
            // the variables from the first fit no longer hold them.
            HOperatorSet.SmallestCircleXld(ho_Circle, out HTuple outterRowTmp, out HTuple outterColTmp, out HTuple outterRadiusTmp);

            ho_Cross.Dispose();
            HOperatorSet.GenCrossContourXld(out ho_Cross, outterRowTmp, outterColTmp, 36,
                0.785398);

            HOperatorSet.SmallestCircleXld(ho_Circle2, out HTuple innerRowTmp, out HTuple innerColTmp, out HTuple innerRadiusTmp);
            ho_Cross1.Dispose();
            HOperatorSet.GenCrossContourXld(out ho_Cross1, innerRowTmp,innerColTmp,36, 0.785398);
                // The distance between the two centres is the eccentricity of the ring, stored in
                // the same scaled units as the other values.
                HOperatorSet.DistancePp(innerRowTmp, innerColTmp, outterRowTmp, outterColTmp, out HTuple CircleDistTmp);
            res.circleCenterDist = CircleDistTmp[0].D * ratio;
            res.outterCircleX = outterColTmp[0].D * ratio;
            res.outterCircleY = outterRowTmp[0].D * ratio;
            res.outterCircleRadius = outterRadiusTmp[0].D * ratio;
            res.innerCircleX = innerColTmp[0].D * ratio;
            res.innerCircleY = innerRowTmp[0].D * ratio;
            res.innerCircleRadius = innerRadiusTmp[0].D * ratio;
            //------------------------------------ Generate a spoke pattern -----------
            //get the center of circle 
            HTuple centerRow = (innerRowTmp + outterRowTmp) / 2;
            HTuple centerColumn = (innerColTmp + outterColTmp) / 2;
            HTuple centerRadius = (innerRadiusTmp + outterRadiusTmp) / 2;
            HTuple ringWidth=outterRadiusTmp - innerRadiusTmp;

            ho_RegionClosing2.Dispose();
            // A width of 2 gives each spoke a half-width of 1 pixel.
            GenSpoke(out ho_RegionClosing2, centerRow, centerColumn, centerRadius, ringWidth, 2, angleStart, angleEnd, angleStep,
                out hv_Number, out hv_Info);
            ho_ConnectedRegions1.Dispose();
            // Each spoke is replaced by its smallest enclosing rotated rectangle, and CountObj
            // then recounts them, replacing the number GenSpoke returned.
            HOperatorSet.ShapeTrans(ho_RegionClosing2, out ho_ConnectedRegions1, "rectangle2");
            HOperatorSet.CountObj(ho_ConnectedRegions1, out hv_Number);
                // HALCON object indices start at 1, so i runs from 1 to hv_Number inclusive.
                for (hv_i = 1; hv_i.Continue(hv_Number, 1); hv_i = hv_i.TupleAdd(1))
                {
                ho_SelectedRegions.Dispose();
                HOperatorSet.SelectObj(ho_ConnectedRegions1, out ho_SelectedRegions, hv_i);
                    ho_ConnectedRegions19.Dispose();
                // The skeleton reduces the 2-pixel spoke to a one-pixel centreline. Its
                // intersection with the ring is then a line whose length is the ring width at that
                // angle.
                HOperatorSet.Skeleton(ho_SelectedRegions, out ho_ConnectedRegions19);
                    ho_ImageReduced2.Dispose();
                HOperatorSet.Intersection(ho_ConnectedRegions19, ho_RegionOpening, out ho_ImageReduced2);
                    HOperatorSet.SmallestRectangle2(ho_ImageReduced2, out HTuple row, out HTuple column,
                    out HTuple phi, out HTuple length1, out HTuple length2);
                // SmallestRectangle2 returns half lengths, so doubling Length1 gives the full
                // length of the crossing.
                HTuple crossingLength = length1 * 2;

                // GetRegionPoints returns points ordered by row and then by column. The first and
                // last points are therefore the raster-order extremes, and the distance test below
                // decides which one is the inner end.
                HOperatorSet.GetRegionPoints(ho_ImageReduced2, out hv_Rows, out hv_Columns);
                    // An empty crossing means the spoke missed the ring. Start and end are set to
                    // (0,0), so both distances below are equal, no swap happens, and the lists
                    // still get one entry for that spoke.
                    if (hv_Rows.TupleLength() != 0)
                    {
                        hv_StartRow = hv_Rows.TupleSelect(0);
                        hv_StartColumn = hv_Columns.TupleSelect(0);
                        hv_EndRow = hv_Rows.TupleSelect(hv_Rows.TupleLength() - 1);
                        hv_EndColumn = hv_Columns.TupleSelect(hv_Rows.TupleLength() - 1);
                    }
                    else
                    {
                        hv_StartRow = 0;
                        hv_StartColumn = 0;
                        hv_EndRow = 0;
                        hv_EndColumn = 0;
                    }
                    HOperatorSet.DistancePp(centerRow, centerColumn, hv_StartRow, hv_StartColumn, out hv_Distance1
                );

                HOperatorSet.DistancePp(centerRow, centerColumn, hv_EndRow, hv_EndColumn, out hv_Distance2
                );
                    // The end farther from the centre becomes the end point, so Start is always
                    // the inner side of the ring and End the outer side.
                    if ((int)hv_Distance1.TupleGreater(hv_Distance2) != 0)
                    {
                        hv_StartRow = hv_Rows.TupleSelect(hv_Rows.TupleLength() - 1);
                        hv_StartColumn = hv_Columns.TupleSelect(hv_Rows.TupleLength() - 1);
                        hv_EndRow = hv_Rows.TupleSelect(0);
                        hv_EndColumn = hv_Columns.TupleSelect(0);
                    }
                    ho_Cross2.Dispose();
                    HOperatorSet.GenCrossContourXld(out ho_Cross2, hv_StartRow, hv_StartColumn, 26, (new HTuple(90)).TupleRad()
                        );
                    ho_Cross3.Dispose();
                    HOperatorSet.GenCrossContourXld(out ho_Cross3, hv_EndRow, hv_EndColumn, 26, (new HTuple(90)).TupleRad()
                        );
                // One entry is added per spoke, in spoke order, so index k in every list refers to
                // the same spoke.
                res._lstRingWidth.Add(crossingLength[0].D * ratio);
                    res._lstStartX.Add(hv_StartColumn[0].D * ratio);
                    res._lstStartY.Add(hv_StartRow[0].D * ratio);
                    res._lstEndX.Add(hv_EndColumn[0].D * ratio);
                    res._lstEndY.Add(hv_EndRow[0].D * ratio);
                }

            //max min ... find the rings
            ho_ImageReduced2.Dispose();
            // Intersecting all spoke rectangles at once with the ring yields one region per spoke.
            // These widths come from the full 2-pixel strips, not from the skeletons used in the
            // loop.
            HOperatorSet.Intersection(ho_ConnectedRegions1, ho_RegionOpening, out ho_ImageReduced2);
            HOperatorSet.SmallestRectangle2(ho_ImageReduced2, out hv_RectRow, out hv_RectColumn, out hv_RectPhi,
             out hv_RectLength1, out hv_RectLength2);

            HTuple lengthMeasured = hv_RectLength1 * 2;

            HOperatorSet.TupleMax(lengthMeasured, out HTuple maxRingWidth);
            HOperatorSet.TupleMin(lengthMeasured, out HTuple minRingWidth);

            HOperatorSet.TupleMean(lengthMeasured, out HTuple meanRingWidth);

            // TupleSortIndex sorts ascending, so the first index is the narrowest spoke and the
            // last is the widest. For lengths [42, 38, 45] the indices are [1, 0, 2]. The indices
            // are 0-based while SelectObj is 1-based, hence the +1 below.
            HOperatorSet.TupleSortIndex(lengthMeasured, out HTuple indices);
            var narrowestIdx = indices.TupleSelect(0);
            var widestIdx = indices.TupleSelect(indices.TupleLength() - 1);//Index represents the number of the hole

            ho_ConnectedRegions19.Dispose();
            HOperatorSet.SelectObj(ho_ImageReduced2, out ho_ConnectedRegions19, narrowestIdx + 1);
            
            ho_SelectedRegions20.Dispose();
            HOperatorSet.SelectObj(ho_ImageReduced2, out ho_SelectedRegions20, widestIdx + 1);

            // Drawing happens only while the form is visible. The narrowest crossing is shown in
            // orange, the widest in red, and the whole ring in yellow.
            if (UI_CircleAOI.Instance.Visible)
            {
                UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_Circle, "blue");
                UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_Cross, "blue");
                UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_Cross1, "green");
                UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_ImageReduced2, "yellow");
                UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_RegionErosion3, "green");
                UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_Circle2, "green");
                UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_SelectedRegions20, "red");
                UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_ConnectedRegions19, "orange");
            }
            // Releases all iconic objects created above once the measurement has finished.
            ho_CentreRectangle.Dispose();
            ho_ImageEmphasize.Dispose();
            ho_ImageReduced1.Dispose();
            ho_ImageMean1.Dispose();
            ho_ImageInvert.Dispose();
            ho_ImageSubed.Dispose();
            ho_SelectedRegions.Dispose();
            ho_RegionClosing2.Dispose();
            ho_ConnectedRegions1.Dispose();
            ho_SelectedRegions4.Dispose();
            ho_ConvexRegion2.Dispose();
            ho_RegionErosion.Dispose();
            ho_ImageReduced2.Dispose();
            ho_RegionDifference.Dispose();
            ho_RegionDynThresh3.Dispose();
            ho_ConnectedRegions19.Dispose();
            ho_SelectedRegions20.Dispose();
            ho_RegionFillUp1.Dispose();
            ho_RegionOpening.Dispose();
            ho_RegionConvex.Dispose();
            ho_RegionErosion3.Dispose();
            ho_RegionDilation2.Dispose();
            ho_RegionDifference1.Dispose();
            ho_RegionDifference2.Dispose();
            ho_RegionDilationL.Dispose();
            ho_RegionDifference3.Dispose();
            ho_ImageReduced9.Dispose();
            ho_Edges.Dispose();
            ho_SelectedXLD.Dispose();
            ho_Circle.Dispose();
            ho_RegionOpening2.Dispose();
            ho_RegionErosion4.Dispose();
            ho_RegionDilation3.Dispose();
            ho_RegionDifference5.Dispose();
            ho_ImageReduced10.Dispose();
            ho_EdgeAmplitude2.Dispose();
            ho_SelectedXLD2.Dispose();
            ho_Circle2.Dispose();
            ho_Cross.Dispose();
            ho_Cross1.Dispose();
            ho_Cross2.Dispose();
            ho_Cross3.Dispose();

            }
            catch (Exception ex)
            {
                try
                {
                    // If showing the message throws too, the original exception is logged inside
                    // that catch and then again below, so it is logged twice.
                    UI_CircleAOI.Instance.Checkresult.Text = "检测错误，请检查参数设置！";
                }
                catch
                {
                    Log.SaveError(ex);
                }
                Log.SaveError(ex);
            }
            // The same Result instance is returned on success and on failure, so callers cannot
            // tell the two apart from the return value alone.
            return res;


        }
        /// <summary>
        /// 生成辐条：从 angleStart 起每隔 angleStep 度（小于 angleEnd）一个旋转矩形，中心在圆上，
        /// 长轴沿半径方向，半长 hv_Length，半宽 hv_Width/2；hv_Number 为个数，hv_Info 为各角度
        /// </summary>
        private void GenSpoke(out HObject ho_Spokes, HTuple hv_Row, HTuple hv_Column, HTuple hv_Radius, HTuple hv_Length, HTuple hv_Width,
            HTuple hv_AngleStart, HTuple hv_AngleEnd, HTuple hv_AngleStep, out HTuple hv_Number, out HTuple hv_Info)
        {
            // Starts an empty collection, so zero iterations return no regions and hv_Number is 0.
            HOperatorSet.GenEmptyObj(out ho_Spokes);
            hv_Info = new HTuple();
            // angleEnd is excluded and angleStep must be positive for the loop to stop. Start 0,
            // end 360 and step 30 give 12 spokes at 0, 30, ... 330. Accumulating doubles can make
            // the last step land just below angleEnd and add one extra spoke.
            for (double angle = hv_AngleStart.D; angle < hv_AngleEnd.D; angle += hv_AngleStep.D)
            {
                double phi = angle * Math.PI / 180;
                // The centre lies on the circle at angle phi. The row offset is subtracted because
                // image rows grow downward, so angles turn counterclockwise on screen, matching
                // phi's orientation and making the long axis point along the radius.
                HOperatorSet.GenRectangle2(out HObject ho_Rectangle, hv_Row - hv_Radius * Math.Sin(phi), hv_Column + hv_Radius * Math.Cos(phi),
                    phi, hv_Length, hv_Width / 2.0);
                // After concatenation the previous collection and the single rectangle are
                // released, and only the new collection is kept for the next iteration.
                HOperatorSet.ConcatObj(ho_Spokes, ho_Rectangle, out HObject ho_SpokesAll);
                ho_Spokes.Dispose();
                ho_Rectangle.Dispose();
                ho_Spokes = ho_SpokesAll;
                // hv_Info holds one angle in degrees per spoke, in the same order as the regions.
                hv_Info = hv_Info.TupleConcat(angle);
            }
            HOperatorSet.CountObj(ho_Spokes, out hv_Number);
        }

        /// <summary>
        /// 边缘检测：内孔为 thremin..thremax 的最大填充区域，外圆在内圆外 Pacear 像素内找
        /// Pthremin..Pthremax 的最大区域；两圆均用亚像素边缘拟合，沿辐条测量环宽。
        /// results[0] 为内圆、圆心距与环宽，results[1] 为外圆与圆心距；找不到外圆时只有 results[0]
        /// </summary>
        internal List<Result> Inspection3(HImage ho_Image, double angleStart, double angleEnd, double angleStep, double ratio)
        {
            // Results are added as each stage succeeds: the inner circle first, then the outer
            // one.
            List<Result> circleResults = new List<Result>();
            Result inner = new Result();
            inner._lstRingWidth = new List<double>();
            inner._lstStartX = new List<double>();
            inner._lstStartY = new List<double>();
            inner._lstEndX = new List<double>();
            inner._lstEndY = new List<double>();
            HObject ho_Region, ho_ConnectedRegions, ho_SelectedRegions, ho_InnerRegion, ho_InnerCircle, ho_SearchCircle;
            HObject ho_SearchRing, ho_ImageReduced, ho_OuterRegion, ho_OuterFill, ho_OuterConvex, ho_Ring;
            HObject ho_Spokes, ho_SpokeRects, ho_Spoke, ho_Skeleton, ho_Crossing, ho_InnerXld, ho_OuterXld, ho_InnerCross, ho_OuterCross;
            HTuple hv_InnerRow, hv_InnerColumn, hv_InnerRadius, hv_Number, hv_Info, hv_Count;
            HTuple hv_i = new HTuple();
            try
            {
                //内孔：最大的阈值区域，填充后沿边界拟合
                HOperatorSet.Threshold(ho_Image, out ho_Region, thremin, thremax);
                HOperatorSet.Connection(ho_Region, out ho_ConnectedRegions);
                HOperatorSet.SelectShapeStd(ho_ConnectedRegions, out ho_SelectedRegions, "max_area", 100);
                HOperatorSet.FillUp(ho_SelectedRegions, out ho_InnerRegion);
                FitBorderCircle(ho_Image, ho_InnerRegion, out ho_InnerXld, out hv_InnerRow, out hv_InnerColumn, out hv_InnerRadius);
                HOperatorSet.GenCrossContourXld(out ho_InnerCross, hv_InnerRow, hv_InnerColumn, 36, 0.785398);
                inner.innerCircleX = hv_InnerColumn[0].D * ratio;
                inner.innerCircleY = hv_InnerRow[0].D * ratio;
                inner.innerCircleRadius = hv_InnerRadius[0].D * ratio;
                // The inner Result is added before the outer search, so it is returned even when
                // no outer circle is found.
                circleResults.Add(inner);

                //外圆：内圆外 Pacear 像素的环带内最大的阈值区域，连同内孔填充后取凸包
                HOperatorSet.GenCircle(out ho_InnerCircle, hv_InnerRow, hv_InnerColumn, hv_InnerRadius);
                // The search ring runs from the inner radius out to the inner radius plus Pacear.
                // With a radius of 100 and Pacear of 60 it covers radii 100 to 160.
                HOperatorSet.GenCircle(out ho_SearchCircle, hv_InnerRow, hv_InnerColumn, hv_InnerRadius + Pacear);
                HOperatorSet.Difference(ho_SearchCircle, ho_InnerCircle, out ho_SearchRing);
                HOperatorSet.ReduceDomain(ho_Image, ho_SearchRing, out ho_ImageReduced);
                HOperatorSet.Threshold(ho_ImageReduced, out ho_Region, Pthremin, Pthremax);
                HOperatorSet.Connection(ho_Region, out ho_ConnectedRegions);
                HOperatorSet.SelectShapeStd(ho_ConnectedRegions, out ho_OuterRegion, "max_area", 100);
                HOperatorSet.CountObj(ho_OuterRegion, out hv_Count);
                // When nothing in the search ring passes Pthremin..Pthremax, the list holds only
                // the inner Result, with no centre distance and no ring widths.
                if (hv_Count.I == 0)
                    return circleResults;
                HOperatorSet.FillUp(ho_OuterRegion, out ho_OuterFill);
                // Filling and taking the convex hull turn a broken outer region into a closed
                // shape whose border can be fitted as one circle.
                HOperatorSet.ShapeTrans(ho_OuterFill, out ho_OuterConvex, "convex");
                FitBorderCircle(ho_Image, ho_OuterConvex, out ho_OuterXld, out HTuple hv_OuterRow, out HTuple hv_OuterColumn, out HTuple hv_OuterRadius);
                HOperatorSet.GenCrossContourXld(out ho_OuterCross, hv_OuterRow, hv_OuterColumn, 36, 0.785398);
                HOperatorSet.DistancePp(hv_InnerRow, hv_InnerColumn, hv_OuterRow, hv_OuterColumn, out HTuple hv_Distance);
                // The centre distance is written to the inner Result after it has been added to
                // the list, and copied into the outer Result as well.
                inner.circleCenterDist = hv_Distance[0].D * ratio;
                Result outer = new Result();
                outer.outterCircleX = hv_OuterColumn[0].D * ratio;
                outer.outterCircleY = hv_OuterRow[0].D * ratio;
                outer.outterCircleRadius = hv_OuterRadius[0].D * ratio;
                outer.circleCenterDist = inner.circleCenterDist;
                circleResults.Add(outer);

                //环宽：辐条中心线与两圆之间环带的交线长度，起点为靠近圆心的一端
                HOperatorSet.Difference(ho_OuterConvex, ho_InnerRegion, out ho_Ring);
                HTuple centerRow = (hv_InnerRow + hv_OuterRow) / 2;
                HTuple centerColumn = (hv_InnerColumn + hv_OuterColumn) / 2;
                // Same spoke geometry as in Inspection1: centred at the mean radius with a
                // half-length equal to the radius difference, so each spoke overshoots both
                // circles by half the ring width.
                GenSpoke(out ho_Spokes, centerRow, centerColumn, (hv_InnerRadius + hv_OuterRadius) / 2, hv_OuterRadius - hv_InnerRadius, 2,
                    angleStart, angleEnd, angleStep, out hv_Number, out hv_Info);
                HOperatorSet.ShapeTrans(ho_Spokes, out ho_SpokeRects, "rectangle2");
                for (hv_i = 1; hv_i.Continue(hv_Number, 1); hv_i = hv_i.TupleAdd(1))
                {
                    HOperatorSet.SelectObj(ho_SpokeRects, out ho_Spoke, hv_i);
                    HOperatorSet.Skeleton(ho_Spoke, out ho_Skeleton);
                    HOperatorSet.Intersection(ho_Skeleton, ho_Ring, out ho_Crossing);
                    HOperatorSet.SmallestRectangle2(ho_Crossing, out _, out _, out _, out HTuple hv_Length1, out _);
                    HOperatorSet.GetRegionPoints(ho_Crossing, out HTuple hv_Rows, out HTuple hv_Columns);
                    // Spokes that miss the ring are skipped. The lists can then be shorter than
                    // hv_Number and no longer line up index for index with the angles in hv_Info.
                    if (hv_Rows.TupleLength() == 0)
                        continue;
                    int first = 0, last = hv_Rows.TupleLength() - 1;
                    HOperatorSet.DistancePp(centerRow, centerColumn, hv_Rows.TupleSelect(first), hv_Columns.TupleSelect(first), out HTuple hv_Distance1);
                    HOperatorSet.DistancePp(centerRow, centerColumn, hv_Rows.TupleSelect(last), hv_Columns.TupleSelect(last), out HTuple hv_Distance2);
                    // The end nearer the spoke centre becomes the start, so Start is the inner
                    // side of the ring.
                    if (hv_Distance1.D > hv_Distance2.D)
                    {
                        first = last;
                        last = 0;
                    }
                    // SmallestRectangle2 returns a half-length, so it is doubled before scaling.
                    inner._lstRingWidth.Add(hv_Length1[0].D * 2 * ratio);
                    inner._lstStartX.Add(hv_Columns[first].D * ratio);
                    inner._lstStartY.Add(hv_Rows[first].D * ratio);
                    inner._lstEndX.Add(hv_Columns[last].D * ratio);
                    inner._lstEndY.Add(hv_Rows[last].D * ratio);
                }

                if (UI_CircleAOI.Instance.Visible)
                {
                    UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_InnerXld, "green");
                    UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_InnerCross, "green");
                    UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_OuterXld, "blue");
                    UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_OuterCross, "blue");
                    UI_CircleAOI.Instance.hWindow_Final1.DispObj(ho_Ring, "yellow");
                }
            }
            catch (Exception ex)
            {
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
            return circleResults;
        }

        /// <summary>
        /// 在区域边界 ±3.5 像素的带内取 Canny 亚像素边缘，用最长的轮廓拟合圆
        /// </summary>
        private void FitBorderCircle(HObject ho_Image, HObject ho_Region, out HObject ho_Circle, out HTuple hv_Row, out HTuple hv_Column, out HTuple hv_Radius)
        {
            // Dilation minus erosion by 3.5 gives a band about 7 pixels wide straddling the region
            // border, and the edge search is restricted to it.
            HOperatorSet.ErosionCircle(ho_Region, out HObject ho_RegionErosion, 3.5);
            HOperatorSet.DilationCircle(ho_Region, out HObject ho_RegionDilation, 3.5);
            HOperatorSet.Difference(ho_RegionDilation, ho_RegionErosion, out HObject ho_Band);
            HOperatorSet.ReduceDomain(ho_Image, ho_Band, out HObject ho_ImageReduced);
            // Canny with alpha 2 smooths less than either edge search in Inspection1, keeping
            // edges close to the region border.
            HOperatorSet.EdgesSubPix(ho_ImageReduced, out HObject ho_Edges, "canny", 2, 20, 40);
            HOperatorSet.LengthXld(ho_Edges, out HTuple hv_Length);
            HOperatorSet.TupleMax(hv_Length, out HTuple hv_Max);
            // Contours within one pixel of the longest are kept. If more than one remains, the fit
            // returns one circle per contour and the callers read only element 0.
            HOperatorSet.SelectShapeXld(ho_Edges, out HObject ho_SelectedXLD, "contlength", "and", hv_Max - 1, 99999);
            HOperatorSet.FitCircleContourXld(ho_SelectedXLD, "algebraic", -1, 0, 0, 3, 2, out hv_Row, out hv_Column, out hv_Radius,
                out _, out _, out _);
            HOperatorSet.GenCircleContourXld(out ho_Circle, hv_Row, hv_Column, hv_Radius, 0, 6.28318, "positive", 1);
        }
        /// <summary>
        /// 检测缺胶
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        private bool checkestarved(HImage img)
        {
            // The default of true is returned when no region passes the length limit.
            bool islack = true;

            // With checkdirty off, the check reports true without looking at the image.
            if (!checkdirty)
            {
                return true;
            }
            try
            {
                HRegion darkRegion = new HRegion();
                HRegion spots = new HRegion();
                // Pixels from 0 to DustThreshold form the candidate region, which is split into
                // connected parts below.
                darkRegion = img.Threshold(0, DustThreshold);

                spots = darkRegion.Connection();

                // A zero Erosion value is replaced by 40 in the shared project parameters, so
                // every later reader of that setting sees 40.
                if (Project.Instance.CirAOIPara.Erosion == 0)
                    Project.Instance.CirAOIPara.Erosion = 40;


                // Only parts whose contour length is at least Erosion are kept, so Erosion acts as
                // the minimum size.
                spots = spots.SelectShape("contlength", "and",
                                                        Project.Instance.CirAOIPara.Erosion, 9999999);
                int cnt = spots.CountObj();
                HTuple hv_Rows = new HTuple();
                HTuple hv_Columns = new HTuple();
                HTuple hv_Lengths = new HTuple();
                if (cnt > 0)
                {
                    // Any remaining part makes the result false.
                    islack = false;
                    // The contour lengths are the sizes shown in the labels.
                    hv_Lengths = spots.Contlength();
                    spots.AreaCenter(out hv_Rows, out hv_Columns);

                }
                // Each part gets a label 20 rows below the previous one, so the first is at row 60
                // and the second at row 80.
                for (int i = 0; i < cnt; i++)
                {
                    if (UI_CircleAOI.Instance.Visible)
                    {
                        UI_CircleAOI.Instance.hWindow_Final1.Dispstr((60 + i * 20), 0, "red", 20, "宋体",
                                                                     "脏污大小：" + hv_Lengths[i].D.ToString("0"));
                        UI_CircleAOI.Instance.hWindow_Final1.DispObj(spots.SelectObj(i + 1), "red");
                    }
                    else
                    {
                        // When the form is hidden, the region is drawn in the tool's own image
                        // window instead.
                        base.GetImageWindowControl().hwc_imageWindow.DispObj(spots.SelectObj(i + 1), "red");
                    }

                    // Each part is published as a separate output parameter, so the number of
                    // outputs equals the number of parts found.
                    AddOutPutParam("脏污", DataType.HRegion.ToString(), spots.SelectObj(i + 1));
                }
                return islack;
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
                // An exception returns false, the same as when spots are found.
                return false;
            }



        }
        }
}
