/*
 * Wraps a SQL Server connection string and offers query, command, schema, DDL and object-mapping
 * operations, most of which pass the stored ConnectionString and CommandTimeout on to the static
 * MSSqlHelperBase. The Version setting picks the catalog SQL: table, column and existence lookups
 * build a query only for SqlServer2000 and throw for the other versions. GetDbSchemaTable,
 * GetDBVersion and the ORM helpers all rely on those lookups. Any non-query text containing
 * replace( is rewritten in memory into one update per matching row before it is sent. The ORM
 * region reflects object properties, keeps those that are also table columns, and builds a
 * Hashtable mapping one parameterized SQL string to a list of parameter arrays, one array per
 * object, which MSSqlHelperBase.ExcuteSQLByTransAndParams then runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data;
using System.Data.CustomDataType;
using System.Collections;
using System.ComponentModel;
using System.Reflection;


namespace Sky.Tax.UpdateDataBase.Helper
{

    /// <summary>
    /// microsoft sql server sqlhelper类
    /// 使用说明：
    /// 
    /// 初始化时传入代解密后的数据库连接字符串
    /// 类内部有一个已初始化的connectionstring变量，外部可用此变量
    /// 类内部的数据库方法基本都有commandtext不需要传入数据库连接字符串
    /// 
    /// 有部分数据库操作方法有conntionstring变量
    /// 
    /// 
    /// </summary>
    public class MSSqlHelper : IDatabaseAccess, IDisposable
    {
        /// <summary>
        /// Feeds DBType and the catalog queries in GetTables, GetTableColumns and TableExists; only
        /// SqlServer2000 has a query in those three, so choosing either other value makes them
        /// throw.
        /// </summary>
        public enum DBVersionType
        {
            SqlServer2000,
            SqlServer2005,
            SqlServer2008
        }

        /// <summary>
        /// The integer values are compared with the XTYPE column of syscolumns rows in
        /// GetDbSchemaTable. Only DateTime and the Decimal, Int, Money and Numeric group get their
        /// own mapping there; every other value, listed here or not, is treated as a string column.
        /// </summary>
        public enum DataType
        {
            Text = 35,
            Tinyint = 48,
            Int = 56,
            Real = 59,
            Money = 60,
            DateTime = 61,
            Float = 62,
            Bit = 104,
            Decimal = 106,
            Numeric = 108,
            Bigint = 127,
            Varchar = 167,
            Char = 175
        }

        /// <summary>
        /// Defaults to SqlServer2000, so a helper built by either constructor can use the catalog
        /// queries without setting Version first.
        /// </summary>
        private DBVersionType _version = DBVersionType.SqlServer2000;
        public DBVersionType Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// These operator properties return fixed T-SQL function or operator text, so callers
        /// composing SQL through IDatabaseAccess get SQL Server spellings such as rtrim, isnull,
        /// len and getdate().
        /// </summary>
        public string CHAR_OPERATOR_TRIM
        {
            get { return "rtrim"; }
        }
        public string CHAR_OPERRATOR_ADD
        {
            get { return "+"; }
        }
        public string CHAR_OPERRATOR_IFNULL
        {
            get { return "isnull"; }
        }
        public string CHAR_OPERRATOR_SUBSTR
        {
            get { return "substring"; }
        }
        public string CHAR_OPERRATOR_LENGTH
        {
            get { return "len"; }
        }
        public string CHAR_OPERRATOR_CURRENTDATE
        {
            get { return "getdate()"; }
        }
        /// <summary>
        /// Same backing field that SetCommandTimeout writes; read on each forwarded call that takes
        /// a timeout, so a change affects later calls only.
        /// </summary>
        public int CommandTimeout
        {
            get { return commandTimeout; }
            set { commandTimeout = value; }
        }
        /// <summary>
        /// Maps Version onto the shared DatabaseType enum; anything other than 2005 or 2008 reports
        /// MSSqlServer2000.
        /// </summary>
        public DatabaseType DBType
        {
            get
            {
                if (Version == DBVersionType.SqlServer2005)
                {
                    return DatabaseType.MSSqlServer2005;
                }
                else if (Version == DBVersionType.SqlServer2008)
                {
                    return DatabaseType.MSSqlServer2008;
                }
                else
                {
                    return DatabaseType.MSSqlServer2000;
                }
            }
        }

        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        /// <summary>
        /// Returns a new, unopened connection on each call; the caller owns it and must open and
        /// dispose it.
        /// </summary>
        public DbConnection CreateConnection()
        {
            return new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// Intentionally does nothing; no command builder is attached to the adapter.
        /// </summary>
        public void CreateDbCommandBuilder(DbDataAdapter adapter)
        {
            return;
        }

        /// <summary>
        /// Wraps the reader from MSSqlHelperBase in a SafeDataReader, passing a null result through
        /// as null rather than wrapping it.
        /// </summary>
        public SafeDataReader CreateDataReader(string commandText)
        {
            IDataReader rtn = MSSqlHelperBase.CreateDataReader(ConnectionString, commandText, CommandTimeout);
            if (rtn != null)
            {
                return new SafeDataReader(rtn);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The select command starts with empty text and an unopened connection, so the caller has
        /// to set CommandText before filling; SqlDataAdapter.Fill opens and closes a closed
        /// connection by itself.
        /// </summary>
        public DbDataAdapter CreateDataAdapter()
        {
            SqlConnection conn = new SqlConnection(ConnectionString);
            SqlDataAdapter dataAdapter = new SqlDataAdapter();
            dataAdapter.SelectCommand = new SqlCommand("", conn);
            return dataAdapter;
        }

        /// <summary>
        /// Timeout passed on to the MSSqlHelperBase calls that accept one; some calls, such as
        /// NewGUID and the procedure and ORM execution paths, do not receive it.
        /// </summary>
        private int commandTimeout = 60;
        /// <summary>
        /// Empty until the string constructor or the ConnectionString setter assigns it; every
        /// helper method reads it at call time.
        /// </summary>
        private string connectionString = "";

        public MSSqlHelper()
            : base()
        {
        }

        /// <summary>
        /// Stores the connection string as given; no connection is opened here.
        /// </summary>
        public MSSqlHelper(string connString)
            : this()
        {
            connectionString = connString;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Brien
        /// becomes O''Brien; null stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region IDisposable 成员


        /// <summary>
        /// Does nothing: the helper holds only strings, an int and an enum, and every connection is
        /// created and handled inside the called methods.
        /// </summary>
        public void Dispose()
        {
            return;
        }

        #endregion

        #region IDBAccess 成员

        /// <summary>
        /// 设置sql的执行时间
        /// </summary>
        /// <param name="commandTimeout"></param>
        public void SetCommandTimeout(int commandTimeout)
        {
            // Writes the same field as the CommandTimeout property.
            this.commandTimeout = commandTimeout;
        }

        /// <summary>
        /// 创建参数对象
        /// </summary>
        /// <param name="name"></param>
        /// <param name="typeName"></param>
        /// <param name="size"></param>
        /// <param name="sourceColumn"></param>
        /// <returns></returns>
        public IDbDataParameter CreateParameter(string name, string typeName, Int32 size, string sourceColumn)
        {
            // The VarChar start value is always overwritten by one of the two branches below.
            SqlDbType sqlType = SqlDbType.VarChar;
            string typeUpper = typeName.ToUpper();

            // SqlDbType has no Numeric member, so NUMERIC maps to Decimal; any other name is
            // parsed case-insensitively, e.g. "int" gives Int, while an unknown name makes
            // Enum.Parse throw ArgumentException and a null typeName fails at ToUpper.
            if (typeUpper == "NUMERIC")
                sqlType = SqlDbType.Decimal;
            else
                sqlType = (SqlDbType)Enum.Parse(typeof(SqlDbType), typeName, true);

            return new SqlParameter(name, sqlType, size, sourceColumn);

        }

        /// <summary>
        /// 非查询
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(string commandText)
        {
            // Any text containing replace( in any letter case goes through ExcuteReplaceSQL, which
            // evaluates the replace in C# row by row instead of sending the statement as written.
            if (commandText.ToLower().Contains("replace("))
            {
                return ExcuteReplaceSQL(commandText);
            }
            return MSSqlHelperBase.ExecuteNonQuery(ConnectionString, commandText, CommandTimeout);
        }

        /// <summary>
        /// Passes the whole list to MSSqlHelperBase in one call with the shared timeout.
        /// </summary>
        public int ExecuteNonQuery(List<string> commandTextList)
        {
            return MSSqlHelperBase.ExecuteNonQuery(ConnectionString, commandTextList, CommandTimeout);
        }


        public int ExcuteNonQueryByTrans(string commandText)
        {
            return MSSqlHelperBase.ExcuteNonQueryByTrans(ConnectionString, commandText, CommandTimeout);
        }

        public int ExcuteNonQueryByTrans(List<string> commandTextList)
        {
            return MSSqlHelperBase.ExcuteNonQueryByTrans(ConnectionString, commandTextList, CommandTimeout);
        }

        // 执行带 replace 的 update sql 语句


        private int ExcuteReplaceSQL(string commandText)
        {
            // Splits the batch on ';' and rebuilds it: update statements containing replace(
            // become one update per selected row, and every other segment is copied back with ';'
            // appended. Example: "update t set s = replace(s,'1','0'), a = 1 where x=2" turns into
            // "update t set  a = 1,s = '<s with 1 replaced by 0>' where id = '<row id>';" for each
            // row that "select * from  t where x=2" returns.
            string sqlout = "";
            string[] list = commandText.Split(';');
            foreach (string str in list)
            {
                if (str.ToLower().Contains("replace(") && str.Trim().ToLower().StartsWith("update"))
                {
                    Hashtable ht = new Hashtable();
                    int count = 0;
                    string updatecolumn = "";
                    string sqlout1 = "";
                    // indexofset points just past the first "set" in the statement, and
                    // indexofwhere falls back to the statement end when there is no where, so the
                    // text between them is the whole assignment list.
                    int indexofset = str.ToLower().IndexOf("set") + 3;
                    int indexofwhere = str.ToLower().IndexOf("where");
                    indexofwhere = indexofwhere == -1 ? str.Length : indexofwhere;
                    int indexof = indexofwhere - indexofset;
                    string updateColumn = str.Substring(indexofset, indexof).Trim();
                    // Cuts "set ... " out of the statement and turns "update" into "select * from
                    // ", leaving a select over the same table and where clause that finds the rows
                    // to rewrite.
                    string updatewhere = Regex.Replace(str.Replace(str.Substring(indexofset - 3, indexof + 3), ""), "update", "select * from ", RegexOptions.IgnoreCase);

                    // replace(a , 'b' , 'c') , replace(c, 'a' , 'b')
                    // statestr = replace(statestr,'1','0'), statestr = replace(statestr,'2','0'), a = 1
                    string[] setlist = updateColumn.Split(',');
                    // A replace(col,'old','new') assignment is split by the comma split into three
                    // pieces, so the loop takes the target and source column from the first piece
                    // and moves n forward twice to read the old and new strings, dropping quotes
                    // and the closing parenthesis.
                    for (int n = 0; n < setlist.Length; n++)
                    {
                        string s = setlist[n];
                        if (s.ToLower().Contains("replace("))
                        {
                            string[] s2 = s.Split('=');
                            // newsql , column , old , new
                            string[] para = new string[4];
                            para[0] = s2[0].Trim();
                            para[1] = Regex.Replace(s2[1], @"replace\(", "", RegexOptions.IgnoreCase).Trim();
                            n++;
                            para[2] = setlist[n].Trim().Replace("'", "");
                            n++;
                            para[3] = setlist[n].Trim().Replace(")", "").Replace("'", "");

                            // Each parsed replace is stored under a running index 0..count-1, so
                            // the row loop below can read them back in order.
                            ht.Add(count, para);
                            count++;
                        }
                        else
                        {
                            // Plain assignments such as " a = 1" are kept as text and repeated in
                            // every generated row update.
                            updatecolumn = updatecolumn + s + ",";
                        }
                    }

                    // The select runs before any update is sent, so the values read are those in
                    // place before the rewritten batch executes.
                    DataTable dtwhere = ExecuteDatatable(updatewhere);
                    foreach (DataRow dr in dtwhere.Rows)
                    {

                        string newstr = updatecolumn;
                        for (int i = 0; i < count; i++)
                        {
                            string[] para = ht[i] as string[];
                            string val = dr[para[1]].ToString();
                            string oldstr = para[2];
                            string newval = para[3];
                            // Applies the replace to the row's current value of the source column
                            // in memory and writes the result back as an escaped literal, e.g.
                            // value "121" with old "1" and new "0" becomes s = '020'.
                            newstr = newstr + para[0] + " = '" + EscapeSqlValue(val.Replace(oldstr, newval)) + "',";
                        }
                        // Removes the trailing comma left by the last appended assignment.
                        newstr = newstr.Substring(0, newstr.Length - 1);
                        // Each generated update targets its row through an id column, so the
                        // rewritten path needs the selected table to have a column named id.
                        string id = EscapeSqlValue(dr["id"].ToString());
                        sqlout1 = sqlout1 + str.Substring(0, indexofset) + " " + newstr + " where id = '" + id + "';";
                    }

                    sqlout += sqlout1;
                }
                else
                {
                    // Non-matching segments, including an empty one after a trailing ';', are
                    // passed through with a ';' restored.
                    sqlout = sqlout + str + ";";
                }

            }

            // The rebuilt batch is sent as one command text through the base method, so it does
            // not go through the replace check again.
            return MSSqlHelperBase.ExecuteNonQuery(ConnectionString, sqlout, CommandTimeout);
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public DataSet ExecuteDataset(string commandText)
        {
            // Returns every result set of the command in one DataSet.
            return MSSqlHelperBase.ExecuteDataset(ConnectionString, commandText, CommandTimeout);
        }

        public DataTable ExecuteDatatable(string commandText, bool islower = false)
        {
            // Passes null as the parameter list; with islower set, every column name is lowercased
            // in place, e.g. "ProductId" becomes "productid", so later lookups can use lowercase
            // names.
            DataTable rtn = MSSqlHelperBase.ExecuteDatatable(ConnectionString, commandText, CommandTimeout, null);
            if (islower)
            {
                foreach (DataColumn c in rtn.Columns)
                {
                    c.ColumnName = c.ColumnName.ToLower();
                }
            }
            return rtn;
        }



        /// <summary>
        /// 根据指定的连接字符串执行指定的命令文本查询
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public DataTable ExecuteDatatable(string commandText, params DbParameter[] paras)
        {
            // Runs the text with the given parameters, which must match the placeholders in
            // commandText.
            return MSSqlHelperBase.ExecuteDatatable(ConnectionString, commandText, CommandTimeout, paras);
        }

        /// <summary>
        /// Returns a single row from the base helper; what happens with zero or several rows is
        /// decided there.
        /// </summary>
        public DataRow ExecuteDatarow(string commandText)
        {
            return MSSqlHelperBase.ExecuteDatarow(ConnectionString, commandText, CommandTimeout);
        }

        public object ExecuteScalar(string commandText)
        {
            return MSSqlHelperBase.ExecuteScalar(ConnectionString, commandText, CommandTimeout);
        }

        public string ExecuteScalarString(string commandText)
        {
            return MSSqlHelperBase.ExecuteScalarString(ConnectionString, commandText, CommandTimeout);
        }

        #endregion

        #region 带数据库连接字符串的数据库操作方法

        /// <summary>
        /// These three variants use the connection string passed in rather than the stored one, but
        /// still use this helper's CommandTimeout.
        /// </summary>
        public DataTable ExcuteDataTableWithConnection(string connectionstring, string commandtext)
        {
            return MSSqlHelperBase.ExecuteDatatable(connectionstring, commandtext, CommandTimeout);
        }

        public int ExecuteNonQueryWithConnection(string connectionstring, string commandtext)
        {
            return MSSqlHelperBase.ExecuteNonQuery(connectionstring, commandtext, CommandTimeout);
        }

        public int ExcuteNonQueryByTransWithConnection(string connectionstring, string commandtext)
        {
            return MSSqlHelperBase.ExcuteNonQueryByTrans(connectionstring, commandtext, CommandTimeout);
        }

        #endregion

        #region 数据访问基础操作方法


        /// <summary>
        /// 取表序号
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="columnName">取id的列名，每个表都要有此列，不然无法运行</param>
        /// <returns></returns>
        public int GetPK(string tableName, string columnName)
        {

            // Forwarded to MSSqlHelperBase with the stored connection string and timeout; the
            // table must contain the given column.
            return MSSqlHelperBase.GetPK(ConnectionString, tableName, columnName, CommandTimeout);

        }
        /// <summary>
        /// 获取连续唯一ID字段
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public int GetPK(string tableName, string columnName, int minValue, int maxValue)
        {
            // Same as the two-argument GetPK, with minValue and maxValue also passed to the base
            // helper.
            return MSSqlHelperBase.GetPK(ConnectionString, tableName, columnName, minValue, maxValue, CommandTimeout);
        }

        /// <summary>
        /// 查询刚插入的数据的ID
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        public int GetInsertedPK(string tableName)
        {
            // Forwarded to the base helper with the stored connection string and timeout.
            return MSSqlHelperBase.GetInsertedPK(ConnectionString, tableName, CommandTimeout);
        }

        /// <summary>
        /// 获得指定表下指定的一个有约束性的列的值；如查询“出库单销售出库2010112900001”存在的位置，columnName是出库单号，m_where是具体的出库单号2010112900001，
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="m_where"></param>
        /// <returns></returns>
        public string GetIndexId(string tableName, string columnName, string m_where)
        {
            // Forwarded to the base helper with the stored connection string and timeout.
            return MSSqlHelperBase.GetIndexId(ConnectionString, tableName, columnName, m_where, CommandTimeout);
        }

        public string GetIndexId(string tableName, string columnName, string m_where, int amplitude)
        {
            // Unlike the other GetIndexId overload, no timeout is passed here; amplitude goes on
            // to the base helper.
            return MSSqlHelperBase.GetIndexId(ConnectionString, tableName, columnName, m_where, amplitude);
        }

        /// <summary>
        /// 数据行是否存在
        /// </summary>
        /// <returns></returns>
        public bool DataRowExists(String tableName, String m_where)
        {
            // tableName and m_where are handed to the base helper unchanged.
            return MSSqlHelperBase.DataRowExists(ConnectionString, tableName, m_where, CommandTimeout);
        }

        /// <summary>
        /// 获取符合条件的数据行的数量
        /// </summary>
        /// <returns></returns>
        public int DataRowCount(String tableName, String m_where)
        {
            // tableName and m_where are handed to the base helper unchanged.
            return MSSqlHelperBase.DataRowCount(ConnectionString, tableName, m_where, CommandTimeout);
        }

        /// <summary>
        /// 创建GUID
        /// </summary>
        /// <returns></returns>
        public string NewGUID()
        {
            // Only the connection string is passed; the GUID is produced by MSSqlHelperBase.
            return MSSqlHelperBase.NewGUID(ConnectionString);
        }

        /// <summary>
        /// 测试连接
        /// </summary>
        /// <returns></returns>
        public bool TestingConnection(ref string errorInfo)
        {
            // Runs a constant select; any exception, whether MyException or not, puts its message
            // in errorInfo and gives false, so the two catch blocks behave the same.
            try
            {
                ExecuteDatatable(" select 'Connect Successed' as result ");
            }
            catch (MyException ex)
            {
                errorInfo = ex.Message;
                return false;
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 取表
        /// </summary>
        /// <returns></returns>
        public DataTable GetTables()
        {
            DataTable dt = null;
            string sql = "";

            // Only SqlServer2000 gets a sysobjects query for user tables; the 2005 and 2008 cases
            // leave sql empty and end in the MyException below.
            switch (this.Version)
            {

                case DBVersionType.SqlServer2000:
                    sql = "select * from sysobjects where xtype= 'U'";
                    //--------------------------------------------------------------------------
                    //    C = CHECK 约束
                    //    D = DEFAULT（约束或独立）
                    //    F = FOREIGN KEY 约束
                    //    L = 日志
                    //    P = 存储过程
                    //    PK = PRIMARY KEY 约束（类型是 K）
                    //    RF = 复制筛选存储过程
                    //    S = 系统表
                    //    TF = 表函数
                    //    TR = 触发器
                    //    U = 用户表
                    //    UQ = UNIQUE 约束（类型是 K）
                    //    V = 视图
                    //    X = 扩展存储过程
                    //--------------------------------------------------------------------------
                    break;
                case DBVersionType.SqlServer2005:
                    break;
                case DBVersionType.SqlServer2008:
                    break;
            }
            if (sql != "")
            {
                dt = this.ExecuteDatatable(sql);
            }
            else
            {
                throw new MyException("该功能GetTables，this.Version=" + this.Version.ToString() + "未实现。");
            }

            return dt;
        }

        /// <summary>
        /// 取表结构
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable GetTableColumns(string tableName)
        {
            DataTable dt = null;
            string sql = "";

            switch (this.Version)
            {

                case DBVersionType.SqlServer2000:
                    // Reads the column rows of syscolumns whose id is the object id of the escaped
                    // table name; GetDbSchemaTable and the ORM helpers read NAME, XTYPE,
                    // ISNULLABLE, PREC, SCALE and LENGTH from these rows.
                    sql = string.Format("select * from syscolumns where [id] = object_id('{0}')", EscapeSqlValue(tableName));
                    break;
                case DBVersionType.SqlServer2005:
                    break;
                case DBVersionType.SqlServer2008:
                    break;
            }
            if (sql != "")
            {
                dt = this.ExecuteDatatable(sql);
            }
            else
            {
                throw new MyException("该功能GetTables，this.Version=" + this.Version.ToString() + "未实现。");
            }

            return dt;
        }


        /// <summary>
        ///升级数据库操作-取当前数据库的版本号
        /// </summary>
        /// <returns></returns>
        public int GetProductId()
        {
            // int.TryParse sets the out value to 0 when parsing fails, so a null or non-numeric
            // result returns 0. The 255 start value is returned only when the query throws and
            // HandleException returns normally.
            int rtnValue = 255;
            try
            {
                bool b = int.TryParse(this.ExecuteScalarString("select distinct productid from dbversion"), out rtnValue);
            }
            catch (Exception ex)
            {
                MyException.HandleException(ex, true);
            }
            return rtnValue;
        }
        /// <summary>
        /// 升级数据库操作-数据库当前版本号
        /// </summary>
        /// <param name="productId"></param>
        public void UpdateProductId(int productId)
        {
            try
            {
                // productId is an int, so the concatenation yields a numeric literal; the update
                // has no where clause and changes every row of dbversion inside one transaction.
                string s = "update dbversion set productid = " + productId;

                this.ExcuteNonQueryByTrans(s);
            }
            catch (Exception ex)
            {
                MyException.HandleException(ex, true);
            }
        }
        /// <summary>
        /// 获取数据库date格式
        /// </summary>
        /// <param name="colname"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public string GetSubSqlDate(string colname, DateFormatType type)
        {
            // Builds a CONVERT expression over the given column text: style 120 cut to char(10)
            // gives yyyy-mm-dd, style 20 gives yyyy-mm-dd hh:mi:ss, and style 112 (also the
            // default for any other type) gives yyyymmdd.
            switch (type)
            {
                case DateFormatType.YYYY_MM_DD:
                    return string.Format("CONVERT(char(10),{0} ,120)", colname);
                case DateFormatType.YYYY_MM_DD_HH_MM_SS:
                    return string.Format("CONVERT(varchar,{0} ,20)", colname);
                case DateFormatType.YYYYMMDD:
                default:
                    return string.Format("replace(CONVERT(varchar,{0} ,112),'-','')", colname);
            }

        }

        public bool TableExists(string tableName)
        {
            DataTable dt = null;
            string sql = "";

            //--------------------------------------------------------------------------
            //    C = CHECK 约束
            //    D = DEFAULT（约束或独立）
            //    F = FOREIGN KEY 约束
            //    L = 日志
            //    P = 存储过程
            //    PK = PRIMARY KEY 约束（类型是 K）
            //    RF = 复制筛选存储过程
            //    S = 系统表
            //    TF = 表函数
            //    TR = 触发器
            //    U = 用户表
            //    UQ = UNIQUE 约束（类型是 K）
            //    V = 视图
            //    X = 扩展存储过程
            //--------------------------------------------------------------------------
            switch (this.Version)
            {
                case DBVersionType.SqlServer2000:
                    // The escaped name is compared as a literal against user-table entries; the
                    // table counts as existing when at least one row comes back.
                    sql = string.Format("select * from sysobjects where xtype= 'U' and [name] = '{0}' ", EscapeSqlValue(tableName));
                    break;
                case DBVersionType.SqlServer2005:
                    break;
                case DBVersionType.SqlServer2008:
                    break;
            }
            if (sql != "")
            {
                dt = ExecuteDatatable(sql);
            }
            else
            {
                // Other versions throw a plain Exception here, unlike the MyException thrown by
                // GetTables and GetTableColumns.
                throw new Exception("该功能GetTables，this.Version=" + this.Version.ToString() + "未实现。");
            }

            return dt != null && dt.Rows.Count > 0;
        }

        /// <summary>
        /// 获取数据库表结构
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public TableSchema GetDbSchemaTable(string tableName)
        {
            // Turns syscolumns rows into MyDataColumn entries, in the row order returned, with
            // names trimmed of padding.
            TableSchema rtn = new TableSchema(tableName);
            DataTable dt = GetTableColumns(tableName);
            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    MyDataColumn column = new MyDataColumn(dr["NAME"].ToString().Trim(), "");
                    // A column that does not allow nulls (ISNULLABLE "0") is flagged Unique, and
                    // that flag is what CreateTable later turns into a Unique constraint.
                    column.Unique = dr["ISNULLABLE"].ToString() == "0" ? true : false;
                    switch ((DataType)Convert.ToInt32(dr["XTYPE"]))
                    {
                        case DataType.DateTime:
                            column.DataType = DbDataType.DateTime;
                            break;
                        case DataType.Decimal:
                        case DataType.Int:
                        case DataType.Money:
                        case DataType.Numeric:
                            // Int and Money are folded into Numeric together with Decimal and
                            // Numeric, taking PREC and SCALE; every unmapped XTYPE falls to the
                            // string branch with LENGTH.
                            column.DataType = DbDataType.Numeric;
                            column.Precision = Convert.ToInt32(dr["PREC"]);
                            column.Scale = Convert.ToInt32(dr["SCALE"]);
                            break;
                        case DataType.Text:
                        case DataType.Char:
                        case DataType.Varchar:
                        default:
                            column.DataType = DbDataType.String;
                            column.Length = Convert.ToInt32(dr["LENGTH"]);
                            break;
                    }

                    rtn.ColumnCollection.Add(column);
                }
            }
            finally
            {
                // The finally disposes the column table even if a conversion throws, and the
                // exception still reaches the caller.
                dt.Dispose();
            }
            return rtn;
        }

        /// <summary>
        /// 获取数据库表结构
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable GetDbSchemaTable_Old(string tableName)
        {
            // Always throws, whatever the Version.
            throw new Exception("该功能GetTables，this.Version=" + this.Version.ToString() + "未实现。");
        }

        /// <summary>
        /// 跨库操作
        /// 存储过程
        /// </summary>
        /// <param name="procedure"></param>
        /// <param name="cmdParams"></param>
        /// <returns></returns>
        public Int32 ExecuteNonQueryProcedureByParamters(string procedure, Hashtable cmdParams, bool IsAsynchronous = false)
        {
            // The flag only picks which base method runs; both receive the same parameter array
            // built from the Hashtable.
            if (IsAsynchronous)
            {
                return MSSqlHelperBase.AsyExecuteNonQueryProcedureByParamters(ConnectionString, procedure, HashtableToListParameter(cmdParams).ToArray());
            }
            else
            {
                return MSSqlHelperBase.ExecuteNonQueryProcedureByParamters(ConnectionString, procedure, HashtableToListParameter(cmdParams).ToArray());
            }
        }

        /// <summary>
        /// One SqlParameter per entry, named by the key's string form and holding the value
        /// unchanged; order follows Hashtable enumeration, which is not insertion order.
        /// </summary>
        private List<SqlParameter> HashtableToListParameter(Hashtable cmdParams)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            foreach (DictionaryEntry de in cmdParams)
            {
                de.Key.ToString();

                paramList.Add(new SqlParameter(de.Key.ToString(), de.Value));
            }

            return paramList;
        }

        #endregion

        #region DDL/DML语法
        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="tableSchema"></param>
        /// <returns></returns>
        public int CreateTable(TableSchema tableSchema)
        {
            // An empty name or empty column list is rejected before any SQL is built.
            if (tableSchema == null)
            {
                throw new Exception("This tableSchema is null.");
            }
            else if (tableSchema.TableName == "")
            {
                throw new Exception("This tableSchema's 'TableName' is null.");
            }
            else if (tableSchema.ColumnCollection.Count == 0)
            {
                throw new Exception("This tableSchema has no data column.");
            }

            string sqlStr = string.Empty;
            // Table and column names are wrapped in brackets. Example: id numeric(10,0) primary
            // key plus name varchar(50) yields "Create Table [t] ( [id] numeric(10,0)  not null
            // Primary Key ,[name] varchar(50) , )" before the trailing comma is trimmed.
            StringBuilder sql = new StringBuilder("Create Table ");
            sql.Append("[" + tableSchema.TableName + "]");
            sql.Append(" ( ");
            foreach (IDataColumn dataColumn in tableSchema.ColumnCollection)
            {
                sql.Append("[" + dataColumn.ColumnName + "]");
                sql.Append(" ");
                //数据类型
                switch (dataColumn.DataType)
                {
                    case DbDataType.Numeric:
                        sql.Append("numeric(");
                        sql.Append(dataColumn.Precision);
                        sql.Append(",");
                        sql.Append(dataColumn.Scale);
                        sql.Append(") ");
                        break;
                    case DbDataType.DateTime:
                        sql.Append("datetime ");
                        break;
                    default:
                        sql.Append("varchar(");
                        sql.Append(dataColumn.Length);
                        sql.Append(") ");
                        break;
                }
                // PrimaryKey wins over Unique; a column with neither gets only the separating
                // comma.
                if (dataColumn.PrimaryKey)
                {
                    sql.Append(" not null Primary Key ,");
                }
                else if (dataColumn.Unique)
                {
                    sql.Append(" Unique ,");
                }
                else
                {
                    sql.Append(",");
                }

            }
            // Trim(',') strips only commas at the ends, so the last column's trailing comma goes
            // while the space before it stays, and " )" closes the list.
            sqlStr = sql.ToString().Trim(',');
            sqlStr += " )";

            // The single CREATE statement runs inside a transaction.
            return this.ExcuteNonQueryByTrans(sqlStr);
        }

        /// <summary>
        /// 修改表
        /// </summary>
        /// <param name="tableSchema"></param>
        /// <returns></returns>
        public int AlterTable(TableSchema tableSchema)
        {
            if (tableSchema == null)
            {
                throw new Exception("This tableSchema is null.");
            }
            else if (tableSchema.TableName == "")
            {
                throw new Exception("This tableSchema's 'TableName' is null.");
            }
            else if (tableSchema.ColumnCollection.Count == 0)
            {
                throw new Exception("This tableSchema has no data column.");
            }

            StringBuilder sb = new StringBuilder();
            // Each column must be a MyDataColumn, since the cast happens in the foreach. Only Add
            // and Drop states produce SQL; None and Alter columns are skipped. Table and column
            // names are not bracketed in this overload.
            foreach (MyDataColumn dataColumn in tableSchema.ColumnCollection)
            {
                switch (dataColumn.State)
                {
                    case ColumnStateType.Add:
                        sb.Append("alter Table ");
                        sb.Append(tableSchema.TableName);
                        sb.Append(" add ");
                        sb.Append(dataColumn.ColumnName);
                        switch (dataColumn.DataType)
                        {
                            case DbDataType.Numeric:
                                sb.Append(" numeric(");
                                sb.Append(dataColumn.Precision);
                                sb.Append(",");
                                sb.Append(dataColumn.Scale);
                                sb.Append(") ");
                                break;
                            case DbDataType.DateTime:
                                sb.Append(" datetime ");
                                break;
                            default:
                                sb.Append(" varchar(");
                                sb.Append(dataColumn.Length);
                                sb.Append(" )");
                                break;
                        }
                        if (dataColumn.PrimaryKey)
                        {
                            sb.Append(" not null Primary key");
                        }
                        else if (dataColumn.Unique)
                        {
                            sb.Append(" Unique");
                        }
                        else
                        {
                            // A column with neither key nor Unique gets its terminator here, and
                            // this break leaves the switch so it does not get the "; " below a
                            // second time.
                            sb.Append("; ");
                            break;
                        }
                        sb.Append("; ");
                        break;
                    case ColumnStateType.Drop:
                        sb.Append("alter Table ");
                        sb.Append(tableSchema.TableName);
                        sb.Append(" drop Column ");
                        sb.Append(dataColumn.ColumnName);
                        sb.Append("; ");
                        break;
                }

            }
            // When nothing was generated, no database call is made and 0 is returned.
            if (sb.Length > 0)
            {
                return this.ExcuteNonQueryByTrans(sb.ToString());
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Only columns in the Add state are written; None, Alter and Drop columns leave no trace
        /// in the CREATE statement. Column names here are not bracketed, while the table name is.
        /// </summary>
        public int CreateTable(IDataTable<IDataColumn> tableSchema)
        {
            if (tableSchema == null)
            {
                throw new Exception("This tableSchema is null.");
            }
            else if (tableSchema.TableName == "")
            {
                throw new Exception("This tableSchema's 'TableName' is null.");
            }
            else if (tableSchema.ColumnCollection.Count == 0)
            {
                throw new Exception("This tableSchema has no data column.");
            }

            string sqlStr = string.Empty;
            StringBuilder sql = new StringBuilder("Create Table ");
            sql.Append("[" + tableSchema.TableName + "]");
            sql.Append(" ( ");
            foreach (IDataColumn dataColumn in tableSchema.ColumnCollection)
            {
                switch (dataColumn.State)
                {
                    case ColumnStateType.Add:
                        sql.Append(dataColumn.ColumnName);
                        sql.Append(" ");
                        switch (dataColumn.DataType)
                        {
                            case DbDataType.Numeric:
                                sql.Append("numeric(");
                                sql.Append(dataColumn.Precision);
                                sql.Append(",");
                                sql.Append(dataColumn.Scale);
                                sql.Append(") ");
                                break;
                            case DbDataType.DateTime:
                                sql.Append("datetime ");
                                break;
                            default:
                                sql.Append("varchar(");
                                sql.Append(dataColumn.Length);
                                sql.Append(") ");
                                break;
                        }
                        if (dataColumn.PrimaryKey)
                        {
                            sql.Append(" not null Primary Key ,");
                        }
                        else if (dataColumn.Unique)
                        {
                            sql.Append(" Unique ,");
                        }
                        else
                        {
                            sql.Append(",");
                        }
                        break;
                    case ColumnStateType.None:
                        break;
                    case ColumnStateType.Alter:
                        break;
                    case ColumnStateType.Drop:
                        break;
                }

            }
            // Same end handling as the other CreateTable: trailing commas are trimmed and " )"
            // closes the list.
            sqlStr = sql.ToString().Trim(',');
            sqlStr += " )";

            return this.ExcuteNonQueryByTrans(sqlStr);
        }

        public int AlterTable(IDataTable<IDataColumn> tableSchema)
        {
            if (tableSchema == null)
            {
                throw new Exception("This tableSchema is null.");
            }
            else if (tableSchema.TableName == "")
            {
                throw new Exception("This tableSchema's 'TableName' is null.");
            }
            else if (tableSchema.ColumnCollection.Count == 0)
            {
                throw new Exception("This tableSchema has no data column.");
            }

            StringBuilder sb = new StringBuilder();
            // Handles Add, Drop and Alter states, one "alter Table [name] ...;" statement each,
            // all sent as one transactional batch.
            foreach (IDataColumn dataColumn in tableSchema.ColumnCollection)
            {
                switch (dataColumn.State)
                {
                    case ColumnStateType.Add:
                        sb.Append("alter Table ");
                        sb.Append("[" + tableSchema.TableName + "]");
                        sb.Append(" add ");
                        sb.Append(dataColumn.ColumnName);
                        switch (dataColumn.DataType)
                        {
                            case DbDataType.Numeric:
                                sb.Append(" numeric(");
                                sb.Append(dataColumn.Precision);
                                sb.Append(",");
                                sb.Append(dataColumn.Scale);
                                sb.Append(") ");
                                break;
                            case DbDataType.DateTime:
                                sb.Append(" datetime ");
                                break;
                            default:
                                sb.Append(" varchar(");
                                sb.Append(dataColumn.Length);
                                sb.Append(" )");
                                break;
                        }
                        if (dataColumn.PrimaryKey)
                        {
                            sb.Append(" not null Primary key");
                        }
                        else if (dataColumn.Unique)
                        {
                            sb.Append(" Unique");
                        }

                        // Every Add statement ends with "; " here, whether or not a key or Unique
                        // suffix was written.
                        sb.Append("; ");
                        break;
                    case ColumnStateType.Drop:
                        sb.Append("alter Table ");
                        sb.Append("[" + tableSchema.TableName + "]");
                        sb.Append(" drop Column ");
                        sb.Append(dataColumn.ColumnName);
                        sb.Append("; ");
                        break;
                    case ColumnStateType.Alter:
                        // Alter rewrites the column's type using the same numeric, datetime or
                        // varchar choice as Add.
                        sb.Append("alter Table ");
                        sb.Append("[" + tableSchema.TableName + "]");
                        sb.Append(" alter Column ");
                        sb.Append(dataColumn.ColumnName);
                        switch (dataColumn.DataType)
                        {
                            case DbDataType.Numeric:
                                sb.Append(" numeric(");
                                sb.Append(dataColumn.Precision);
                                sb.Append(",");
                                sb.Append(dataColumn.Scale);
                                sb.Append(") ");
                                break;
                            case DbDataType.DateTime:
                                sb.Append(" datetime ");
                                break;
                            default:
                                sb.Append(" varchar(");
                                sb.Append(dataColumn.Length);
                                sb.Append(" )");
                                break;
                        }

                        if (dataColumn.Unique)
                        {
                            sb.Append(" not null Primary key");
                        }
                        sb.Append("; ");
                        break;
                }

            }

            // With no Add, Drop or Alter columns, 0 is returned without calling the database.
            if (sb.Length > 0)
            {
                return this.ExcuteNonQueryByTrans(sb.ToString());
            }
            else
            {
                return 0;
            }

        }


        #endregion

        #region 事物操作

        /// <summary>
        /// 事物操作
        /// </summary>
        /// <param name="sqlList"></param>
        /// <returns></returns>
        public int ExcuteNonQueryByTrans(Hashtable sqlList)
        {
            // Runs the SQL held in the Hashtable inside one transaction through the base helper;
            // the expected keys and values are defined by MSSqlHelperBase.
            return MSSqlHelperBase.ExcuteNonQueryByTrans(ConnectionString, CommandTimeout, sqlList);
        }

        /// <summary>
        ///多条SQL语句执行时，定期提交事务，防止内存堆积过多sql
        ///存在是否成功问题，如果执行成功，则DataBaseHelper类返回sql执行成功的条数，如果失败回滚
        /// </summary>
        public int ExcuteNonQueryByTrans(List<string> commandTextList, int frequence, Delegate callback, params  object[] args)
        {
            // frequence, callback and args are passed through unchanged; batching and commit
            // behaviour come from MSSqlHelperBase.
            return MSSqlHelperBase.ExcuteNonQueryByTrans(ConnectionString, commandTextList, CommandTimeout, frequence, callback, args);
        }
        #endregion

        #region 数据库备份


        /// <summary>
        /// 获取指定数据库连接字符串的数据库当前版本
        /// 通过sql查询所有表，如果包含dbversion表则读取其中的dbv列
        /// </summary>
        public string GetDBVersion()
        {
            // Returns "1.0" when the connection test fails or no table named dbversion is listed;
            // it relies on GetTables, so a non-2000 Version throws once the connection test
            // passes.
            string version = "1.0";

            string err = string.Empty;
            if (this.TestingConnection(ref err))
            {
                // DataTable.Select filters the sysobjects rows in memory by their name column.
                DataRow[] drs = this.GetTables().Select("name = 'dbversion'");

                if (drs != null && drs.Length > 0)
                {
                    // Reads dbv through ExecuteScalarString; the result comes back as whatever
                    // string the base helper returns.
                    version = ExecuteScalarString("select dbv from dbversion");
                }
            }
            return version;
        }

        /// <summary>
        /// 重建表的索引
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public int ReIndex(string tablename)
        {
            // The table name goes into the SQL unchanged. SqlServer2000 uses DBCC DBREINDEX with
            // an empty index name, which rebuilds all indexes, and a fill factor of 90; the other
            // versions use ALTER INDEX ALL ... rebuild.
            string reindexsql = string.Empty;

            switch (this.Version)
            {
                //sqlserver2000
                case DBVersionType.SqlServer2000:
                    reindexsql = string.Format(@"dbcc dbreindex({0},'',90);", tablename);
                    break;
                //sqlserver2005
                case DBVersionType.SqlServer2005:
                    reindexsql = string.Format(@"ALTER INDEX ALL on {0} rebuild;", tablename);
                    break;
                //sqlserver2008
                case DBVersionType.SqlServer2008:
                    reindexsql = string.Format(@"ALTER INDEX ALL on {0} rebuild;", tablename);
                    break;
                default:
                    reindexsql = string.Format(@"ALTER INDEX ALL on {0} rebuild;", tablename);
                    break;
            }

            if (string.IsNullOrEmpty(reindexsql))
            {
                return -1;
            }

            return this.ExecuteNonQuery(reindexsql);
        }

        /// <summary>
        /// 清除表数据
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public int ClearTable(string tablename)
        {
            string sql = string.Empty;

            // TRUNCATE TABLE with the name inserted unchanged; it removes all rows without a where
            // clause.
            sql = string.Format(@"TRUNCATE TABLE {0};", tablename);

            return this.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Builds the same per-version SQL as ReIndex without running it, so callers can collect it
        /// into a larger batch.
        /// </summary>
        public string GetReIndexSQL(string tablename)
        {
            string reindexsql = string.Empty;

            switch (this.Version)
            {
                //sqlserver2000
                case DBVersionType.SqlServer2000:
                    reindexsql = string.Format(@"dbcc dbreindex({0},'',90);", tablename);
                    break;
                //sqlserver2005
                case DBVersionType.SqlServer2005:
                    reindexsql = string.Format(@"ALTER INDEX ALL on {0} rebuild;", tablename);
                    break;
                //sqlserver2008
                case DBVersionType.SqlServer2008:
                    reindexsql = string.Format(@"ALTER INDEX ALL on {0} rebuild;", tablename);
                    break;
                default:
                    reindexsql = string.Format(@"ALTER INDEX ALL on {0} rebuild;", tablename);
                    break;
            }
            return reindexsql;
        }

        public string GetClearTableSQL(string tablename)
        {
            string sql = string.Empty;

            // Same TRUNCATE text as ClearTable, returned instead of executed.
            sql = string.Format(@"TRUNCATE TABLE {0};", tablename);

            return sql;
        }

        #region diesabled
        /// <summary>
        /// Backup, attach and backup-helper members are not available for SQL Server and always
        /// throw NotSupportedException.
        /// </summary>
        public void BackupData(string filepath)
        {
            throw new NotSupportedException();
        }

        public string GetAttachDataBaseSQL(string filepath, string alias)
        {
            throw new NotSupportedException();
        }

        public bool AttachTableExists(string attachalias, string tableName)
        {
            throw new NotSupportedException();
        }

        public IDatabaseAccess GetBackHelper(string backfilepath)
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public int ExcuteNonQueryByTrans(string commandText, string beforetranscommand)
        {
            throw new NotSupportedException();
        }

        public string GetAttachDataBaseSQL(string filepath, string alias, string attachpwd)
        {
            throw new NotSupportedException();
        }

        public IDatabaseAccess GetBackHelper(string backfilepath, string backpwd)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sums sumCol over the result of sql in memory, treating nulls as 0. Example: values 1.5,
        /// null and 2 give "3.5"; an empty result gives "0.00".
        /// </summary>
        public string GetSumData(string sql, string sumCol)
        {
            DataTable dt = new DataTable();

            dt = ExecuteDatatable(sql);

            if (dt.Rows.Count == 0)
            {
                return "0.00";
            }
            // The added decimal column's expression ISNULL(col,0.00) turns null cells into zero so
            // Compute can sum every row.
            dt.Columns.Add(sumCol + "_new", typeof(decimal));
            dt.Columns[sumCol + "_new"].Expression = "ISNULL(" + sumCol + ",0.00)";
            return dt.Compute("sum(" + sumCol + "_new)", "").ToString();
        }
        #endregion

        #region ORM 对象关系映射
        /// <summary>
        /// Builds one parameterized INSERT or UPDATE for tableName from the given column names and
        /// a parameter array per object. Returns a Hashtable with that SQL as its single key and
        /// the List&lt;SqlParameter[]&gt; as its value, or null after HandleException if anything
        /// throws.
        /// </summary>
        private Hashtable GetObject2RelationSql(IList<object> objs, List<string> intersectedColumnNames, string tableName, DMLTYPE sqlDMLType, string primaryKey = null)
        {
            try
            {
                Hashtable rtnHashtable = new Hashtable();
                List<SqlParameter[]> paramSqlsList = new List<SqlParameter[]>();
                StringBuilder sqlSb = new StringBuilder();
                // Properties are read from the runtime type of the first object, and the SQL text
                // is built from them, so every object in the list is expected to share that shape.
                PropertyInfo[] piList = objs[0].GetType().GetProperties();

                // 项目中的属性列表
                Dictionary<string, object> tempNVDics = piList.AsEnumerable().
                    Select(x => new { Name = x.Name, Value = x.GetValue(objs[0], null) }).Distinct().
                    ToDictionary(k => k.Name, v => v.Value);

                // Declared property types by name; the update branch uses them to convert each
                // value before it becomes a parameter.
                Dictionary<string, Type> dicsProppertyInfo = piList.AsEnumerable().
                    Select(x => new { Name = x.Name, Value = x.PropertyType }).Distinct().
                    ToDictionary(k => k.Name, v => v.Value);




                List<string> forUsedColumnNames = new List<string>();
                StringBuilder insertFieldsSb = new StringBuilder();
                StringBuilder insertParamsSb = new StringBuilder();
                StringBuilder updateSqlSb = new StringBuilder();

                // Keeps only the given columns that also exist as properties, in the order of
                // intersectedColumnNames. The primary key is listed for insert but left out of the
                // update's set list.
                intersectedColumnNames.ForEach(x =>
                {
                    if (tempNVDics.ContainsKey(x))
                    {
                        forUsedColumnNames.Add(x);
                        insertFieldsSb.Append(x + ",");
                        insertParamsSb.Append("@" + x + ",");

                        if (!string.Equals(x, primaryKey))
                        {
                            updateSqlSb.Append(x + "=@" + x + ",");
                        }
                    }
                });

                // Each Remove drops the trailing comma; if no column matched, or for the update
                // list the only match is the primary key, the builder is empty, Remove throws, and
                // the catch returns null.
                insertFieldsSb.Remove(insertFieldsSb.Length - 1, 1);
                insertParamsSb.Remove(insertParamsSb.Length - 1, 1);
                updateSqlSb.Remove(updateSqlSb.Length - 1, 1);

                switch (sqlDMLType)
                {
                    case DMLTYPE.INSERT:
                        sqlSb.Append(string.Format("insert into {0} ", tableName));
                        sqlSb.Append("(");
                        sqlSb.Append(insertFieldsSb);
                        sqlSb.Append(")");
                        sqlSb.Append(" values ");
                        sqlSb.Append("(");
                        sqlSb.Append(insertParamsSb);
                        sqlSb.Append(")");
                        break;
                    case DMLTYPE.UPDATE:
                        // Example: columns id, name, age with key id give "update t set
                        // name=@name,age=@age where id=@id"; the insert form is "insert into t
                        // (id,name,age) values (@id,@name,@age)".
                        sqlSb.Append(string.Format("update {0} set {1} where {2}", tableName, updateSqlSb.ToString(), primaryKey + "=@" + primaryKey));
                        break;
                    default:
                        break;
                }


                //获取每个对象的参数值相关SqlParameter[]
                foreach (object obj in objs)
                {

                    // Each object is reflected again so its own values are used; null property
                    // values become DBNull.Value so they reach SQL as NULL.
                    Dictionary<string, object> paramNVDics = obj.GetType().GetProperties().AsEnumerable().
                        Select(x => new { Name = x.Name, Value = x.GetValue(obj, null) == null ? DBNull.Value : x.GetValue(obj, null) }).Distinct().
                        ToDictionary(k => k.Name, v => v.Value);

                    SqlParameter[] paramsArr = new SqlParameter[forUsedColumnNames.Count];


                    if (sqlDMLType == DMLTYPE.INSERT)
                    {
                        for (int i = 0; i < forUsedColumnNames.Count; i++)
                        {
                            // Insert parameters follow the same column order as the SQL text, one
                            // per used column.
                            paramsArr[i] = new SqlParameter("@" + forUsedColumnNames[i], paramNVDics[forUsedColumnNames[i]]);
                        }
                    }
                    else if (sqlDMLType == DMLTYPE.UPDATE)
                    {
                        // Non-key columns fill the array from index 0 upward, and the key's
                        // parameter is then placed in the last slot. Example: id, name, age with
                        // key id gives [@name, @age, @id].
                        int paramindex = 0;
                        for (int i = 0; i < forUsedColumnNames.Count; i++)
                        {

                            if (!string.Equals(primaryKey, forUsedColumnNames[i]))
                            {
                                //为了解决对空对象转换type的问题
                                Type type = dicsProppertyInfo[forUsedColumnNames[i]];
                                // Convert.ChangeType cannot target Nullable<T>, so nullable
                                // properties are converted to their underlying type, while DBNull
                                // values are passed through as they are.
                                if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                                {
                                    NullableConverter nullableConverter = new NullableConverter(type);
                                    type = nullableConverter.UnderlyingType;
                                    paramsArr[paramindex++] = new SqlParameter("@" + forUsedColumnNames[i], Convert.IsDBNull(paramNVDics[forUsedColumnNames[i]]) ? DBNull.Value : Convert.ChangeType(paramNVDics[forUsedColumnNames[i]], type));
                                }
                                else
                                {
                                    paramsArr[paramindex++] = new SqlParameter("@" + forUsedColumnNames[i], Convert.IsDBNull(paramNVDics[forUsedColumnNames[i]]) ? DBNull.Value : Convert.ChangeType(paramNVDics[forUsedColumnNames[i]], dicsProppertyInfo[forUsedColumnNames[i]]));
                                }
                            }
                        }
                        paramsArr[forUsedColumnNames.Count - 1] = new SqlParameter("@" + primaryKey, paramNVDics[primaryKey]);
                    }

                    paramSqlsList.Add(paramsArr);
                }

                // The single SQL string is the key and the list of parameter arrays, one per
                // object, is the value; the execute helpers receive this Hashtable.
                rtnHashtable.Add(sqlSb.ToString(), paramSqlsList);

                return rtnHashtable;
            }
            catch (Exception ex)
            {
                MyException.HandleException(ex, true);
                return null;
            }
        }


        /// <summary>
        /// 根据对象组获取更新hashtable 
        /// 此方法要求
        /// 表的主键必须存在
        /// 对象中的字段名一定要完全与表中的字段对应
        /// 
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public Hashtable GetORMUpdateSQLHashtable(IList<object> objs, Type type, string tableName, string primaryKey)
        {
            // Null or empty input returns null, and the Update wrappers turn that into -1.
            if (objs == null || objs.Count == 0)
            {
                return null;
            }
            Hashtable rtnHashtable = new Hashtable();
            string updateSql = string.Empty;
            try
            {
                //获取对象的属性名列表
                var objectPropertyNames = type.GetProperties().AsEnumerable().Select(x => x.Name).ToList<string>();

                //从数据表中获取字段名列表，要求数据表中没有多余的属性
                var tableColumnNames = this.GetTableColumns(tableName).AsEnumerable().Select(x => x.Field<string>("name")).ToList();

                // Property names from the given type are intersected with the table's column names
                // read from the syscolumns "name" field, so this needs Version SqlServer2000; a
                // lookup failure goes to HandleException and null is returned.
                var selectColumnNames = objectPropertyNames.Intersect(tableColumnNames).ToList();

                return GetObject2RelationSql(objs, selectColumnNames, tableName, DMLTYPE.UPDATE, primaryKey);



            }
            catch (Exception ex)
            {
                MyException.HandleException(ex, true);
                return null;
            }

        }
        /// <summary>
        /// 根据对象获取更新hashtable
        /// 此方法要求：
        /// 表的主键必须存在
        /// 对象中的字段名一定要完全与表中的字段对应
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public Hashtable GetORMUpdateSQLHashtable(object obj, Type type, string tableName, string primaryKey)
        {
            // Wraps the single object in a one-item list and follows the same path as the list
            // overload, producing one parameter array.
            if (obj == null)
            {
                return null;
            }

            IList<object> objs = new List<object>();
            objs.Add(obj);

            Hashtable rtnHashtable = new Hashtable();
            string updateSql = string.Empty;
            try
            {
                //获取对象的属性名列表
                var objectPropertyNames = type.GetProperties().AsEnumerable().Select(x => x.Name).ToList<string>();

                //从数据表中获取字段名列表，要求数据表中没有多余的属性
                var tableColumnNames = this.GetTableColumns(tableName).AsEnumerable().Select(x => x.Field<string>("name")).ToList();

                var selectColumnNames = objectPropertyNames.Intersect(tableColumnNames).ToList();

                return GetObject2RelationSql(objs, selectColumnNames, tableName, DMLTYPE.UPDATE, primaryKey);



            }
            catch (Exception ex)
            {
                MyException.HandleException(ex, true);
                return null;
            }

        }

        /// <summary>
        /// 根据对象组获取插入Hashtable
        /// 
        /// 此方法要求：
        /// 对象中的字段名一定要完全与表中的字段对应
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public Hashtable GetORMInsertSQLHashtable(IList<object> objs, Type type, string tableName)
        {
            // Same column matching as the update overloads but builds an INSERT, so no primary key
            // is needed; null or empty input returns null.
            if (objs == null || objs.Count == 0)
            {
                return null;
            }
            Hashtable rtnHashtable = new Hashtable();
            string updateSql = string.Empty;


            try
            {
                //获取对象的属性名列表
                var objectPropertyNames = type.GetProperties().AsEnumerable().Select(x => x.Name).ToList<string>();

                //从数据表中获取字段名列表，要求数据表中没有多余的属性
                var tableColumnNames = this.GetTableColumns(tableName).AsEnumerable().Select(x => x.Field<string>("name")).ToList();

                var selectColumnNames = objectPropertyNames.Intersect(tableColumnNames).ToList();

                return GetObject2RelationSql(objs, selectColumnNames, tableName, DMLTYPE.INSERT);


            }
            catch (Exception ex)
            {
                MyException.HandleException(ex, true);
                return null;
            }

        }

        /// <summary>
        /// 根据对象获取插入Hashtable
        /// 
        /// 此方法要求：
        /// 对象中的字段名一定要完全与表中的字段对应
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public Hashtable GetORMInsertSQLHashtable(object obj, Type type, string tableName)
        {
            // Single-object form of the insert builder, wrapped in a one-item list.
            if (obj == null)
            {
                return null;
            }

            IList<object> objs = new List<object>();
            objs.Add(obj);

            Hashtable rtnHashtable = new Hashtable();
            string updateSql = string.Empty;
            try
            {
                //获取对象的属性名列表
                var objectPropertyNames = type.GetProperties().AsEnumerable().Select(x => x.Name).ToList<string>();

                //从数据表中获取字段名列表，要求数据表中没有多余的属性
                var tableColumnNames = this.GetTableColumns(tableName).AsEnumerable().Select(x => x.Field<string>("name")).ToList();

                var selectColumnNames = objectPropertyNames.Intersect(tableColumnNames).ToList();

                return GetObject2RelationSql(objs, selectColumnNames, tableName, DMLTYPE.INSERT);



            }
            catch (Exception ex)
            {
                MyException.HandleException(ex, true);
                return null;
            }

        }
        /// <summary>
        /// 从数据表中获取对应的对象单个
        /// 跟下面的GetObjectsFromRelation<T>函数方法类似
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="whereSql"></param>
        /// <returns></returns>
        public T GetObjectFromRelation<T>(string tableName, string whereSql)
        {
            // A new T is created first, so T needs a public parameterless constructor. tableName
            // and whereSql go into the SQL unchanged.
            T obj = Activator.CreateInstance<T>();
            string sqlSelect = string.Empty;
            if (string.IsNullOrEmpty(whereSql))
            {
                sqlSelect = string.Format("select * from {0}", tableName);
            }
            else
            {
                sqlSelect = string.Format("select * from {0} where {1}", tableName, whereSql);
            }

            try
            {
                // The row comes from the base helper; if none is returned, reading row.Table
                // throws and the catch below returns default(T).
                DataRow row = MSSqlHelperBase.ExecuteDatarow(ConnectionString, sqlSelect, CommandTimeout);

                List<string> columnList = new List<string>();
                foreach (DataColumn col in row.Table.Columns)
                {
                    columnList.Add(col.ColumnName);
                }
                foreach (PropertyInfo pi in typeof(T).GetProperties())
                {
                    // Only properties whose names exactly match a result column are set; DBNull
                    // cells leave the property at its default.
                    if (columnList.Contains(pi.Name))
                    {
                        if (row[pi.Name] != DBNull.Value)
                        {
                            // Values are converted through their string form, so an empty string
                            // becomes null and a cell is parsed back into the property type, e.g.
                            // "12" into an int.
                            string val = string.IsNullOrEmpty(row[pi.Name].ToString()) ? null : row[pi.Name].ToString();
                            //为了解决对空对象转换type的问题
                            if (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                            {
                                NullableConverter nullableConverter = new NullableConverter(pi.PropertyType);
                                pi.SetValue(obj, val == null ? null : Convert.ChangeType(val, nullableConverter.UnderlyingType), null);
                            }
                            else
                            {
                                pi.SetValue(obj, val == null ? null : Convert.ChangeType(val, pi.PropertyType), null);
                            }
                        }
                    }
                }
                return obj;
            }
            catch (Exception ex)
            {
                // Any failure, conversion errors included, yields default(T) without calling
                // HandleException, unlike the list version.
                return default(T);
            }
        }

        /// <summary>
        /// 从数据表中获取对应的对象集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="whereSql"></param>
        /// <returns></returns>
        public List<T> GetObjectsFromRelation<T>(string tableName, string whereSql = null)
        {

            // Builds one T per result row using the same column matching and string-based
            // conversion as GetObjectFromRelation; an empty result gives an empty list.
            var listClass = new List<T>();
            T obj;
            obj = default(T);
            string sqlSelect = string.Empty;
            if (string.IsNullOrEmpty(whereSql))
            {
                sqlSelect = string.Format("select * from {0}", tableName);
            }
            else
            {
                sqlSelect = string.Format("select * from {0} where {1}", tableName, whereSql);
            }

            try
            {
                DataTable dt = MSSqlHelperBase.ExecuteDatatable(ConnectionString, sqlSelect, CommandTimeout);
                List<string> columnList = new List<string>();
                foreach (DataColumn col in dt.Columns)
                {
                    columnList.Add(col.ColumnName);
                }
                PropertyInfo[] pis;
                // Properties are read once and reused for every row.
                pis = typeof(T).GetProperties();
                foreach (DataRow row in dt.Rows)
                {
                    obj = Activator.CreateInstance<T>();
                    foreach (PropertyInfo pi in pis)
                    {
                        if (columnList.Contains(pi.Name))
                        {
                            if (row[pi.Name] != DBNull.Value)
                            {
                                string val = string.IsNullOrEmpty(row[pi.Name].ToString()) ? null : row[pi.Name].ToString();
                                //为了解决对空对象转换type的问题
                                if (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                                {
                                    NullableConverter nullableConverter = new NullableConverter(pi.PropertyType);
                                    pi.SetValue(obj, val == null ? null : Convert.ChangeType(val, nullableConverter.UnderlyingType), null);
                                }
                                else
                                {
                                    pi.SetValue(obj, val == null ? null : Convert.ChangeType(val, pi.PropertyType), null);
                                }
                            }
                        }
                    }
                    listClass.Add(obj);
                }
                return listClass;
            }
            catch (Exception ex)
            {
                // On any failure the exception goes to HandleException and null is returned
                // instead of a partly filled list.
                MyException.HandleException(ex, true);
                return null;
            }
        }

        /// <summary>
        /// 插入单个对象到数据库关系型表中
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public int InsertObject2Relation(object obj, Type type, string tableName)
        {
            // Builds the insert Hashtable and runs it through ExcuteSQLByTransAndParams; a null
            // Hashtable, from null input or a build failure, gives -1 without touching the
            // database.
            Hashtable rtnHT = GetORMInsertSQLHashtable(obj, type, tableName);
            int rtnFlag = -1;
            if (rtnHT != null)
            {
                rtnFlag = MSSqlHelperBase.ExcuteSQLByTransAndParams(ConnectionString, rtnHT);
            }
            else
            {
                return -1;
            }
            return rtnFlag;
        }

        public int BatchInsertObjects2Relation(IList<object> objs, Type type, string tableName)
        {
            // Same as InsertObject2Relation but with one parameter array per object under a single
            // shared INSERT text.
            Hashtable rtnHT = GetORMInsertSQLHashtable(objs, type, tableName);
            int rtnFlag = -1;
            if (rtnHT != null)
            {
                rtnFlag = MSSqlHelperBase.ExcuteSQLByTransAndParams(ConnectionString, rtnHT);
            }
            else
            {
                return -1;
            }

            return rtnFlag;

        }

        /// <summary>
        /// 修改单个对象到数据库关系型表中
        /// 数据表的主键名字一定要与对象的一致，否则无法对相关记录进行操作
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public int UpdateObject2Realtion(object obj, Type type, string tableName, string primaryKey)
        {
            // The primaryKey name must be both a property and a table column, since the update's
            // where clause and last parameter are built from it; a null Hashtable gives -1.
            Hashtable rtnHT = GetORMUpdateSQLHashtable(obj, type, tableName, primaryKey);
            int rtnFlag = -1;
            if (rtnHT != null)
            {
                rtnFlag = MSSqlHelperBase.ExcuteSQLByTransAndParams(ConnectionString, rtnHT);
            }
            else
            {
                return -1;
            }
            return rtnFlag;
        }

        /// <summary>
        /// 编辑批量对象到数据库关系型表中
        /// 数据表的主键名字一定要与对象的一致，否则无法对相关记录进行操作
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public int BatchUpdateObjects2Realtion(IList<object> objs, Type type, string tableName, string primaryKey)
        {
            // Batch form of the update: one UPDATE text with one parameter array per object, or -1
            // when the Hashtable could not be built.
            Hashtable rtnHT = GetORMUpdateSQLHashtable(objs, type, tableName, primaryKey);

            int rtnFlag = -1;
            if (rtnHT != null)
            {
                rtnFlag = MSSqlHelperBase.ExcuteSQLByTransAndParams(ConnectionString, rtnHT);
            }
            else
            {
                return -1;
            }
            return rtnFlag;
        }
        #endregion

    }
}
