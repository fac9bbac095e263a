/*
 * Builds the 圆孔检测 settings form entirely in code: an image window fills the left and a 380-pixel
 * tab control sits on the right, with each tab holding a top-down column of controls in which
 * plain strings become labels. The form is a single instance that is created again once the old
 * one has been disposed. Both search-region radio buttons hand their change to the edited tool's
 * DrawSearchRegion, but only while circleAOI is set and loadFrom is false. Callers therefore
 * assign circleAOI and set loadFrom before CircleAOI.LoadFrom fills the controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using QT.VisionWindow;
using VisionControls;

namespace ZenviNo
{
    /// <summary>
    /// 圆孔检测设置界面：CircleAOI.LoadFrom 填写控件，单选按钮绘制或清除搜索区域
    /// </summary>
    public class UI_CircleAOI : Form
    {
        private static UI_CircleAOI instance;
        /// <summary>
        /// Created on first use; a form that has been closed and disposed is replaced by a new one,
        /// so the getter never returns a disposed form.
        /// </summary>
        internal static UI_CircleAOI Instance
        {
            get
            {
                if (instance == null || instance.IsDisposed)
                    instance = new UI_CircleAOI();
                return instance;
            }
        }

        /// <summary> 正在编辑的工具 </summary>
        internal CircleAOI circleAOI;
        /// <summary> LoadFrom 填写控件时为真 </summary>
        internal bool loadFrom = false;
        internal List<ViewWindow.Model.ROI> regions = new List<ViewWindow.Model.ROI>();

        internal HWindow_Final hWindow_Final1 = new HWindow_Final { Dock = DockStyle.Fill };
        internal TabControl tabControl1 = new TabControl { Dock = DockStyle.Right, Width = 380 };
        internal TabPage tabPage4 = new TabPage("胶宽");
        internal LinkControls linkControls1 = new LinkControls { DataType = DataType.HImage, ReadOnly = true };
        internal RadioButton radioButton1 = new RadioButton { Name = "radioButton1", Text = "矩形" };
        internal RadioButton radioButton4 = new RadioButton { Name = "radioButton4", Text = "无" };
        internal cComboBox cComboBox1 = new cComboBox(), cComboBox2 = new cComboBox(), cComboBox3 = new cComboBox(), cComboBox4 = new cComboBox();
        internal cCheckBox cCheckBox1 = new cCheckBox { Text = "自检" }, cCheckBox2 = new cCheckBox { Text = "关联" };
        internal cCheckBox ckbSaveImage = new cCheckBox { Text = "保存图像" };
        /// <summary>
        /// Flow() makes these FlowLayoutPanels, so Add fills them directly; each then goes onto a
        /// tab page as a single control.
        /// </summary>
        internal Panel panel15 = Flow(), panel18 = Flow(), panel22 = Flow(), leadpanel = Flow();
        internal Label Checkresult = new Label { AutoSize = true };
        internal cTextBox Startangle = new cTextBox(), Endangle = new cTextBox(), Stepangle = new cTextBox(), Radiuangle = new cTextBox();
        internal cTextBox tbx_imageSavePath = new cTextBox { Width = 300 };
        internal cNumericUpDown cNumericUpDown1 = new cNumericUpDown(), cNumericUpDown3 = new cNumericUpDown(), cNumericUpDown4 = new cNumericUpDown(),
            cNumericUpDown6 = new cNumericUpDown(), cNumericUpDown8 = new cNumericUpDown(), cNumericUpDown9 = new cNumericUpDown(),
            cNumericUpDown10 = new cNumericUpDown(), cNumericUpDown11 = new cNumericUpDown(), cNumericUpDown12 = new cNumericUpDown(),
            cNumericUpDown13 = new cNumericUpDown(), cNumericUpDown14 = new cNumericUpDown(), cNumericUpDown15 = new cNumericUpDown(),
            cNumericUpDown16 = new cNumericUpDown();
        internal cNumeric cNumeric5 = new cNumeric(), cNumeric7 = new cNumeric(), cNumeric8 = new cNumeric(), cNumeric9 = new cNumeric(),
            cNumeric10 = new cNumeric(), cNumeric11 = new cNumeric(), cNumeric12 = new cNumeric(), cNumeric14 = new cNumeric(),
            cNumeric15 = new cNumeric(), cNumeric17 = new cNumeric();

        private UI_CircleAOI()
        {
            Text = "圆孔检测";
            Width = 1100;
            Height = 720;
            // The list order (一键检测, 阈值, 中心孔位置一致性, 边缘检测) is not the declaration order of
            // Inspectiontype, so a list index is not the enum's numeric value.
            foreach (var mode in new[] { "一键检测", "阈值", "中心孔位置一致性", "边缘检测" })
                cComboBox1.Add(mode);
            foreach (var unit in new[] { "天", "月", "年" })
                cComboBox4.Add(unit);

            Add(leadpanel, "内圆", cComboBox2, "外圆", cComboBox3);
            Add(panel15, "内孔阈值下限", cNumericUpDown3, "内孔阈值上限", cNumericUpDown4, "外框阈值下限", cNumericUpDown9,
                "外框阈值上限", cNumericUpDown13, "外框搜索范围", cNumericUpDown1);
            Add(panel18, "膨胀宽", cNumericUpDown12, "膨胀高", cNumericUpDown14, "腐蚀宽", cNumericUpDown15, "腐蚀高", cNumericUpDown11,
                "阈值下限", cNumericUpDown16, "阈值上限", cNumericUpDown10, "内圆面积", cNumericUpDown8);
            Add(panel22, "路径", tbx_imageSavePath, "保存时长", cNumericUpDown6, "单位", cComboBox4);
            // Tabs appear in the order the calls run (输入, 结果, 存储), and 胶宽 comes last because
            // tabPage4 is added after them.
            Page("输入", "图像", linkControls1, "搜索区域", radioButton1, radioButton4, "检测方法", cComboBox1, cCheckBox1, cCheckBox2,
                leadpanel, panel15, panel18, "比例(um/像素)", Radiuangle);
            Page("结果", "外圆孔径", cNumeric5, "外圆圆度", cNumeric17, "内圆孔径", cNumeric8, "内圆圆度", cNumeric9, "同心距", cNumeric15,
                "同心距(中心孔)", cNumeric7, "外圆孔径(中心孔)", cNumeric10, "内圆孔径(中心孔)", cNumeric12, "内圆圆度(中心孔)", cNumeric14,
                "外圆圆度(中心孔)", cNumeric11, Checkresult);
            Page("存储", ckbSaveImage, panel22);
            Add(tabPage4, "起始角度", Startangle, "终止角度", Endangle, "步进角度", Stepangle);
            tabControl1.TabPages.Add(tabPage4);
            // Docking lays out the last-added control first, so the right-docked tab control takes
            // its strip before the Fill window; swapping these two lines would let the tabs cover
            // part of the image window.
            Controls.Add(hWindow_Final1);
            Controls.Add(tabControl1);

            // Both buttons share one handler, which also fires for the button that becomes
            // unchecked.
            radioButton1.CheckedChanged += RadioButton_CheckedChanged;
            radioButton4.CheckedChanged += RadioButton_CheckedChanged;
        }

        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Acts only for the button that became checked, and passes that button on unchanged as
            // the sender.
            if (((RadioButton)sender).Checked && !loadFrom && circleAOI != null)
                circleAOI.DrawSearchRegion(sender);
        }

        /// <summary>
        /// With WrapContents false and AutoSize on, the panel is a single column that grows with
        /// its contents; width 360 fits inside the 380-wide tab control.
        /// </summary>
        private static Panel Flow() => new FlowLayoutPanel { AutoSize = true, Width = 360, FlowDirection = FlowDirection.TopDown, WrapContents = false };

        private void Page(string title, params object[] items)
        {
            var page = new TabPage(title);
            Add(page, items);
            tabControl1.TabPages.Add(page);
        }

        /// <summary> 依次放入控件，字符串作为标签 </summary>
        private static void Add(Control parent, params object[] items)
        {
            // A FlowLayoutPanel parent takes the items directly; any other parent, such as a tab
            // page, gets a new column docked to fill with scrolling, so long pages like 结果 can
            // scroll.
            var flow = parent is FlowLayoutPanel ? parent : Flow();
            foreach (var item in items)
                flow.Controls.Add(item as Control ?? new Label { Text = (string)item, AutoSize = true });
            if (flow != parent)
            {
                flow.Dock = DockStyle.Fill;
                ((FlowLayoutPanel)flow).AutoScroll = true;
                parent.Controls.Add(flow);
            }
        }
    }
}
