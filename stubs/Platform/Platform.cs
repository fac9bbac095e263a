// Plain stand-in of the vision platform that loads this plug-in (the platform is not to be had
// here): jobs (Cthread) holding tools (ToolBase) and their published outputs, the project, the
// job tree, the output and error logs, and the result types. Only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using QT.VisionWindow;

namespace ZenviNo
{
    public enum DataType { HImage, Double, HRegion, Float, String, Sting, Bool, Image, Region, DXF, XLD, 发送图片XLD1, 发送图片XLD2, 发送图片Region1, 发送图片Region2 }
    public enum RegionType { Null, Rectangle1, NoneRoi }
    public enum savetype { day, month, year }

    [Serializable]
    public class ModuleParam
    {
        public int ProjectID;
        public string PluginName = string.Empty;
        public string ModuleName = string.Empty;
        public string tooltype = string.Empty;
    }

    /// <summary>One output a tool published: its full name "Tool.Output", its type and value.</summary>
    public class OutputParam
    {
        public string Name, Type;
        public object Value;
    }

    [Serializable]
    public abstract class ToolBase
    {
        public ModuleParam ModuleParam = new ModuleParam();
        public double Scalepix = 1;
        public string Imgid;
        public string Operatname;
        public bool Operatoolrun;

        public abstract bool ExeModule();

        /// <summary>The job whose tool list holds this tool, else the job selected in the job tree.</summary>
        public Cthread GetJoeName()
            => Project.Instance.curEngine.L_jobList.FirstOrDefault(j => j.L_toolList.Contains(this))
               ?? Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text);

        public void AddOutPutParam(string name, string type, object value)
            => GetJoeName().Outputs.Add(new OutputParam { Name = ModuleParam.ModuleName + "." + name, Type = type, Value = value });

        public void DelectOutput() => GetJoeName().Outputs.RemoveAll(o => o.Name.StartsWith(ModuleParam.ModuleName + "."));

        public ImageWindowControl GetImageWindowControl() => GetJoeName().ImageWindow;
    }

    /// <summary>A job's main image view.</summary>
    public class ImageWindowControl
    {
        public HWindow_Final hwc_imageWindow = new HWindow_Final();
    }

    public class ProjectInfo
    {
        public int ProjectID;
    }

    public class Cthread
    {
        public string jobName;
        public ProjectInfo ProjectInfo = new ProjectInfo();
        public List<ToolBase> L_toolList = new List<ToolBase>();
        public Dictionary<string, List<CommonResult>> ResultsDic = new Dictionary<string, List<CommonResult>>();
        public List<OutputParam> Outputs = new List<OutputParam>();
        public ImageWindowControl ImageWindow = new ImageWindowControl();

        public static Cthread FindJobByName(string name) => Project.Instance.curEngine.L_jobList.FirstOrDefault(j => j.jobName == name);

        /// <summary>The name of the job's first image output.</summary>
        public string GetoneImage() => Outputs.FirstOrDefault(o => o.Type == DataType.HImage.ToString())?.Name;

        /// <summary>The value of the output of that name (the latest one given), or null.</summary>
        public object GeOutPutParamByName(string name, DataType type) => Outputs.LastOrDefault(o => o.Name == name)?.Value;
    }

    public class CirAOIPara
    {
        public int Erosion;
    }

    public class Engine
    {
        public List<Cthread> L_jobList = new List<Cthread>();
    }

    public class Configuration
    {
        public static string Systempath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        public string ProgramTitle0;
    }

    public class Project
    {
        public static Project Instance = new Project();
        public CirAOIPara CirAOIPara = new CirAOIPara();
        public Engine curEngine = new Engine();
        public Configuration configuration = new Configuration();
    }

    public static class Solution
    {
        public static bool starfrom;
    }

    public class UI_Tool
    {
        public static UI_Tool M_instance = new UI_Tool();
        public TreeView jobView = new TreeView();
    }

    /// <summary>The platform's message pane: here each line goes to standard output.</summary>
    public class UI_Out
    {
        public static UI_Out M_instance = new UI_Out();
        public void Output(string text, Color color) => Console.WriteLine(text);
        public void OutputMsg(string text, Color color) => Console.WriteLine(text);
    }

    /// <summary>The platform's error log: here each error goes to standard error.</summary>
    public static class Log
    {
        public static void SaveError(Exception ex) => Console.Error.WriteLine("[error] " + ex.GetType().Name + ": " + ex.Message);
    }

    public class Result
    {
        public double circleCenterDist;
        public double innerCircleX, innerCircleY, innerCircleRadius, innerCircular;
        public double outterCircleX, outterCircleY, outterCircleRadius, outterCircular;
        public List<double> _lstRingWidth = new List<double>();
        public List<double> _lstStartX = new List<double>(), _lstStartY = new List<double>();
        public List<double> _lstEndX = new List<double>(), _lstEndY = new List<double>();
    }

    public class CommonResult
    {
        public int ProjectId;
        public string Tooltype;
        public Result Circleresult;
        public List<Result> Circleresults = new List<Result>();
        public double Distance, Radius, Q_COL, Q_ROW;
        public string str;
        public List<string> Strlist = new List<string>();
        public bool ResuleCheck;
    }
}
