using System.Collections.Generic;

namespace Sky.Tax.UpdateDataBase.Helper
{
    /// <summary>
    /// 表结构
    /// </summary>
    /// <history>
    /// 2011-07-24 修改命名空间
    /// 2010-12-10 增加TableSchema的自定义定义方式
    /// </history>
    public class TableSchema : IDataTable<IDataColumn>
    {
        #region Fields
        /// <summary>
        /// 表名
        /// </summary>
        private string _tableName = "";
        /// <summary>
        /// 列
        /// </summary>
        private List<IDataColumn> _columnCollection = new List<IDataColumn>();
        #endregion

        #region Properties
        /// <summary>
        /// 表名
        /// </summary>
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }
        /// <summary>
        /// 列
        /// </summary>
        public List<IDataColumn> ColumnCollection
        {
            get { return _columnCollection; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// 构造器
        /// </summary>
        public TableSchema()
        {
        }
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="tableName">表名</param>
        public TableSchema(string tableName)
        {
            this.TableName = tableName;
        }
        #endregion
    }
}
