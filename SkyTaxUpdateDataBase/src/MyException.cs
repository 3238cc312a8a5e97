/*
 * Wraps data-access failures in one exception type and sends errors to LogHelper.Log. When that
 * logger is a DefaultSkyLog, the error goes to its per-user file; otherwise it goes to Error.
 */
using System;

namespace Sky.Tax.UpdateDataBase
{
    /// <summary>
    /// 数据访问异常
    /// </summary>
    public class MyException : Exception
    {
        public MyException(string message) : base(message) { }

        /// <summary>
        /// Reads innerException.Message before the base constructor runs, so a null innerException
        /// throws NullReferenceException.
        /// </summary>
        public MyException(Exception innerException) : base(innerException.Message, innerException) { }

        public MyException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// 记录本地日志和操作记录
        /// </summary>
        public static void HandleException(string userId, string operationCode, Exception ex, bool isLog)
        {
            if (!isLog) { return; }
            DefaultSkyLog log = LogHelper.Log as DefaultSkyLog;
            if (log != null) { log.WriteLogToFile(userId, operationCode, ex.ToString(), LogLevel.Error); }
            else { LogHelper.Log.Error(ex); }
        }

        public static void HandleException(Exception ex, bool isLog)
        {
            if (isLog) { LogHelper.Log.Error(ex); }
        }

        public void Handle(string message, ExceptionManageType manageType)
        {
            // Logs the message followed by the exception's full ToString, which includes the stack
            // trace and any inner exceptions.
            LogHelper.Log.Error(message + this.ToString());
        }

        public void Handle(string message)
        {
            Handle(message, ExceptionManageType.Hiden);
        }
    }
}
