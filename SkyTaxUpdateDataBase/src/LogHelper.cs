/*
 * Holds the process-wide ISkyLog, which starts as a DefaultSkyLog; SetLogHelper replaces it but
 * ignores null, so Log never becomes null.
 */
namespace Sky.Tax.UpdateDataBase
{
    public static class LogHelper
    {
        /// <summary>
        /// 获得当前服务的日志记录程序实例
        /// </summary>
        public static ISkyLog Log { get; private set; }
        static LogHelper()
        {
            Log = new DefaultSkyLog();
        }
        public static void SetLogHelper(ISkyLog _log)
        {
            if (_log != null)
            {
                Log = _log;
            }
        }
    }
}
