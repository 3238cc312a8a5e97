namespace Sky.Tax.UpdateDataBase.Helper
{
    /// <summary>
    /// 数据类型
    /// </summary>
    public enum DbDataType
    {
        /// <summary>
        /// 字符串
        /// </summary>
        String,
        /// <summary>
        /// 数值
        /// </summary>
        Numeric,
        /// <summary>
        /// 日期
        /// </summary>
        DateTime,
        /// <summary>
        /// 可变长字符串
        /// </summary>
        Varchar,
        /// <summary>
        /// 定长字符串
        /// </summary>
        Char,
        /// <summary>
        /// 整型
        /// </summary>
        Int,
        /// <summary>
        /// 数值型
        /// </summary>
        Double
    }
}
