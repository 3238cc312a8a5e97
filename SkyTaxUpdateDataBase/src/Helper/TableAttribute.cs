using System;

namespace Sky.Tax.UpdateDataBase.Helper
{
    /// <summary>
    /// 对象所对应的数据库表
    /// </summary>
    /// <history>
    /// 2011-07-24 修改命名空间
    /// </history>
    public class TableAttribute : Attribute
    {
        #region 表名
        private string _tableName = String.Empty;
        /// <summary>
        /// 表名
        /// </summary>
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        #endregion

        #region 构造器
        /// <summary>
        ///构造器
        /// </summary>
        public TableAttribute()
        {
        }
        /// <summary>
        /// 构造器
        /// </summary>
        public TableAttribute(string tableName)
        {
            TableName = tableName;
        }
        #endregion
    }
}
