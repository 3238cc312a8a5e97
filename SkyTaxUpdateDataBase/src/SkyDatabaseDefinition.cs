using System;

namespace Sky.Tax.UpdateDataBase
{
    /// <summary>
    /// 支持的数据库类型
    /// </summary>
    /// <history>
    /// 2011-12-30 新增DatabaseType的None模式
    /// </history>
    public enum DatabaseType
    {
        /// <summary>
        /// 默认无数据库
        /// </summary>
        None = -1,
        /// <summary>
        /// Sqlite
        /// </summary>
        Sqlite = 0,
        /// <summary>
        /// SQL2000
        /// </summary>
        MSSqlServer2000 = 1,
        /// <summary>
        /// SQL2005
        /// </summary>
        MSSqlServer2005 = 2,
        /// <summary>
        /// SQL2008
        /// </summary>
        MSSqlServer2008 = 3,
        /// <summary>
        /// Access2010
        /// </summary>
        Access = 4,
        /// <summary>
        /// VFP9.0
        /// </summary>
        VFP = 5
    }

    /// <summary>
    /// 日期时间格式
    /// </summary>
    [Serializable]
    public enum DateFormatType
    {
        /// <summary>
        /// 不转换
        /// </summary>
        NO_Convert = 0,
        /// <summary>
        /// 年-月-日
        /// </summary>
        YYYY_MM_DD = 1,
        /// <summary>
        /// 年月日(中文)
        /// </summary>
        YYYY_MM_DDChs = 2,
        /// <summary>
        /// 年-月
        /// </summary>
        YYYY_MM = 3,
        /// <summary>
        /// 年月(中文)
        /// </summary>
        YYYY_MMChs = 4,
        /// <summary>
        /// 月-日
        /// </summary>
        MM_DD = 5,
        /// <summary>
        /// 月日(中文)
        /// </summary>
        MM_DDChs = 6,
        /// <summary>
        /// 月-日 时:分
        /// </summary>
        MM_DD_HH_MM = 7,
        /// <summary>
        /// 月日时分(中文)
        /// </summary>
        MM_DD_HH_MMChs = 8,
        /// <summary>
        /// 时分(中文)
        /// </summary>
        HH_MMChs = 9,
        /// <summary>
        /// 时:分
        /// </summary>
        HH_MM = 10,
        /// <summary>
        /// 年-月-日 时:分:秒
        /// </summary>
        YYYY_MM_DD_HH_MM_SS = 11,
        /// <summary>
        /// 年月日时分秒(中文)
        /// </summary>
        YYYY_MM_DD_HH_MM_SSChs = 12,
        /// <summary>
        /// 年月日
        /// </summary>
        YYYYMMDD = 13
    }

    /// <summary>
    /// 异常处理方式
    /// </summary>
    public enum ExceptionManageType
    {
        /// <summary>
        /// 关闭
        /// </summary>
        Close = 0,
        /// <summary>
        /// 隐藏
        /// </summary>
        Hiden = 1,
        /// <summary>
        /// 抛出
        /// </summary>
        Throw = 2
    }

    /// <summary>
    /// 异常类型
    /// </summary>
    public enum ExceptionType
    {
        /// <summary>
        /// 操作
        /// </summary>
        OPERATION = 0,
        /// <summary>
        /// 业务
        /// </summary>
        BIZ = 1,
        /// <summary>
        /// 数据库
        /// </summary>
        DATABASE = 2,
        /// <summary>
        /// 签名
        /// </summary>
        SIGN = 3
    }

    /// <summary>
    /// 日志级别
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// 信息
        /// </summary>
        Info = 0,
        /// <summary>
        /// 警告
        /// </summary>
        Warn = 1,
        /// <summary>
        /// 错误
        /// </summary>
        Error = 2
    }
}
