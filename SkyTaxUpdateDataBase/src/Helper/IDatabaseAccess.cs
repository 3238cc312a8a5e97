using System;
using System.Data;
using System.Data.CustomDataType;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;

namespace Sky.Tax.UpdateDataBase.Helper
{
    public delegate void ValidateFailEventHandler(object sender, ValidateFailEventArgs e);
    /// <summary>
    /// 数据库访问接口.
    /// 支持多种数据库访问.
    /// </summary>
    public interface IDatabaseAccess
    {
        #region 字符运算符
        /// <summary>
        /// 去空格函数
        /// </summary>
        string CHAR_OPERATOR_TRIM { get; }
        /// <summary>
        /// 字符串连接符
        /// </summary>
        string CHAR_OPERRATOR_ADD { get; }
        /// <summary>
        /// 空值替换函数
        /// </summary>
        string CHAR_OPERRATOR_IFNULL { get; }
        /// <summary>
        /// 截取字符串函数
        /// </summary>
        string CHAR_OPERRATOR_SUBSTR { get; }
        /// <summary>
        /// 字符串长度函数
        /// </summary>
        string CHAR_OPERRATOR_LENGTH { get; }
        /// <summary>
        /// 当前日期函数
        /// </summary>
        string CHAR_OPERRATOR_CURRENTDATE { get; }
        #endregion

        #region 连接相关
        /// <summary>
        /// 命令超时时间
        /// </summary>
        int CommandTimeout { get; set; }
        /// <summary>
        /// 连接字符串
        /// </summary>
        string ConnectionString { get; set; }
        /// <summary>
        /// 创建连接
        /// </summary>
        /// <returns></returns>
        DbConnection CreateConnection();
        /// <summary>
        /// 数据库类型
        /// </summary>
        DatabaseType DBType { get; }
        /// <summary>
        /// 创建DataAdapter
        /// </summary>
        /// <returns></returns>
        DbDataAdapter CreateDataAdapter();
        /// <summary>
        /// 为DataAdapter创建CommandBuilder
        /// </summary>
        /// <param name="adapter"></param>
        void CreateDbCommandBuilder(DbDataAdapter adapter);
        #endregion

        #region 获取reader
        /// <summary>
        /// 获取DataReader
        /// </summary>
        /// <param name="commandText">查询语句</param>
        /// <returns>返回数据流</returns>
        SafeDataReader CreateDataReader(string commandText);
        #endregion

        /// <summary>
        /// 创建参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="typeName">类型名</param>
        /// <param name="size">长度</param>
        /// <param name="sourceColumn">源列</param>
        /// <returns></returns>
        IDbDataParameter CreateParameter(string name, string typeName, int size, string sourceColumn);

        #region Execute方法

        #region 执行方法
        /// <summary>
        /// 执行方法
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        int ExecuteNonQuery(string commandText);
        /// <summary>
        /// 执行方法.
        /// </summary>
        /// <param name="commandTextList"></param>
        /// <returns></returns>
        int ExecuteNonQuery(List<string> commandTextList);
        /// <summary>
        /// 执行带有事务的SQL
        /// </summary>
        /// <param name="sqlList">带有执行顺序的SQL</param>
        /// <returns></returns>
        int ExcuteNonQueryByTrans(Hashtable sqlList);
        /// <summary>
        /// 以事务执行一条语句
        /// </summary>
        /// <param name="commandText">执行语句</param>
        /// <returns></returns>
        int ExcuteNonQueryByTrans(string commandText);
       /// <summary>
       /// 带事务前语句的执行语句
       /// </summary>
        /// <param name="commandText">执行语句</param>
        /// <param name="beforetranscommand">事务前执行的语句</param>
       /// <returns></returns>
        int ExcuteNonQueryByTrans(string commandText, string beforetranscommand);
        /// <summary>
        /// 默认不强制指定事务大小执行SQL
        /// </summary>
        /// <param name="commandTextList"></param>
        /// <returns></returns>
        int ExcuteNonQueryByTrans(List<string> commandTextList);
        /// <summary>
        /// 指定事务大小执行SQL
        /// </summary>
        /// <param name="commandTextList">要执行的SQL</param>
        /// <param name="frequence">每次执行多少条SQL,如果SQL太多则要强制分批执行，防止事务提交和回滚耗时过长</param>
        /// <param name="callback">回调方法，返回一个批次的Sql执行结果</param>
        /// <param name="args">回调参数</param>
        /// <returns></returns>
        int ExcuteNonQueryByTrans(List<string> commandTextList, int frequence, Delegate callback, params object[] args);
        #endregion

        #region 执行Dataset
        /// <summary>
        /// 执行Dataset
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        DataSet ExecuteDataset(string commandText);
        #endregion

        #region 执行DataTable
        /// <summary>
        /// 执行DataTable
        /// </summary>
        /// <param name="commandText">查询语句</param>
        /// <param name="islower">是否转换为小写</param>
        /// <returns></returns>
        DataTable ExecuteDatatable(string commandText, bool islower = false);

        /// <summary>
        /// 带参数的DataTable
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        DataTable ExecuteDatatable(string commandText, params DbParameter[] paras);
        #endregion

        #region 执行DataRow
        /// <summary>
        /// 单行记录
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        DataRow ExecuteDatarow(string commandText);
        #endregion

        /// <summary>
        /// 执行带参数的存储过程
        /// </summary>
        /// <param name="procedure"></param>
        /// <param name="cmdParams"></param>
        /// <param name="IsAsynchronous"></param>
        /// <returns></returns>
        int ExecuteNonQueryProcedureByParamters(string procedure, Hashtable cmdParams, bool IsAsynchronous = false);


        #region 获取第一行第一列的记录，返回object类型
        /// <summary>
        /// 获取第一行第一列的记录，返回object类型
        /// </summary>
        /// <param name="commandText">sql</param>
        /// <returns>返回object类型</returns>
        object ExecuteScalar(string commandText);
        #endregion

        #region 获取第一行第一列的记录，返回字符串型
        /// <summary>
        /// 获取第一行第一列的记录
        /// </summary>
        /// <param name="commandText">sql</param>
        /// <returns>返回字符串型</returns>
        string ExecuteScalarString(string commandText);
        #endregion

        #endregion

        #region PK相关

        #region 获取可用表pk
        /// <summary>
        /// 获取可用表pk
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        int GetPK(string tableName, string columnName);
        #endregion

        #region 获取可用表Pk
        /// <summary>
        /// 获取可用表Pk
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        int GetPK(string tableName, string columnName, int minValue, int maxValue);
        #endregion

        #region 获取刚刚插入数据库的ID
        /// <summary>
        /// 获取刚刚插入数据库的ID
        /// </summary>
        /// <returns></returns>
        int GetInsertedPK(string tableName);
        #endregion

        #region 获取可用Id
        /// <summary>
        /// 获取可用Id
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="columnName">顺序字段</param>
        /// <param name="m_where">条件</param>
        /// <returns>可用Id</returns>
        string GetIndexId(string tableName, string columnName, string m_where);
        #endregion

        #region 获取可用Id
        /// <summary>
        /// 获取可用Id
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="columnName">顺序字段</param>
        /// <param name="m_where">条件</param>
        /// <param name="amplitude">步长</param>
        /// <returns>可用Id</returns>
        string GetIndexId(string tableName, string columnName, string m_where, int amplitude);
        #endregion

        #endregion

        #region ExistRow判断表某行是否存在
        /// <summary>
        /// 判断表某行是否存在
        /// </summary>
        /// <param name="tableName">表名 如 SysMenu</param>
        /// <param name="m_where">条件 如 ParentId = '30010010' And GuidId = '0D7841A6-C239-487A-97A8-F75C63EB7B28' </param>
        /// <returns>返回True为存在，false则不存在</returns>
        bool DataRowExists(string tableName, string m_where);
        #endregion

        #region 行数相关

        #region 获取表中满足条件的行数
        /// <summary>
        /// 获取表中满足条件的行数
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="m_where">条件语句</param>
        /// <returns></returns>
        int DataRowCount(string tableName, string m_where);
        #endregion
        #endregion

        #region GUID
        /// <summary>
        /// 获取全新的GUID
        /// </summary>
        /// <returns>全新的GUID</returns>
        string NewGUID();
        #endregion
              #region 对连接进行测试

        #region 对连接进行测试
        /// <summary>
        /// 对连接进行测试
        /// </summary>
        /// <returns>返回一个测试结果</returns>
        bool TestingConnection(ref string errorInfo);
        #endregion

        
        #endregion

        #region Helper dependency

        #region 获取数据库时间,用于DLL代码中数据库时间等由此方法获取
        /// <summary>
        /// CrossDB：获取数据库当前时间
        /// </summary>
        /// <param name="colname">列名</param>
        /// <param name="type">日期时间格式</param>
        /// <returns>SQL语句</returns>
        string GetSubSqlDate(string colname, DateFormatType type);
        #endregion
        #region 获取数据库列合计
        string GetSumData(string sql, string sumCol);
        #endregion
        #endregion

        /// <summary>
        /// 获取架构信息
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>表架构</returns>
        TableSchema GetDbSchemaTable(string tableName);

        /// <summary>
        /// 获取架构信息
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>表架构</returns>
        DataTable GetDbSchemaTable_Old(string tableName);

        #region 检测表是否存在
        /// <summary>
        /// 检测表是否存在
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        bool TableExists(string tableName);
        #endregion

        #region 创建数据库表
        /// <summary>
        /// 创建数据库表
        /// </summary>
        /// <param name="tableSchema">表架构实体</param>
        int CreateTable(TableSchema tableSchema);

        /// <summary>
        /// 创建数据库表
        /// </summary>
        /// <param name="tableSchema">表架构实体</param>
        int CreateTable(IDataTable<IDataColumn> tableSchema);
        #endregion

        #region 检测列变更并调整变更列
        /// <summary>
        /// 检测列变更并调整变更列
        /// </summary>
        /// <param name="tableSchema">表架构实体</param>
        int AlterTable(TableSchema tableSchema);
        /// <summary>
        /// 检测列变更并调整变更列
        /// </summary>
        /// <param name="tableSchema">表架构实体</param>
        int AlterTable(IDataTable<IDataColumn> tableSchema);
        #endregion

        /// <summary>
        /// 用于优化索引的
        /// </summary>
        /// <returns></returns>
        int ReIndex(string tablename);
        /// <summary>
        /// 执行优化索引的Sql语句
        /// </summary>
        /// <returns></returns>
        string GetReIndexSQL(string tablename);
        /// <summary>
        /// 清除表中数据
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        int ClearTable(string tablename);
        /// <summary>
        /// 执行清除表中数据的Sql语句
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        string GetClearTableSQL(string tablename);

        /// <summary>
        /// 获取附加数据库SQL
        /// </summary>
        /// <param name="filepath">文件地址或数据库名</param>
        /// <param name="alias">别名</param>
        /// <param name="attachpwd">附件密码</param>
        /// <returns></returns>
        string GetAttachDataBaseSQL(string filepath, string alias, string attachpwd);

        /// <summary>
        /// 带库名查找表是否存在，附加使用
        /// </summary>
        /// <param name="attachalias"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        bool AttachTableExists(string attachalias, string tableName);
        #region ORM
        /// <summary>
        /// 把对象转换为ORM更新SQL语句哈希表
        /// </summary>
        /// <param name="objs">要转换的对象集合</param>
        /// <param name="type">对象类型</param>
        /// <param name="tableName">所更新的表名</param>
        /// <param name="primaryKey">主键名</param>
        /// <returns></returns>
        Hashtable GetORMUpdateSQLHashtable(IList<object> objs, Type type, string tableName, string primaryKey);
        /// <summary>
        /// 把对象转换为ORM更新SQL语句哈希表
        /// </summary>
        /// <param name="obj">要转换的对象</param>
        /// <param name="type">对象类型</param>
        /// <param name="tableName">所更新的表名</param>
        /// <param name="primaryKey">主键名</param>
        /// <returns></returns>
        Hashtable GetORMUpdateSQLHashtable(object obj, Type type, string tableName, string primaryKey);

        /// <summary>
        /// 把对象转换为ORM插入SQL语句哈希表
        /// </summary>
        /// <param name="objs">要转换的对象集合</param>
        /// <param name="type">对象类型</param>
        /// <param name="tableName">所插入的表名</param>
        /// <returns></returns>
        Hashtable GetORMInsertSQLHashtable(IList<object> objs, Type type, string tableName);
        /// <summary>
        /// 把对象转换为ORM插入SQL语句哈希表
        /// </summary>
        /// <param name="obj">要转换的对象</param>
        /// <param name="type">对象类型</param>
        /// <param name="tableName">所插入的表名</param>
        /// <returns></returns>
        Hashtable GetORMInsertSQLHashtable(object obj, Type type, string tableName);
        /// <summary>
        /// 从关系型数据库的表中取出第一行数据对象
        /// </summary>
        /// <typeparam name="T">期望返回的对象类型，如果类型不匹配，则返回null</typeparam>
        /// <param name="tableName">表名</param>
        /// <param name="whereSql">查询条件</param>
        /// <returns>对象</returns>
        T GetObjectFromRelation<T>(string tableName, string whereSql);
        /// <summary>
        /// 从关系型数据库的表中取出对象集合
        /// </summary>
        /// <typeparam name="T">期望返回的对象类型</typeparam>
        /// <param name="tableName">表名</param>
        /// <param name="whereSql">查询条件(省略where字符)</param>
        /// <returns>对象集合</returns>
        List<T> GetObjectsFromRelation<T>(string tableName, string whereSql = null);
        /// <summary>
        /// 把对象插入到关系型数据库表中
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="type">对象类型</param>
        /// <param name="tableName">存储的表名</param>
        /// <returns>插入语句受影响的行数</returns>
        int InsertObject2Relation(object obj, Type type, string tableName);
        /// <summary>
        /// 把对象批量插入到关系型数据库表中(要求事务)
        /// </summary>
        /// <param name="objs">对象集合</param>
        /// <param name="type">对象类型</param>
        /// <param name="tableName">存储的表名</param>
        /// <returns>插入语句受影响的行数</returns>
        int BatchInsertObjects2Relation(IList<object> objs, Type type, string tableName);
        /// <summary>
        /// 把对象更新到数据库表上
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="type">对象类型</param>
        /// <param name="tableName">关系数据库表名</param>
        /// <param name="primaryKey">数据库表的主键名</param>
        /// <returns>更新语句受影响的行数</returns>
        int UpdateObject2Realtion(object obj, Type type, string tableName, string primaryKey);
        /// <summary>
        /// 批量把对象更新到数据库表上(要求事务)
        /// </summary>
        /// <param name="objs">对象集合</param>
        /// <param name="type">对象类型</param>
        /// <param name="tableName">关系数据库表名</param>
        /// <param name="primaryKey">数据库表的主键名</param>
        /// <returns>更新语句受影响的行数</returns>
        int BatchUpdateObjects2Realtion(IList<object> objs, Type type, string tableName, string primaryKey);


        #endregion

        string GetDBVersion();
        int GetProductId();
        void UpdateProductId(int productId);
    }
}
