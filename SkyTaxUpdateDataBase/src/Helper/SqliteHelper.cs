/*
 * Wraps one SQLite database, given either as a file path or as a raw connection string, behind the
 * IDatabaseAccess members. Every access to ConnectionString rebuilds the string from _dbFilePath,
 * _connectionString and the scrambled password in _pwd, so SetP or ChangeP must run before the
 * queries that need the password. Almost every query method passes that string and CommandTimeout
 * to a SqliteHelperBase static method and returns its result. On top of this it supplies SQLite
 * SQL fragments, table creation and alteration from column schemas, table listing, copying data
 * between attached files, and a rewriter that turns UPDATE statements using replace( into one
 * UPDATE per matching row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.CustomDataType;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace Sky.Tax.UpdateDataBase.Helper
{
    /// <summary>
    /// SQLite数据库访问类
    /// </summary>
    public sealed partial class SqliteHelper : IDatabaseAccess, IDisposable
    {
        #region 字段和常量定义
        /// <summary>
        /// SqliteDB公开变量，该变量中存放SqliteDB文件的路径。
        /// </summary>
        private string _dbFilePath = "";

        /// <summary>
        /// Stores the password used by later connection strings; with isEncrypt it is first passed
        /// through Encrypt, which yields "" for input lacking the _s_sky prefix, leaving _pwd empty
        /// so no password is appended.
        /// </summary>
        public void SetP(string strP, bool isEncrypt)
        {
            if (isEncrypt) { _pwd = Encrypt(strP); }
            else { _pwd = strP; }
        }
        /// <summary>
        /// Shorthand that always scrambles the given value before storing it.
        /// </summary>
        public void SetP(string strP)
        {
            SetP(strP, true);
        }

        /// <summary>
        /// Shorthand that always scrambles the new password before applying it.
        /// </summary>
        public void ChangeP(string strP)
        {
            ChangeP(strP, true);
        }

        /// <summary>
        /// Opens a connection with the current ConnectionString (old password), rekeys the database
        /// file, and only then records the new value in _pwd so later connections use it. Any
        /// failure, including a missing file, is swallowed and leaves _pwd unchanged.
        /// </summary>
        public void ChangeP(string strP, bool isEncrypt)
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);
            try
            {
                conn.Open();
                string pwd = strP;
                if (isEncrypt) { pwd = Encrypt(strP); }
                // An empty result means Encrypt rejected the input, so the file is not rekeyed and
                // _pwd is kept.
                if (pwd != "")
                {
                    conn.ChangePassword(pwd);
                    _pwd = pwd;
                }
            }
            catch { }
            finally
            {
                // Closing only when open covers the case where Open itself threw.
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Scrambles a string by XOR-ing each character with a 100-character key built from a fixed
        /// formula; the key repeats, so character 100 uses key[0] again. Since XOR is its own
        /// inverse, applying it twice gives back the input.
        /// </summary>
        private string Encrypt(string s)
        {
            // Input without the _s_sky prefix is rejected with "", which callers treat as no
            // password.
            if (!s.StartsWith(_s_sky)) { return ""; }

            // A new zeroed array is made on every call, so the initialisation branch below always
            // runs and the key is identical each time.
            char[] key = new char[100];   //100位密钥
            char[] cs = s.ToCharArray();
            string t;

            //初始化密钥
            if (key[0] == '\0')
            {
                // Even positions count down from one base value and odd positions count up from
                // another, giving a fixed key.
                for (int i = 0; i < key.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        key[i] = (char)(254 - i);
                    }
                    else
                    {
                        key[i] = (char)(154 + i);
                    }
                }
            }

            t = "";
            for (int i = 0; i < cs.Length; i++)
            {
                // i % key.Length cycles through the key, so strings longer than 100 characters
                // reuse it from the start.
                t += ((char)(key[i % (key.Length)] ^ cs[i])).ToString();
            }

            return t;
        }

        /// <summary>
        /// SqliteDB公开变量，该变量标示指定数据库文件的路径。
        /// </summary>
        public string DBFilePath
        {
            get { return _dbFilePath; }
            set
            {
                // Resolved to an absolute path at assignment time, so a relative path depends on
                // the current directory when it is set, not when a query runs.
                _dbFilePath = Path.GetFullPath(value);
            }
        }

        private string _pwd = "";

        /// <summary>
        /// Required prefix that Encrypt checks before scrambling a password.
        /// </summary>
        private string _s_sky = "\u00ADÐ¥";

        private string _connectionString = "";
        /// <summary>
        /// 指定数据库连接字符串。
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // With no file path the raw string from the constructor or setter is returned as
                // is, without the file check or the password.
                if (DBFilePath == "") { return _connectionString; }

                // Fails early with MyException before any connection is attempted;
                // TestingConnection reports this message.
                if (!File.Exists(DBFilePath))
                {
                    throw new MyException("文件：" + DBFilePath + "不存在。");
                }
                // Password is appended only when one is set and the path text does not already
                // contain "password".
                if (_pwd.Length > 0 && DBFilePath.IndexOf("password") < 0)
                {
                    return "Data Source=" + DBFilePath + ";password=" + _pwd;
                }
                return "Data Source=" + DBFilePath;
            }
            set { _connectionString = value; }
        }

        #endregion
        private IDbConnection cn;

        /// <summary>
        /// Lazily creates one shared connection on first use; GetTables disposes it and resets the
        /// field, so the next access builds a fresh one from the current ConnectionString.
        /// </summary>
        public IDbConnection Cn
        {
            get
            {
                if (cn == null)
                {
                    cn = new SQLiteConnection(ConnectionString);
                }
                return cn;
            }
        }

        /// <summary>
        /// Static counterpart of CHAR_OPERRATOR_ADD: SQLite's string concatenation operator.
        /// </summary>
        public static string OPERRATOR_ADD = "||";

        /// <summary>
        /// 用于Fill数据集的DbDataAdapter对象。
        /// </summary>
        private readonly SQLiteDataAdapter _dataAdapter = new SQLiteDataAdapter();

        /// <summary>
        /// 用于Fill数据集的DbDataAdapter对象。
        /// </summary>
        public System.Data.Common.DbDataAdapter DataAdapter
        {
            get { return _dataAdapter; }
        }

        /// <summary>
        /// 数据库类型
        /// </summary>
        public DatabaseType DBType
        {
            get { return DatabaseType.Sqlite; }
        }

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public SqliteHelper()
        {
            // Gives the shared adapter empty commands of all four kinds so callers can set their
            // text and connection before Fill or Update.
            _dataAdapter.DeleteCommand = new SQLiteCommand();
            _dataAdapter.InsertCommand = new SQLiteCommand();
            _dataAdapter.SelectCommand = new SQLiteCommand();
            _dataAdapter.UpdateCommand = new SQLiteCommand();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="str"></param>
        /// <param name="isConnection"></param>
        public SqliteHelper(string str, bool isConnection)
            : this()
        {
            // isConnection picks how str is read: a full connection string kept verbatim, or a
            // file path that the DBFilePath setter makes absolute.
            if (isConnection)
            {
                _connectionString = str;
            }
            else
            {
                DBFilePath = str;
            }
        }

        public SqliteHelper(string filePath)
            : this(filePath, false)
        { }

        /// <summary>
        /// The password is scrambled through SetP(pwd), so it must carry the _s_sky prefix or no
        /// password is used.
        /// </summary>
        public SqliteHelper(string filePath, string pwd)
            : this(filePath, false)
        {
            SetP(pwd);
        }
        #endregion

        #region 接口 IDatabaseAccess 成员
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns a new, unopened connection; the caller opens and disposes it.
        /// </summary>
        public DbConnection CreateConnection()
        {
            DbConnection dbConnection = new SQLiteConnection(ConnectionString);
            return dbConnection;
        }

        /// <summary>
        /// The select command starts with empty text on its own unopened connection; the caller
        /// sets CommandText before filling.
        /// </summary>
        public DbDataAdapter CreateDataAdapter()
        {
            SQLiteConnection conn = new SQLiteConnection(ConnectionString);

            SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter
            {
                SelectCommand = new SQLiteCommand("", conn)
            };
            // Copies the current CommandTimeout so the adapter matches the other query methods.
            dataAdapter.SelectCommand.CommandTimeout = CommandTimeout;
            return dataAdapter;
        }

        public void CreateDbCommandBuilder(DbDataAdapter adapter)
        {
        }



        /// <summary>
        /// 去空字符运算符
        /// </summary>
        public string CHAR_OPERATOR_TRIM
        {
            get { return "rtrim"; }
        }
        /// <summary>
        /// 加
        /// </summary>
        public string CHAR_OPERRATOR_ADD
        {
            get { return "||"; }
        }
        /// <summary>
        /// Null判断处理运算符
        /// </summary>
        public string CHAR_OPERRATOR_IFNULL
        {
            get { return "ifnull"; }
        }

        /// <summary>
        /// 截取字符串运算符
        /// </summary>
        public string CHAR_OPERRATOR_SUBSTR
        {
            get { return "substr"; }
        }

        /// <summary>
        /// 字符串长度运算符
        /// </summary>
        public string CHAR_OPERRATOR_LENGTH
        {
            get { return "length"; }
        }


        /// <summary>
        /// 当前系统时间
        /// </summary>
        public string CHAR_OPERRATOR_CURRENTDATE
        {
            get { return "date('now')"; }
        }

        /// <summary>
        /// Wraps the reader from SqliteHelperBase in SafeDataReader, and returns null when it
        /// returns null.
        /// </summary>
        public SafeDataReader CreateDataReader(string commandText)
        {
            IDataReader data = SqliteHelperBase.CreateDataReader(ConnectionString, commandText, CommandTimeout);
            if (data != null)
                return new SafeDataReader(data);
            else
                return null;
        }

        public IDbDataParameter CreateParameter(string name, string typeName, int size, string sourceColumn)
        {
            // Maps a DbType name, ignoring case, such as "string" to DbType.String; an unknown
            // name makes Enum.Parse throw ArgumentException.
            DbType tempType = (DbType)Enum.Parse(typeof(DbType), typeName, true);
            return new SQLiteParameter(name, tempType, size, sourceColumn);
        }


        public int CommandTimeout
        {
            get
            {
                return commandTimeout;
            }
            set
            {
                commandTimeout = value;
            }
        }

        /// <summary>
        /// Default timeout in seconds passed to every SqliteHelperBase call until changed.
        /// </summary>
        int commandTimeout = 60;

        public int ExecuteNonQuery(string commandText)
        {
            // Any text containing "replace(" in any case goes through the rewriter, which passes
            // non-UPDATE statements through unchanged and expands only UPDATE statements.
            if (commandText.ToLower().Contains("replace(")) { return ExcuteReplaceSQL(commandText); }
            return SqliteHelperBase.ExecuteNonQuery(this.ConnectionString, commandText, this.CommandTimeout);
        }

        public int ExecuteNonQuery(System.Collections.Generic.List<string> commandTextList)
        {
            return SqliteHelperBase.ExecuteNonQuery(this.ConnectionString, commandTextList, this.CommandTimeout);
        }

        public int ExcuteNonQueryByTrans(string commandText)
        {
            return SqliteHelperBase.ExcuteNonQueryByTrans(this.ConnectionString, commandText, this.CommandTimeout);
        }

        public int ExcuteNonQueryByTrans(System.Collections.Hashtable sqlList)
        {
            return SqliteHelperBase.ExcuteNonQueryByTrans(ConnectionString, CommandTimeout, sqlList);
        }

        public int ExcuteNonQueryByTrans(string commandText, string beforetranscommand)
        {
            return SqliteHelperBase.ExcuteNonQueryByTrans(this.ConnectionString, commandText, this.CommandTimeout, beforetranscommand);
        }

        public int ExcuteNonQueryByTrans(List<string> commandTextList)
        {
            return SqliteHelperBase.ExcuteNonQueryByTrans(this.ConnectionString, commandTextList, this.CommandTimeout);
        }

        public int ExcuteNonQueryByTrans(List<string> commandTextList, int frequence, Delegate callback, params object[] args)
        {
            return SqliteHelperBase.ExcuteNonQueryByTrans(this.ConnectionString, commandTextList, this.CommandTimeout, frequence, callback, args);
        }

        /// <summary>
        /// Rewrites each ';'-separated UPDATE that contains replace( into one UPDATE per row,
        /// computing the replacement in C#, then runs the whole script in one call. Example:
        /// "update t set a = replace(a,'x','y'), b = 1 where c = 2" first reads rows with "select *
        /// from  t where c = 2", then emits "update t set  b = 1,a = '&lt;a with x→y&gt;' where id
        /// = '&lt;row id&gt;';" for every row. The rows must have an id column.
        /// </summary>
        private int ExcuteReplaceSQL(string commandText)
        {
            string finalSql = "";
            // Text after a trailing ';' is an empty piece; it goes to the else branch and is
            // re-added as ";".
            foreach (string sql in commandText.Split(';'))
            {
                if (sql.ToLower().Contains("replace(") && sql.Trim().ToLower().StartsWith("update"))
                {
                    Hashtable hs = new Hashtable();
                    int t_index = 0;
                    string tempSql = "";
                    string notSql = "";
                    string execSql = "";

                    // In the example, start_index points just past "set" and end_index at "where",
                    // so findstr is "a = replace(a,'x','y'), b = 1"; with no where clause the SET
                    // list runs to the end.
                    var start_index = sql.ToLower().IndexOf("set") + 3;
                    var end_index = sql.ToLower().IndexOf("where");
                    end_index = end_index == -1 ? sql.Length : end_index;
                    var t_length = (end_index - start_index);
                    string findstr = sql.Substring(start_index, t_length).Trim();

                    // Removes "set" plus the SET list from the statement and turns "update" into
                    // "select * from ", so the remaining table name and WHERE clause select
                    // exactly the rows to rewrite.
                    string newSql = Regex.Replace(sql.Replace(sql.Substring(start_index - 3, t_length + 3), ""), "update", "select * from ", RegexOptions.IgnoreCase);
                    // Splitting on ',' also splits inside replace(...), so the example gives "a =
                    // replace(a", "'x'", "'y')" and " b = 1"; the loop below relies on these three
                    // consecutive pieces.
                    string[] parts = findstr.Split(',');
                    for (int p_index = 0; p_index < parts.Length; p_index++)
                    {
                        string t = parts[p_index];
                        if (t.ToLower().Contains("replace("))
                        {
                            // From "a = replace(a" the target column is "a" and the source column
                            // is the text after "replace(", also "a".
                            string[] arr = t.Split('=');
                            string[] arrList = new string[4];
                            arrList[0] = arr[0].Trim();
                            arrList[1] = Regex.Replace(arr[1], @"replace\(", "", RegexOptions.IgnoreCase).Trim();
                            // Consumes the next two pieces as the search and replacement text,
                            // stripping quotes and the closing parenthesis: "'x'" becomes x and
                            // "'y')" becomes y.
                            p_index++;
                            arrList[2] = parts[p_index].Trim().Replace("'", "");
                            p_index++;
                            arrList[3] = parts[p_index].Trim().Replace(")", "").Replace("'", "");
                            hs.Add(t_index, arrList);
                            t_index++;
                        }
                        else
                        {
                            // Ordinary assignments such as " b = 1" are kept verbatim, each
                            // followed by a comma, and repeated in every generated row update.
                            notSql = notSql + t + ",";
                        }
                    }
                    // Runs the derived SELECT to get the current value of every source column for
                    // the affected rows.
                    DataTable dt = this.ExecuteDatatable(newSql);
                    foreach (DataRow r in dt.Rows)
                    {
                        tempSql = notSql;
                        for (int index = 0; index < t_index; index++)
                        {
                            // Entries were stored under keys 0 to t_index-1, so this walks every
                            // replace( assignment in the order it appeared.
                            string[] rt = (hs[index] as string[]);
                            string oldvalue = r[rt[1]].ToString();

                            string s1 = rt[2];
                            string s2 = rt[3];
                            // The replacement runs on the row's current text, and embedded quotes
                            // are doubled so the value stays a valid SQL string literal.
                            tempSql = tempSql + rt[0] + " = '" + oldvalue.Replace(s1, s2).Replace("'", "''") + "',";
                        }
                        // Drops the last trailing comma left by the assignment list.
                        tempSql = tempSql.Substring(0, tempSql.Length - 1);
                        // Each generated statement targets one row by its id value, quoted and
                        // with quotes doubled.
                        string idc = r["id"].ToString().Replace("'", "''");
                        // sql.Substring(0, start_index) is the original "update <table> set"
                        // prefix, so the original WHERE clause is replaced by the id match.
                        execSql = execSql + sql.Substring(0, start_index) + " " + tempSql + " where id = '" + idc + "';";
                    }
                    finalSql = finalSql + execSql;
                }
                else
                {
                    // Statements without replace( or not starting with update are copied
                    // unchanged, each ended again with ';'.
                    finalSql = finalSql + sql + ";";
                }
            }
            // All rewritten and untouched statements run as one script with the current connection
            // string and timeout.
            return SqliteHelperBase.ExecuteNonQuery(this.ConnectionString, finalSql, this.CommandTimeout);
        }


        public System.Data.DataSet ExecuteDataset(string commandText)
        {
            return SqliteHelperBase.ExecuteDataset(this.ConnectionString, commandText, this.CommandTimeout);
        }

        /// <summary>
        /// With islower every column name is lowercased, so callers can index columns by lowercase
        /// names whatever case the query used.
        /// </summary>
        public DataTable ExecuteDatatable(string commandText, bool islower = false)
        {
            var dt = SqliteHelperBase.ExecuteDatatable(this.ConnectionString, commandText, this.CommandTimeout, null);
            if (islower)
            {
                foreach (DataColumn dc in dt.Columns)
                {
                    dc.ColumnName = dc.ColumnName.ToLower();
                }
            }
            return dt;
        }

        public System.Data.DataTable ExecuteDatatable(string commandText, params DbParameter[] paras)
        {
            return SqliteHelperBase.ExecuteDatatable(this.ConnectionString, commandText, this.CommandTimeout, paras);
        }


        public DataRow ExecuteDatarow(string commandText)
        {
            return SqliteHelperBase.ExecuteDatarow(this.ConnectionString, commandText, this.CommandTimeout);
        }

        public object ExecuteScalar(string commandText)
        {
            return SqliteHelperBase.ExecuteScalar(this.ConnectionString, commandText, this.CommandTimeout);
        }

        public string ExecuteScalarString(string commandText)
        {
            return SqliteHelperBase.ExecuteScalarString(this.ConnectionString, commandText, this.CommandTimeout);
        }

        public System.Data.DataTable ExcuteDataTableWithConnection(string connectionstring, string commandtext)
        {
            // Appends the current password to a caller-supplied connection string, which is
            // otherwise used as given, not this instance's file.
            connectionstring = GetFinalyConeectionString(connectionstring);
            return SqliteHelperBase.ExecuteDatatable(connectionstring, commandtext, CommandTimeout);
        }

        public int ExecuteNonQueryWithConnection(string connectionstring, string commandtext)
        {
            connectionstring = GetFinalyConeectionString(connectionstring);
            return SqliteHelperBase.ExecuteNonQuery(connectionstring, commandtext, CommandTimeout);
        }

        public int ExcuteNonQueryByTransWithConnection(string connectionstring, string commandtext)
        {
            connectionstring = GetFinalyConeectionString(connectionstring);
            return SqliteHelperBase.ExcuteNonQueryByTrans(connectionstring, commandtext, CommandTimeout);
        }

        /// <summary>
        /// Adds ";password=&lt;_pwd&gt;" when a password is set, for example "Data Source=a.db"
        /// becomes "Data Source=a.db;password=…"; with no password the input is returned unchanged.
        /// </summary>
        private string GetFinalyConeectionString(string connectionstring)
        {
            if (_pwd.Length > 0)
            {
                connectionstring = string.Format("{0};password={1}", connectionstring, _pwd);
            }
            return connectionstring;
        }

        public int GetPK(string tableName, string columnName)
        {
            return SqliteHelperBase.GetPK(this.ConnectionString, tableName, columnName, this.CommandTimeout);
        }

        public int GetPK(string tableName, string columnName, int minValue, int maxValue)
        {
            return SqliteHelperBase.GetPK(this.ConnectionString, tableName, columnName, minValue, maxValue, this.CommandTimeout);
        }

        public int GetInsertedPK(string tableName)
        {
            return SqliteHelperBase.GetInsertedPK(this.ConnectionString, tableName, this.CommandTimeout);
        }

        public string GetIndexId(string tableName, string columnName, string m_where)
        {
            return SqliteHelperBase.GetIndexId(this.ConnectionString, tableName, columnName, m_where, this.CommandTimeout);
        }

        public string GetIndexId(string tableName, string columnName, string m_where, int amplitude)
        {
            return SqliteHelperBase.GetIndexId(this.ConnectionString, tableName, columnName, m_where, amplitude, this.CommandTimeout);
        }

        public bool DataRowExists(string tableName, string m_where)
        {
            return SqliteHelperBase.DataRowExists(this.ConnectionString, tableName, m_where, this.CommandTimeout);
        }

        public int DataRowCount(string tableName, string m_where)
        {
            return SqliteHelperBase.DataRowCount(this.ConnectionString, tableName, m_where, this.CommandTimeout);
        }

        #endregion

        #region 接口 IDatabaseAccess 成员
        /// <summary>
        /// create a guid
        /// </summary>
        /// <returns></returns>
        public string NewGUID()
        {
            return SqliteHelperBase.GUID();
        }

        /// <summary>
        /// Sums one column of a query result as a decimal string; nulls count as zero, for example
        /// values 1.5, null and 2 give "3.5", and a query with no rows gives "0.00" without
        /// computing.
        /// </summary>
        public string GetSumData(string sql, string sumCol)
        {
            DataTable dt = new DataTable();
            dt = this.ExecuteDatatable(sql);

            if (dt.Rows.Count == 0) { return "0.00"; }
            // A computed decimal column with ISNULL(col,0.00) lets DataTable.Compute sum across
            // null cells.
            dt.Columns.Add(sumCol + "_new", typeof(System.Decimal));
            dt.Columns[sumCol + "_new"].Expression = "ISNULL(" + sumCol + ",0.00)";
            return dt.Compute("sum(" + sumCol + "_new)", "").ToString();
        }

        /// <summary>
        /// 返回数据库中的所有表
        /// </summary>
        /// <returns></returns>
        public DataTable GetTables()
        {
            // Opens the lazily created shared connection while the listing runs through
            // ExecuteDatatable with the connection string, then closes and disposes it and clears
            // the field so Cn makes a new one next time.
            DataTable result = null;

            try
            {
                if (Cn.State == ConnectionState.Closed)
                {
                    Cn.Open();
                }

                // Lists every table in sqlite_master except sys_master, ordered by name; AttachDB
                // and GetDBVersion depend on this list.
                string sql = @"select * from sqlite_master where type = 'table' and tbl_name <> 'sys_master' order by name";

                result = this.ExecuteDatatable(sql);
            }
            finally
            {
                if (Cn.State == ConnectionState.Open)
                {
                    Cn.Close();
                }

                if (Cn != null)
                {
                    Cn.Dispose();
                    cn = null;
                }
            }

            return result;
        }

        /// <summary>
        /// 检查数据库连通性
        /// </summary>
        /// <param name="errorInfo"></param>
        /// <returns></returns>
        public bool TestingConnection(ref string errorInfo)
        {
            // The query reads no rows, so success only shows that the file exists and can be
            // opened and queried; any error message is handed back through errorInfo.
            try
            {
                this.ExecuteDatatable("select * from sqlite_master where 1<>1");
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
        /// 获取某张表的列结构
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable GetTableColumns(string tableName)
        {
            // Builds a two-column table of column name and .NET type name, such as
            // "System.String", by querying the table for no rows and reading the result's columns.
            if (string.IsNullOrEmpty(tableName))
            {
                throw new MyException("Args tableName is null or empty.");
            }
            DataTable dt = new DataTable();
            dt.Columns.Add("name", typeof(string));// name类型：string
            dt.Columns.Add("type", typeof(string));// type类型：string

            // The 1<>1 condition returns no rows, so only the column structure comes back.
            string sql = string.Format("select * from {0} where 1<>1", tableName);

            DataTable dtSchema = this.ExecuteDatatable(sql);

            foreach (DataColumn dc in dtSchema.Columns)
            {
                dt.Rows.Add(dc.ColumnName, dc.DataType.ToString());
            }

            return dt;
        }




        /// <summary>
        /// 创建数据库文件，可用于备份
        /// </summary>
        /// <param name="databasepath"></param>
        /// <returns></returns>
        public static string CreateNewDatabase(string databasepath)
        {
            // Creates an empty database file at the path and returns "" on success or the message
            // of a MyException; other exception types propagate to the caller.
            try
            {
                SQLiteConnection.CreateFile(databasepath);
                return string.Empty;
            }
            catch (MyException ex)
            {
                return ex.Message;
            }
        }


        public int GetProductId()
        {
            // 255 is returned only if the query throws; if it returns text that is not a number,
            // int.TryParse sets productid to 0.
            int productid = 255;
            try
            {
                int.TryParse(this.ExecuteScalarString("select distinct productid from dbversion"), out productid);
            }
            catch { }

            return productid;
        }

        public void UpdateProductId(int productId)
        {
            try
            {
                // Sets productid on every row of dbversion; failures are ignored.
                this.ExcuteNonQueryByTrans("update dbversion set productid = " + productId);
            }
            catch { }
        }

        /// <summary>
        /// 日期类型化的Sql拼接格式，用在Where条件中
        /// </summary>
        /// <param name="colname"></param>
        /// <returns></returns>
        public string GetSubSqlDate(string colname, DateFormatType type)
        {
            // Returns a SQLite expression that formats colname as a date string for comparison in
            // WHERE clauses.
            switch (type)
            {
                case DateFormatType.YYYY_MM_DD:
                    return string.Format("strftime('%Y-%m-%d',{0})", colname);
                case DateFormatType.YYYY_MM_DD_HH_MM_SS:
                    return string.Format("strftime('%Y-%m-%d %H:%M:%S',{0})", colname);
                // Empty strings are returned as '' instead of going through strftime; unlisted
                // formats use this same compact form.
                case DateFormatType.YYYYMMDD:
                    return string.Format("case {0} when '' then '' else  strftime('%Y%m%d',{0}) end", colname);
                default:
                    return string.Format("case {0} when '' then '' else  strftime('%Y%m%d',{0}) end", colname);
            }
        }

        /// <summary>
        /// Copies every table listed by GetTables from another database file into this one by
        /// attaching it as SOURCE_DB_ALIAS and running one script. Recover empties each table
        /// first; Append only adds rows. Any exception, from listing or from the script, is
        /// reported as false.
        /// </summary>
        public bool AttachDB(string path, AttachType type)
        {
            bool isSucceed = true;
            try
            {
                StringBuilder sb = new StringBuilder();
                DataTable dt = GetTables();
                // The attach statement must come first in the script so that the later db2.<table>
                // references resolve.
                sb.AppendFormat("attach '{0}' as '{1}';", path, SOURCE_DB_ALIAS);
                foreach (DataRow r in dt.Rows)
                {
                    if (type == AttachType.Recover)//如果是还原数据就先Delete
                    {
                        // With Recover each table is cleared right before it is refilled, so it
                        // ends with exactly the attached file's rows.
                        sb.AppendFormat("delete from {0};", r["tbl_name"].ToString());
                    }
                    // insert ... select * matches columns by position, so both files need the same
                    // column order for each table.
                    sb.AppendFormat("insert into {0}  select * from {1}.{2};", r["tbl_name"].ToString(), SOURCE_DB_ALIAS, r["tbl_name"].ToString());
                }
                // Sent through ExecuteNonQuery, so the script would go through the replace(
                // rewriter only if a table name contained that text.
                ExecuteNonQuery(sb.ToString());
            }
            catch
            {
                isSucceed = false;
            }
            return isSucceed;
        }
        /// <summary>
        /// 附加类型
        /// </summary>
        public enum AttachType
        {
            /// <summary>
            /// 追加
            /// </summary>
            Append,
            /// <summary>
            /// 恢复
            /// </summary>
            Recover
        }

        /// <summary>
        /// Alias under which AttachDB attaches the source file and refers to its tables.
        /// </summary>
        public static string SOURCE_DB_ALIAS = "db2";

        #endregion

        #region 接口 IDatabaseAccess 成员


        /// <summary>
        /// Builds a TableSchema holding only column names, read from an empty result of the table;
        /// types and constraints stay at MyDataColumn defaults.
        /// </summary>
        public TableSchema GetDbSchemaTable(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new MyException("Args tableName is null or empty.");
            }

            string sql = string.Format("select * from {0} where 1<>1", tableName);

            DataTable dtSchema = this.ExecuteDatatable(sql);

            TableSchema result = new TableSchema(tableName);

            foreach (DataColumn dc in dtSchema.Columns)
            {
                MyDataColumn mdc = new MyDataColumn()
                {
                    ColumnName = dc.ColumnName,
                };
                result.ColumnCollection.Add(mdc);
            }

            return result;
        }

        /// <summary>
        /// Opens a reader over every row of the table just to return its schema table; the reader
        /// is disposed when the using block ends.
        /// </summary>
        public DataTable GetDbSchemaTable_Old(string tableName)
        {
            string sql = string.Format("select * from {0}", tableName);
            using (IDataReader reader = SqliteHelperBase.CreateDataReader(this.ConnectionString, sql, this.CommandTimeout))//创建DataReader
            {
                return reader.GetSchemaTable();
            }
        }

        public bool TableExists(string tableName)
        {
            // LIKE is used for the name, so '_' and '%' in tableName act as wildcards and ASCII
            // letters match in any case.
            DataTable dt = this.ExecuteDatatable(string.Format("select * from sqlite_master where type= 'table' and [name] like '{0}' ", tableName));
            return (dt != null && dt.Rows.Count > 0);
        }

        public int CreateTable(TableSchema tableSchema)
        {
            return CreateTable((IDataTable<IDataColumn>)tableSchema);
        }

        /// <summary>
        /// Builds one CREATE TABLE statement from the columns whose state is Add; all other states
        /// add nothing. Example: id Int primary key and name with length 20 give "Create Table [t]
        /// ( id integer  PRIMARY KEY , name varchar(20)  )". Runs inside a transaction.
        /// </summary>
        public int CreateTable(IDataTable<IDataColumn> tableSchema)
        {
            if (tableSchema == null)
            {
                throw new Exception("This tableSchema is null.");
            }
            if (tableSchema.TableName == string.Empty)
            {
                throw new Exception("This tableSchema's 'TableName' is null.");
            }

            if (tableSchema.ColumnCollection.Count == 0)
            {
                throw new Exception("This tableSchema has no data column.");
            }

            string tableSql = string.Empty;
            // The table name is wrapped in [ ] but column names are written as given.
            StringBuilder sb = new StringBuilder("Create Table ");

            sb.Append("[" + tableSchema.TableName + "]");
            sb.Append(" ( ");

            foreach (IDataColumn c in tableSchema.ColumnCollection)
            {
                switch (c.State)
                {
                    case ColumnStateType.Add:
                        sb.Append(c.ColumnName);
                        sb.Append(" ");
                        switch (c.DataType)
                        {
                            case DbDataType.Int:
                                sb.Append("integer");
                                break;
                            case DbDataType.Numeric:
                                sb.Append("numeric(");
                                sb.Append(c.Precision);
                                sb.Append(",");
                                sb.Append(c.Scale);
                                sb.Append(") ");
                                break;
                            case DbDataType.DateTime:
                                sb.Append("timestamp ");
                                break;
                            default:
                                sb.Append("varchar(");
                                sb.Append(c.Length);
                                sb.Append(") ");
                                break;
                        }
                        // PRIMARY KEY takes precedence, so UNIQUE is written only for non-key
                        // columns.
                        if (c.PrimaryKey)
                        {
                            sb.Append("  PRIMARY KEY");
                        }
                        else if (c.Unique)
                        {
                            sb.Append("  UNIQUE");
                        }
                        if (c.NotNull)
                        {
                            sb.Append(" NOT NULL");
                        }
                        // The default is written inside DEFAULT(...) as raw SQL, so string
                        // defaults must already carry their quotes.
                        if (!string.IsNullOrEmpty(c.Default))//修改长度时会带入原来默认值
                        {
                            sb.Append(" DEFAULT(" + c.Default + ")");
                        }
                        sb.Append(" ,");
                        break;
                    case ColumnStateType.None:
                        break;
                    case ColumnStateType.Alter:
                        break;
                    case ColumnStateType.Drop:
                        break;
                    default:
                        break;
                }
            }

            // Each column ends with " ,", so trimming ',' removes only the last comma and leaves a
            // space before the closing " )".
            tableSql = sb.ToString().Trim(',');
            tableSql += " )";
            return ExcuteNonQueryByTrans(tableSql);
        }

        public int AlterTable(TableSchema tableSchema)
        {
            return AlterTable((IDataTable<IDataColumn>)tableSchema);
        }

        /// <summary>
        /// 新增（Add）和删除（Drop）列；SQLite不能修改列（Alter）
        /// </summary>
        public int AlterTable(IDataTable<IDataColumn> tableSchema)
        {
            // Emits one ALTER TABLE per column in Add or Drop state and runs them together in one
            // transaction; columns in other states are skipped.
            if (tableSchema == null)
            {
                throw new Exception("This tableSchema is null.");
            }
            if (tableSchema.TableName == string.Empty)
            {
                throw new Exception("This tableSchema's 'TableName' is null.");
            }

            List<string> sqlList = new List<string>();
            foreach (IDataColumn c in tableSchema.ColumnCollection)
            {
                switch (c.State)
                {
                    case ColumnStateType.Add:
                        // Same type mapping as CreateTable: Int to integer, Numeric to
                        // numeric(precision,scale), DateTime to timestamp, anything else to
                        // varchar(length).
                        string type = c.DataType == DbDataType.Int ? "integer"
                            : c.DataType == DbDataType.Numeric ? string.Format("numeric({0},{1})", c.Precision, c.Scale)
                            : c.DataType == DbDataType.DateTime ? "timestamp" : string.Format("varchar({0})", c.Length);
                        sqlList.Add(string.Format("alter table [{0}] add {1} {2}{3}{4}", tableSchema.TableName, c.ColumnName, type,
                            c.NotNull ? " NOT NULL" : "", string.IsNullOrEmpty(c.Default) ? "" : " DEFAULT(" + c.Default + ")"));
                        break;
                    case ColumnStateType.Drop:
                        sqlList.Add(string.Format("alter table [{0}] drop column {1}", tableSchema.TableName, c.ColumnName));
                        break;
                }
            }
            // With no Add or Drop columns nothing is executed and 0 is returned.
            return sqlList.Count == 0 ? 0 : ExcuteNonQueryByTrans(sqlList);
        }

        public string GetDBVersion()
        {
            // "1.0" is returned when the connection test fails or the database has no dbversion
            // table.
            string version = "1.0";
            string errorInfo = string.Empty;
            if (TestingConnection(ref errorInfo))
            {
                // Looks for dbversion in the GetTables listing instead of querying it directly, so
                // a database without that table still falls back to "1.0".
                DataRow[] drs = GetTables().Select("name = 'dbversion'");
                if (drs != null && drs.Length != 0)
                {
                    var v = this.ExecuteScalarString("select dbv from dbversion");

                    version = v;
                }
            }

            return version;
        }

        public int ReIndex(string tablename)
        {
            string sql = string.Format("reindex {0};", tablename);
            return ExecuteNonQuery(sql);
        }

        public int ClearTable(string tablename)
        {
            //清空数据库SQL
            string sql = string.Format(@"DELETE FROM {0};", tablename);
            // The sqlite_sequence table exists only once some table uses AUTOINCREMENT; removing
            // this table's row there restarts its counter after the rows are deleted.
            if (TableExists("sqlite_sequence"))
            {
                sql += string.Format(@"DELETE FROM sqlite_sequence WHERE name='{0}';", tablename);
            }
            return ExecuteNonQuery(sql);
        }

        public string GetReIndexSQL(string tablename)
        {
            return string.Format("reindex {0};", tablename);
        }

        public int ExecuteNonQueryProcedureByParamters(string procedure, Hashtable cmdParams, bool IsAsynchronous = false)
        {
            // Converts the hashtable into SQLite parameters and passes them with the procedure
            // text to SqliteHelperBase; the CommandTimeout setting is not passed.
            return SqliteHelperBase.ExecuteNonQueryProcedureByParamters(ConnectionString, procedure, HashtableToListParameter(cmdParams).ToArray());
        }

        /// <summary>
        /// Each key's ToString() becomes the parameter name and its value is bound as given, in the
        /// hashtable's own enumeration order.
        /// </summary>
        private List<SQLiteParameter> HashtableToListParameter(Hashtable cmdParams)
        {
            var list = new List<SQLiteParameter>();
            foreach (DictionaryEntry param in cmdParams)
            {
                list.Add(new SQLiteParameter(param.Key.ToString(), param.Value));
            }
            return list;
        }

        public string GetClearTableSQL(string tablename)
        {
            //清空数据库SQL
            string sql = string.Format(@"DELETE FROM {0};", tablename);
            if (TableExists("sqlite_sequence"))
            {
                sql += string.Format(@"DELETE FROM sqlite_sequence WHERE name='{0}';", tablename);
            }
            return sql;
        }

        public string GetAttachDataBaseSQL(string filepath, string alias, string attachpwd)
        {
            // Builds, without running, an ATTACH statement that opens the file under alias with
            // the given key.
            return string.Format("ATTACH DATABASE '{0}' as '{1}' KEY '{2}';", filepath, alias, attachpwd);
        }

        public bool AttachTableExists(string alias, string tableName)
        {
            // Same check as TableExists but against the attached database's sqlite_master, so
            // alias must already be attached on the connection that runs the query.
            DataTable dt = this.ExecuteDatatable(string.Format("select * from {0}.sqlite_master where type= 'table' and [name] like '{1}' ", alias, tableName));
            return (dt != null && dt.Rows.Count > 0);
        }

        #endregion

    }
}
