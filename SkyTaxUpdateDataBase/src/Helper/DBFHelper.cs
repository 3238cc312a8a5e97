/*
 * Gives the updater read, write and schema access to Visual FoxPro DBF tables through either the
 * OLE DB driver or the ODBC driver, picked by ProviderType. Each provider-specific factory
 * switches on ProviderType to build a matching OleDb or Odbc command, connection, adapter or
 * parameter, and the query methods sit on top of those factories. Most query methods open a fresh
 * connection per call and close and dispose it before returning, so the only state shared between
 * calls is the connection string, the provider type and the command timeout. The batch methods run
 * every statement on one open connection, collect the error text of each failing statement and
 * throw it as one MyException once the connection is closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Data;
using System.Data.CustomDataType;
using System.Data.OleDb;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Data.Odbc;

namespace Sky.Tax.UpdateDataBase.Helper
{
    /// <summary>
    /// Implements IDatabaseAccess for FoxPro data; a ProviderType value outside the two enum
    /// members makes the factories throw or return null, so both members must stay handled in every
    /// switch.
    /// </summary>
    public class DBFHelper : IDatabaseAccess, IDisposable
    {
        /// <summary>
        /// CreateParameter casts these numeric values straight to OleDbType for OLE DB and parses
        /// these names into OdbcType for ODBC, so renaming a member or changing a value changes the
        /// parameter type sent to the driver.
        /// </summary>
        public enum DfbDbType { Char = 129, Date = 133, Int = 3, Double = 5, Numeric = 131, Logical = 11 };
        /// <summary>
        /// Foxpro数据库驱动类型
        /// VFPOLEDB.1= 1;
        /// VFPODBC = 2;
        /// </summary>
        public enum DBFProviderType
        {
            /// <summary>
            /// VFPOLEDB_1 is set to 1, so VFPODBC takes the next value, 2.
            /// </summary>
            VFPOLEDB_1 = 1,
            VFPODBC
        };
        /// <summary>
        /// The doubled braces are string.Format escapes that leave one literal pair around the
        /// driver name; {0} receives the path given to the path constructor and becomes SourceDB.
        /// </summary>
        private string FORMAT_STRING_ODBC = "Driver={{Microsoft Visual FoxPro Driver}};SourceType=DBF;Exclusive=No;NULL=NO;Collate=Machine;BACKGROUNDFETCH=NO;DELETED=NO;SourceDB={0}";
        /// <summary>
        /// {0} receives the path given to the path constructor and becomes the OLE DB Data Source.
        /// </summary>
        private string FORMAT_STRING_OLE = "Provider=VFPOLEDB.1;Data Source={0};Extended Properties=dBASE IV;TABLEVALIDATE=2";
        /// <summary>
        /// 执行Sql判定为超时之前的秒数
        /// 为了支持VB, 使用一个在 .NET Framework 中不存在的属性参数名称.
        /// 此处使用私有变量接收
        /// </summary>
        private int commandTimeout = 60;
        /// <summary>
        /// Stays empty until a constructor or the ConnectionString setter assigns it; connections
        /// built from an empty string fail when they are opened.
        /// </summary>
        private string _connectionString = String.Empty;
        /// <summary>
        /// The constructor that takes only a connection string leaves this at VFPODBC, so such a
        /// string must be written for the ODBC driver.
        /// </summary>
        private DBFProviderType _providerType = DBFProviderType.VFPODBC;

        #region 属性和连接
        /// <summary>
        /// These operator properties return SQL fragments that callers splice into SQL they build
        /// themselves; they are constants and do not depend on ProviderType.
        /// </summary>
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
        /// <summary>
        /// 获取或者设置执行Sql判定为超时之前的秒数．
        /// 说明：为了支持VB, 使用一个在.NET Framework中不存在的属性参数名称.
        /// </summary>
        public int CommandTimeout
        {
            get { return this.commandTimeout; }
            set { this.commandTimeout = value; }
        }
        /// <summary>
        ///数据库连接字符串
        /// </summary>
        public string ConnectionString
        {
            get { return this._connectionString; }
            set { this._connectionString = value; }

        }
        /// <summary>
        /// 创建新的Connection
        /// </summary>
        /// <returns>新创建的Connection</returns>
        public DbConnection CreateConnection()
        {
            // Returns an unopened connection that the caller owns and must dispose; a ProviderType
            // outside the two enum members throws MyException.
            DbConnection conn = null;
            switch (this.ProviderType)
            {
                case DBFProviderType.VFPOLEDB_1:
                    conn = new OleDbConnection(this.ConnectionString);
                    break;
                case DBFProviderType.VFPODBC:
                    conn = new OdbcConnection(this.ConnectionString);
                    break;
                default:
                    throw new MyException("未实现。");
            }
            return conn;
        }
        /// <summary>
        /// 创建新的CommandBuilder
        /// </summary>
        /// <param name="adapter">DataAdapter</param>
        public void CreateDbCommandBuilder(DbDataAdapter adapter)
        {
            switch (this.ProviderType)
            {
                case DBFProviderType.VFPOLEDB_1:
                    break;
                case DBFProviderType.VFPODBC:
                    break;
            }
        }
        /// <summary>
        /// 创建新的DataAdapter
        /// </summary>
        /// <returns>新创建的DataAdapter</returns>
        public DbDataAdapter CreateDataAdapter()
        {
            // The SelectCommand gets empty text and an unopened connection; ExecuteDatatable fills
            // in the text later, and the adapter's Fill opens and closes the connection itself.
            // The timeout is copied once here, so changing CommandTimeout afterwards does not
            // affect an adapter that already exists. A ProviderType outside the two enum members
            // returns null.
            DbDataAdapter adapter= null;
            DbConnection conn = null;
            switch (this.ProviderType)
            {
                case DBFProviderType.VFPOLEDB_1:
                adapter = new OleDbDataAdapter();
                    conn = new OleDbConnection(this.ConnectionString);
                    // The empty command text is a placeholder that callers overwrite before Fill.
                    adapter.SelectCommand = new OleDbCommand("", conn as OleDbConnection);
                    adapter.SelectCommand.CommandTimeout = this.CommandTimeout;
                    break;
                case DBFProviderType.VFPODBC:
                    adapter = new OdbcDataAdapter();
                    conn = new OdbcConnection(this.ConnectionString);
                    adapter.SelectCommand = new OdbcCommand("", conn as OdbcConnection);
                    adapter.SelectCommand.CommandTimeout = this.CommandTimeout;
                    break;
            }
            return  adapter;
        }
        #endregion

        public DBFProviderType ProviderType
        {
            get { return this._providerType; }
            protected set { this._providerType = value; }
        }

        /// <summary>
        /// Sets only the provider; the connection string stays empty until a caller or the path
        /// constructor assigns it.
        /// </summary>
        protected DBFHelper(DBFProviderType type)
        {
            _providerType = type;

        }

        /// <summary>
        /// 构造函数,如果已经生成了连接字符
        /// </summary>
        /// <param name="str">连接字符串</param>
        public DBFHelper(string str )
        {
            // Stores the string as given; the provider stays at its VFPODBC default.
            this.ConnectionString = str;
        }

        /// <summary>
        /// 构造函数,根据路径和驱动类型生成连接字符
        /// </summary>
        /// <param name="path">DBF路径</param>
        /// <param name="type">驱动类型</param>
        public DBFHelper(string path,DBFProviderType type):this(type)
        {
            // The chained this(type) call runs first, so ProviderType is already set when this
            // switch picks a format. For example, with a path p and VFPOLEDB_1 the string becomes
            // "Provider=VFPOLEDB.1;Data Source=p;…".
            switch (this.ProviderType)
            {
                case DBFProviderType.VFPOLEDB_1:
                    this.ConnectionString = string.Format(FORMAT_STRING_OLE,path);
                    break;
                case DBFProviderType.VFPODBC:
                    this.ConnectionString = string.Format(FORMAT_STRING_ODBC, path);
                    break;
            }
        }

        #region IDatabaseAccess 成员

        /// <summary>
        /// No field holds a connection or other resource between calls, so nothing needs releasing.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Reports VFP whichever driver ProviderType selects.
        /// </summary>
        public DatabaseType DBType
        {
            get { return DatabaseType.VFP; }
        }

        /// <summary>
        /// 创建参数
        /// </summary>
        /// <param name="name">参数名称</param>
        /// <param name="typeName">类型名称</param>
        /// <param name="size">长度</param>
        /// <param name="sourceColumn">列名</param>
        /// <returns></returns>
        public IDbDataParameter CreateParameter(string name, string typeName, int size, string sourceColumn)
        {
            // Enum.Parse ignores case here, so "char" and "CHAR" both give DfbDbType.Char; a name
            // that is not a member throws ArgumentException before any provider is chosen.
            IDbDataParameter param = null;
            DfbDbType dbtype = (DfbDbType)Enum.Parse(typeof(DfbDbType), typeName, true);
            switch (this.ProviderType)
            {
                case DBFProviderType.VFPOLEDB_1:
                    // The DfbDbType number is reused as the OleDbType value.
                    param = new OleDbParameter(name, (OleDbType)dbtype, size, sourceColumn);
                    break;
                case DBFProviderType.VFPODBC:
                    // OdbcType has no Logical member, so Logical is renamed to "Bit"; other
                    // members go by name. Example: "logical" becomes DfbDbType.Logical, then
                    // "Bit", then OdbcType.Bit. This second parse is case-sensitive, but ToString
                    // yields the member's own spelling, so it matches.
                    param = new OdbcParameter(name, (OdbcType)Enum.Parse(typeof(OdbcType), dbtype == DfbDbType.Logical ? "Bit" : dbtype.ToString()), size, sourceColumn);
                    break;
                default:
                    throw new MyException("未实现驱动类型。");
            }
            return param;
        }

        /// <summary>
        /// 执行查询，并返回查询结果的数据读取器
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>数据读取器</returns>
        public SafeDataReader CreateDataReader(string commandText)
        {
            // The reader keeps its connection open after this method returns.
            // CommandBehavior.CloseConnection ties the connection's life to the reader, so the
            // caller must close or dispose the returned SafeDataReader to release it.
            IDataReader reader = null;
            IDbCommand cmd = this.GetDbCommand();

            try
            {
                cmd.Connection = this.CreateConnection();

                cmd.CommandType = CommandType.Text;
                cmd.CommandText = commandText;
                cmd.CommandTimeout = this.CommandTimeout;
                cmd.Connection.Open();
                // CloseConnection makes closing the reader close the connection as well; without
                // it the connection would stay open once the reader is done.
                reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (DbException)
            {
                // A driver error disposes the connection here, because no reader exists yet to own
                // it, and then rethrows the original exception.
                cmd.Connection.Dispose();
                throw;
            }
            catch (MyException ex)
            {
                // A MyException is handled with ExceptionManageType.Hiden instead of being
                // rethrown. The cleanup that follows swallows its own errors, and the caller
                // receives null.
                ex.Handle("数据库操作！", ExceptionManageType.Hiden);
                reader = null;
                try
                {
                    if (cmd.Connection.State != ConnectionState.Closed)
                    {
                        cmd.Connection.Close();
                    }
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }
                catch
                {
                }
            }

            // Callers must check for null, which means the MyException path was taken.
            return (reader != null) ? new SafeDataReader(reader) : null;
        }

        /// <summary>
        /// 执行查询，并返回查询所返回的结果集,DataTable行首列(0:0)索引为0
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>结果集DataTable</returns>
        public DataTable ExecuteDatatable(string sql, bool islower = false)
        {
            // Passing null binds to the params overload with a null array, so no parameters are
            // added to the command.
            DataTable table = this.ExecuteDatatable(sql, null);

            return table;
        }

        /// <summary>
        /// 执行查询，并返回查询所返回的结果集,DataTable行首列(0:0)索引为0;带参数的查询
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>结果集DataTable</returns>
        public DataTable ExecuteDatatable(string sql, params DbParameter[] paras)
        {
            // The adapter's Fill opens and closes the connection itself, so this method never
            // opens it explicitly. The adapter's connection is not disposed here.
            DataSet ds = new DataSet();
            IDataAdapter adapter = null;
            try
            {
                adapter = this.CreateDataAdapter();
                // Only the adapter's concrete type exposes a typed SelectCommand, so the text is
                // set per provider.
                switch (this.ProviderType)
                {
                    case DBFProviderType.VFPOLEDB_1:
                        (adapter as OleDbDataAdapter).SelectCommand.CommandText = sql;
                        break;
                    case DBFProviderType.VFPODBC:
                        (adapter as OdbcDataAdapter).SelectCommand.CommandText = sql;
                        break;
                    default:
                        throw new MyException("尚未配置该类型的驱动!");
                }
                // The OLE DB and ODBC providers bind parameters by position, so paras must be in
                // the same order as the placeholders in sql.
                if (paras != null)
                {
                    (adapter as DbDataAdapter).SelectCommand.Parameters.AddRange(paras);
                }
                adapter.Fill(ds);
            }
            catch (DbException dex)
            {
                // Only the message of the driver error is carried into the MyException that is
                // thrown.
                throw new MyException(dex.Message);
            }
            // Only the first result table is returned; any later result sets filled into ds are
            // dropped.
            return ds.Tables[0];
        }

        /// <summary>
        /// 按条件查找符合条件的记录数
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="m_where">查询条件</param>
        /// <returns>符合条件的记录数</returns>
        public int DataRowCount(string tableName, string m_where)
        {
            // Counts by fetching every matching row and counting them in memory. Example:
            // tableName "t" with m_where "a=1" runs "select * from t where a=1". A null or empty
            // m_where leaves out the where clause. Both arguments are concatenated into the SQL as
            // given.
            string sql = string.Empty;
            if (string.IsNullOrEmpty(m_where))
            {
                sql = "select * from " + tableName;
            }
            else
            {
                sql = "select * from " + tableName + " where " + m_where;
            }
            DataTable dt = this.ExecuteDatatable(sql);
            return dt.Rows.Count;
        }
        /// <summary>
        /// 判断记录是否存在
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="m_where">查询条件</param>
        /// <returns>True存在 False不存在</returns>
        public bool DataRowExists(string tableName, string m_where)
        {
            // Runs the same full select as DataRowCount; flag turns false when the table is null
            // or has no rows.
            bool flag = true;
            string sql = string.Empty;
            if (String.IsNullOrEmpty(m_where))
            {
                sql = "select * from " + tableName;
            }
            else
            {
                sql = "select * from " + tableName + " where " + m_where;
            }
            DataTable dt = this.ExecuteDatatable(sql);
            if (dt == null || dt.Rows.Count < 1)
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// 执行Sql语句，返回收影响的记录条数,以事务方式提交
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>影响的记录条数</returns>
        public int ExcuteNonQueryByTrans(string commandText)
        {
            // Runs one statement in its own transaction: open, begin, execute, commit. A driver
            // error rolls back and rethrows, and the finally block always closes and disposes the
            // connection and command.
            IDbCommand cmd = this.GetDbCommand();
            int value = 0;
            try
            {
                cmd.Connection = this.CreateConnection();
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = this.CommandTimeout;
                cmd.CommandText = commandText;
                cmd.Connection.Open();
                // BeginTransaction needs an open connection, so it must come after Open.
                IDbTransaction tran = cmd.Connection.BeginTransaction();
                cmd.Transaction = tran;
                value = cmd.ExecuteNonQuery();
                cmd.Transaction.Commit();
                cmd.Parameters.Clear();
            }
            catch (DbException ex)
            {
                // Undoes the statement's changes before the exception leaves the method.
                cmd.Transaction.Rollback();
                throw ex;
            }
            finally
            {
                cmd.Connection.Close();
                cmd.Connection.Dispose();
                cmd.Dispose();
            }
            return value;
        }
        /// <summary>
        /// 批量执行查询，返回受影响行数
        /// </summary>
        /// <param name="commandTextList">SQL语句队列</param>
        /// <returns>受影响行数</returns>
        public int ExcuteNonQueryByTrans(List<string> commandTextList)
        {
            // A null list returns 0 without opening a connection. Otherwise every non-empty
            // statement runs in its own transaction on one shared connection. A failure rolls back
            // only that statement, and its error text is recorded while the loop goes on. Example:
            // statements that affect 2 rows, fail, then affect 3 rows commit the first and third
            // (value 5), and the method then throws, so committed work stays committed even though
            // the caller sees an exception.
            int value = 0;
            int intOld = 0;
            if (commandTextList != null && commandTextList.Count > -1)
            {
                IDbCommand cmd = this.GetDbCommand();
                StringBuilder sberr = new StringBuilder();
                try
                {
                    cmd.Connection = this.CreateConnection();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = this.CommandTimeout;
                    cmd.Connection.Open();
                    foreach (string commandText in commandTextList)
                    {
                        // Null or empty entries are skipped and add nothing to the count.
                        if (!string.IsNullOrEmpty(commandText))
                        {
                            // Saves the running total so that a failed statement adds nothing to
                            // it.
                            intOld = value;
                            try
                            {
                                cmd.CommandText = commandText;
                                IDbTransaction tran = cmd.Connection.BeginTransaction();
                                cmd.Transaction = tran;
                                value += cmd.ExecuteNonQuery();
                                cmd.Transaction.Commit();
                            }
                            catch (DbException ex)
                            {
                                // Restores the total saved before this statement.
                                value = intOld;
                                cmd.Transaction.Rollback();
                                sberr.AppendFormat("执行语句:{0}出现错误:{1};", commandText, ex.Message);
                            }
                            finally
                            {
                                // Clears parameters so none carry over to the next statement on
                                // the reused command.
                                cmd.Parameters.Clear();
                            }
                        }
                    }
                }
                finally
                {
                    // Close is skipped if the connection never opened or is already closed;
                    // Dispose runs in both cases.
                    if (cmd.Connection.State != ConnectionState.Closed)
                    {
                        cmd.Connection.Close();
                    }
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }
                // Throws only after the connection is released, with the messages of every failed
                // statement joined into one string.
                if (sberr.Length > 0)
                {
                    throw new MyException(sberr.ToString());
                }
            }
            return value;
        }

        public int ExecuteNonQueryProcedureByParamters(string procedure, Hashtable cmdParams, bool IsAsynchronous = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 执行查询，并返回查询所返回的首行
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>1行</returns>
        public DataRow ExecuteDatarow(string commandText)
        {
            // Returns the first row, still attached to its DataTable, or null when the query
            // returns no rows.
            DataTable dt = this.ExecuteDatatable(commandText);

            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// 执行查询，并返回查询所返回的结果集
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>结果集DataSet</returns>
        public DataSet ExecuteDataset(string commandText)
        {
            // Unlike ExecuteDatatable, this opens the connection explicitly before Fill, so Fill
            // leaves it open and the finally block closes it. All result tables are returned, and
            // driver errors propagate unwrapped.
            IDbCommand cmd = this.GetDbCommand();
            DataSet ds = new DataSet();
            try
            {
                cmd.Connection = this.CreateConnection();
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = this.CommandTimeout;
                cmd.CommandText = commandText;
                // GetDataAdapter makes cmd the adapter's SelectCommand, so the connection, text
                // and timeout set above apply to the fill.
                IDataAdapter adapter = this.GetDataAdapter(cmd);
                cmd.Connection.Open();
                adapter.Fill(ds);
                cmd.Parameters.Clear();
            }
            finally
            {
                cmd.Connection.Close();
                cmd.Connection.Dispose();
                cmd.Dispose();
            }
            return ds;
        }
        #region ExecuteNonQuery

        /// <summary>
        /// 执行Sql语句，返回收影响的记录条数
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>影响的记录条数</returns>
        public int ExecuteNonQuery(string commandText)
        {
            // Runs one statement with no transaction. Driver errors propagate unchanged after the
            // finally block has closed and disposed the connection and command.
            IDbCommand cmd = this.GetDbCommand();
            int value = 0;
            try
            {
                cmd.Connection = this.CreateConnection();
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = this.CommandTimeout;
                cmd.CommandText = commandText;
                cmd.Connection.Open();
                value = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
            }
            finally
            {
                cmd.Connection.Close();
                cmd.Connection.Dispose();
                cmd.Dispose();
            }
            return value;
        }

        /// <summary>
        /// 批量执行查询，返回受影响行数
        /// </summary>
        /// <param name="commandTextList">SQL语句队列</param>
        /// <returns>受影响行数</returns>
        public int ExecuteNonQuery(List<string> commandTextList)
        {
            // Same batching as the ExcuteNonQueryByTrans list overload, but without transactions,
            // so each statement takes effect on its own. Example: 2 rows, a failure, then 3 rows
            // gives 5 applied rows, followed by a MyException that lists the failed statement.
            int value = 0;
            int intOld = 0;
            if (commandTextList != null && commandTextList.Count > -1)
            {
                StringBuilder sberr = new StringBuilder();
                IDbCommand cmd = this.GetDbCommand();
                try
                {
                    cmd.Connection = this.CreateConnection();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = this.CommandTimeout;
                    cmd.Connection.Open();
                    foreach (string commandText in commandTextList)
                    {
                        if (!string.IsNullOrEmpty(commandText))
                        {
                            // Saves the running total so that a failed statement adds nothing to
                            // it.
                            intOld = value;
                            try
                            {
                                cmd.CommandText = commandText;
                                value += cmd.ExecuteNonQuery();
                            }
                            catch (DbException ex)
                            {
                                value = intOld;
                                sberr.AppendFormat("执行语句:{0}出现错误:{1};", commandText, ex.Message);
                            }
                            finally
                            {
                                cmd.Parameters.Clear();
                            }
                        }
                    }
                }
                finally
                {
                    // Close is skipped if the connection never opened or is already closed;
                    // Dispose runs in both cases.
                    if (cmd.Connection.State != ConnectionState.Closed)
                    {
                        cmd.Connection.Close();
                    }
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }
                // Thrown after cleanup, so the total of the successful statements is not returned
                // to the caller.
                if (sberr.Length > 0)
                {
                    throw new MyException(sberr.ToString());
                }
            }
            return value;
        }
        #endregion

        #region 读取
        /// <summary>
        /// 执行查询,查询的第一行,第一列的数据
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>Object</returns>
        public object ExecuteScalar(string commandText)
        {
            // ADO.NET's ExecuteScalar returns null when the query yields no rows and DBNull.Value
            // when the first column is null; both cases pass through unchanged.
            IDbCommand cmd = this.GetDbCommand();
            object value = null;
            try
            {
                cmd.Connection = this.CreateConnection();
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = this.CommandTimeout;
                cmd.CommandText = commandText;
                cmd.Connection.Open();
                value = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
            }
            finally
            {
                cmd.Connection.Close();
                cmd.Connection.Dispose();
                cmd.Dispose();
            }
            return value;
        }

        /// <summary>
        /// 执行查询,查询的第一行,第一列的数据,转换为字符串
        /// </summary>
        public string ExecuteScalarString(string commandText)
        {
            // Both no rows (null) and DBNull give an empty string, because DBNull.ToString()
            // returns "".
            object value = this.ExecuteScalar(commandText);
            if (value != null)
            {
                return value.ToString();
            }
            return "";
        }

        /// <summary>
        /// 按表名，列名，查询条件取库中最大数值加上增幅，如果该语句为空行则以０计
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="columnName">列名</param>
        /// <param name="m_where">查找条件</param>
        /// <param name="amplitude">增幅</param>
        /// <returns>库中最大数值加上增幅</returns>
        public string GetIndexId(string tableName, string columnName, string m_where, int amplitude)
        {
            // Builds "select isnull(max(cast(col as bigint)),0)+amplitude as col from table [where
            // …]". Example: a maximum of 250 with amplitude 100 gives "350"; no matching rows
            // gives "100". The result is returned as text, not parsed.
            string sql = "select isnull(max(cast(" + columnName + " as bigint)),0)+" + amplitude.ToString() + " as col"
               + " from " + tableName + (string.IsNullOrEmpty(m_where) ? "" : " where " + m_where);

            String s = this.ExecuteScalarString(sql);
            return s;

        }
        public string GetIndexId(string tableName, string columnName, string m_where)
        {
            // Uses a step of 100 when no amplitude is given.
            return GetIndexId(tableName, columnName, m_where, 100);
        }

        /// <summary>
        /// 获取一个表的最后插入的IDENT类型列的值
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>最后插入的IDENT类型列的值</returns>
        public int GetInsertedPK(string tableName)
        {
            // Returns int.MinValue when the scalar is null; any other value is parsed from its
            // text, so a value that is not an integer throws FormatException.
            object obj = this.ExecuteScalar("SELECT IDENT_CURRENT('" + tableName + "')");
            return obj == null ? int.MinValue : int.Parse(obj.ToString());
        }

        /// <summary>
        /// 按表名,列名取范围内最大数值加1,如果该范围为空则返回最小值,提供最小值，最大值
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="columnName">列名</param>
        /// <param name="minValue">最小值</param>
        /// <param name="maxValue">最大值</param>
        /// <returns>范围内最大数值加1</returns>
        public int GetPK(string tableName, string columnName, int minValue, int maxValue)
        {
            // The range is minValue inclusive and maxValue exclusive. Example: min 1000, max 2000,
            // with a largest value of 1500 in range, gives 1501; with no rows in range isnull
            // gives 999, and 999+1 gives 1000. int.Parse throws if the scalar is null or its text
            // is not an integer.
            string commandText = "select isnull(max(" + columnName + ")," + (minValue - 1) + ")+1 " +
               "as col from " + tableName +
               " where " + columnName + ">=" + minValue +
               " and " + columnName + "<" + maxValue;
            return int.Parse(this.ExecuteScalar(commandText).ToString());

        }
        public int GetPK(string tableName, string columnName)
        {
            // Returns the column maximum plus 1, or 1 for an empty table, because isnull turns the
            // null max into 0.
            string sql = "select isnull(max(" + columnName + "),0)+1 as col"
                + " from " + tableName;
            int value = int.Parse(this.ExecuteScalar(sql).ToString());
            return value;
        }
        #endregion
        #region 函数及通用方法
        public string GetSubSqlDate(string colname, DateFormatType type)
        {
            // Example: colname "d" gives "CONVERT(varchar,d ,112)".
            string value = string.Format("CONVERT(varchar,{0} ,112)", colname);
            return value;
        }

        /// <summary>
        /// 返回唯一ID
        /// </summary>
        /// <returns></returns>
        public string NewGUID()
        {
            // Guid.ToString() uses the format without braces, so the check always adds them,
            // giving an upper-case string of 38 characters in braces.
            string tval = System.Guid.NewGuid().ToString().ToUpper();
            if (tval.IndexOf("{") != 0)
            {
                tval = "{" + tval + "}";
            }
            return tval;
        }

        /// <summary>
        /// 测试连接
        /// </summary>
        public bool TestingConnection(ref string errorInfo)
        {
            // Reports success only when the connection reaches the Open state. Any exception is
            // logged through MyException.HandleException and its message is copied into errorInfo.
            // The finally block closes and disposes the connection in every case.
            DbConnection conn = null;
            try
            {
                conn = this.CreateConnection();
                conn.Open();
                return (conn.State == ConnectionState.Open) ? true : false;
            }
            catch (MyException ex)
            {
                MyException.HandleException("UsrID", "", ex, true);	//记录本地日志和操作记录 
                errorInfo = ex.Message;
                return false;
            }
            catch (Exception ex)
            {
                MyException.HandleException("UsrID", "", ex, true); //记录本地日志和操作记录 
                errorInfo = ex.Message;
                return false;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// 注册dll文件
        /// </summary>
        /// <param name="dllFile">注册的文件</param>
        public static void RegisterDll(string dllFile)
        {
            // Appends a time-stamped line to Log.txt in the entry assembly's folder, then runs
            // regsvr32 with /s, which suppresses its message boxes, and blocks until the process
            // exits.
            File.AppendAllText(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "/Log.txt", DateTime.Now.ToString() + ": regsvr32 /s " + dllFile + Environment.NewLine);

            Process process = Process.Start("regsvr32", "/s " + dllFile);

            process.WaitForExit();
        }

        public void SetupOle(string file)
        {
            // Logs the file to Log.txt next to the entry assembly, starts it through
            // Process.Start, and waits for the started process to exit.
            File.AppendAllText(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "/Log.txt", DateTime.Now.ToString() + ": 执行文件[ " + file + "]" + Environment.NewLine);

            Process process = Process.Start(file);

            process.WaitForExit();
        }
        #endregion
        #region private help methods

        /// <summary>
        /// 获取DataAdapter
        /// </summary>
        /// <param name="cmd">Command对象</param>
        /// <returns>cmd为驱动类型返回相应驱动，OleDbDataAdapter或者OdbcDataAdapter，其他类型返回null</returns>
        protected IDataAdapter GetDataAdapter(IDbCommand cmd)
        {
            // Wraps cmd as the adapter's SelectCommand; cmd must match the provider, because the
            // as-cast turns a mismatched command into null. Unknown providers give null.
            switch (this.ProviderType)
            {
                case DBFProviderType.VFPOLEDB_1:
                    return new OleDbDataAdapter(cmd as OleDbCommand);
                case DBFProviderType.VFPODBC:
                    return new OdbcDataAdapter(cmd as OdbcCommand);
                default:
                    return null;
            }
        }
        /// <summary>
        /// 获取一个新的IDbCommand对象
        /// </summary>
        /// <returns> 
        /// <para> 如果ProviderType为DBFProviderType枚举，则返回相应类型的Command</para>
        /// <para> ProviderType.VFPOLEDB_1返回一个未设置的OleDbCommand对象</para>
        /// </returns>
        protected IDbCommand GetDbCommand()
        {
            // Returns a command with no connection or text; callers assign both. A ProviderType
            // outside the two enum members returns null.
            switch (this.ProviderType)
            {
                case DBFProviderType.VFPOLEDB_1:
                    return new OleDbCommand();
                case DBFProviderType.VFPODBC:
                    return new OdbcCommand();
                default:
                    return null;
            }
        }
        /// <summary>
        /// 建立新的IDbConnection对象
        /// </summary>
        /// <returns>
        /// <para> 如果ProviderType为DBFProviderType枚举,则返回以ConnectionString建立的相应类型的Connection</para>
        /// </returns>
        private IDbConnection GetConnection()
        {
            // Like CreateConnection, but typed as IDbConnection, and its exception message names
            // the unmatched provider.
            IDbConnection conn = null;
            switch (this.ProviderType)
            {
                case DBFProviderType.VFPOLEDB_1:
                    conn = new OleDbConnection(this.ConnectionString);
                    break;
                case DBFProviderType.VFPODBC:
                    conn = new OdbcConnection(this.ConnectionString);
                    break;
                default:
                    throw new MyException("该驱动类型[" + this.ProviderType.ToString() + "]未实现数据库连接。");
            }
            return conn;
        }
        #endregion

        #region 数据库结构操作
        /// <summary>
        /// 获取所有数据库表结构
        /// </summary>
        /// <returns></returns>
        public DataTable GetTables()
        {
            // Reads table metadata through OLE DB schema restrictions ordered catalog, schema,
            // table name, table type, here limited to type "TABLE". The ODBC provider throws
            // MyException after the connection has opened, and the finally block still closes it.
            DataTable schemaTable = null;
            DbConnection conn = null;
            try
            {
                conn = this.CreateConnection();
                conn.Open();
                switch (this.ProviderType)
                {
                    case DBFProviderType.VFPOLEDB_1:
                        schemaTable = (conn as OleDbConnection).GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new Object[] { null, null, null, "TABLE" });
                        break;
                    default:
                        throw new MyException("除DBFProviderType.VFPOLEDB_1以外其他驱动类型，未实现该功能。");
                }
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
            return schemaTable;
        }

        /// <summary>
        /// For OLE DB column schemas the third restriction is the table name, so only columns of
        /// tableName are returned; a null tableName returns the columns of all tables.
        /// </summary>
        public DataTable GetTableColumns(string tableName)
        {
            DataTable schemaTable = null;
            DbConnection conn = null;
            try
            {
                conn = this.CreateConnection();
                conn.Open();
                switch (this.ProviderType)
                {
                    case DBFProviderType.VFPOLEDB_1:
                        schemaTable = (conn as OleDbConnection).GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, tableName, null });
                        break;
                    default:
                        throw new MyException("除DBFProviderType.VFPOLEDB_1以外其他驱动类型，未实现该功能。");
                }
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
            return schemaTable;
        }

        public TableSchema GetDbSchemaTable(string tableName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public DataTable GetDbSchemaTable_Old(string tableName)
        {
            throw new Exception("该功能GetTable未实现。");
        }

        public bool TableExists(string tableName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int CreateTable(TableSchema tableSchema)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int CreateTable(IDataTable<IDataColumn> tableSchema)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int AlterTable(TableSchema tableSchema)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int AlterTable(IDataTable<IDataColumn> tableSchema)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int ExcuteNonQueryByTrans(List<string> commandTextList, int frequence, Delegate callback, params object[] args)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        public int ReIndex(string tablename)
        {
            throw new NotImplementedException();
        }

        public int ClearTable(string tablename)
        {
            throw new NotImplementedException();
        }

        public void BackupData(string filepath)
        {
            throw new NotImplementedException();
        }

        public string GetAttachDataBaseSQL(string filepath, string alias)
        {
            throw new NotImplementedException();
        }

        public bool AttachTableExists(string attachalias, string tableName)
        {
            throw new NotImplementedException();
        }

        public IDatabaseAccess GetBackHelper(string backfilepath)
        {
            throw new NotImplementedException();
        }

        public int ExcuteNonQueryByTrans(string commandText, string beforetranscommand)
        {
            throw new NotImplementedException();
        }

        public string CHAR_OPERRATOR_CURRENTDATE
        {
            get { throw new NotImplementedException(); }
        }

        public string GetAttachDataBaseSQL(string filepath, string alias, string attachpwd)
        {
            throw new NotImplementedException();
        }

        public IDatabaseAccess GetBackHelper(string backfilepath, string backpwd)
        {
            throw new NotImplementedException();
        }

        public string GetReIndexSQL(string tablename)
        {
            throw new NotImplementedException();
        }

        public string GetClearTableSQL(string tablename)
        {
            throw new NotImplementedException();
        }

        public string GetSumData(string sql, string sumCol)
        {
            throw new NotImplementedException();
        }

        public Hashtable GetORMUpdateSQLHashtable(IList<object> objs, System.Type type, string tableName, string primaryKey)
        {
            throw new NotImplementedException();
        }

        public Hashtable GetORMUpdateSQLHashtable(object obj, System.Type type, string tableName, string primaryKey)
        {
            throw new NotImplementedException();
        }

        public Hashtable GetORMInsertSQLHashtable(IList<object> objs, System.Type type, string tableName)
        {
            throw new NotImplementedException();
        }

        public Hashtable GetORMInsertSQLHashtable(object obj, System.Type type, string tableName)
        {
            throw new NotImplementedException();
        }

        public T GetObjectFromRelation<T>(string tableName, string whereSql)
        {
            throw new NotImplementedException();
        }

        public List<T> GetObjectsFromRelation<T>(string tableName, string whereSql = null)
        {
            throw new NotImplementedException();
        }

        public int InsertObject2Relation(object obj, System.Type type, string tableName)
        {
            throw new NotImplementedException();
        }

        public int BatchInsertObjects2Relation(IList<object> objs, System.Type type, string tableName)
        {
            throw new NotImplementedException();
        }

        public int UpdateObject2Realtion(object obj, System.Type type, string tableName, string primaryKey)
        {
            throw new NotImplementedException();
        }

        public int BatchUpdateObjects2Realtion(IList<object> objs, System.Type type, string tableName, string primaryKey)
        {
            throw new NotImplementedException();
        }

        public string GetDBVersion()
        {
            throw new NotImplementedException();
        }

        #endregion

        public int GetProductId()
        {
            throw new NotImplementedException();
        }

        public void UpdateProductId(int productId)
        {
            throw new NotImplementedException();
        }

        public string CHAR_OPERATOR_TRIM
        {
            get { throw new NotImplementedException(); }
        }

        public int ExcuteNonQueryByTrans(Hashtable sqlList)
        {
            throw new NotImplementedException();
        }
    }
}
