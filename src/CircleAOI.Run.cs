/*
 * Runs one circle inspection on the module's input image and records the outcome. ExeModule checks
 * the input, keeps a full-domain copy as ResultImage, and limits the working image to the search
 * region. It then measures with the selected inspection type, converts pixel values by Scalepix,
 * and has Checkresult and CheckItem turn each measured value into a check line and an OK or NG
 * state. The CommonResult goes into ResultsList, which is registered in unitCell.ResultsDic under
 * the module name. When saving is enabled, a background thread writes the raw and annotated images
 * into OK or NG folders and prunes old folders. PaintRgb and PaintRgbXld draw onto ResultImage,
 * and the bitmap helpers turn HALCON images into GDI+ bitmaps.
 */
using Zalbeto;


using System;

using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using System.Threading;
using System.Threading.Tasks;

using HalconDotNet;
using System.Runtime.Serialization;


namespace ZenviNo
{
    public partial class CircleAOI : ToolBase
    {
        /// <summary>
        /// Returns true only when a measurement was found, every check item passed and no exception
        /// was raised; the same value is published as the run-state output parameter.
        /// </summary>
        public override bool ExeModule()
        {
            try
            {
                
                // Starts as OK; each failure path below sets it to false, and nothing sets it back
                // to true.
                bool Runexstate = true;

                bEmptyCheck = true;
                // Getdata fills the inputs this run reads, so it must succeed before Image is
                // looked at.
                if (!Getdata())
                {
                    UI_Out.M_instance.Output("输入异常", Color.Red);
                    return false;
                }
                if (Image == null)
                {
                    UI_Out.M_instance.Output("无图像输入", Color.Red);
                    return false;
                }
                else
                {
                    // Querying the size inside try/catch rejects an image object that exists but
                    // cannot be read, before any measurement is attempted.
                    if (Image != null && Image.IsInitialized())
                    {
                        try
                        {
                            Image.GetImageSize(out int w, out int h);
                        }
                        catch
                        {
                            UI_Out.M_instance.OutputMsg("输入图像异常", Color.Red);
                            return false;
                        }
                    }
                    else
                    {
                        UI_Out.M_instance.OutputMsg("输入图像异常", Color.Red);
                        return false;
                    }
                }
                // The copy is taken before ReduceDomain, so the result image keeps the full
                // picture for drawing and saving while only Image is cut down.
                ResultImage = Image.Clone();
                // With any region type other than Null, the measurement sees only the pixels
                // inside SearchRegion.
                if (searchRegionType != RegionType.Null)
                {
                    Image = Image.ReduceDomain((HRegion)SearchRegion);
                }
                // The same list instance is reused across runs and cleared, so the entry added to
                // unitCell.ResultsDic once stays the same object.
                if (ResultsList == null)
                    ResultsList = new List<CommonResult>();
                if (ResultsList.Count > 0)
                    ResultsList.Clear();
                if (!unitCell.ResultsDic.ContainsKey(ModuleParam.ModuleName))
                {
                    unitCell.ResultsDic.Add(ModuleParam.ModuleName, ResultsList);
                }
                // CheckMessage and CheckState are parallel lists filled by CheckItem and later
                // drawn onto the saved result image, so both are emptied together at the start of
                // each run.
                if (CheckMessage == null)
                    CheckMessage = new List<string>();
                else CheckMessage.Clear();
                if (CheckState == null)
                    CheckState = new List<string>();
                else
                    CheckState.Clear();
                if (Image != null)
                {
                    if(results==null)
                        results = new List<Result>();
                    else results.Clear();
                    // A new CommonResult is made each run, so results already handed out are not
                    // changed by later runs.
                    commonResult = new CommonResult();                    //新建模块结果
                    commonResult.ProjectId = ModuleParam.ProjectID;           //写入方案序号
                    commonResult.Tooltype = ModuleParam.tooltype;//检测类型
                    
                    // Each branch fills commonResult and sets Runexstate to false when no usable
                    // radius came back; an unlisted inspection type leaves commonResult without
                    // measurements.
                    switch (Checktype)
                    {
                        case Inspectiontype.Inspection1:                                                          //检测方式1
                            commonResult.Circleresult = Inspection1(Image, Startangle, Endangle, Stepangle, Scalepix);
                            commonResult.Circleresults.Add(commonResult.Circleresult);

                            // Measurements are converted only when a radius above zero was found;
                            // otherwise Distance, Radius and position keep their defaults and the
                            // measurement counts as failed.
                            if (commonResult.Circleresult.innerCircleRadius > 0)
                            {
                                // Pixel values are divided by Scalepix and rounded to five
                                // decimals, e.g. a centre distance of 12.5 px with Scalepix 2.5
                                // gives 5.
                                commonResult.Distance = Math.Round(commonResult.Circleresult.circleCenterDist / Scalepix, 5);
                                commonResult.Radius = Math.Round(commonResult.Circleresult.innerCircleRadius / Scalepix, 5);
                                commonResult.Q_COL = Math.Round(commonResult.Circleresult.innerCircleX / Scalepix, 5);
                                commonResult.Q_ROW = Math.Round(commonResult.Circleresult.innerCircleY / Scalepix, 5);
                            }
                            else
                                Runexstate = false;
                            break;
                        case Inspectiontype.Inspection3:
                            commonResult.Circleresults = Inspection3(Image, Startangle, Endangle, Stepangle, Scalepix);
                            // Values are taken from the first entry only when the list has two or
                            // more entries; with fewer entries the run is failed and the
                            // measurements keep their defaults.
                            if (commonResult.Circleresults.Count > 1)
                            {
                                if (commonResult.Circleresults[0].innerCircleRadius > 0)
                                {
                                    commonResult.Distance = Math.Round(commonResult.Circleresults[0].circleCenterDist / Scalepix, 5);
                                    commonResult.Radius = Math.Round(commonResult.Circleresults[0].innerCircleRadius / Scalepix, 5);
                                    commonResult.Q_COL = Math.Round(commonResult.Circleresults[0].innerCircleX / Scalepix, 5);
                                    commonResult.Q_ROW = Math.Round(commonResult.Circleresults[0].innerCircleY / Scalepix, 5);
                                }
                            }
                            else
                            {
                                try
                                {
                                    UI_Out.M_instance.Output("检测失败", Color.Red);
                                }
                                catch
                                { }
                                Runexstate = false;
                            }
                            break;
                        case Inspectiontype.Inspection4:
                            // Selfexam chooses which of the two Inspection4 routines runs; both
                            // results go through the same radius check below.
                            if (Selfexam)
                                commonResult.Circleresult = Inspection4(Image, Scalepix);
                            else
                                commonResult.Circleresult = Inspection4exa(Image, Scalepix);

                            if (commonResult.Circleresult.innerCircleRadius > 0)
                            {
                                commonResult.Distance = Math.Round(commonResult.Circleresult.circleCenterDist / Scalepix, 5);
                                commonResult.Radius = Math.Round(commonResult.Circleresult.innerCircleRadius / Scalepix, 5);
                                commonResult.Q_COL = Math.Round(commonResult.Circleresult.innerCircleX / Scalepix, 5);
                                commonResult.Q_ROW = Math.Round(commonResult.Circleresult.innerCircleY / Scalepix, 5);
                            }
                            else
                                Runexstate = false;
                            break;
                        case Inspectiontype.Inspection5:
                            commonResult.Circleresult = Inspection5(Image, Scalepix);
                            if (commonResult.Circleresult.innerCircleRadius > 0)
                            {
                                commonResult.Distance = Math.Round(commonResult.Circleresult.circleCenterDist / Scalepix, 5);
                                commonResult.Radius = Math.Round(commonResult.Circleresult.innerCircleRadius / Scalepix, 5);
                                commonResult.Q_COL = Math.Round(commonResult.Circleresult.innerCircleX / Scalepix, 5);
                                commonResult.Q_ROW = Math.Round(commonResult.Circleresult.innerCircleY / Scalepix, 5);
                            }
                            else
                                Runexstate = false;
                            break;
                    }
                    // Must run after the switch, because it reads commonResult and the measurement
                    // fields the branches filled, and it rebuilds L_resultList, which everything
                    // below depends on.
                    Checkresult();
                    string Resultstr = string.Empty;
                    // The first failing line becomes commonResult.str; the output parameter gets
                    // the fixed prefix followed by every failing line ending in a semicolon, e.g.
                    // "…;15;A：1.2;B：3;".
                    if (L_resultList.Count > 0)
                    {
                        commonResult.str = L_resultList[0];
                        commonResult.Strlist = L_resultList.ToList();
                        commonResult.ResuleCheck = false;                         //判断结果
                        string ngLines = string.Empty;
                        for (int i = 0; i < L_resultList.Count; i++)
                        {
                            ngLines += L_resultList[i] + ";";
                        }
                        AddOutPutParam("检测NG信息", DataType.Sting.ToString(), "300;0;red;15;" + ngLines);
                    }
                    else
                    {
                        commonResult.ResuleCheck = true;                         //判断结果
                    }
                    // The single entry is added, and the dictionary slot is assigned again so it
                    // points at ResultsList even if another list was stored under that name.
                    ResultsList.Add(commonResult);                                  //添加新建模块结果

                    unitCell.ResultsDic[ModuleParam.ModuleName] = ResultsList;       //更新结果
                    // Any failing check item makes the whole run NG, even when a measurement was
                    // found.
                    if (L_resultList.Count > 0)
                    {
                        for (int i = 0; i < L_resultList.Count; i++)                 //缺陷信息
                        {
                            Resultstr = Resultstr + L_resultList[i] + ";";
                        }
                        try
                        {
                            UI_Out.M_instance.Output("圆孔检测几项指未达标：" + Resultstr, Color.Red);
                        }
                        catch
                        { }
                        Runexstate = false;
                    }
                }
                // Saving needs both the flag and a non-empty path, since the path is the root of
                // every saved folder and of the cleanup scan.
                if (bSaveImage && imageSavePath != null && imageSavePath != "")
                {
                    // Only one save runs at a time; if the previous save thread is still alive,
                    // this run's images are not saved.
                    if (saveThread == null || !saveThread.IsAlive)
                    {
                        // Runexstate is captured as the OK/NG state so the images go into the
                        // matching OK or NG folder. The images and check lines are taken now, since
                        // the next run replaces ResultImage and clears the lists while they are saved.
                        HImage origin = OriginImage, result = ResultImage;
                        List<string> messages = CheckMessage.ToList(), states = CheckState.ToList();
                        saveThread = new Thread(() => SaveImg(Runexstate, origin, result, messages, states));
                        saveThread.IsBackground = true;
                        saveThread.Start();
                    }
                }

                // Published on the normal path with the same value that is returned.
                AddOutPutParam("模块运行状态", DataType.Bool.ToString(), Runexstate);
                return Runexstate;
            }
            catch (Exception error)
            {
                // Any exception during the run is logged and reported as a failed state, so
                // callers always get the output parameter.
                AddOutPutParam("模块运行状态", DataType.Bool.ToString(), false);
                Log.SaveError(error);
                return false;
            }
        }

        /// <summary>
        /// 按检测方式判定各项数值（与上下限同为 um），写入 CheckMessage/CheckState，不合格项进入 L_resultList
        /// </summary>
        private void Checkresult()
        {
            L_resultList.Clear();
            switch (Checktype)
            {
                case Inspectiontype.Inspection1:
                    Result res = commonResult.Circleresult;
                    foreach (double width in res._lstRingWidth)
                        CheckItem("胶宽", width, Colloidminwith <= width && width <= Colloidmaxwith);
                    // The stored value is a radius, so it is doubled to compare against the
                    // diameter limits.
                    double outerDiameter = 2 * res.outterCircleRadius;
                    CheckItem("外圆孔径", outerDiameter, Colloidmixdia <= outerDiameter && outerDiameter <= Colloidmaxdia);
                    CheckItem("同心距", res.circleCenterDist, res.circleCenterDist <= CcLmaxdistance);
                    break;
                case Inspectiontype.Inspection3:
                    // With no entries there is nothing to check, so no check lines are written and
                    // L_resultList stays empty.
                    if (commonResult.Circleresults.Count == 0)
                        break;
                    double diameter = 2 * commonResult.Circleresults[0].innerCircleRadius, distance = commonResult.Circleresults[0].circleCenterDist;
                    CheckItem("内圆孔径", diameter, ciloi2mind <= diameter && diameter <= ciloi2maxd);
                    CheckItem("同心距", distance, ciloi2cmindis <= distance && distance <= ciloi2cmaxdis);
                    break;
                case Inspectiontype.Inspection4:
                    CheckItem("内圆孔径", BMdila, BMmindila <= BMdila && BMdila <= BMmaxdila);
                    CheckItem("外圆孔径", PGdila, PGmindila <= PGdila && PGdila <= PGmaxdila);
                    CheckItem("同心距", BMPGdis, BMPGdis <= PGBMdis);
                    // The stored value reads as one label when the flag is true and another when
                    // it is false, and the flag itself is the pass condition.
                    CheckItem("脏污", starvedbool4 ? "无" : "有", starvedbool4);
                    break;
                case Inspectiontype.Inspection5:
                    CheckItem("内圆孔径", intcirclemeandis, intcmindis <= intcirclemeandis && intcirclemeandis <= intcmaxdis);
                    CheckItem("外圆孔径", outcirclemeandis, outcmindis <= outcirclemeandis && outcirclemeandis <= outcmaxdis);
                    CheckItem("同心距", ccircledistance5, ccircledistance5 <= distancecc);
                    CheckItem("内圆圆度", intcirclecirus, intcirclecirus >= intmaxcirclu);
                    CheckItem("脏污", starvedbool5 ? "无" : "有", starvedbool5);
                    break;
            }
        }

        /// <summary>
        /// Adds one check line and its OK/NG state in step, so CheckMessage[i] and CheckState[i]
        /// describe the same item; failing lines are also kept in L_resultList.
        /// </summary>
        private void CheckItem(string name, object value, bool pass)
        {
            // Doubles are rounded to three decimals, e.g. 1.23456 shows as 1.235; other values
            // such as strings are appended as they are.
            string line = name + "：" + (value is double number ? Math.Round(number, 3) : value);
            CheckMessage.Add(line);
            CheckState.Add(pass ? "OK" : "NG");
            if (!pass)
                L_resultList.Add(line);
        }

        // The images and check lines are those of the run that started the save, handed in by ExeModule.
        internal void SaveImg(bool Runstate, HImage OriginImage, HImage ResultImage, List<string> CheckMessage, List<string> CheckState)
        {
            try
            {
                string customer = string.Empty;
                string line = string.Empty;
                string station = string.Empty;
                string model = string.Empty;
                // A missing id is treated as the text "None", so the comma test and the station
                // value never see null.
                if (Imgid == null)
                    Imgid = "None";
                // A comma-separated id is used only when it has exactly three parts; any other
                // count leaves customer, line and station empty, and model stays empty in this
                // branch.
                if (Imgid.Contains(","))
                {
                    string[] arr = Imgid.Split(',');
                    if (arr.Length == 3)
                    {
                        customer = arr[0];
                        line = arr[1];
                        station = arr[2];
                    }
                }
                else
                {
                    // Without commas, the names come from the project title, the operator name,
                    // the image id and the current job name.
                    customer = Project.Instance.configuration.ProgramTitle0;
                    line = Operatname;
                    station = Imgid;
                    model = GetJoeName().jobName;
                    // When the project title is null, all four parts fall back to "None" so that
                    // the folder path always has them.
                    if (customer == null)
                    {
                        customer = "None";
                        line = "None";
                        station = "None";
                        model = "None";
                    }
                }

                // The date folder uses the long date format of the current culture, so its text
                // depends on the system settings.
                string date = DateTime.Now.ToLongDateString();

                // Path.Combine leaves out empty parts, so missing names shorten the path instead
                // of adding empty folder levels.
                string originOkFolder = Path.Combine(imageSavePath, date, customer, line, model, "Origin", "OK");                                        //原图
                string originNgFolder = Path.Combine(imageSavePath, date, customer, line, model, "Origin", "NG");
                string resultOkFolder = Path.Combine(imageSavePath, date, customer, line, model, "Result", "OK");
                string resultNgFolder = Path.Combine(imageSavePath, date, customer, line, model, "Result", "NG");
                // All four folders are created up front, whatever the run's state, so both OK and
                // NG targets exist.
                if (!Directory.Exists(originOkFolder))
                {
                    Directory.CreateDirectory(originOkFolder);
                }
                if (!Directory.Exists(originNgFolder))
                {
                    Directory.CreateDirectory(originNgFolder);
                }
                if (!Directory.Exists(resultOkFolder))
                {
                    Directory.CreateDirectory(resultOkFolder);
                }
                if (!Directory.Exists(resultNgFolder))
                {
                    Directory.CreateDirectory(resultNgFolder);
                }

                // Writing runs on another task, so ClearFile can start before the files are
                // written; the thread then waits for it, so that it lives as long as the save.
                Task save = Task.Run(() =>
                {
                    // Nothing is written when the origin image is missing or uninitialized, and
                    // the result image is only saved together with a valid origin image.
                    if (OriginImage != null && OriginImage.IsInitialized())
                    {
                        // Runstate picks the OK or NG pair of folders; file names carry the time
                        // to the second.
                        if (Runstate)
                        {
                            OriginImage.WriteImage("jpg", 0, originOkFolder + "\\" + DateTime.Now.ToString("HH_mm_ss") + ".jpg");
                            if (ResultImage != null && ResultImage.IsInitialized())
                            {
                                try
                                {
                                    var resultPath = resultOkFolder + "\\" + DateTime.Now.ToString("HH_mm_ss") +
                                                     ".jpg";
                                    var resultbitmap = HImage2RGBBitmap(ResultImage);
                                    writeimage(resultbitmap, CheckMessage, CheckState, resultPath);
                                }
                                catch (Exception error)
                                {
                                    Log.SaveError(error);
                                }
                            }
                        }
                        else
                        {
                            OriginImage.WriteImage("jpg", 0, originNgFolder + "\\" + DateTime.Now.ToString("HH_mm_ss") + ".jpg");
                            if (ResultImage != null && ResultImage.IsInitialized())
                            {
                                try
                                {
                                    var resultPath = resultNgFolder + "\\" + DateTime.Now.ToString("HH_mm_ss") +
                                                     ".jpg";
                                    var resultbitmap = HImage2RGBBitmap(ResultImage);
                                    writeimage(resultbitmap, CheckMessage, CheckState, resultPath);
                                }
                                catch (Exception error)
                                {
                                    Log.SaveError(error);
                                }
                            }
                        }
                    }
                });
                // Pruning runs on this thread while the writing task is already running.
                ClearFile();
                save.Wait();
            }
            catch (Exception error)
            {
                UI_Out.M_instance.Output("存储照片失败！", Color.Red);
                Log.SaveError(error);
            }
        }
        /// <summary>
        /// Deletes whole top-level folders under imageSavePath by their creation time, with age
        /// measured in whole days; any exception stops the scan and is logged, so the remaining
        /// folders are kept.
        /// </summary>
        void ClearFile()
        {
            try
            {
                // now is a field, so this also changes the shared value for any other code that
                // reads it.
                now = DateTime.Now;
                string[] dirs = Directory.GetDirectories(imageSavePath);
                for (int i = 0; i < dirs.Length; i++)
                {
                    DirectoryInfo dir = new DirectoryInfo(dirs[i]);
                    DateTime time = dir.CreationTime;
                    switch (savetype)
                    {
                        case savetype.day:
                            // In day mode a folder goes once its age reaches daynum whole days,
                            // e.g. daynum 7 deletes a folder created 7 days and 3 hours ago;
                            // daynum 0 removes every folder, including today's.
                            if ((now - time).Days > daynum || (now - time).Days == daynum)
                            {
                                Directory.Delete(dirs[i], true);
                            }
                            break;
                        case savetype.month:
                            // Month mode counts 30 days per unit and needs a strictly greater age,
                            // e.g. daynum 2 keeps folders up to 60 whole days old.
                            if ((now - time).Days > (daynum * 30))
                            {
                                Directory.Delete(dirs[i], true);
                            }
                            break;
                        case savetype.year:
                            // Year mode counts 365 days per unit, again with a strictly greater
                            // age.
                            if ((now - time).Days > (daynum * 365))
                            {
                                Directory.Delete(dirs[i], true);
                            }
                            break;

                    }
                }
            }
            catch (Exception error)
            {
                Log.SaveError(error);
            }
        }

        /// <summary>
        /// Draws the outline of region onto ResultImage in the given colour and replaces
        /// ResultImage with the painted image; images with one channel become three-channel colour
        /// images.
        /// </summary>
        internal void PaintRgb(HRegion region, double r, double g, double b)
        {
            HImage image_r = new HImage();
            HImage image_g = new HImage();
            HImage image_b = new HImage();
            HImage previous = ResultImage;
            try
            {
                // A single-channel image is painted three times with one component value each and
                // composed into R, G and B channels.
                if (ResultImage.CountChannels() == 1)
                {
                    image_r = ResultImage.PaintRegion(region, r, "margin");
                    image_g = ResultImage.PaintRegion(region, g, "margin");
                    image_b = ResultImage.PaintRegion(region, b, "margin");
                    ResultImage = image_r.Compose3(image_g, image_b);
                }
                else if (ResultImage.CountChannels() == 3)
                {
                    // A three-channel image takes all three values in one call; any other channel
                    // count leaves ResultImage as it was.
                    ResultImage = ResultImage.PaintRegion(region, new HTuple(r, g, b), "margin");
                }
            }
            catch(Exception error)
            {
                Log.SaveError(error);
            }
            finally
            {
                image_r.Dispose();
                image_g.Dispose();
                image_b.Dispose();
                // The old image is freed only when a new one replaced it, so the current
                // ResultImage is never disposed here.
                if (!ReferenceEquals(ResultImage, previous))
                    previous.Dispose();
            }
        }
        /// <summary>
        /// Does the same as PaintRgb for XLD contours, drawing the contour lines themselves onto
        /// ResultImage.
        /// </summary>
        internal void PaintRgbXld(HXLD xld, double r, double g, double b)
        {
            HImage image_r = new HImage();
            HImage image_g = new HImage();
            HImage image_b = new HImage();
            HImage previous = ResultImage;
            try
            {
                // One channel is expanded to RGB as in PaintRgb, so later paints see a
                // three-channel image and use the single-call path.
                if (ResultImage.CountChannels() == 1)
                {
                    image_r = ResultImage.PaintXld(xld, r);
                    image_g = ResultImage.PaintXld(xld, g);
                    image_b = ResultImage.PaintXld(xld, b);
                    ResultImage = image_r.Compose3(image_g, image_b);
                }
                else if (ResultImage.CountChannels() == 3)
                {
                    ResultImage = ResultImage.PaintXld(xld, new HTuple(r, g, b));
                }
            }
            catch (Exception error)
            {
                Log.SaveError(error);
            }
            finally
            {
                image_r.Dispose();
                image_g.Dispose();
                image_b.Dispose();
                if (!ReferenceEquals(ResultImage, previous))
                    previous.Dispose();
            }
        }
        /// <summary>
        /// Copies an 8-bit single-channel image into an indexed bitmap; any exception makes it
        /// return null.
        /// </summary>
        public Bitmap HImage2GrayBitmap(HObject image)
        {
            // Has to be really a gray value image (not checked)
            try
            {
                HOperatorSet.GetImagePointer1(image, out HTuple pointer, out HTuple type,
                                      out HTuple width, out HTuple height);

                // Output image with Format8bppIndexed
                Bitmap res = new Bitmap(width.I, height.I,
                                        PixelFormat.Format8bppIndexed);

                // Explicitly set palette
                ColorPalette pal = res.Palette;
                // A 256-entry gray palette makes each stored byte display as the gray value of the
                // same number.
                for (int g = 0; g < 256; g++)
                {
                    pal.Entries[g] = Color.FromArgb(255, g, g, g);
                }
                res.Palette = pal;

                // Dump bytes
                BitmapData rectangle = res.LockBits(new Rectangle(0, 0, width, height),
                                                    ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                // For the 8-bit format this is 1 byte per pixel, so size2 equals the width in
                // bytes.
                int psize = System.Drawing.Image.GetPixelFormatSize(rectangle.PixelFormat) / 8;
                int size1 = (System.Drawing.Image.GetPixelFormatSize(PixelFormat.Format8bppIndexed) * width + 7) / 8, size2 = psize * width;
                IntPtr ptr1 = rectangle.Scan0, ptr2 = (IntPtr)pointer;
                int total = Math.Abs(rectangle.Stride) * res.Height;
                // Bitmap rows are padded to multiples of 4 bytes while the HALCON rows are packed;
                // when the width is already a multiple of 4 both layouts match and one block copy
                // is enough.
                if (size2 % 4 == 0)
                {
                    byte[] imageBytes = new byte[total];
                    System.Runtime.InteropServices.Marshal.Copy(ptr2, imageBytes, 0, total);
                    System.Runtime.InteropServices.Marshal.Copy(imageBytes, 0, ptr1, total);
                }
                else
                {
                    // Fix line widths (DWORD aligned)
                    size2 = (size2 + 4) - size2 % 4;
                    // Rows are copied one at a time: the source advances by the packed width and
                    // the target by the padded row, e.g. width 10 gives a padded row of (10 + 4) -
                    // 2 = 12 bytes.
                    int size = width.I * psize, amount = total / size2;
                    for (int n = 0; n < amount; n++)
                    {
                        byte[] imgBytes = new byte[size];
                        System.Runtime.InteropServices.Marshal.Copy(ptr2, imgBytes, 0, size);
                        System.Runtime.InteropServices.Marshal.Copy(imgBytes, 0, ptr1, size);
                        ptr2 += size;  //HImage没有用4byte对齐，需要补齐
                        ptr1 += size2;

                    }
                }
                res.UnlockBits(rectangle);

                return res;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Converts a HALCON image into a 24-bit bitmap of the same size; exceptions reach the
        /// caller, and in SaveImg they are caught and logged.
        /// </summary>
        public Bitmap HImage2RGBBitmap(HObject ho_image)
        {
            HTuple hv_width, hv_height;
            HOperatorSet.GetImageSize(ho_image, out hv_width, out hv_height);

            HTuple hv_pointerR, hv_type, hv_width1, hv_height1;
            HObject ho_imgTrans;

            // Interleaving gives one byte plane holding 4 bytes per pixel, so its reported width
            // is four times the pixel width.
            HOperatorSet.InterleaveChannels(ho_image, out ho_imgTrans, "argb", "match", 255);
            HOperatorSet.GetImagePointer1(ho_imgTrans, out hv_pointerR, out hv_type, out hv_width1, out hv_height1);
            IntPtr pointerR = (IntPtr)hv_pointerR;

            // This bitmap only wraps the HALCON buffer, with the interleaved width as the row
            // stride and a quarter of it as the pixel width.
            Bitmap image32 = new Bitmap((int)(hv_width1 / 4), (int)hv_height1, (int)hv_width1, PixelFormat.Format32bppArgb, pointerR);

            // Drawing into a bitmap that has its own memory gives a copy that stays valid after
            // image32 and the interleaved image are disposed below.
            Bitmap image24 = new Bitmap(image32.Width, image32.Height, PixelFormat.Format24bppRgb);
            Graphics g = Graphics.FromImage(image24);

            g.DrawImage(image32, new Rectangle(0, 0, image32.Width, image32.Height));
            g.Dispose();
            image32.Dispose();
            ho_imgTrans.Dispose();

            return image24;
        }

        /// <summary>
        /// Draws each non-empty message onto the bitmap in red for NG and green otherwise, saves it
        /// as JPEG and disposes it, so the caller must not use the bitmap afterwards.
        /// </summary>
        public void writeimage(Bitmap image, List<string> message, List<string> color, string path)
        {
            using (Graphics g = Graphics.FromImage(image))
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                for (int i = 0; i < message.Count; i++)
                {
                    // An empty message is skipped but keeps its row slot, so row positions always
                    // follow list indexes.
                    if (message[i] != "")
                    {
                        string text = message[i].ToString();
                        Font font = new Font("Arial", 40, FontStyle.Bold);
                        // color is read at the same index as message, so it needs at least as many
                        // entries.
                        Brush brush = new SolidBrush(color[i] == "NG" ? Color.Red : Color.Green);
                        // Rows start 200 pixels down and are 55 pixels apart, e.g. the third line
                        // (index 2) is drawn at y = 310.
                        PointF point = new PointF(50, 200 + i * 55);
                        g.DrawString(text, font, brush, point);
                        font.Dispose();
                        brush.Dispose();
                    }
                }

            }
            // Saved after the Graphics object is released, so all text is in the file.
            image.Save(path, ImageFormat.Jpeg);
            image.Dispose();

        }

        /// <summary>
        /// After deserialization a stored erosion of 0, which is also the value of a field absent
        /// from the stream, is replaced by 3.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if(innerCircleErosion==0)
                innerCircleErosion=3;
        }
    }
}
