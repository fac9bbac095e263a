// Does the platform's part, and nothing more, to start the tool: one job selected in the job
// tree with the image as its "采集图像.图像", the tool created in it and set up, one run, and
// what the run published.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HalconDotNet;
using ZenviNo;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        // Without arguments the usage line goes to standard error and the exit code is 2; args[0]
        // must be the image file path.
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: Example.exe IMAGE [NAME=VALUE ...] [--show]");
            return 2;
        }
        // Invariant culture is set for threads created later and for this thread, so doubles parse
        // and print with a dot whatever the system locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var job = new Cthread { jobName = "作业1" };
        Project.Instance.curEngine.L_jobList.Add(job);
        var node = UI_Tool.M_instance.jobView.Nodes.Add(job.jobName);
        UI_Tool.M_instance.jobView.SelectedNode = node;
        job.Outputs.Add(new OutputParam { Name = "采集图像.图像", Type = DataType.HImage.ToString(), Value = new HImage(args[0]) });

        var tool = new CircleAOI();
        tool.ModuleParam.PluginName = "圆孔检测";
        tool.ModuleParam.ModuleName = "圆孔检测1";
        job.L_toolList.Add(tool);
        // Only arguments containing '=' are settings, so --show is skipped here; each is split at
        // its first '=', so a value may itself contain '='.
        foreach (var arg in args.Skip(1).Where(a => a.Contains("=")))
        {
            string name = arg.Substring(0, arg.IndexOf('=')), value = arg.Substring(arg.IndexOf('=') + 1);
            // A dotted name becomes a Double output in the job, e.g. A.B=1.5 adds output A.B with
            // 1.5; any other name must be a CircleAOI field, public or not, and an unknown one
            // throws and ends the program.
            if (name.Contains("."))
            {
                job.Outputs.Add(new OutputParam { Name = name, Type = DataType.Double.ToString(), Value = double.Parse(value, CultureInfo.InvariantCulture) });
                continue;
            }
            var field = typeof(CircleAOI).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new ArgumentException("no such setting: " + name);
            // Enum fields take a member name, matched case-sensitively; other fields go through
            // Convert.ChangeType, e.g. 0.5 for a double field.
            field.SetValue(tool, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, value)
                : Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
        }

        bool show = args.Contains("--show");
        var dialog = UI_CircleAOI.Instance;
        if (show)
        {
            // loadFrom is set before LoadFrom fills the controls so that the radio buttons'
            // handler, which tests it, does not start drawing a search region; DoEvents lets the
            // form paint before the run.
            dialog.circleAOI = tool;
            dialog.loadFrom = true;
            tool.LoadFrom();
            dialog.Show();
            Application.DoEvents();
        }
        bool state = tool.ExeModule();
        Console.WriteLine("运行状态: " + state);
        // Only outputs whose names start with this tool's module name and a dot are printed, i.e.
        // those the tool published.
        foreach (var output in job.Outputs.Where(o => o.Name.StartsWith(tool.ModuleParam.ModuleName + ".")))
            Console.WriteLine("输出 " + output.Name + " (" + output.Type + "): " + Show(output.Value));
        foreach (var result in job.ResultsDic.Values.SelectMany(r => r))
        {
            Console.WriteLine("结果 Distance=" + result.Distance + " Radius=" + result.Radius + " Q_COL=" + result.Q_COL + " Q_ROW=" + result.Q_ROW
                + " ResuleCheck=" + result.ResuleCheck + " Strlist=[" + string.Join("; ", result.Strlist) + "]");
            foreach (var circle in result.Circleresults)
                Console.WriteLine("  圆 内圆(X=" + circle.innerCircleX + ", Y=" + circle.innerCircleY + ", R=" + circle.innerCircleRadius
                    + ") 外圆(X=" + circle.outterCircleX + ", Y=" + circle.outterCircleY + ", R=" + circle.outterCircleRadius
                    + ") 圆心距=" + circle.circleCenterDist + " 环宽=[" + string.Join(", ", circle._lstRingWidth.Select(w => Math.Round(w, 3))) + "]");
        }
        // Application.Run blocks until the dialog is closed, so with --show the exit code comes
        // only after the user closes it.
        if (show)
            Application.Run(dialog);
        return 0;
    }

    /// <summary>
    /// HALCON objects print as their type name and object count (0 when uninitialized); any other
    /// value prints through Convert.ToString with invariant culture.
    /// </summary>
    static string Show(object value)
        => value is HObject obj ? obj.GetType().Name + " (" + (obj.IsInitialized() ? obj.CountObj() : 0) + " objects)" : Convert.ToString(value, CultureInfo.InvariantCulture);
}
