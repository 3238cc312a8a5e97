namespace Sky.Tax.UpdateDataBase.Helper
{
    /// <summary>
    /// 列的状态
    /// </summary>
    /// <history>
    /// 2011-07-24 修改命名空间
    /// </history>
    public enum ColumnStateType
    {
        /// <summary>
        /// 无
        /// </summary>
        None,
        /// <summary>
        /// 新增
        /// </summary>
        Add,
        /// <summary>
        /// 变更
        /// </summary>
        Alter,
        /// <summary>
        /// 刪除
        /// </summary>
        Drop
    }
}
