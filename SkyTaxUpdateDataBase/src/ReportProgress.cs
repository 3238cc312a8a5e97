/*
 * Carries a completion percentage and a message for progress updates.
 */
namespace Sky.Tax.UpdateDataBase
{
    /// <summary>
    /// 进度报告类
    /// </summary>
    public class ReportProgress
    {
        public int Percent { get; set; }
        public string Msg { get; set; }
    }
}
