using System;

namespace Sky.Tax.UpdateDataBase
{
    /// <summary>
    /// 日志接口
    /// </summary>
    public interface ISkyLog
    {
        /// <summary>
        /// 信息
        /// </summary>
        void Info(string msg);
        /// <summary>
        /// 警告
        /// </summary>
        void Warn(string msg);
        /// <summary>
        /// 错误
        /// </summary>
        void Error(string msg);
        /// <summary>
        /// 异常
        /// </summary>
        void Error(Exception e);
    }
}
