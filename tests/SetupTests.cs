/*
 * Checks CircleAOI as set up by the Plant helpers: linking to the job's image on creation, filling
 * the dialog in LoadFrom, the search rectangle drawn and cleared by the radio buttons, a
 * binary-serialization round trip, and a failing run with no image. The tests share
 * Project.Instance and the UI_CircleAOI.Instance dialog, so each one starts by rebuilding the job
 * list through Plant.Job.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ViewWindow.Model;
using Xunit;
using ZenviNo;

namespace Tests
{
    /// <summary>A tool of another plug-in, as the platform holds them in a job.</summary>
    [System.Serializable]
    class OtherTool : ToolBase
    {
        /// <summary>
        /// Sets only the plug-in and module names, and ExeModule just returns true, so LoadFrom
        /// sees tools of other plug-ins and projects.
        /// </summary>
        public OtherTool(string plugin, string name) { ModuleParam.PluginName = plugin; ModuleParam.ModuleName = name; }
        public override bool ExeModule() => true;
    }

    public class SetupTests
    {
        [Fact]
        public void AddingTheToolLinksItToTheJobsImage()
        {
            var image = Plant.Part(64, 40, (32, 32, 10, 230));
            var job = Plant.Job(image);
            var tool = Plant.Tool(job);
            Assert.Equal("采集图像.图像", tool.Linkstring);
            Assert.Equal("采集图像.图像", UI_CircleAOI.Instance.linkControls1.Text);
            Assert.Same(image, tool.OriginImage);
        }

        [Fact]
        public void LoadFromFillsTheDialogForInspection4WithTheProjectsCircleTools()
        {
            // Project 7 holds a circle tool and a line tool, and project 8 holds another circle
            // tool. The dialog's lists are expected to offer only the circle tools of the tool's
            // own project.
            var job = Plant.Job(Plant.Part(64, 40), projectId: 7);
            job.L_toolList.Add(new OtherTool("圆形测量", "圆形测量1"));
            job.L_toolList.Add(new OtherTool("直线测量", "直线测量1"));
            var other = new Cthread { jobName = "作业2" };
            other.ProjectInfo.ProjectID = 8;
            other.L_toolList.Add(new OtherTool("圆形测量", "圆形测量9"));
            Project.Instance.curEngine.L_jobList.Add(other);
            var tool = Plant.Tool(job, Inspectiontype.Inspection4);
            tool.ModuleParam.ProjectID = 7;
            tool.Startangle = 30;
            var dialog = UI_CircleAOI.Instance;
            // LoadFrom is expected to reset this flag to false.
            dialog.loadFrom = true;
            tool.LoadFrom();
            Assert.False(dialog.loadFrom);
            Assert.Equal(2, dialog.cComboBox1.SelectedIndex);
            Assert.Equal("30", dialog.Startangle.TextStr);
            Assert.True(dialog.cCheckBox2.Checked);
            Assert.DoesNotContain(dialog.tabPage4, dialog.tabControl1.TabPages.Cast<object>());
            Assert.Contains("圆形测量1", dialog.cComboBox2.Items);
            Assert.DoesNotContain("直线测量1", dialog.cComboBox2.Items);
            Assert.DoesNotContain("圆形测量9", dialog.cComboBox3.Items);
        }

        [Fact]
        public void TheRadioButtonsDrawAndClearTheSearchRectangle()
        {
            // Part A (r 120) inside the rectangle the radio button draws, the larger part B outside it.
            var job = Plant.Job(Plant.Part(1400, 30, (400, 500, 165, 200), (400, 500, 150, 40), (400, 500, 120, 230),
                (900, 800, 255, 200), (900, 800, 240, 40), (900, 800, 200, 230)));
            var tool = Plant.Tool(job);
            tool.Scalepix = 10;
            tool.Colloidmaxwith = 1000;
            tool.Colloidmaxdia = 10000;
            tool.CcLmaxdistance = 100;
            var dialog = UI_CircleAOI.Instance;
            // Both buttons are cleared while loadFrom is true and before circleAOI points at this
            // tool, so only the later changes are expected to act on it.
            dialog.loadFrom = true;
            dialog.radioButton1.Checked = dialog.radioButton4.Checked = false;
            dialog.loadFrom = false;
            dialog.circleAOI = tool;

            dialog.radioButton1.Checked = true;
            Assert.Equal(RegionType.Rectangle1, tool.searchRegionType);
            var roi = Assert.Single(tool.L_regions);
            Assert.Equal(new[] { 200.0, 200, 600, 800 }, new[] { roi.Row1, roi.Column1, roi.Row2, roi.Column2 });
            HalconDotNet.HOperatorSet.AreaCenter(tool.SearchRegion, out var area, out _, out _);
            // Both corners are inclusive: rows 200 to 600 give 401 and columns 200 to 800 give
            // 601, so 241001 pixels.
            Assert.Equal(401 * 601, area.I);
            tool.ExeModule();
            var circle = job.ResultsDic["圆孔检测1"].Single().Circleresult;
            Assert.Equal(400, circle.innerCircleY / 10, 0); // results are pixels times Scalepix
            Assert.Equal(500, circle.innerCircleX / 10, 0);
            // Radius 120 in pixels, with 1.5 pixels allowed either way.
            Assert.InRange(circle.innerCircleRadius / 10, 118.5, 121.5);

            dialog.radioButton4.Checked = true;
            // The fourth button is expected to drop the search region type and every ROI.
            Assert.Equal(RegionType.Null, tool.searchRegionType);
            Assert.Empty(tool.L_regions);
        }

        [Fact]
        public void ASavedToolLoadsBackWithItsSettings()
        {
            var tool = Plant.Tool(Plant.Job(Plant.Part(64, 40)), Inspectiontype.Inspection3);
            tool.thremin = 99;
            // Zero is set before saving, yet the loaded tool is expected to hold 3, unlike thremin
            // and the ROI, which come back as set.
            tool.innerCircleErosion = 0;
            tool.L_regions.Add(new ROI { Row1 = 1, Column1 = 2, Row2 = 30, Column2 = 40 });
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, tool);
            // Rewinds the stream, which stands at its end after Serialize.
            stream.Position = 0;
            var loaded = (CircleAOI)formatter.Deserialize(stream);
            Assert.Equal(Inspectiontype.Inspection3, loaded.Checktype);
            Assert.Equal(99, loaded.thremin);
            Assert.Equal(40, loaded.L_regions[0].Column2);
            Assert.Equal(3, loaded.innerCircleErosion);
        }

        [Fact]
        public void ARunWithoutAnImageSaysSoAndFails()
        {
            var tool = Plant.Tool(Plant.Job(null));
            // Starting at true proves that the false asserted below came from ExeModule.
            bool state = true;
            string text = Plant.Capture(() => state = tool.ExeModule());
            Assert.False(state);
            Assert.Contains("无图像输入", text);
        }
    }
}
