/*
 * Tests the circle-hole inspection tool by running it in each inspection mode against generated
 * ring and hole images, or against upstream circle values put into a job's outputs. Each test
 * builds a job and a tool with Plant, changes the tool's limits and scale, then checks the tool's
 * return value, the single result stored under "圆孔检测1", and the "圆孔检测1." outputs. Later tests
 * cover the NG text, input errors, dirt detection, image saving with removal of old folders, and
 * grey bitmap conversion.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using HalconDotNet;
using Xunit;
using ZenviNo;

namespace Tests
{
    public class MeasureTests
    {
        /// <summary>Bright hole r 250, dark ring to 280, bright ring to 330, dark ground; centre (700, 700).</summary>
        static HImage RingPart() => Plant.Part(1400, 40, (700, 700, 330, 230), (700, 700, 280, 40), (700, 700, 250, 230));

        /// <summary>Bright ground, dark ring r 330 at (450, 450), bright hole r 200 at (454, 447), optionally a dark spot in the hole.</summary>
        static HImage HolePart(bool spot = false) => Plant.Part(900, 200, (450, 450, 330, 60), (454, 447, 200, 240), (400, 460, spot ? 12 : 0, 100));

        /// <summary>
        /// Single() fails unless exactly one result is stored under the tool's name, so a test that
        /// runs the same tool twice must clear ResultsDic between runs.
        /// </summary>
        static CommonResult Run(CircleAOI tool, Cthread job, bool expected)
        {
            Assert.Equal(expected, tool.ExeModule());
            return job.ResultsDic["圆孔检测1"].Single();
        }

        [Fact]
        public void ThresholdModeMeasuresTheRingWidthAlongSpokes()
        {
            var job = Plant.Job(RingPart());
            var tool = Plant.Tool(job, Inspectiontype.Inspection1);
            tool.Colloidmaxwith = tool.Colloidmaxdia = tool.CcLmaxdistance = 1000;
            var result = Run(tool, job, true).Circleresult;
            // The ring runs from radius 250 to 280, so each of the 24 spokes should measure a
            // width of about 30 pixels.
            Assert.Equal(24, result._lstRingWidth.Count);
            Assert.All(result._lstRingWidth, width => Assert.InRange(width, 28.5, 31.5));
            Assert.InRange(result.outterCircleRadius, 278.5, 281.5);
            Assert.InRange(result.innerCircleRadius, 248.5, 251.5);
        }

        [Fact]
        public void EdgeModeGivesTheInnerAndOuterCircle()
        {
            var job = Plant.Job(RingPart());
            var tool = Plant.Tool(job, Inspectiontype.Inspection3);
            tool.thremin = tool.Pthremin = 200;
            tool.thremax = tool.Pthremax = 255;
            tool.Scalepix = 2;
            // The run is expected to fail but still to store results. With Scalepix 2, the radii
            // and widths come back doubled: inner 250, outer 330 and width 80 pixels once divided
            // by 2.
            var results = Run(tool, job, false).Circleresults;
            Assert.Equal(2, results.Count);
            Assert.InRange(results[0].innerCircleRadius / 2, 248.5, 251.5);
            Assert.InRange(results[1].outterCircleRadius / 2, 328.5, 331.5);
            Assert.InRange(results[0].innerCircleX / 2, 699, 701);
            Assert.All(results[0]._lstRingWidth, width => Assert.InRange(width / 2, 78.5, 81.5));
        }

        [Fact]
        public void CentreHoleModeFindsBothCirclesItself()
        {
            var job = Plant.Job(HolePart());
            var tool = Plant.Tool(job, Inspectiontype.Inspection4);
            tool.Selfexam = true;
            tool.Scalepix = 10;
            tool.PGBMdis = 1000;
            Run(tool, job, true);
            // The two centres are 5 pixels apart, (450, 450) against (454, 447). With Scalepix 10
            // this is expected as 0.05, the same scale that turns a 660-pixel outer diameter into
            // 6.6 and a 400-pixel inner one into 4.0.
            Assert.InRange((double)Plant.Output(job, "同心距"), 0.035, 0.065);
            Assert.InRange((double)Plant.Output(job, "外圆孔径"), 6.6 * 0.99, 6.6 * 1.01);
            Assert.InRange((double)Plant.Output(job, "内圆孔径"), 4.0 * 0.99, 4.0 * 1.01);
            Assert.IsType<HRegion>(job.GeOutPutParamByName("圆孔检测1.外圆轮廓", DataType.发送图片Region2));
            HOperatorSet.AreaCenter((HRegion)job.GeOutPutParamByName("圆孔检测1.内圆轮廓", DataType.发送图片Region1), out HTuple area, out _, out _);
            // The inner contour's area is expected to lie between the areas of circles of radius
            // 190 and 200.
            Assert.InRange(area.D, Math.PI * 190 * 190, Math.PI * 200 * 200);
        }

        static (Cthread, CircleAOI) Linked(int size = 64)
        {
            var job = Plant.Job(Plant.Part(size, 40));
            // Each upstream value is stored as "Tool.Name" with type "Double", the same naming
            // that AddOutPutParam uses, so the tool can look values up by the linked tool names.
            foreach (var (tool, x, y, r) in new[] { ("圆形测量1", 300.0, 200.0, 50.0), ("圆形测量2", 303.0, 204.0, 80.0) })
                foreach (var (name, value) in new[] { ("圆心X", x), ("圆心Y", y), ("半径", r), ("圆度", 0.99), ("平均直径", 2 * r), ("最大直径", 2 * r), ("最小直径", 2 * r) })
                    job.Outputs.Add(new OutputParam { Name = tool + "." + name, Type = "Double", Value = value });
            var circle = Plant.Tool(job, Inspectiontype.Inspection4);
            circle.incirclename = "圆形测量1";
            circle.outcirclename = "圆形测量2";
            circle.Scalepix = 10;
            circle.PGBMdis = 50;
            return (job, circle);
        }

        [Fact]
        public void LinkedCentreHoleModeUsesTheUpstreamCircles()
        {
            var (job, tool) = Linked();
            var result = Run(tool, job, true);
            // The circles are at (300, 200) r 50 and (303, 204) r 80, which gives a 5-pixel centre
            // distance, and diameters of 100 and 160 pixels. With Scalepix 10 these read 0.05, 1.0
            // and 1.6.
            Assert.Equal(0.05, (double)Plant.Output(job, "同心距"), 5);
            Assert.Equal(1.0, (double)Plant.Output(job, "内圆孔径"), 5);
            Assert.Equal(1.6, (double)Plant.Output(job, "外圆孔径"), 5);
            // Q_COL and Q_ROW are expected to take the inner circle's X and Y, and Distance the
            // raw 5-pixel centre distance.
            Assert.Equal(300, result.Q_COL, 5);
            Assert.Equal(200, result.Q_ROW, 5);
            Assert.Equal(5, result.Distance, 5);
        }

        [Fact]
        public void OneClickModeMeasuresBothDiameters()
        {
            var job = Plant.Job(RingPart());
            var tool = Plant.Tool(job, Inspectiontype.Inspection5);
            tool.Scalepix = 10;
            tool.intcmaxdis = tool.outcmaxdis = tool.distancecc = 100000;
            var result = Run(tool, job, true);
            Assert.InRange((double)Plant.Output(job, "外圆孔径"), 6.6 * 0.99, 6.6 * 1.01);
            Assert.InRange((double)Plant.Output(job, "内圆孔径"), 5.0 * 0.99, 5.0 * 1.01);
            Assert.InRange((double)Plant.Output(job, "内圆相似度"), 0.9, 1.0);
            Assert.InRange(result.Circleresult.innerCircleX / 10, 699, 701);
            // The four named outputs must each appear once, with the region outputs typed "Region"
            // and the centre outputs typed "XLD".
            Assert.Equal(new[] { "Region", "Region", "XLD", "XLD" },
                new[] { "外胶体", "内胶体", "内圆圆心", "外圆圆心" }.Select(name => job.Outputs.Single(o => o.Name == "圆孔检测1." + name).Type));
        }

        [Fact]
        public void ValuesPastTheirLimitsAreNg()
        {
            var (job, tool) = Linked();
            // The NG lines show the values times 1000: the outer diameter 1.6 as 1600 against a
            // limit of 1500, and the centre distance 0.05 as 50 against a limit of 40.
            tool.PGmaxdila = 1500;
            tool.PGBMdis = 40;
            var result = Run(tool, job, false);
            Assert.Equal(new[] { "外圆孔径：1600", "同心距：50" }, result.Strlist);
            Assert.False(result.ResuleCheck);
            Assert.Equal("300;0;red;15;外圆孔径：1600;同心距：50;", job.GeOutPutParamByName("圆孔检测1.检测NG信息", DataType.Sting));
            Assert.False((bool)job.GeOutPutParamByName("圆孔检测1.模块运行状态", DataType.Bool));

            // Limits equal to the measured values must pass, so the comparison is expected to
            // treat a value at its limit as OK.
            tool.PGmaxdila = 1600;
            tool.PGBMdis = 50;
            job.ResultsDic.Clear();
            Assert.True(Run(tool, job, true).ResuleCheck);
        }

        [Fact]
        public void EachRingWidthPastItsLimitIsAnNgLine()
        {
            var job = Plant.Job(RingPart());
            var tool = Plant.Tool(job, Inspectiontype.Inspection1);
            tool.Colloidmaxwith = 20;
            tool.Colloidmaxdia = tool.CcLmaxdistance = 1000;
            var result = Run(tool, job, false);
            // With a limit of 20 against widths near 30, every one of the 24 spokes is expected to
            // add its own "胶宽：" line.
            Assert.Equal(24, result.Strlist.Count);
            Assert.All(result.Strlist, line => Assert.StartsWith("胶宽：", line));
        }

        [Fact]
        public void AMissingUpstreamValueIsAnInputError()
        {
            var (job, tool) = Linked();
            // Removing the outer circle's radius must stop the run with an input error before any
            // result is stored.
            job.Outputs.RemoveAll(o => o.Name == "圆形测量2.半径");
            string text = Plant.Capture(() => Assert.False(tool.ExeModule()));
            Assert.Contains("输入异常", text);
            Assert.Empty(job.ResultsDic);
        }

        [Fact]
        public void ADarkSpotInTheHoleIsDirt()
        {
            // Erosion is reset first because it is shared through Project.Instance, and the test
            // expects the run to set it to 40.
            Project.Instance.CirAOIPara.Erosion = 0;
            var job = Plant.Job(HolePart(spot: true));
            var tool = Plant.Tool(job, Inspectiontype.Inspection4);
            tool.Selfexam = true;
            tool.PGBMdis = 1000;
            var result = Run(tool, job, false);
            Assert.Equal(40, Project.Instance.CirAOIPara.Erosion);
            Assert.IsType<HRegion>(job.GeOutPutParamByName("圆孔检测1.脏污", DataType.HRegion));
            Assert.Contains("脏污：有", result.Strlist);
        }

        /// <summary>The jpg files under root ("\\" read as "/"), once both images are written and the old folder is gone.</summary>
        static string[] SavedImages(string root, string old)
        {
            // Polls up to 100 times at 100 ms, about ten seconds in all. It stops once there are
            // at least two jpg files and the old folder is gone, so the writes and the deletion
            // have time to appear.
            string[] files = new string[0];
            for (int i = 0; i < 100 && (files.Length < 2 || Directory.Exists(old)); i++)
            {
                Thread.Sleep(100);
                files = Directory.GetFiles(root, "*.jpg", SearchOption.AllDirectories).Select(f => f.Replace('\\', '/')).ToArray();
            }
            return files;
        }

        [Fact]
        public void ImagesAreSavedAndOldDatedFoldersRemoved()
        {
            string root = Path.Combine(Path.GetTempPath(), "circleaoi-save-" + Guid.NewGuid());
            string old = Path.Combine(root, "old");
            Directory.CreateDirectory(old);
            // The folder is dated ten days back, past the seven-day limit set below, so the run is
            // expected to delete it.
            Directory.SetLastWriteTime(old, DateTime.Now.AddDays(-10));
            var (job, tool) = Linked();
            tool.bSaveImage = true;
            tool.imageSavePath = root;
            tool.daynum = 7;
            Run(tool, job, true);
            string[] files = SavedImages(root, old);
            // The result image's path is written with "\", which Mono keeps in the file name.
            Assert.Contains(files, f => f.Contains("/Origin/OK/"));
            Assert.Contains(files, f => f.Contains("/Result/OK/"));
            Assert.False(Directory.Exists(old));
            Directory.Delete(root, true);
        }

        [Fact]
        public void NgImagesGoToNgAndMonthsCountThirtyDays()
        {
            string root = Path.Combine(Path.GetTempPath(), "circleaoi-save-" + Guid.NewGuid());
            string older = Path.Combine(root, "older"), newer = Path.Combine(root, "newer");
            Directory.CreateDirectory(older);
            Directory.CreateDirectory(newer);
            // With savetype month and daynum 2 the limit is expected to be 60 days, so the 61-day
            // folder goes and the 59-day folder stays.
            Directory.SetLastWriteTime(older, DateTime.Now.AddDays(-61));
            Directory.SetLastWriteTime(newer, DateTime.Now.AddDays(-59));
            var (job, tool) = Linked(400);
            // A limit of 0 against a 50 centre distance makes the run NG, so its images go under
            // the NG folders.
            tool.PGBMdis = 0;
            tool.bSaveImage = true;
            tool.imageSavePath = root;
            tool.savetype = savetype.month;
            tool.daynum = 2;
            Run(tool, job, false);
            // The next run passes and saves nothing; the NG run's result image keeps its red NG line.
            tool.bSaveImage = false;
            tool.PGBMdis = 50;
            Assert.True(tool.ExeModule());
            string[] files = SavedImages(root, older);
            Assert.Contains(files, f => f.Contains("/Origin/NG/"));
            using (var result = new Bitmap(Directory.GetFiles(root, "*.jpg", SearchOption.AllDirectories).Single(f => f.Replace('\\', '/').Contains("/Result/NG/"))))
                Assert.Contains(Enumerable.Range(0, 400 * 400).Select(i => result.GetPixel(i % 400, i / 400)), p => p.R > 150 && p.G < 80);
            Assert.False(Directory.Exists(older));
            Assert.True(Directory.Exists(newer));
            Directory.Delete(root, true);
        }

        [Fact]
        public void GrayBitmapKeepsThePixels()
        {
            // Values i * 3 run up to 192, so they fit in a byte. A 13-pixel row is not a multiple
            // of four bytes, so checking every pixel also catches rows shifted by stride padding.
            var grey = Enumerable.Range(0, 13 * 5).Select(i => (byte)(i * 3)).ToArray();
            var tool = Plant.Tool(Plant.Job(null));
            Bitmap bitmap = tool.HImage2GrayBitmap(Plant.Picture(grey, 13, 5));
            Assert.Equal(new Size(13, 5), bitmap.Size);
            for (int i = 0; i < grey.Length; i++)
                Assert.Equal(grey[i], bitmap.GetPixel(i % 13, i / 13).R);
        }

        [Fact]
        public void AFailedMeasurementIsReportedAndFails()
        {
            var job = Plant.Job(Plant.Part(400, 40));
            var tool = Plant.Tool(job, Inspectiontype.Inspection3);
            // The text is cleared first so that the assertion below only sees what this run
            // writes.
            UI_CircleAOI.Instance.Checkresult.Text = "";
            string log = Plant.Capture(() => Run(tool, job, false));
            Assert.Equal("检测错误，请检查参数设置！", UI_CircleAOI.Instance.Checkresult.Text);
            // "[error]" is the prefix Log.SaveError writes, so its presence shows the failure
            // reached the error log.
            Assert.Contains("[error]", log);
            Assert.Contains("检测失败", log);
        }
    }
}
