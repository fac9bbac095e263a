namespace ZenviNo
{
    /// <summary>
    /// 检测方式
    /// </summary>
    public enum Inspectiontype
    {
        /// <summary> 阈值 </summary>
        Inspection1,
        /// <summary> 边缘检测 </summary>
        Inspection3,
        /// <summary> 中心孔位置一致性 </summary>
        Inspection4,
        /// <summary> 一键检测 </summary>
        Inspection5,
    }
}
