/*
 * Keeps one process-wide IDatabaseAccess in a static field. SetHelper must run before Create, and
 * Create then returns that same shared instance to every caller.
 */
using System;
using Sky.Tax.UpdateDataBase;
using Sky.Tax.UpdateDataBase.Helper;

namespace Sky.Tax.UpdateDataBase.Helper
{
    /// <summary>
    /// 数据访问.
    /// </summary>
    public sealed class SqlHelper
    {
        #region 私有的字段
        private static IDatabaseAccess iHelper;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造器
        /// </summary>
        SqlHelper(IDatabaseAccess idatabaseAccessHelper)
        {
            // Replaces the shared helper unconditionally, unlike SetHelper.
            iHelper = idatabaseAccessHelper;
        }
        #endregion

        #region 公共静态方法
        /// <summary>
        /// 创建. 调用前需先调用SetHelper()方法设置Helper.
        /// </summary>
        /// <returns>当前实例</returns>
        public static IDatabaseAccess Create()
        {
            // Throws a plain Exception until a non-null helper has been set.
            if (iHelper == null)
            {
                throw new Exception("在调用Create()方法请调用SetHelper()方法");
            }
            return iHelper;
        }
        /// <summary>
        /// 设置Helper
        /// </summary>
        /// <param name="idatabaseAccessHelper"></param>
        /// <returns></returns>
        public static IDatabaseAccess SetHelper(IDatabaseAccess idatabaseAccessHelper)
        {
            // The first non-null value wins. Later calls keep the existing helper and return it,
            // so a caller can compare the result with what it passed. A null argument leaves the
            // field null.
            if (iHelper == null)
            {
                iHelper = idatabaseAccessHelper;
            }
            return iHelper;
        }
        #endregion
    }
}
