namespace Sky.Tax.UpdateDataBase.Helper
{
     /// <summary>
    /// 更新语句语法类型
    /// </summary>
    public enum DMLTYPE
    {
        /// <summary>
        /// 添加
        /// </summary>
        INSERT=0,
        /// <summary>
        /// 更新
        /// </summary>
        UPDATE=1
    }
}
