/*
 * Gives access to an Access database file through the Jet OLE DB provider in System.Data.OleDb,
 * implementing IDatabaseAccess. The connection string is either passed in whole or built by
 * formatting the provider template with a file path and an optional password. Most query and
 * command methods open their own OleDbConnection from that string and close it before returning,
 * so the instance keeps no open connection between calls; CreateDataReader instead hands its open
 * connection to the returned reader. Batch executors run a list of statements on one connection,
 * collect the message of each failed statement, and throw them together after the loop. Schema
 * helpers read OLE DB schema rowsets into TableSchema objects, and CreateTable and AlterTable
 * build DDL text that runs through the transactional executor.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.CustomDataType;
using System.Data.OleDb;
using System.Data.SqlTypes;
using System.Text;
using System.Text.RegularExpressions;

#endregion

namespace Sky.Tax.UpdateDataBase.Helper
{
    public class MdbHelper : IDatabaseAccess, IDisposable
    {
        /// <summary>
        /// Connection template: {0} receives the database file path, and the password constructor
        /// appends a Database Password setting as {1}. Only the constructors read it, so changing
        /// it after construction leaves ConnectionString as it was.
        /// </summary>
        public string provider = "Provider=Microsoft.Jet.OleDb.4.0;Data Source=\"{0}\"";
        private string connectionString = string.Empty;
        /// <summary>
        /// Timeout in seconds, copied onto each OleDbCommand or adapter select command at the time
        /// that command is created.
        /// </summary>
        private int commandTimeout = 60;

        /// <summary>
        /// Read afresh each time a method creates a connection, so assigning a new value redirects
        /// every later call on this instance. No validation is done here; a bad string only fails
        /// when a connection is opened.
        /// </summary>
        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        /// <summary>
        /// Returns a connection that is not yet open; the caller owns opening, closing and
        /// disposing it.
        /// </summary>
        public DbConnection CreateConnection()
        {
            return new OleDbConnection(ConnectionString);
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

        /// <summary>
        /// A new value applies only to commands created after it is set; adapters and commands
        /// already handed out keep the timeout they were given.
        /// </summary>
        public int CommandTimeout
        {
            get { return commandTimeout; }
            set { commandTimeout = value; }
        }

        /// <summary>
        /// 数据库类型
        /// </summary>
        public DatabaseType DBType
        {
            get { return DatabaseType.Access; }
        }

        /// <summary>
        /// The select command starts with empty text and an unopened connection, so the caller must
        /// set CommandText before Fill. DbDataAdapter.Fill opens a closed connection itself and
        /// closes it again afterwards.
        /// </summary>
        public DbDataAdapter CreateDataAdapter()
        {
            OleDbConnection conn = new OleDbConnection(this.ConnectionString);
            OleDbDataAdapter adpter = new OleDbDataAdapter();
            adpter.SelectCommand = new OleDbCommand("", conn);
            adpter.SelectCommand.CommandTimeout = this.CommandTimeout;
            return adpter;
        }
        
        /// <summary>
        /// Intentionally empty: no command builder is attached, so the adapter gets no generated
        /// insert, update or delete commands from this method.
        /// </summary>
        public void CreateDbCommandBuilder(DbDataAdapter adapter)
        {
        }

        /// <summary>
        /// Returns a reader that keeps the connection open until it is closed. An OleDbException
        /// disposes the connection and leaves as a MyException. The following MyException clause
        /// does not catch that rethrow, because sibling catch clauses don't guard each other. It
        /// only handles a MyException raised inside the try block: it reports the error, releases
        /// the command and connection, swallows any cleanup failure, and the method then returns
        /// null.
        /// </summary>
        public SafeDataReader CreateDataReader(string commandText)
        {
            IDataReader reader = null;
            OleDbCommand command = new OleDbCommand();
            try
            {
                command.Connection = new OleDbConnection(this.ConnectionString);
                command.CommandType = CommandType.Text;
                command.CommandText = commandText;
                command.CommandTimeout = this.CommandTimeout;

                command.Connection.Open();
                // CloseConnection ties the connection's lifetime to the reader: closing the
                // SafeDataReader's underlying reader also closes the connection opened above,
                // which nothing else in this method closes on success.
                reader = command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (OleDbException ex)
            {
                command.Connection.Dispose();
                throw new MyException(ex);
            }
            catch (MyException ex)
            {
                ex.Handle("数据库操作！", ExceptionManageType.Hiden);
                reader = null;
                try
                {
                    if (command.Connection.State != ConnectionState.Closed)
                    {
                        command.Connection.Close();
                    }
                    command.Connection.Dispose();
                    command.Dispose();
                }
                catch { }
            }
            // The reader is null only after the MyException branch, so a null result means a
            // reported failure, not an empty result set; an empty query still returns a wrapper.
            if (reader != null)
            {
                return new SafeDataReader(reader);
            }
            return null;
        }

        #region 构造函数
        public MdbHelper()
        {
        }

        /// <summary>
        /// When isConnnection is true, str is used as the full connection string; otherwise it is
        /// treated as a file path and formatted into the provider template.
        /// </summary>
        public MdbHelper(string str, bool isConnnection)
        {
            if (isConnnection) ConnectionString = str;
            else ConnectionString = string.Format(provider, str);
        }

        public MdbHelper(string Mdbpath)
        {
            this.ConnectionString = string.Format(provider, Mdbpath);
        }

        /// <summary>
        /// Only an exact empty string skips the password clause. For example, path data.mdb with
        /// password pw yields the template with Data Source="data.mdb" followed by ;Jet
        /// OLEDB:Database Password=pw. A null password is not equal to "", so the clause is still
        /// appended, with nothing after the equals sign.
        /// </summary>
        public MdbHelper(string Mdbpath, string password)
        {
            if (password != "")
                this.ConnectionString = string.Format(provider + ";Jet OLEDB:Database Password={1}", Mdbpath, password);
            else
                this.ConnectionString = string.Format(provider, Mdbpath);
        }
        #endregion

        #region 关闭数据库
        /// <summary>
        /// Nothing to release: every method creates and closes its own connection, so no connection
        /// belongs to the instance.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion

        #region 创建指定类型的参数
        /// <summary>
        /// typeName is parsed case-insensitively against OleDbType member names, so "varchar" gives
        /// OleDbType.VarChar. A name that matches no member makes Enum.Parse throw
        /// ArgumentException before any parameter is created.
        /// </summary>
        public IDbDataParameter CreateParameter(string name, string typeName, int size, string sourceColumn)
        {
            OleDbType type = (OleDbType)Enum.Parse(typeof(OleDbType), typeName, true);
            return new OleDbParameter(name, type, size, sourceColumn);
        }
        #endregion

        #region 执行不返回结果集的sql语句（无事务）
        /// <summary>
        /// 执行不返回结果集的sql语句（无事务）
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(string commandText)
        {
            // The using block disposes the connection even if Open or the command throws. The
            // returned value is the provider's affected-row count for the single command text.
            using (OleDbConnection conn = new OleDbConnection(ConnectionString))
            {
                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }
                try
                {
                    using (OleDbCommand cmd = new OleDbCommand(commandText, conn))
                    {
                        cmd.CommandTimeout = this.CommandTimeout;
                        return cmd.ExecuteNonQuery();
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region 批量执行不返回结果集的sql语句（无事务）
        /// <summary>
        /// 批量执行不返回结果集的sql语句（无事务）
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(List<string> commandTextList)
        {
            // Runs every non-empty statement on one open connection with no transaction, so each
            // statement that succeeds stays applied. An OleDbException on one statement is
            // recorded and the loop moves on; any other exception ends the batch at once. If any
            // statement failed, one MyException listing all of them is thrown after the loop and
            // the summed count is not returned.
            var num = 0;
            var exsb = new StringBuilder();
            OleDbCommand cmd = new OleDbCommand();
            try
            {
                cmd.Connection = new OleDbConnection(this.ConnectionString);
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = this.CommandTimeout;

                cmd.Connection.Open();

                foreach (string commandText in commandTextList)
                {
                    if (!string.IsNullOrEmpty(commandText))
                    {
                        try
                        {
                            cmd.CommandText = commandText;
                            num += cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                        }
                        catch (OleDbException mye)
                        {
                            // Each failure contributes one line holding the statement text and the
                            // provider message, so the final exception shows every failed
                            // statement in input order.
                            exsb.AppendFormat("执行语句:{0}出现错误:{1};\r\n", commandText, mye.Message);
                        }
                    }
                }
                if (exsb.Length > 0)
                {
                    throw new MyException(exsb.ToString());
                }
            }
            finally
            {
                // Runs whether the batch finished or threw, so the connection opened above is
                // always closed and disposed before the exception or the count leaves the method.
                if (cmd.Connection.State != ConnectionState.Closed)
                {
                    cmd.Connection.Close();
                }
                cmd.Connection.Dispose();
                cmd.Dispose();
            }
            return num;
        }
        #endregion
        
        #region 执行update的replace函数
        /// <summary>
        /// Rewrites each UPDATE whose SET list uses replace(col,'old','new') into one UPDATE per
        /// row, with the replacement done in C#. It first reads the affected rows, then writes
        /// literal values keyed by id. Other statements are passed through. The rewritten
        /// statements are joined with semicolons into a single string and run by the single-text
        /// ExecuteNonQuery, whose count is returned.
        /// </summary>
        private int ExcuteReplaceSQL(string commandText)
        {
            int num;
            using (OleDbConnection con = new OleDbConnection(ConnectionString))
            {
                if (con.State == ConnectionState.Closed)
                {
                    con.Open();
                }

                string strCmd = "";
                // Statements are separated on ';' with no regard for quotes, so a semicolon inside
                // a string literal splits that statement.
                string[] update = commandText.Split(';');
                for (int i = 0; i < update.Length; i++)
                {
                    string up = update[i];
                    if (up.ToLower().Contains("replace(") && up.Trim().ToLower().StartsWith("update"))
                    {
                        Hashtable ht = new Hashtable();
                        int j = 0;
                        string newset = "";
                        string keepset = "";
                        string sqlup = "";

                        // startIndex points just past the first "set" in the statement and
                        // endIndex at the first "where", or at the end when there is none. For
                        // update t set a = replace(b,'x','y'), c = 1 where d = 2, setSql becomes a
                        // = replace(b,'x','y'), c = 1.
                        int startIndex = up.ToLower().IndexOf("set") + 3;
                        int endIndex = up.ToLower().IndexOf("where");
                        endIndex = endIndex == -1 ? up.Length : endIndex;
                        int leng = endIndex - startIndex;
                        string setSql = up.Substring(startIndex, leng).Trim();
                        // Cutting "set …" out of the statement and turning "update" into "select *
                        // from " gives the query for the rows to rewrite. The example becomes
                        // select * from  t where d = 2, which keeps the original WHERE filter.
                        string selectsql = Regex.Replace(up.Replace(up.Substring(startIndex - 3, leng + 3), ""), "update", "select * from ", RegexOptions.IgnoreCase);

                        // Splitting on commas breaks each replace call into three pieces: a =
                        // replace(b, 'x', and 'y'). The loop consumes the two pieces that follow a
                        // replace piece as the old and new strings. Each replace must therefore
                        // have exactly three arguments, with no commas inside them.
                        string[] setArray = setSql.Split(',');
                        for (int k = 0; k < setArray.Length; k++)
                        {
                            string str = setArray[k];
                            if (str.ToLower().Contains("replace("))
                            {
                                string[] kv = str.Split('=');
                                string[] p = new string[4];
                                p[0] = kv[0].Trim();
                                // p holds the target column, the source column named inside
                                // replace(, the old text and the new text, with quotes and the
                                // closing parenthesis stripped. For the example: a, b, x, y.
                                p[1] = Regex.Replace(kv[1], @"replace\(", "", RegexOptions.IgnoreCase).Trim();
                                k++;
                                p[2] = setArray[k].Trim().Replace("'", "");
                                k++;
                                p[3] = setArray[k].Trim().Replace(")", "").Replace("'", "");
                                ht.Add(j, p);
                                j++;
                            }
                            else
                            {
                                // Assignments without replace are kept verbatim. Each one keeps
                                // its trailing comma so that the per-row replace assignments can
                                // be appended after it.
                                keepset += str + ",";
                            }
                        }
                        DataTable dt = ExecuteDatatable(selectsql);
                        foreach (DataRow row in dt.Rows)
                        {
                            newset = keepset;
                            for (int s = 0; s < j; s++)
                            {
                                var p = ht[s] as string[];
                                // The source column must appear in the select * result, or the row
                                // indexer throws. Its current value is converted to text before
                                // the replacement.
                                string colname = row[p[1]].ToString();
                                string old = p[2];
                                string news = p[3];
                                // Single quotes in the replaced value are doubled so the value
                                // stays a valid SQL string literal. Every column rewritten this
                                // way is written back as a quoted string.
                                newset = newset + p[0] + " = '" + colname.Replace(old, news).Replace("'", "''") + "',";
                            }
                            newset = newset.Substring(0, newset.Length - 1);
                            // Each generated UPDATE targets one row by its id column, so the table
                            // must have a column named id. The value is written as a quoted string
                            // literal.
                            var id = row["id"].ToString();
                            sqlup += up.Substring(0, startIndex) + " " + newset + " where id = '" + id + "';";
                        }
                        strCmd += sqlup;
                    }
                    else
                    {
                        // Statements without replace are passed through unchanged. The empty piece
                        // after a trailing semicolon adds one more bare ";".
                        strCmd = strCmd + up + ";";
                    }
                }
                int i2 = ExecuteNonQuery(strCmd);
                con.Close();
                num = i2;
            }
            return num;
        }
        #endregion

        #region 批量执行不返回结果集的sql语句（使用事务）
        /// <summary>
        /// 批量执行不返回结果集的sql语句（单条提交）
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public int ExcuteNonQueryByTrans(string commandText)
        {
            var cmd = new OleDbCommand();
            try
            {
                cmd.Connection = new OleDbConnection(this.ConnectionString);
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = this.CommandTimeout;
                cmd.CommandText = commandText;

                cmd.Connection.Open();
                var trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;
                int num = cmd.ExecuteNonQuery();
                cmd.Transaction.Commit();
                cmd.Parameters.Clear();
                return num;
            }
            catch (OleDbException ex)
            {
                try
                {
                    cmd.Transaction.Rollback();
                }
                finally
                {
                    throw ex;
                }
            }
            finally
            {
                try
                {
                    cmd.Connection.Close();
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }
                catch (Exception fex)
                {
                    MyException.HandleException("0000", "1111", fex, true);
                }
            }
        }
        #endregion

        #region 批量执行不返回结果集的sql语句（使用事务）
        /// <summary>
        /// 批量执行不返回结果集的sql语句（单条提交）
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public int ExcuteNonQueryByTrans(List<string> commandTextList)
        {
            // Each non-empty statement gets its own transaction, committed right after it runs. A
            // failing statement is rolled back alone, while statements committed earlier stay
            // applied. Failure messages are collected, and one MyException is thrown only after
            // the connection has been released. The count covers successful statements and is
            // returned only when none failed.
            var num = 0;
            var exsb = new StringBuilder();
            var cmd = new OleDbCommand();
            cmd.Connection = new OleDbConnection(this.ConnectionString);
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = this.CommandTimeout;
            try
            {
                cmd.Connection.Open();
                foreach (string commandText in commandTextList)
                {
                    if (!string.IsNullOrEmpty(commandText))
                    {
                        try
                        {
                            var trans = cmd.Connection.BeginTransaction();
                            cmd.Transaction = trans;
                            cmd.CommandText = commandText;
                            num += cmd.ExecuteNonQuery();
                            cmd.Transaction.Commit();
                        }
                        catch (OleDbException mye)
                        {
                            try
                            {
                                // A rollback failure is handed to HandleException so that it
                                // cannot hide the statement error, which is still recorded on the
                                // next line.
                                cmd.Transaction.Rollback();
                            }
                            catch (Exception ex)
                            {
                                MyException.HandleException("0000", "1111", ex, true);
                            }
                            exsb.AppendFormat("执行语句错误:{0}出现错误:{1};\r\n", commandText, mye.Message);
                        }
                        finally
                        {
                            // Clearing in finally leaves the shared command without parameters
                            // before the next statement, whether or not this one succeeded.
                            cmd.Parameters.Clear();
                        }
                    }
                }
            }
            finally
            {
                try
                {
                    if (cmd.Connection.State != ConnectionState.Closed)
                    {
                        cmd.Connection.Close();
                    }
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }
                catch (Exception fex)
                {
                    MyException.HandleException("0000", "1111", fex, true);
                }
            }
            if (exsb.Length > 0)
            {
                throw new MyException(exsb.ToString());
            }
            return num;
        }
        #endregion

        #region 批量执行不返回结果集的sql语句（使用事务）
        /// <summary>
        /// 批量执行不返回结果集的sql语句（单条提交）
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public int ExcuteNonQueryByTrans(List<string> commandTextList, int frequence, Delegate callback, params object[] args)
        {
            var ex = "";

            var num = 0;
            var cmd = new OleDbCommand();
            try
            {
                cmd.Connection = new OleDbConnection(ConnectionString);
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = CommandTimeout;

                cmd.Connection.Open();
                foreach (string commandText in commandTextList)
                {
                    if (commandText != "")
                    {
                        try
                        {
                            cmd.CommandText = commandText;
                            num += cmd.ExecuteNonQuery();
                        }
                        catch (OleDbException mye)
                        {
                            try
                            {
                                cmd.Transaction.Rollback();
                            }
                            catch (Exception ex1)
                            {
                                MyException.HandleException("0000", "1111", ex1, true);
                            }
                            ex += "执行sql失败：" + mye.Message + "\r\n";
                        }
                        finally
                        {
                            cmd.Parameters.Clear();
                            // The command text is reset so that a failure in the next iteration
                            // cannot run the previous statement again through the shared command.
                            cmd.CommandText = "";
                            if (callback != null)
                                callback.DynamicInvoke(args);
                        }
                    }
                }
            }
            finally
            {
                try
                {
                    cmd.Connection.Close();
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }
                catch (Exception fex)
                {
                    MyException.HandleException("0000", "1111", fex, true);
                }
            }
            if (ex != "")
            {
                throw new MyException(ex);
            }
            return num;
        }
        #endregion

        #region 执行 select 语句并返回 dataset
        /// <summary>
        /// The connection is opened here, so Fill leaves it open and the finally block closes it.
        /// Fill puts the results in the first table of the DataSet; a statement that returns no
        /// result set leaves the DataSet without tables.
        /// </summary>
        public DataSet ExecuteDataset(string commandText)
        {
            DataSet ds = new DataSet();
            using (OleDbConnection con = new OleDbConnection(ConnectionString))
            {
                try
                {
                    if (con.State == ConnectionState.Closed)
                    {
                        con.Open();
                    }
                    OleDbDataAdapter da = new OleDbDataAdapter();
                    OleDbCommand cmd = new OleDbCommand(commandText, con);
                    cmd.CommandTimeout = CommandTimeout;
                    da.SelectCommand = cmd;
                    da.Fill(ds);
                }
                finally
                {
                    con.Close();
                }
            }
            return ds;
        }
        #endregion

        #region 执行 select 语句并返回 DataTable
        /// <summary>
        /// Passing a literal null binds to the params overload with paras set to null, because null
        /// cannot convert to bool. That overload then adds no parameters.
        /// </summary>
        public DataTable ExecuteDatatable(string commandText, bool islower = false)
        {
            return ExecuteDatatable(commandText, null);
        }
        #endregion

        #region 执行 select 语句并返回 DataTable
        /// <summary>
        /// The OLE DB provider binds parameters by position to ? placeholders in command text, so
        /// the order of paras must match their order in commandText; their names do not affect
        /// binding.
        /// </summary>
        public DataTable ExecuteDatatable(string commandText, params DbParameter[] paras)
        {
            using (OleDbConnection conn = new OleDbConnection(this.ConnectionString))
            {
                try
                {
                    conn.Open();

                    DataTable resultDt = new DataTable();
                    OleDbDataAdapter dapt = new OleDbDataAdapter();
                    OleDbCommand cmd = new OleDbCommand(commandText, conn);
                    if (paras != null)
                    {
                        cmd.Parameters.AddRange(paras);
                    }
                    cmd.CommandTimeout = this.CommandTimeout;
                    dapt.SelectCommand = cmd;
                    dapt.Fill(resultDt);
                    // Returning from inside try still runs the finally block, so the connection is
                    // closed before the caller gets the filled table.
                    return resultDt;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region 返回第一行数据
        /// <summary>
        /// Returns null when the query yields no table or no rows. The returned row still belongs
        /// to the DataTable of the filled DataSet.
        /// </summary>
        public DataRow ExecuteDatarow(string commandText)
        {
            DataSet dst = this.ExecuteDataset(commandText);
            if (dst.Tables.Count > 0 && dst.Tables[0].Rows.Count > 0)
            {
                return dst.Tables[0].Rows[0];
            }
            return null;
        }
        #endregion

        #region 返回查询语句中的第1列和第1行，忽略其他的
        /// <summary>
        /// Returns the first column of the first row. The result is null when there are no rows and
        /// DBNull.Value when that value is NULL in the database. Exceptions other than MyException
        /// pass through unchanged. Cleanup errors in finally are reported rather than rethrown, so
        /// they cannot replace the original exception.
        /// </summary>
        public object ExecuteScalar(string commandText)
        {
            OleDbCommand cmd = new OleDbCommand();
            try
            {
                cmd.Connection = new OleDbConnection(this.ConnectionString);
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = this.CommandTimeout;
                cmd.CommandText = commandText;

                cmd.Connection.Open();
                object result = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return result;
            }
            catch (MyException ex)
            {
                throw ex;
            }
            finally
            {
                try
                {
                    cmd.Connection.Close();
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }
                catch (Exception fex)
                {
                    MyException.HandleException("0000", "1111", fex, true);
                }
            }
        }

        /// <summary>
        /// 返回查询语句中的第1列和第1行(string)，忽略其他的
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public string ExecuteScalarString(string commandText)
        {
            // Both null and DBNull give an empty string, since DBNull.ToString() is empty. Callers
            // therefore cannot tell "no row" from "NULL value".
            object obj = this.ExecuteScalar(commandText);
            if (obj == null)
            {
                return "";
            }
            return obj.ToString();
        }
        #endregion

        #region 获取指定表格中指定字段的下一个可用值
        /// <summary>
        /// Reads max(column)+1 from the table. For an empty table the maximum is NULL,
        /// ExecuteScalarString returns "" and the result is 1; a maximum of 41 gives "42" and so
        /// 42. A non-integer result such as 3.5 makes int.Parse throw FormatException.
        /// </summary>
        public int GetPK(string tableName, string columnName)
        {
            string sqlMax = "select max(" + columnName + ")+1 as col from " + tableName;
            string next = this.ExecuteScalarString(sqlMax);
            return next == "" ? 1 : int.Parse(next);
        }

        public int GetPK(string tableName, string columnName, int minValue, int maxValue)
        {
            return -1;
        }
        #endregion

        #region 返回刚刚插入的数据自动生成的 id 列（自动增长的）
        /// <summary>
        /// A null scalar maps to int.MinValue. A MyException is written to the console and maps to
        /// -1. Other exceptions, such as OleDbException from the query itself, reach the caller.
        /// </summary>
        public int GetInsertedPK(string tableName)
        {
            try
            {
                object obj = this.ExecuteScalar("SELECT IDENT_CURRENT('" + tableName + "')");
                if (obj == null)
                {
                    return int.MinValue;
                }
                else
                {
                    return int.Parse(obj.ToString());
                }
            }
            catch (MyException e)
            {
                Console.WriteLine("Generic Exception Handler: {0}", e.ToString());
                return -1;
            }
        }
        #endregion

        #region 产生不重复的流水号
        /// <summary>
        /// Delegates with an amplitude of 100.
        /// </summary>
        public string GetIndexId(string tableName, string columnName, string m_where)
        {
            return GetIndexId(tableName, columnName, m_where, 100);
        }

        public string GetIndexId(string tableName, string columnName, string m_where, int amplitude)
        {
            return "Error";
        }
        #endregion

        #region 检査表格中是否有指定的记录存在
        /// <summary>
        /// True when the matching row count is at least one; it takes the same m_where text as
        /// DataRowCount.
        /// </summary>
        public bool DataRowExists(string tableName, string m_where)
        {
            int n = this.DataRowCount(tableName, m_where);
            if (n > 0) { return true; }
            else { return false; }
        }
        #endregion

        #region 统计表格中指数记录的数量
        /// <summary>
        /// m_where is inserted verbatim after WHERE, so it must be a non-empty condition; an empty
        /// one leaves a bare "where" and the query fails. The count comes back as text and is
        /// parsed into an int.
        /// </summary>
        public int DataRowCount(string tableName, string m_where)
        {
            string sqlCount = "select count(*) as 'count' from " + tableName + " where " + m_where;
            int n = int.Parse(this.ExecuteScalarString(sqlCount));
            return n;
        }
        #endregion

        #region 新建一个 GUID
        /// <summary>
        /// Guid.ToString() without a format gives 32 hex digits in hyphenated groups without
        /// braces, so the check always adds them. The result looks like
        /// {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX} in upper case.
        /// </summary>
        public string NewGUID()
        {
            string guid = Guid.NewGuid().ToString().ToUpper();
            if (guid.IndexOf("{") != 0)
            {
                return "{" + guid + "}";
            }
            return guid;
        }
        #endregion

        #region 数据库连接测试
        /// <summary>
        /// Returns true when the connection opens and false otherwise. errorInfo is written only on
        /// failure and keeps the caller's value on success. The outer catches cover exceptions
        /// thrown while the using block disposes the connection.
        /// </summary>
        public bool TestingConnection(ref string errorInfo)
        {
            try
            {
                using (OleDbConnection conn = new OleDbConnection(this.ConnectionString))
                {
                    try
                    {
                        conn.Open();
                        if (conn.State == ConnectionState.Open)
                        {
                            return true;
                        }
                        return false;
                    }
                    catch (Exception ex)
                    {
                        errorInfo = ex.Message;
                        return false;
                    }
                }
            }
            catch (MyException myex)
            {
                errorInfo = myex.Message;
                return false;
            }
            catch (Exception e)
            {
                errorInfo = e.Message;
                return false;
            }
        }
        #endregion

        #region 获取数据库搜有表
        public DataTable GetTables()
        {
            // OLE DB restrictions for the Tables rowset are, in order, catalog, schema, table name
            // and table type. Restricting the type to "TABLE" returns user tables and leaves out
            // views and system tables.
            string[] restrictions = { null, null, null, "TABLE" };
            using (OleDbConnection conn = new OleDbConnection(this.ConnectionString))
            {
                DataTable dt = null;
                try
                {
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }
                    dt = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, restrictions);
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    if (conn != null)
                    {
                        conn.Dispose();
                    }
                }
                // The schema table is a detached DataTable, so it stays usable after the
                // connection is closed.
                return dt;
            }
        }
        #endregion

        #region 获取数据库指定表的列
        public DataTable GetTableColumns(string tableName)
        {
            // Only the table-name slot is set, so a null tableName returns the columns of every
            // table.
            string[] restrictions = { null, null, tableName, null };
            using (OleDbConnection conn = new OleDbConnection(this.ConnectionString))
            {
                DataTable dt = null;
                try
                {
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }
                    dt = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, restrictions);
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    if (conn != null)
                    {
                        conn.Dispose();
                    }
                }
                return dt;
            }
        }
        #endregion

        #region 通过存储过程访问数据库
        public int ExecuteNonQueryProcedureByParamters(string procedure, Hashtable cmdParams, bool IsAsynchronous = false)
        {
            throw new NotImplementedException();
        }
        #endregion
        
        #region 系统构造
        /// <summary>
        /// Sql
        /// 取得日期部分的SQL
        /// </summary>
        public string GetSubSqlDate(string colname, DateFormatType type)
        {
            switch (type)
            {

                case DateFormatType.YYYY_MM_DD:
                    return string.Format("FormatDateTime({0} ,2)", colname);
                case DateFormatType.YYYYMMDD:
                default:
                    return string.Format("Str(year({0}))+iif(len(ltrim(Str(month({0})))) =1 ,\"0\",\"\")+ltrim(Str(month({0})))+iif(len(ltrim(Str(day({0})))) =1 ,\"0\",\"\")+ltrim(Str(day({0})))", colname);
            }
        }
        #endregion

        #region /*--OleDbHelper专属--*/
        /// <summary>
        /// 判断表格是否存在
        /// </summary>
        public bool TableExists(string tableName)
        {
            DataTable dt = GetDbSchemaTable(OleDbSchemaGuid.Tables, tableName);
            // The Tables rowset is queried without a type restriction, so a view with that name
            // also counts as existing.
            return dt != null && dt.Rows.Count > 0;
        }
        #endregion

        #region 获取表架构
        
        /// <summary>
        /// 获取表定义
        /// </summary>
        public DataTable GetDbSchemaTable_Old(string tableName)
        {
            throw new Exception("该功能GetTables未实现。");
        }

        /// <summary>
        /// 获取表定义
        /// </summary>
        public DataTable GetDbSchemaTable(Guid oleDbSchemaGuid, string tableName)
        {
            DataTable dt = null;
            // The Primary_Keys rowset takes only three restrictions (catalog, schema, table),
            // while Tables and Columns take four. The array length therefore depends on the
            // rowset, since supplying more restrictions than a rowset supports makes the provider
            // throw.
            var restrictions = oleDbSchemaGuid == OleDbSchemaGuid.Primary_Keys ? new object[] { null, null, tableName } : new object[] { null, null, tableName, null };
            using (OleDbConnection conn = new OleDbConnection(ConnectionString))
            {
                try
                {
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }
                    dt = conn.GetOleDbSchemaTable(oleDbSchemaGuid, restrictions);
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Builds a TableSchema from two rowsets. Column rows give names and types, and key rows
        /// mark primary-key columns through an added PRIMARYKEY flag column. For a table that
        /// doesn't exist both rowsets are empty, and a TableSchema without columns is returned.
        /// </summary>
        public TableSchema GetDbSchemaTable(string tableName)
        {
            TableSchema tbs = new TableSchema(tableName);
            DataTable dtProperty = GetDbSchemaTable(OleDbSchemaGuid.Columns, tableName);
            DataTable dtpri = GetDbSchemaTable(OleDbSchemaGuid.Primary_Keys, tableName);
            // The array is sized by the number of column rows and filled by ordinal position
            // further down. The ordinals must therefore run 1 to N without gaps for every slot to
            // be set.
            MyDataColumn[] mdcs = new MyDataColumn[dtProperty.Rows.Count];
            try
            {
                // PRIMARYKEY is added to the columns rowset with a default of 0, so every column
                // starts as non-key. Each name found in the primary-key rowset sets the flag to 1,
                // which also covers every part of a composite key.
                var pridc = new DataColumn("PRIMARYKEY");
                pridc.DataType = System.Type.GetType("System.Int32");
                pridc.DefaultValue = 0;
                dtProperty.Columns.Add(pridc);
                foreach (DataRow dr in dtpri.Rows)
                {
                    var checkpriname = dr["COLUMN_NAME"].ToString();
                    foreach (DataRow setdr in dtProperty.Select("COLUMN_NAME='" + checkpriname + "'"))
                    {
                        setdr["PRIMARYKEY"] = 1;
                    }
                }
                foreach (DataRow dr in dtProperty.Rows)
                {
                    MyDataColumn mdc = new MyDataColumn(dr["COLUMN_NAME"].ToString().Trim(), "");
                    mdc.PrimaryKey = Convert.ToInt32(dr["PRIMARYKEY"]) > 0;
                    // DATA_TYPE is cast to the private enum. Codes that match none of its three
                    // members fall to the default branch and are treated as strings.
                    var datatype = (DataType)Convert.ToInt32(dr["DATA_TYPE"]);
                    switch (datatype)
                    {
                        case DataType.String:
                            mdc.DataType = DbDataType.String;
                            mdc.Length = Convert.ToInt32(dr["CHARACTER_MAXIMUM_LENGTH"]);
                            break;
                        case DataType.Numeric:
                            mdc.DataType = DbDataType.Numeric;
                            mdc.Precision = Convert.ToInt32(dr["NUMERIC_PRECISION"]);
                            mdc.Scale = Convert.ToInt32(dr["NUMERIC_SCALE"]);
                            break;
                        case DataType.DateTime:
                            mdc.DataType = DbDataType.DateTime;
                            break;
                        default:
                            mdc.DataType = DbDataType.String;
                            // Columns whose types have no character length report DBNull here, so
                            // their length becomes 0 instead of failing the conversion.
                            mdc.Length = dr["CHARACTER_MAXIMUM_LENGTH"] == DBNull.Value ? 0 : Convert.ToInt32(dr["CHARACTER_MAXIMUM_LENGTH"]);
                            break;
                    }
                    //mdcs 从0开始，而ORDINAL_POSITION从1开始
                    mdcs[Convert.ToInt32(dr["ORDINAL_POSITION"]) - 1] = mdc;
                }
                // Adding from the array, not from the rowset, makes ColumnCollection follow the
                // table's own column order.
                foreach (MyDataColumn mdc in mdcs)
                {
                    tbs.ColumnCollection.Add(mdc);
                }
            }
            finally
            {
                // Both schema tables are disposed even when building the TableSchema fails
                // partway.
                dtProperty.Dispose();
                dtpri.Dispose();
            }
            return tbs;
        }
        #endregion

        #region 建立新表和修改表
        
        /// <summary>
        /// 创建新表
        /// </summary>
        /// <param name="tableSchema">表定义结构</param>
        /// <returns>影响行</returns>
        public int CreateTable(TableSchema tableSchema)
        {
            // Converts to the interface so that both overloads share one DDL builder; TableSchema
            // must implement IDataTable<IDataColumn> for the cast to succeed.
            return CreateTable((IDataTable<IDataColumn>)tableSchema);
        }

        /// <summary>
        /// 创建新表
        /// </summary>
        /// <param name="tableSchema">表定</param>
        /// <returns>影响行数</returns>
        public int CreateTable(IDataTable<IDataColumn> tableSchema)
        {
            // Rejects input that would produce an invalid CREATE TABLE before any SQL is built.
            if (tableSchema == null)
            {
                throw new Exception("This tableSchema is null.");
            }
            if (tableSchema.TableName == "")
            {
                throw new Exception("This tableSchema's 'TableName' is null.");
            }
            if (tableSchema.ColumnCollection.Count == 0)
            {
                throw new Exception("This tableSchema has no data column.");
            }

            // Example: a Numeric identity primary key Id plus a string Name of length 20 gives
            // Create Table [T] ( [Id]  int identity(1,1)  not null Primary Key ,[Name] varchar(20)
            // ). Names are bracketed, so they may contain spaces.
            StringBuilder SqlBuilder = new StringBuilder("Create Table ");

            SqlBuilder.Append("[");
            SqlBuilder.Append(tableSchema.TableName);
            SqlBuilder.Append("] ( ");
            foreach (IDataColumn dc in tableSchema.ColumnCollection)
            {
                SqlBuilder.Append("[");
                SqlBuilder.Append(dc.ColumnName);
                SqlBuilder.Append("] ");

                switch (dc.DataType)
                {
                    case DbDataType.Numeric:
                        // Numeric identity columns get no numeric(p,s) type here, because their
                        // type comes from the identity clause added below.
                        if (!dc.Identity) { SqlBuilder.Append("numeric(" + dc.Precision + "," + dc.Scale + ") "); }
                        break;
                    case DbDataType.DateTime:
                        SqlBuilder.Append("datetime ");
                        break;
                    case DbDataType.Int:
                        SqlBuilder.Append("int ");
                        break;
                    default:
                        SqlBuilder.Append("varchar(" + dc.Length + ") ");
                        break;
                }
                // Every column except a Numeric identity gets its Default text appended as given,
                // unquoted. String defaults must therefore carry their own quotes.
                if (dc.DataType != DbDataType.Numeric || !dc.Identity)
                {
                    if (!string.IsNullOrEmpty(dc.Default))
                    {
                        SqlBuilder.Append(" default  ");
                        SqlBuilder.Append(dc.Default);
                    }
                }
                else
                {
                    SqlBuilder.Append(" int identity(1,1) ");
                }

                // Only one constraint is emitted per column, in the order primary key, unique, not
                // null. A primary key column is always marked not null.
                if (dc.PrimaryKey)
                {
                    SqlBuilder.Append(" not null Primary Key ");
                }
                else if (dc.Unique == true)
                {
                    SqlBuilder.Append(" Unique ");
                }
                else if (dc.NotNull == true)
                {
                    SqlBuilder.Append(" not null ");
                }

                SqlBuilder.Append(",");
            }
            // Trim removes commas only at the ends, which here means the comma after the last
            // column, before the closing parenthesis is added.
            string strSqlBuilder = SqlBuilder.ToString().Trim(new[] { ',' }) + " )";
            // The whole CREATE TABLE runs as one statement in its own transaction, and an
            // OleDbException from it reaches the caller.
            return ExcuteNonQueryByTrans(strSqlBuilder);
        }

        /// <summary>
        /// 修改表结构
        /// </summary>
        /// <param name="tableSchema">表定义结构</param>
        /// <returns>影响行</returns>
        public int AlterTable(TableSchema tableSchema)
        {
            return AlterTable((IDataTable<IDataColumn>)tableSchema);
        }

        /// <summary>
        /// 修改表结构
        /// </summary>
        /// <param name="tableSchema">表定</param>
        /// <returns>影响行数</returns>
        public int AlterTable(IDataTable<IDataColumn> tableSchema)
        {
            if (tableSchema == null)
            {
                throw new Exception("This tableSchema is null.");
            }
            if (tableSchema.TableName == "")
            {
                throw new Exception("This tableSchema's 'TableName' is null.");
            }
            if (tableSchema.ColumnCollection.Count == 0)
            {
                throw new Exception("This tableSchema has no data column.");
            }
            StringBuilder SqlBuilder = new StringBuilder();
            foreach (IDataColumn dc in tableSchema.ColumnCollection)
            {
                var state = dc.State;
                switch (state)
                {
                    case ColumnStateType.Add:
                        SqlBuilder.Append("alter Table ");
                        SqlBuilder.Append("[" + tableSchema.TableName + "]");
                        // Example: adding DateTime column Created with no default to table T
                        // produces alter Table [T] add [Created] datetime ; which runs with its
                        // trailing semicolon.
                        SqlBuilder.Append(" add ");
                        SqlBuilder.Append("[" + dc.ColumnName + "]");

                        switch (dc.DataType)
                        {
                            case DbDataType.Numeric:
                                // A Numeric identity is created as an int identity column with no
                                // default, matching the CreateTable mapping.
                                if (dc.Identity) { SqlBuilder.Append(" int identity(1,1) "); }
                                else
                                {
                                    SqlBuilder.Append("numeric(");
                                    SqlBuilder.Append(dc.Precision);
                                    SqlBuilder.Append(",");
                                    SqlBuilder.Append(dc.Scale);
                                    SqlBuilder.Append(") ");
                                    if (dc.Default != "") { SqlBuilder.Append(" default  " + dc.Default); }
                                }
                                break;
                            case DbDataType.DateTime:
                                SqlBuilder.Append(" datetime ");
                                if (dc.Default != "")
                                {
                                    SqlBuilder.Append(" default " + dc.Default);
                                }
                                else if (dc.Default != "")
                                {
                                    SqlBuilder.Append(" default " + dc.Default);
                                }
                                break;
                            default:
                                SqlBuilder.Append(" varchar(");
                                SqlBuilder.Append(dc.Length);
                                SqlBuilder.Append(" )");
                                if (dc.Default != "")
                                {
                                    SqlBuilder.Append(" default  " + dc.Default);
                                }
                                break;
                        }

                        // Same single-constraint priority as CreateTable: primary key, then
                        // unique, then not null.
                        if (dc.PrimaryKey)
                        {
                            SqlBuilder.Append(" not null Primary key");
                        }
                        else if (dc.Unique.Equals(true))
                        {
                            SqlBuilder.Append(" Unique ");
                        }
                        else if (dc.NotNull.Equals(true))
                        {
                            SqlBuilder.Append(" not null ");
                        }
                        SqlBuilder.Append("; ");
                        break;
                    case ColumnStateType.Drop:
                        SqlBuilder.Append(GetDropDataColumnSQL(tableSchema.TableName, dc.ColumnName));
                        break;
                }
                // A Drop whose table or column name is empty contributes no text, so nothing runs
                // for it. Clearing the builder keeps each column's statement separate.
                if (SqlBuilder.Length > 0)
                {
                    ExcuteNonQueryByTrans(SqlBuilder.ToString());
                    SqlBuilder.Clear();
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns an empty string when either name is null or empty, which lets the caller skip
        /// execution. For example, T and Old give alter Table [T] drop Column [Old];.
        /// </summary>
        private string GetDropDataColumnSQL(string tableName, string columnName)
        {
            if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(columnName))
            {
                return "";
            }
            return string.Format("alter Table [{0}] drop Column [{1}];", tableName, columnName);
        }
        #endregion

        #region 维护工具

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
            get { throw new System.NotImplementedException(); }
        }

        public string GetAttachDataBaseSQL(string filepath, string alias, string attachpwd)
        {
            throw new NotImplementedException();
        }

        public IDatabaseAccess GetBackHelper(string backfilepath, string backpwd)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ORM

        public string GetReIndexSQL(string tablename)
        {
            throw new NotImplementedException();
        }

        public string GetClearTableSQL(string tablename)
        {
            throw new NotImplementedException();
        }

        public System.Collections.Hashtable GetORMUpdateSQLHashtable(IList<object> objs, Type type, string tableName, string primaryKey)
        {
            throw new NotImplementedException();
        }

        public System.Collections.Hashtable GetORMUpdateSQLHashtable(object obj, Type type, string tableName, string primaryKey)
        {
            throw new NotImplementedException();
        }

        public Hashtable GetORMInsertSQLHashtable(IList<object> objs, Type type, string tableName)
        {
            throw new NotImplementedException();
        }

        public Hashtable GetORMInsertSQLHashtable(object obj, Type type, string tableName)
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

        public int InsertObject2Relation(object obj, Type type, string tableName)
        {
            throw new NotImplementedException();
        }

        public int BatchInsertObjects2Relation(IList<object> objs, Type type, string tableName)
        {
            throw new NotImplementedException();
        }

        public int UpdateObject2Realtion(object obj, Type type, string tableName, string primaryKey)
        {
            throw new NotImplementedException();
        }

        public int BatchUpdateObjects2Realtion(IList<object> objs, Type type, string tableName, string primaryKey)
        {
            throw new NotImplementedException();
        }

        #endregion

        public string GetSumData(string sql, string sumCol)
        {
            throw new NotImplementedException();
        }

        public string GetDBVersion()
        {
            throw new NotImplementedException();
        }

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

        /// <summary>
        /// Members are compared with the numeric DATA_TYPE codes from the OLE DB Columns rowset in
        /// GetDbSchemaTable. Any code not listed here is mapped to a string column there.
        /// </summary>
        private enum DataType
        {
            String = 130,
            Numeric = 131,
            DateTime = 7,
        }
    }
}
