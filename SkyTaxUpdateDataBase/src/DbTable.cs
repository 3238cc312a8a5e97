/*
 * Describes one database table by name, comment and column list, and derives a title-cased class
 * name from the table name using the current thread's culture.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Sky.Tax.UpdateDataBase
{
    /// <summary>
    /// T_GD_TABLE实体类
    /// </summary>
    [Serializable]
    public class DbTable
    {
        /// <summary>
        /// 表名
        /// </summary>
        public string TableName { set; get; }

        /// <summary>
        /// 表名
        /// </summary>
        public string ClassName
        {
            // The name is lowered before title-casing, so "ORDERS" becomes "Orders"; a null
            // TableName throws here.
            get { return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(TableName.ToLower()); }
        }

        /// <summary>
        /// 表备注
        /// </summary>
        public string TableComment { set; get; }

        #region 表对应的字段
        /// <summary>
        /// 表对应的字段
        /// </summary>
        public virtual List<DbTableColumn> Columns
        {
            get { return columns; }
            set { columns = value; }
        }
        /// <summary>
        /// Starts as an empty list, so Columns is non-null until a caller assigns null.
        /// </summary>
        private List<DbTableColumn> columns = new List<DbTableColumn>();
        #endregion
    }
}
