/*
 * Implements a serializable circular-hole inspection tool. It pulls images and circle measurements
 * from its job thread, drives its settings form and locates an outer and an inner circle in an
 * image. Getdata resolves the job thread and reads the acquired image and the linked working
 * image. It shows the working image when the form is open for the selected job and, in Inspection4
 * mode without Selfexam, copies seven measurements of each named circle output into fields.
 * LoadFrom copies fields into the singleton UI_CircleAOI form, DrawSearchRegion edits the ROI list
 * that SearchRegion reads, and CheckAOI filters Image and runs morphology on it. Fields marked
 * NonSerialized, such as the job thread and the images, are not restored by serialization, so
 * Getdata has to run before CheckAOI or DrawSearchRegion has an image to use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using HalconDotNet;
using Kintai.VisionCore;
using Ookii.Dialogs.WinForms;
using System.Threading;

namespace ZenviNo
{
    [Serializable]
    [Category("模块列表"), DisplayName("圆孔检测")]
    public partial class CircleAOI : ToolBase
    {
        /// <summary>
        /// Job thread that owns this tool; every output lookup in Getdata goes through it. It is
        /// excluded from serialization, so Getdata resolves it again through GetJoeName whenever it
        /// is null.
        /// </summary>
        [NonSerialized]
        private Cthread unitCell;
        /// <summary>
        /// Working image fetched through Linkstring. DrawSearchRegion shows it as the drawing
        /// background and CheckAOI analyses it; CheckAOI does nothing while it is null.
        /// </summary>
        [NonSerialized]
        HImage Image;
        /// <summary>
        /// 输出图像
        /// </summary>
        [NonSerialized]
        internal HImage OriginImage;
        /// <summary>
        /// 结果显示图像
        /// </summary>
        [NonSerialized]
        internal HImage ResultImage;

        static Thread saveThread;

        internal double Startangle = 0.0;
        internal double Endangle = 360.0;
        internal double Stepangle = 15.0;

        /// <summary>
        /// 内孔二值化半边的阈值下限
        /// </summary>
        internal int thremin = 85;
        /// <summary>
        /// 内孔二值化半边的阈值上限
        /// </summary>
        internal int thremax = 205;
        /// <summary>
        /// 外框二值化半边的阈值下限
        /// </summary>
        internal int Pthremin = 85;
        /// <summary>
        /// 外框二值化半边的阈值上线
        /// </summary>
        internal int Pthremax = 205;

        /// <summary>
        /// 膨胀大小宽度
        /// </summary>
        internal int dilawiht = 8;
        /// <summary>
        /// 膨胀单元大小高度，单位（点数）
        /// </summary>
        internal int dilaheight = 8;
        /// <summary>
        /// 腐蚀单元大小宽度
        /// </summary>
        internal int erwiht = 8;
        /// <summary>
        /// 腐蚀单元大小高度
        /// </summary>
        internal int erheight = 8;
        /// <summary>
        ///人像孔像素移动范围（外框定位时应检测的像素范围区域）
        /// </summary>
        internal int Pacear = 260;
        /// <summary>
        /// 膨胀大小宽度
        /// </summary>
        internal int dilawiht1 = 8;
        /// <summary>
        /// 膨胀单元大小高度，单位（点数）
        /// </summary>
        internal int dilaheight1 = 8;
        /// <summary>
        /// 腐蚀单元大小宽度
        /// </summary>
        internal int erwiht1 = 8;

        /// <summary>
        /// 腐蚀单元大小高度
        /// </summary>
        internal int erheight1 = 8;

        /// <summary>
        /// 二值化大小范围
        /// </summary>
        internal int thremin1 = 0;
        /// <summary>
        /// 二值化大小范围
        /// </summary>
        internal int thremax1 = 30;

        /// <summary>
        /// Inspection mode. LoadFrom picks the visible panels, the tab and the combo index from it,
        /// and Getdata reads the two named circle measurements only when it is Inspection4.
        /// </summary>
        internal Inspectiontype Checktype = Inspectiontype.Inspection1;

        [NonSerialized]
        private List<Result> results = new List<Result>();
        [NonSerialized]
        private HObject hRegion = new HObject();
        /// <summary>
        /// Name of the upstream output used as the working image. The constructor fills it from the
        /// selected job, and while it is null Getdata leaves Image unchanged.
        /// </summary>
        internal string Linkstring = null;
        [NonSerialized]
        private object sender = new object();
        private HTuple introw;  //内圆圆心
        private HTuple intcol;  //内圆圆心
        private HTuple intradius; //内圆半径
        private HTuple outrow;  //外圆圆心
        private HTuple outcol;  //外圆圆心
        private HTuple outArea;  //外圆圆心
        private HTuple outtradius; //外圆半径

        private HTuple incrow;  //内圆圆心
        private HTuple inccol;  //内圆圆心
        private HTuple inctradius; //内圆半径
        private HTuple outcrow;  //外圆圆心
        private HTuple outccol;  //外圆圆心
        private HTuple outcArea;  //外圆圆心
        private HTuple outctradius; //外圆半径


        private HObject _searchRegion;
        /// <summary>
        /// Effective search region. When the ROI list holds at least one entry, the getter returns
        /// the first ROI's region and caches it in the backing field, so a value given to the
        /// setter is returned only while the list is empty or null.
        /// </summary>
        internal HObject SearchRegion
        {
            get
            {
                if (L_regions != null && L_regions.Count > 0)
                    _searchRegion = L_regions[0].getRegion();
                return _searchRegion;
            }
            set
            {
                _searchRegion = value;
            }
        }

        // 1光感并输出位置
        //blob膨胀
        internal double BMmaxdila = 99999.0;   // 0
        internal double BMmindila = 0.0;
        // 2光感输入位置
        // 线膨胀   
        internal double PGmaxdila = 99999.0;
        internal double PGmindila = 0.0;

        internal double PGBMdis = 0.0;
        internal double BMPGdis = 0.0;
        // 二值化膨胀
        internal double BMdila = 0.0;
        internal double PGdila = 0.0;

        /// <summary>
        /// 横线纵向区域
        /// </summary>
        internal double PCirdila = 0.0;

        // 3重心检测
        // blob膨胀
        internal double Ccerror4 = 0.02;

        // 4重心偏移检测
        // 彩点孔
        private double MeanColloi = 0.0;
        private HTuple hv_Max = null;
        private HTuple hv_Min = null;
        private HTuple hv_Mean = null;
        // 彩点孔直径
        internal double Colloidmaxdia = 0.0;
        internal double Colloidmixdia = 0.0;
        // 彩点孔宽度
        internal double Colloidmaxwith = 0.0;
        internal double Colloidminwith = 0.0;
        // 人像线区域
        internal double POLmaxdistance = 0.0;
        // 算重心距离
        internal double CcLmaxdistance = 0.0;
        internal double Ccerror3 = 0.01;

        // 5重心偏移检测2
        // 彩点孔 
        internal double Colloi1error = 0.0; // 考虑2像素误差的位置
        internal double Colloi1errornum = 0.0;   // 孔计数
        internal double outcmaxdis = 0.0;
        internal double outcmindis = 0.0;
        internal double intcmaxdis = 0.0;
        internal double intcmindis = 0.0;
        internal double intmaxcirclu = 0.0;
        internal double distancecc = 0.0;
        internal double Ccerror5 = 0.01;
        // 6重心偏移检测3
        // 彩点孔
        internal double ciloi2maxd = 0.0;
        internal double ciloi2mind = 0.0; // 考虑5像素误差的位置
        internal double ciloi2cmaxdis = 0.0;
        internal double ciloi2cmindis = 0.0;
        internal double intoutcirdis = 0.0;
        internal double Ccerror1 = 0.01;

        internal double cdirty1 = 1.0;
        internal double cdirty3 = 1.0;
        internal double cdirty4 = 1.0;
        internal double cdirty5 = 1.0;
        internal bool checkdirty = true;
        
        //内部
        [NonSerialized]
        private double Citocoldis = 0.0;
        [NonSerialized]
        private double h_maxPOLdis = 0.0;
        [NonSerialized]
        private double Colloi2d = 0.0;

        internal int outputCircle = 1;
        internal double outputCircleX = 0.0;
        internal double outputCircleY = 0.0;

        /// <summary>
        /// 内圆名字文本框
        /// </summary>        
        internal string incirclename = string.Empty;
        /// <summary>
        /// 外圆名字文本框
        /// </summary>       
        internal string outcirclename = string.Empty;

        /// <summary>
        /// 是否显示边缘线，有的检测方法，没有边缘线，则显示mask
        /// </summary>
        internal bool Showcircleo = true;

        internal bool showBing = true;
        internal bool showPOL = true;
        internal bool showXld = true;

        /*------------------------------------------用于内圆检测提取轮廓的-------------------------------------*/
        /// <summary> 外圆检测出来的圆心行坐标 </summary>
        internal double outcirclerow = 0.0;
        /// <summary> 外圆检测出来的圆心列坐标 </summary>
        internal double outcirclecol = 0.0;
        /// <summary> 外圆检测出来的圆半径 </summary>
        internal double outcircleradiu = 0.0;
        /// <summary> 外圆检测出来的圆度 </summary>
        internal double outcirclecirus = 0.0;
        /// <summary> 外圆检测出来的平均直径 </summary>
        internal double outcirclemeandis = 0.0;
        /// <summary> 外圆检测出来的最大直径 </summary>
        internal double outcirclemaxdis = 0.0;
        /// <summary> 外圆检测出来的最小直径 </summary>
        internal double outcirclemindis = 0.0;


        /// <summary> 外圆中心到内圆中心的距离 </summary>
        internal double ccircledistance5 = 0.0;
        /// <summary> 外圆中最小内切圆 </summary>
        internal double outMincirclecirus = 0.0;
        /// <summary> 内圆中最小外切圆 </summary>
        internal double intMincirclecirus = 0.0;

        /*isCircleCheck*/
        /// <summary> 内圆检测出来的行坐标 </summary>
        internal double intcirclerow = 0.0;
        /// <summary> 内圆检测出来的列坐标 </summary>
        internal double intcirclecol = 0.0;
        /// <summary> 内圆检测出来的半径 </summary>
        internal double intcircleradiu = 0.0;
        /// <summary> 内圆检测出来的圆度 </summary>
        internal double intcirclecirus = 0.0;
        /// <summary> 内圆检测出来的平均直径 </summary>
        internal double intcirclemeandis = 0.0;
        /// <summary> 内圆检测出来的最大距离 </summary>
        internal double intcirclemaxdis = 0.0;
        /// <summary> 内圆检测出来的最小直径 </summary>
        internal double intcirclemindis = 0.0;


        /// <summary> 内圆中心到外圆中心的距离 </summary>
        internal double ccircledistance = 0.0;
        /// <summary>
        /// 单独编写的界面
        /// </summary>
        internal bool Selfexam = false;
        /// <summary>
        /// 内圆斑点面积
        /// </summary>
        internal double incircleminarcea = 150000;
        /// <summary>
        /// 外圆连接域当前不存在使用
        /// </summary>
        internal double outcircleminarcea = 2.1;

        // 彩点孔
        /// <summary>
        /// 1重心距离检测----光感
        /// </summary>
        internal bool starvedbool1 = true;
        /// <summary>
        /// 3重心距离检测----blob
        /// </summary>
        internal bool starvedbool3 = true;
        /// <summary>
        /// 5重心距离检测----彩点孔
        /// </summary>
        internal bool starvedbool5 = true;
        /// <summary>
        /// 4重心偏移检测----光感（人像、彩点孔重合检测）
        /// </summary>
        internal bool starvedbool4 = true;


        // 检测外圆-异常
        /// <summary>
        /// 内孔二值化
        /// </summary>
        internal bool bCir = true;
        /// <summary>
        /// 外孔判断内外孔内圈圈间距小于该阈值时，判定异常
        /// </summary>
        internal double offsetInnerCirle = 0;
        /// <summary>
        /// 检查有没有外圆
        /// </summary>
        internal bool bCirCheck = false;
        /// <summary>
        /// 灰尘
        /// </summary>
        internal int dust = 40;
        /// <summary>
        /// 异物灰尘
        /// </summary>
        internal double DustThreshold = 200;
        //异物
        /// <summary>
        /// 异物检测开关
        /// </summary>
        internal bool bHoleCheck = false;
        /// <summary>
        /// 异物二值化阈值
        /// </summary>
        internal double thrHole = 80;
        /// <summary>
        /// 异物面积最小值
        /// </summary>
        internal double HoleAreaMin = 100;
        /// <summary>
        /// 异物面积最大值
        /// </summary>
        internal double HoleAreaMax = 100000;

        /// <summary>
        /// 保存图像
        /// </summary> 
        public bool bSaveImage = false;
        /// <summary>
        /// 图像存储路径
        /// </summary>
        internal string imageSavePath = Configuration.Systempath + "\\Config\\Image";
        /// <summary>
        /// 保存天
        /// </summary>
        internal int daynum = 7;
        /// <summary>
        /// Image retention unit; LoadFrom maps day, month and year to combo indices 0, 1 and 2.
        /// </summary>
        internal savetype savetype = savetype.day;
       

        // 界面相关
        private object sender2 = new object();
        [NonSerialized]
        private CommonResult commonResult = new CommonResult();
        [NonSerialized]
        private List<CommonResult> ResultsList = new List<CommonResult>();
        private List<string> L_resultList = new List<string>();

        /// <summary>
        /// 孔外圆区域
        /// </summary>
        [NonSerialized]
        private HRegion outintRegions = new HRegion();
        /// <summary>
        /// 孔外圆区域
        /// </summary>
        [NonSerialized]
        private HRegion outoutRegions = new HRegion();

        /// <summary>
        /// 识别区域类型
        /// </summary>
        internal RegionType searchRegionType = RegionType.Null;


        // 检测外圆-异常
        [NonSerialized]
        private HObject reimg3 = new HObject();
        [NonSerialized]
        private HObject reimg1 = new HObject();
        [NonSerialized]
        private HObject reimg5 = new HObject();
        [NonSerialized]
        private HObject reimg4 = new HObject();


        /// <summary>
        /// Serialized ROI list. DrawSearchRegion clears and refills it and hands the same instance
        /// to the form, and SearchRegion reads its first element.
        /// </summary>
        internal List<ViewWindow.Model.ROI> L_regions = new List<ViewWindow.Model.ROI>();

        [NonSerialized()]
        private bool bEmptyCheck = true;

        public double innerCircleErosion = 3;

        [NonSerialized()]
        private List<string> CheckMessage = new List<string>();

        [NonSerialized()]
        private List<string> CheckState = new List<string>();

        [NonSerialized()]
        private DateTime now = DateTime.Now;


        /// <summary>
        /// 更新图像
        /// 加载参数
        /// </summary>
        public CircleAOI()
        {
            // Any failure here is logged and leaves the tool with its field-initializer defaults,
            // for example when no job node is selected and SelectedNode is null.
            try
            {
                // The link defaults to the image output of the job selected in the tool tree. The
                // link control gets the same text, so the field and the form start with the same
                // link.
                Linkstring = Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).GetoneImage();
                ((Control)UI_CircleAOI.Instance.linkControls1).Text = Linkstring;
                // Getdata runs only after Linkstring is set, because it uses the link to fetch
                // Image.
                Getdata();
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
            }

        }

        /// <summary>
        /// 初始化变量数据
        /// </summary>
        internal bool Getdata()
        {
            // Returns false when a required circle output is missing or any step throws, and true
            // otherwise. Nothing is rolled back, so fields read before a failing step keep their
            // new values.
            try
            {
                // Lazy resolution also covers instances restored from serialization, where
                // unitCell starts out null.
                if (unitCell == null)
                {
                    unitCell = GetJoeName();
                }
                //获取原图
                try
                {
                    // The acquired image comes from a fixed output name. A failed lookup or cast
                    // only prints a red message and the method goes on, so OriginImage can be null
                    // or keep its previous value.
                    sender2 = unitCell.GeOutPutParamByName("采集图像.图像", DataType.HImage);
                    OriginImage = (HImage)sender2;
                }
                catch (Exception ex)
                {
                    UI_Out.M_instance.Output("获取原图失败！", Color.Red);
                }

                //输出图像
                if (Linkstring != null)
                {
                    // The requested data type comes from the link control on the form, so the
                    // lookup uses whatever type the link reports.
                    DataType dataType = UI_CircleAOI.Instance.linkControls1.DataType;
                    sender = unitCell.GeOutPutParamByName(Linkstring, dataType);
                    // If the looked-up value is not an HImage, the cast throws and the outer catch
                    // turns the call into a false return.
                    Image = (HImage)sender;
                }

                if (Image != null)
                {
                    // The image goes to the window only when the form is visible and this tool's
                    // job is the job selected in the tree. This keeps a tool in another job from
                    // replacing the image on display.
                    if (UI_CircleAOI.Instance.Visible)
                    {
                        if (unitCell.jobName == Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).jobName)
                        {
                            UI_CircleAOI.Instance.hWindow_Final1.HobjectToHimage(Image);
                        }
                    }
                }

                // Runs in Inspection4 mode when not in Selfexam. Each of the seven inner-circle
                // values is read in turn, and the first null stops the method with false. The
                // (double) unboxing also requires each output to be a boxed double; any other type
                // throws into the outer catch.
                if ((incirclename != null) && (Checktype == Inspectiontype.Inspection4) && !Selfexam)
                {
                    object sender = new object();
                    // The ".圆心X" output is the column and ".圆心Y" the row (Y is the image row).
                    sender = unitCell.GeOutPutParamByName(incirclename + ".圆心X", DataType.Double);
                    if (sender == null)
                        return false;
                    else
                        intcirclecol = (double)sender; //内圆圆心X
                    object sender1 = new object();
                    sender1 = unitCell.GeOutPutParamByName(incirclename + ".圆心Y", DataType.Double);
                    if (sender1 == null)
                        return false;
                    else
                        intcirclerow = (double)sender1; //内圆圆心Y
                    object sender2 = new object();
                    sender2 = unitCell.GeOutPutParamByName(incirclename + ".半径", DataType.Double);
                    if (sender2 == null)
                        return false;
                    else
                        intcircleradiu = (double)sender2; //内圆半径
                    object sender3 = new object();
                    sender3 = unitCell.GeOutPutParamByName(incirclename + ".圆度", DataType.Double);
                    if (sender3 == null)
                        return false;
                    else
                        intcirclecirus = (double)sender3; //内圆圆度
                    object sender4 = new object();
                    sender4 = unitCell.GeOutPutParamByName(incirclename + ".平均直径", DataType.Double);
                    if (sender4 == null)
                        return false;
                    else
                        intcirclemeandis = (double)sender4; //内圆平均直径
                    object sender5 = new object();
                    sender5 = unitCell.GeOutPutParamByName(incirclename + ".最大直径", DataType.Double);
                    if (sender5 == null)
                        return false;
                    else
                        intcirclemaxdis = (double)sender5; //内圆最大直径
                    object sender6 = new object();
                    sender6 = unitCell.GeOutPutParamByName(incirclename + ".最小直径", DataType.Double);
                    if (sender6 == null)
                        return false;
                    else
                        intcirclemindis = (double)sender6; //内圆最小直径
                }
                // Reads the outer circle's seven values under the same mode conditions, using
                // outcirclename as the prefix. A null from any of these lookups also returns
                // false, after all inner-circle fields have already been updated.
                if ((incirclename != null) && (Checktype == Inspectiontype.Inspection4) && !Selfexam)
                {
                    object sender = new object();
                    sender = unitCell.GeOutPutParamByName(outcirclename + ".圆心X", DataType.Double);
                    if (sender == null)
                        return false;
                    else
                        outcirclecol = (double)sender; //外圆圆心X
                    object sender1 = new object();
                    sender1 = unitCell.GeOutPutParamByName(outcirclename + ".圆心Y", DataType.Double);
                    if (sender1 == null)
                        return false;
                    else
                        outcirclerow = (double)sender1; //外圆圆心Y
                    object sender2 = new object();
                    sender2 = unitCell.GeOutPutParamByName(outcirclename + ".半径", DataType.Double);
                    if (sender2 == null)
                        return false;
                    else
                        outcircleradiu = (double)sender2; //外圆半径
                    object sender3 = new object();
                    sender3 = unitCell.GeOutPutParamByName(outcirclename + ".圆度", DataType.Double);
                    if (sender3 == null)
                        return false;
                    else
                        outcirclecirus = (double)sender3; //外圆圆度
                    object sender4 = new object();
                    sender4 = unitCell.GeOutPutParamByName(outcirclename + ".平均直径", DataType.Double);
                    if (sender4 == null)
                        return false;
                    else
                        outcirclemeandis = (double)sender4; //外圆平均直径
                    object sender5 = new object();
                    sender5 = unitCell.GeOutPutParamByName(outcirclename + ".最大直径", DataType.Double);
                    if (sender5 == null)
                        return false;
                    else
                        outcirclemaxdis = (double)sender5; //外圆最大直径
                    object sender6 = new object();
                    sender6 = unitCell.GeOutPutParamByName(outcirclename + ".最小直径", DataType.Double);
                    if (sender6 == null)
                        return false;
                    else
                        outcirclemindis = (double)sender6; //外圆最小直径
                }
                // Reaching this point means either every required value was read or the mode did
                // not require circle values.
                return true;
            }
            catch
            {
                // Lookup failures and unboxing failures both end here; the message does not say
                // which value failed.
                UI_Out.M_instance.Output("获取对象失败", Color.Red);
                return false;
            }
        }

        /// <summary>
        /// 为界面控件赋值
        /// </summary>
        internal void LoadFrom()
        {
            // Only writes settings into the singleton form's controls, then clears the form's
            // loadFrom flag at the end. Nothing is read back here.
            UI_CircleAOI.Instance.Startangle.TextStr = Startangle.ToString();
            UI_CircleAOI.Instance.Endangle.TextStr = Endangle.ToString();
            UI_CircleAOI.Instance.Stepangle.TextStr = Stepangle.ToString();
            UI_CircleAOI.Instance.Radiuangle.TextStr = Scalepix.ToString();
            UI_CircleAOI.Instance.tbx_imageSavePath.TextStr = imageSavePath;
            UI_CircleAOI.Instance.cNumericUpDown6.Value = daynum;
            UI_CircleAOI.Instance.ckbSaveImage.Checked = bSaveImage;
            // The save-options panel is enabled only while image saving is on.
            UI_CircleAOI.Instance.panel22.Enabled = bSaveImage;
            switch (savetype)
            {
                case savetype.day:
                    UI_CircleAOI.Instance.cComboBox4.SelectedIndex = 0; break;
                case savetype.month:
                    UI_CircleAOI.Instance.cComboBox4.SelectedIndex = 1; break;
                case savetype.year:
                    UI_CircleAOI.Instance.cComboBox4.SelectedIndex = 2; break;
            }
            // Only Rectangle1 has its own radio button; Null and any other region type select
            // radioButton4.
            switch (searchRegionType)
            {
                case RegionType.Rectangle1:
                    UI_CircleAOI.Instance.radioButton1.Checked = true;
                    break;
                default:
                    UI_CircleAOI.Instance.radioButton4.Checked = true;
                    break;
            }
            // The mode combo index follows the mode: Inspection5 is 0, Inspection1 is 1,
            // Inspection4 is 2 and Inspection3 is 3. Any other mode leaves the panels, the tab and
            // the combo as they were.
            switch (Checktype)
            {
                case Inspectiontype.Inspection1:  //阈值
                    UI_CircleAOI.Instance.panel18.Visible = false;
                    UI_CircleAOI.Instance.cComboBox1.SelectedIndex = 1;
                    UI_CircleAOI.Instance.panel15.Visible = false;
                    // tabPage4 is inserted at index 3 only when it is absent, so repeated loads
                    // never add it twice. Inspection5 and Inspection4 take it out.
                    if (!UI_CircleAOI.Instance.tabControl1.Contains(UI_CircleAOI.Instance.tabPage4))
                        UI_CircleAOI.Instance.tabControl1.TabPages.Insert(3, UI_CircleAOI.Instance.tabPage4);
                    break;
                case Inspectiontype.Inspection5:  //一键检测
                    UI_CircleAOI.Instance.panel18.Visible = true;
                    UI_CircleAOI.Instance.cComboBox1.SelectedIndex = 0;
                    UI_CircleAOI.Instance.panel15.Visible = false;
                    if (UI_CircleAOI.Instance.tabControl1.Contains(UI_CircleAOI.Instance.tabPage4))
                        UI_CircleAOI.Instance.tabControl1.TabPages.Remove(UI_CircleAOI.Instance.tabPage4);
                    // Inspection5 shows the second set of dilation, erosion and threshold
                    // settings, plus the minimum inner blob area.
                    UI_CircleAOI.Instance.cNumericUpDown12.Value = dilawiht1;
                    UI_CircleAOI.Instance.cNumericUpDown14.Value = dilaheight1;
                    UI_CircleAOI.Instance.cNumericUpDown15.Value = erwiht1;
                    UI_CircleAOI.Instance.cNumericUpDown11.Value = erheight1;
                    UI_CircleAOI.Instance.cNumericUpDown16.Value = thremin1;
                    UI_CircleAOI.Instance.cNumericUpDown10.Value = thremax1;
                    UI_CircleAOI.Instance.cNumericUpDown8.Value = incircleminarcea;
                    break;
                case Inspectiontype.Inspection3: //边缘检测
                    UI_CircleAOI.Instance.cComboBox1.SelectedIndex = 3;
                    // Inspection3 shows the inner and outer threshold bands and the pixel range
                    // Pacear used when locating the outer frame.
                    UI_CircleAOI.Instance.cNumericUpDown3.Value = thremin;
                    UI_CircleAOI.Instance.cNumericUpDown4.Value = thremax;
                    UI_CircleAOI.Instance.cNumericUpDown9.Value = Pthremin;
                    UI_CircleAOI.Instance.cNumericUpDown13.Value = Pthremax;
                    UI_CircleAOI.Instance.cNumericUpDown1.Value = Pacear;
                    UI_CircleAOI.Instance.panel18.Visible = false;

                    UI_CircleAOI.Instance.panel15.Visible = true;
                    if (!UI_CircleAOI.Instance.tabControl1.Contains(UI_CircleAOI.Instance.tabPage4))
                        UI_CircleAOI.Instance.tabControl1.TabPages.Insert(3, UI_CircleAOI.Instance.tabPage4);
                    break;
                case Inspectiontype.Inspection4:  //中心孔位置一致性
                    UI_CircleAOI.Instance.cComboBox1.SelectedIndex = 2;
                    UI_CircleAOI.Instance.panel18.Visible = false;
                    UI_CircleAOI.Instance.panel15.Visible = false;
                    // Selfexam picks which of the two check boxes is ticked and hides the lead
                    // panel; without Selfexam the lead panel is shown.
                    if (Selfexam)
                    {
                        UI_CircleAOI.Instance.cCheckBox1.Checked = true;
                        UI_CircleAOI.Instance.leadpanel.Visible = false;
                    }
                    else
                    {
                        UI_CircleAOI.Instance.cCheckBox2.Checked = true;
                        UI_CircleAOI.Instance.leadpanel.Visible = true;
                    }
                    UI_CircleAOI.Instance.tabControl1.TabPages.Remove(UI_CircleAOI.Instance.tabPage4);
                    foreach (Cthread job in Project.Instance.curEngine.L_jobList)
                    {
                        //只关联当前工程线程，方便复制工程
                        if (job.ProjectInfo.ProjectID == base.ModuleParam.ProjectID)
                        {
                            // Candidates are tools whose plugin name starts with 圆形测量. The
                            // duplicate test uses cComboBox2 only, and cComboBox3 is filled
                            // alongside it, so both lists hold the same names.
                            foreach (ToolBase tool in job.L_toolList)
                            {
                                // A name already listed by an earlier opening is not added again.
                                if (tool.ModuleParam.PluginName.StartsWith("圆形测量") && !UI_CircleAOI.Instance.cComboBox2.Items.Contains(tool.ModuleParam.ModuleName))
                                {
                                    UI_CircleAOI.Instance.cComboBox2.Add(tool.ModuleParam.ModuleName);
                                    UI_CircleAOI.Instance.cComboBox3.Add(tool.ModuleParam.ModuleName);
                                }
                            }
                        }
                    }
                    // The saved circle names are written back only when at least one candidate
                    // exists.
                    if (UI_CircleAOI.Instance.cComboBox2.Items.Length != 0)
                    {
                        UI_CircleAOI.Instance.cComboBox2.TextStr = incirclename;
                        UI_CircleAOI.Instance.cComboBox3.TextStr = outcirclename;
                    }
                    break;
            }
            UI_CircleAOI.Instance.loadFrom = false;
        }

        /// <summary>
        /// 画搜索区域
        /// </summary>
        internal void DrawSearchRegion(object sender)
        {
            // The sender must be a RadioButton, because its name decides the region shape. Errors
            // are logged and not rethrown.
            try
            {
                if (L_regions == null)
                    L_regions = new List<ViewWindow.Model.ROI>();
                // The current Image is redrawn first so that the ROI appears over it, and draw
                // mode stays on only while the region is being set up.
                UI_CircleAOI.Instance.hWindow_Final1.HobjectToHimage(Image);
                UI_CircleAOI.Instance.hWindow_Final1.DrawModel = true;
                switch (((RadioButton)sender).Name)
                {
                    case "radioButton1":
                    case ("Rectangle1"):
                        // Choosing the rectangle again when one already exists redisplays the
                        // stored ROI and keeps it instead of replacing it.
                        if (searchRegionType == RegionType.Rectangle1)
                        {
                            UI_CircleAOI.Instance.hWindow_Final1.viewWindow.displayROI(L_regions);
                            break;
                        }
                        L_regions.Clear();
                        // A new rectangle starts at the fixed values 200, 200, 600 and 800 and is
                        // added to L_regions through the ref argument.
                        UI_CircleAOI.Instance.hWindow_Final1.viewWindow.genRect1(200, 200, 600, 800, ref L_regions);
                        searchRegionType = RegionType.Rectangle1;
                        break;
                    // Any other button empties the list, so SearchRegion falls back to whatever
                    // its backing field holds.
                    default:
                        L_regions.Clear();
                        searchRegionType = RegionType.Null;
                        break;
                }
                // The form receives this same list instance, not a copy.
                UI_CircleAOI.Instance.regions = L_regions;
                UI_CircleAOI.Instance.hWindow_Final1.DrawModel = false;
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
            }
        }
        internal void CheckAOI()
        {
            

            // Finds an outer blob and an inner hole in Image in two stages. Each stage fits an
            // ellipse to the border of a smallest enclosing circle and builds a cross marker at
            // the fitted centre. All results are held in local variables.
            if (Image != null)
            {
                Image.GetImageSize(out int width, out int height);
                HImage H_1;
                HImage H_blockFFT;
                HImage H_Lap1;
                HImage H_Lap;
                HImage H_Lap2;
                HImage Cresult2;
                HRegion regions;
                HRegion MergedRegions1;
                HRegion FilledGaps;
                HRegion FillImage1;
                HRegion Open;
                HRegion SelectedRegions;
                HRegion Outercircle;
                HXLDCont Outcontour;
                HXLDCont OuterCross;
                HRegion ErosionImage1;
                HXLDCont Outcontour1;
                HXLDCont InnerCross;

                // The image is inverted first, so dark structures become bright before filtering
                // and subtraction.
                H_1 = Image.InvertImage();
                // The inverted image is moved to the frequency domain as a complex real-FFT image.
                // The image width is passed because the rft format needs it to size the half
                // spectrum.
                H_blockFFT = H_1.RftGeneric("to_freq", "none", "complex", width);
                H_Lap1= new HImage();
                // Two Gaussian filters in rft format are built at the image size, one with sigma
                // 11 and one with sigma 0. Their difference, taken with scale 1 and offset 0, is
                // the kernel that gets applied.
                H_Lap1.GenGaussFilter(11, 11, 0, "none", "rft", width, height);
                H_Lap= new HImage();
                H_Lap.GenGaussFilter(0, 0, 0, "none", "rft", width, height);
                H_Lap2 = H_Lap1.SubImage(H_Lap, 1, 0);
                // Multiplying in the frequency domain applies the kernel as a convolution. The
                // inverse transform with "n" normalisation returns a byte image of the original
                // size.
                Cresult2 = H_blockFFT.ConvolFft(H_Lap2);
                Cresult2 = Cresult2.RftGeneric("from_freq", "n", "byte", width);
                // SubImage computes (inverted − filtered) × 1.0 + 10 per pixel and clips the
                // result to 0..255. For example, 120 and 100 give 30, while 50 and 100 give −40,
                // which clips to 0.
                H_1 = H_1.SubImage(Cresult2, 1.0, 10);
                regions = H_1.Threshold(0, 255);
                // Closing with radius 5.5 bridges small breaks before the convex hull is taken.
                regions = regions.ClosingCircle(5.5);
                MergedRegions1 = regions.ShapeTrans("convex");
                // The hull minus the region leaves the concave gaps. FillUp closes holes in them,
                // and opening with radius 25.5 removes any part narrower than that disc.
                HRegion GapRegions = MergedRegions1.Difference(regions);
                FilledGaps = GapRegions.FillUp();
                HRegion BlobImage = FilledGaps.OpeningCircle(25.5);
                HRegion ConnectedRegions = BlobImage.Connection();
                // Only the component with the largest area goes on as the outer blob.
                SelectedRegions = ConnectedRegions.SelectShapeStd("max_area", 70);
                // The smallest circle enclosing the blob gives a clean round border to fit. From
                // the Fitzgibbon ellipse fit, only the centre row and column are kept, and -1 lets
                // the fit use every contour point.
                Outercircle = SelectedRegions.ShapeTrans("outer_circle");
                Outcontour = Outercircle.GenContourRegionXld("border");
                Outcontour.FitEllipseContourXld("fitzgibbon", -1, 0, 0, 200, 3, 2, out HTuple out_circlerow, out HTuple out_circlecol, out _, out _, out _, out _, out _, out _);
                // HDevDisposeHelper disposes the temporary tuples created inside the block, such
                // as the 45 and its radian value, when the block ends.
                using (new HDevDisposeHelper())
                {
                    OuterCross = new HXLDCont();
                    // The marker is a cross of size 36 rotated 45 degrees, centred on the fitted
                    // outer centre.
                    OuterCross.GenCrossContourXld(out_circlerow, out_circlecol, 36, (new HTuple(45)).TupleRad());
                }
                // Eroding the enclosing circle by 15.5 pixels shrinks its radius by that amount; a
                // radius of 200 becomes about 184.5. Intersecting with the closed region keeps
                // only the region pixels inside it, away from the outer rim.
                HRegion ErodedCircle = Outercircle.ErosionCircle(15.5);
                HRegion InnerRegion = ErodedCircle.Intersection(regions);
                // Filling, opening with 15.5 and taking the convex hull smooth the inner blob.
                // Eroding by 8.5 then pulls its border inward before the enclosing circle is
                // taken.
                FillImage1 = InnerRegion.FillUp();
                Open = FillImage1.OpeningCircle(15.5);
                HRegion MergedRegion2 = Open.ShapeTrans("convex");
                ErosionImage1 = MergedRegion2.ErosionCircle(8.5);
                HRegion Outercircle2 = ErosionImage1.ShapeTrans("outer_circle");
                Outcontour1 = Outercircle2.GenContourRegionXld("border");
                // The inner fit uses the same settings as the outer one; inCircleY is the row and
                // inCircleX the column of the centre.
                Outcontour1.FitEllipseContourXld("fitzgibbon", -1, 0, 0, 200, 3, 2, out HTuple inCircleY, out HTuple inCircleX,
                    out _, out _, out _, out _, out _, out _);
                using (new HDevDisposeHelper())
                {
                    InnerCross = new HXLDCont();
                    // The inner cross uses the same size and angle as the outer cross, so the two
                    // markers can be compared directly.
                    InnerCross.GenCrossContourXld(inCircleY, inCircleX, 36, (new HTuple(45)).TupleRad());
                }
            }
        }
    }
}
