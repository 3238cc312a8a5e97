namespace Sky.Tax.UpdateDataBase.Helper
{
    /// <summary>
    /// 列描述
    /// </summary>
    /// <history>
    /// 2011-07-24 修改命名空间
    /// </history> 
    public interface IDataColumn
    {
        /// <summary>
        /// 列名
        /// </summary>
        string ColumnName { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        string Caption { get; set; }
        /// <summary>
        /// 是否主键
        /// </summary>
        bool PrimaryKey { get; set; }
        /// <summary>
        /// 是否唯一
        /// </summary>
        bool Unique { get; set; }
        /// <summary>
        /// 数据类型
        /// </summary>
        DbDataType DataType { get; set; }
        /// <summary>
        /// 是否自增
        /// </summary>
        bool Identity { get; set; }
        /// <summary>
        /// 不为空
        /// </summary>
        bool NotNull { get; set; }
        /// <summary>
        /// 默认值
        /// </summary>
        string Default { get; set; }
        /// <summary>
        /// 长度
        /// </summary>
        int Length { get; set; }
        /// <summary>
        /// 精度
        /// </summary>
        int Precision { get; set; }
        /// <summary>
        /// 小数位
        /// </summary>
        int Scale { get; set; }
        /// <summary>
        /// 列的状态
        /// </summary>
        ColumnStateType State { get; set; }
    }
}
