// Test helpers: the platform's part as the example does it (one job selected in the job tree,
// the tool created in it), synthetic parts drawn as grey images, captured console output.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using HalconDotNet;
using Xunit;
using ZenviNo;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Plant
    {
        /// <summary>
        /// Clears the shared engine job list and job tree, then adds one job and selects its tree
        /// node, so each test starts from a single job. With a null image no output is added.
        /// </summary>
        internal static Cthread Job(HImage image, int projectId = 0)
        {
            Project.Instance.curEngine.L_jobList.Clear();
            UI_Tool.M_instance.jobView.Nodes.Clear();
            var job = new Cthread { jobName = "作业1" };
            job.ProjectInfo.ProjectID = projectId;
            Project.Instance.curEngine.L_jobList.Add(job);
            UI_Tool.M_instance.jobView.SelectedNode = UI_Tool.M_instance.jobView.Nodes.Add(job.jobName);
            if (image != null)
                job.Outputs.Add(new OutputParam { Name = "采集图像.图像", Type = DataType.HImage.ToString(), Value = image });
            return job;
        }

        /// <summary>
        /// The module name set here is the prefix Output uses to look up results.
        /// </summary>
        internal static CircleAOI Tool(Cthread job, Inspectiontype type = Inspectiontype.Inspection1)
        {
            var tool = new CircleAOI { Checktype = type };
            tool.ModuleParam.PluginName = "圆孔检测";
            tool.ModuleParam.ModuleName = "圆孔检测1";
            job.L_toolList.Add(tool);
            return tool;
        }

        internal static object Output(Cthread job, string name) => job.GeOutPutParamByName("圆孔检测1." + name, DataType.Double);

        /// <summary>A size x size grey image: ground, then each disc (row, column, radius, grey) painted over it in turn.</summary>
        internal static HImage Part(int size, byte ground, params (double row, double col, double radius, byte grey)[] discs)
        {
            // Pixels are row-major at r * size + c, and a later disc overwrites an earlier one, so
            // concentric discs given largest first draw rings. The edge is inclusive: with (32,
            // 32, 10, 230), pixel (32, 42) has 0 + 100 <= 100 and takes grey 230.
            var pixels = new byte[size * size];
            for (int r = 0; r < size; r++)
                for (int c = 0; c < size; c++)
                {
                    pixels[r * size + c] = ground;
                    foreach (var d in discs)
                        if ((r - d.row) * (r - d.row) + (c - d.col) * (c - d.col) <= d.radius * d.radius)
                            pixels[r * size + c] = d.grey;
                }
            return Picture(pixels, size, size);
        }

        internal static HImage Picture(byte[] grey, int width, int height)
        {
            // The bitmap is saved as a PNG under a fresh temp name, read back into an HImage, and
            // then the file is deleted.
            string path = Path.Combine(Path.GetTempPath(), "circleaoi-" + Guid.NewGuid() + ".png");
            using (var bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                var data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bmp.PixelFormat);
                // Each pixel gets its grey in all three colour bytes. The row buffer is Stride
                // long because rows are padded to a multiple of four bytes: width 5 needs 15 bytes
                // but has stride 16, and the padding stays zero.
                var row = new byte[data.Stride];
                for (int r = 0; r < height; r++)
                {
                    for (int c = 0; c < width; c++)
                        row[3 * c] = row[3 * c + 1] = row[3 * c + 2] = grey[r * width + c];
                    Marshal.Copy(row, 0, data.Scan0 + r * data.Stride, data.Stride);
                }
                bmp.UnlockBits(data);
                bmp.Save(path, ImageFormat.Png);
            }
            var image = new HImage(path);
            File.Delete(path);
            return image;
        }

        /// <summary>What the action writes to standard output and standard error.</summary>
        internal static string Capture(Action action)
        {
            // Both streams go to one writer, so their text is interleaved in write order. The
            // finally restores the originals even when the action throws; the exception then
            // propagates and nothing is returned.
            TextWriter output = Console.Out, error = Console.Error;
            var text = new StringWriter();
            Console.SetOut(text);
            Console.SetError(text);
            try { action(); }
            finally { Console.SetOut(output); Console.SetError(error); }
            return text.ToString();
        }
    }
}
