using System.Collections.Generic;

namespace Sky.Tax.UpdateDataBase.Helper
{
    /// <summary>
    /// 表定义
    /// </summary>
    /// <history>
    /// 2011-07-24 修改命名空间
    /// </history>
    public interface IDataTable<T>
        where T : IDataColumn
    {
        /// <summary>
        /// 表名
        /// </summary>
        string TableName { get; set; }
        /// <summary>
        /// 列集合
        /// </summary>
        List<T> ColumnCollection { get; }
    }
}
