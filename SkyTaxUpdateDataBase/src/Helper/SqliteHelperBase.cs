/*
 * Static helpers that run SQL against SQLite through System.Data.SQLite, most opening their own
 * connection from a connection string and closing and disposing it before returning. The
 * string-based PrepareCommand gives each command a fresh, unopened connection; the parameter-based
 * one opens a caller's connection if needed, attaches an optional transaction and adds parameters.
 * Execution methods cover single statements, lists on one connection, per-batch or all-in-one
 * transactions, and Hashtables mapping SQL text to lists of parameter arrays; queries return
 * DataSet, DataTable, DataRow, scalar or reader. SQLite errors resurface as MyException, and list
 * methods gather per-statement messages and throw them together at the end.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Collections;

namespace Sky.Tax.UpdateDataBase.Helper
{
    internal sealed class SqliteHelperBase
    {
        /// <summary>
        /// 根据连接字符串创建连接对象（不打开）
        /// </summary>
        /// <param name="m_connectionString"></param>
        /// <returns></returns>
        public static SQLiteConnection Cn(string m_connectionString)
        {
            // Returns null for an empty string and never opens the connection; callers open it
            // themselves, and a null string throws on Length before any connection is made.
            string connectionString = "";
            SQLiteConnection Cn = null;
            if (m_connectionString.Length > 0)
            {
                Cn = new SQLiteConnection();
                connectionString = m_connectionString;
                Cn.ConnectionString = connectionString;
            }
            return Cn;
        }

        /// <summary>
        /// 给Command配置连接、T-SQL语句但不执行。
        /// </summary>
        /// <param name="m_connectionString"></param>
        /// <param name="command"></param>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="commandTimeout"></param>
        static private void PrepareCommand(string m_connectionString, SQLiteCommand command, CommandType commandType, string commandText, int commandTimeout)
        {
            // Each call creates a new connection object, so the callers' finally blocks close and
            // dispose command.Connection as well as the command itself.
            command.Connection = Cn(m_connectionString);
            command.CommandText = commandText;
            command.CommandTimeout = commandTimeout;
            command.CommandType = commandType;
        }

        /// <summary>
        /// 执行SQLite语句
        /// </summary>
        /// <param name="m_connectionString"></param>
        /// <param name="commandText"></param>
        /// <param name="commandTimeout"></param>
        /// <returns>影响行数</returns>
        public static int ExecuteNonQuery(string m_connectionString, string commandText, int commandTimeout)
        {
            // Runs one statement with no transaction and returns SQLite's count of affected rows.
            SQLiteCommand command = new SQLiteCommand();
            try
            {
                PrepareCommand(m_connectionString, command, CommandType.Text, commandText, commandTimeout);
                command.Connection.Open();
                int val = command.ExecuteNonQuery();
                command.Parameters.Clear();
                return val;
            }
            catch (SQLiteException e)
            {
                // Only the SQLite message is kept; the original exception object is not passed on.
                throw new MyException(e.Message);
            }
            catch (MyException e)
            {
                throw e;
            }
            finally
            {
                // Cleanup failures are swallowed so they cannot replace the result or the
                // exception already on its way out.
                try
                {
                    command.Connection.Close();
                    command.Connection.Dispose();
                    command.Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// 执行列表中的语句，所有语句用同一个数据库连接
        /// </summary>
        /// <param name="m_connectionString"></param>
        /// <param name="commandTextList"></param>
        /// <param name="commandTimeout"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string m_connectionString, List<string> commandTextList, int commandTimeout)
        {
            // Runs every non-empty statement on one open connection without a transaction, so each
            // succeeds or fails on its own. For ["A", "", "B"] where B fails: A runs and its rows
            // are added, "" is skipped, B's message is appended, and after cleanup a MyException
            // carrying B's message is thrown, discarding the sum while A's change stays in the
            // database.
            int valSum = 0;
            string errMsg = "";
            SQLiteCommand command = new SQLiteCommand();
            try
            {
                PrepareCommand(m_connectionString, command, CommandType.Text, "", commandTimeout);
                command.Connection.Open();
                foreach (string commandText in commandTextList)
                {
                    if (commandText != "")
                    {
                        try
                        {
                            command.CommandText = commandText;
                            valSum += command.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            // Errors are collected instead of thrown so the remaining statements
                            // still run; each message ends with CRLF.
                            errMsg += e.Message + "\r\n";
                        }
                        finally
                        {
                            command.Parameters.Clear();
                        }
                    }
                }
            }
            finally
            {
                try
                {
                    command.Connection.Close();
                    command.Connection.Dispose();
                    command.Dispose();
                }
                catch (Exception e)
                {
                    // Cleanup failures go to MyException.HandleException rather than being thrown,
                    // so they do not mask the collected errors.
                    MyException.HandleException("0000", "1111", e, true);
                }
            }
            // Thrown after the connection is closed; the sum of affected rows is returned only
            // when every statement succeeded.
            if (errMsg != "")
            {
                throw new MyException(errMsg);
            }
            return valSum;
        }

        /// <summary>
        /// 以同一个SQLiteCommand对象，不同的事务，执行sql
        /// </summary>
        /// <param name="m_connectionString"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="sqlList"></param>
        /// <returns></returns>
        public static int ExcuteNonQueryByTrans(string m_connectionString, int commandTimeout, Hashtable sqlList)
        {
            // Each Hashtable key is SQL text and each value must be a List<SQLiteParameter[]>; the
            // statement runs once per parameter array, each run in its own transaction committed
            // right away. Hashtable enumeration order is not insertion order, so statements under
            // different keys run in no guaranteed order.
            int valSum = 0;
            string errMsg = "";
            using (SQLiteConnection con = new SQLiteConnection(m_connectionString))
            {
                con.Open();
                using (SQLiteCommand command = new SQLiteCommand())
                {
                    command.CommandTimeout = commandTimeout;
                    foreach (DictionaryEntry objSql in sqlList)
                    {
                        try
                        {
                            string cmdTxt = objSql.Key.ToString();
                            // A value of another type fails this cast; the InvalidCastException is
                            // caught below and recorded against that key.
                            List<SQLiteParameter[]> paraArrayList = (List<SQLiteParameter[]>)objSql.Value;
                            foreach (SQLiteParameter[] para in paraArrayList)
                            {
                                using (SQLiteTransaction tx = con.BeginTransaction())
                                {
                                    // The command is reused across runs, so old parameters are
                                    // cleared before PrepareCommand adds the next array.
                                    command.Parameters.Clear();
                                    PrepareCommand(command, con, tx, cmdTxt, para);
                                    valSum += command.ExecuteNonQuery();
                                    // A failing run skips this Commit and leaves the inner loop,
                                    // so later parameter arrays under the same key are not run,
                                    // while runs already committed stay; the next key is still
                                    // tried.
                                    command.Transaction.Commit();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Messages name the failing SQL key so the combined MyException shows
                            // which statements failed.
                            errMsg += "执行" + objSql.Key + "失败：" + e.Message + "\r\n";
                        }
                    }
                }
            }
            if (errMsg != "")
            {
                throw new MyException(errMsg);
            }
            return valSum;
        }

        /// <summary>
        /// 在事务中执行一条语句
        /// </summary>
        /// <param name="m_connectionString"></param>
        /// <param name="commandText"></param>
        /// <param name="commandTimeout"></param>
        /// <returns>受影响的行数</returns>
        public static int ExcuteNonQueryByTrans(string m_connectionString, string commandText, int commandTimeout)
        {
            // Opens a connection, runs one statement inside a transaction and commits it,
            // returning the affected-row count.
            SQLiteCommand command = new SQLiteCommand();
            try
            {
                PrepareCommand(m_connectionString, command, CommandType.Text, commandText, commandTimeout);
                command.Connection.Open();
                SQLiteTransaction trans = command.Connection.BeginTransaction();
                command.Transaction = trans;
                int val = command.ExecuteNonQuery();
                command.Transaction.Commit();
                command.Parameters.Clear();

                return val;
            }
            catch (MyException e)
            {
                // Only MyException is caught here, so a SQLiteException from ExecuteNonQuery
                // passes on unchanged after the finally block closes the connection; the finally
                // on this line rethrows e even if Rollback itself throws.
                try { command.Transaction.Rollback(); }
                finally { throw e; }
            }
            finally
            {
                try
                {
                    command.Connection.Close();
                    command.Connection.Dispose();
                    command.Dispose();
                }
                catch (Exception e)
                {
                    MyException.HandleException("0000", "1111", e, true);
                }
            }
        }

        /// <summary>
        /// 在事务中执行一条语句。先执行一句相对独立的语句
        /// </summary>
        /// <param name="m_connectionString"></param>
        /// <param name="commandText"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="beforetranscommand"></param>
        /// <returns>受影响的行数</returns>
        public static int ExcuteNonQueryByTrans(string m_connectionString, string commandText, int commandTimeout, string beforetranscommand)
        {
            // Runs beforetranscommand first on the same connection outside any transaction,
            // discarding its row count, then runs commandText inside a transaction; the first
            // statement's effect stays even if the second fails or is rolled back.
            SQLiteCommand command = new SQLiteCommand();
            try
            {
                // The command is prepared with the pre-statement text; CommandText is swapped only
                // after it has run.
                PrepareCommand(m_connectionString, command, CommandType.Text, beforetranscommand, commandTimeout);
                command.Connection.Open();
                command.ExecuteNonQuery();
                command.Parameters.Clear();
                command.CommandText = commandText;
                SQLiteTransaction trans = command.Connection.BeginTransaction();
                command.Transaction = trans;
                int val = command.ExecuteNonQuery();
                command.Transaction.Commit();
                command.Parameters.Clear();

                return val;
            }
            catch (MyException e)
            {
                try { command.Transaction.Rollback(); }
                finally { throw e; }
            }
            finally
            {
                try
                {
                    command.Connection.Close();
                    command.Connection.Dispose();
                    command.Dispose();
                }
                catch (Exception e)
                {
                    MyException.HandleException("0000", "1111", e, true);
                }
            }
        }

        /// <summary>
        /// 按照指定频率。执行具有事务的语句（要么全部执行，要么全部不执行）（分批次使用事务）
        /// </summary>
        /// <param name="m_connectionString"></param>
        /// <param name="commandTextList"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="frequence"></param>
        /// <param name="callback"></param>
        /// <param name="args"></param>
        /// <returns>受影响的行数</returns>
        public static int ExcuteNonQueryByTrans(string m_connectionString, List<string> commandTextList, int commandTimeout, int frequence, Delegate callback, params object[] args)
        {
            // Appends non-empty statements into one text and, each time frequence statements have
            // gathered, runs them as one command in its own transaction. A failed batch is rolled
            // back, its message saved, and later batches still run. With 5 statements and
            // frequence 2, batches are statements 1–2 and 3–4 inside the loop and statement 5
            // after it, and callback is invoked three times. frequence must be positive: zero
            // makes the modulo throw DivideByZeroException.
            string errMsg = "";
            int valSum = 0;
            int count = 0;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            SQLiteCommand command = new SQLiteCommand();
            PrepareCommand(m_connectionString, command, CommandType.Text, "", commandTimeout);
            command.Connection.Open();
            try
            {
                foreach (string commandText in commandTextList)
                {
                    if (commandText != "")
                    {
                        // Nothing is inserted between texts, so each statement must carry its own
                        // terminator for the joined batch to parse as separate statements.
                        sb.Append(commandText);
                        count++;
                        if ((count % frequence) == 0)
                        {
                            try
                            {
                                SQLiteTransaction trans = command.Connection.BeginTransaction();
                                command.Transaction = trans;
                                command.CommandText = sb.ToString();
                                valSum += command.ExecuteNonQuery();
                                command.Transaction.Commit();
                            }
                            catch (SQLiteException e)
                            {
                                try { command.Transaction.Rollback(); }
                                catch (Exception ex)
                                {
                                    MyException.HandleException("0000", "1111", ex, true);
                                }
                                errMsg += "执行sql失败：" + e.Message + "\r\n";
                            }
                            finally
                            {
                                // Resetting the buffer and counter in finally starts the next
                                // batch empty whether this one committed or not.
                                sb.Remove(0, sb.Length);
                                count = 0;
                                command.CommandText = "";
                                command.Parameters.Clear();
                                // The callback runs after every batch, successful or not, with the
                                // same args each time through DynamicInvoke, so its parameter list
                                // must match args.
                                if (callback != null) callback.DynamicInvoke(args);
                            }
                        }
                    }
                }
                // Runs the leftover statements that did not fill a whole batch; count is 0 here
                // when the number of non-empty statements was a multiple of frequence.
                if (count > 0)
                {
                    try
                    {
                        command.CommandText = sb.ToString();
                        SQLiteTransaction trans = command.Connection.BeginTransaction();
                        command.Transaction = trans;
                        valSum += command.ExecuteNonQuery();
                        command.Transaction.Commit();
                    }
                    catch (SQLiteException e)
                    {
                        try { command.Transaction.Rollback(); }
                        catch (Exception ex)
                        {
                            MyException.HandleException("0000", "1111", ex, true);
                        }
                        errMsg += "执行sql失败：" + e.Message + "\r\n";
                    }
                    finally
                    {
                        sb.Remove(0, sb.Length);
                        count = 0;
                        command.Parameters.Clear();
                        command.CommandText = "";
                        if (callback != null) callback.DynamicInvoke(args);
                    }
                }
            }
            finally
            {
                try
                {
                    command.Connection.Close();
                    command.Connection.Dispose();
                    command.Dispose();
                }
                catch (Exception e)
                {
                    MyException.HandleException("0000", "1111", e, true);
                }
            }
            // Thrown only after all batches ran and the connection closed; committed batches stay
            // in the database.
            if (errMsg != "")
            {
                throw new MyException(errMsg);
            }
            return valSum;
        }

        public static int ExcuteNonQueryByTrans(string m_connectionString, List<string> commandTextList, int commandTimeout)
        {
            // Runs every non-empty statement inside one transaction on one connection and commits
            // once at the end, returning the summed affected rows.
            int valSum = 0;
            string errMsg = "";
            SQLiteCommand command = new SQLiteCommand();
            PrepareCommand(m_connectionString, command, CommandType.Text, "", commandTimeout);
            command.Connection.Open();

            try
            {
                SQLiteTransaction trans = command.Connection.BeginTransaction();
                command.Transaction = trans;
                foreach (string commandText in commandTextList)
                {
                    if (commandText != "")
                    {
                        command.CommandText = commandText;
                        try
                        {
                            valSum += command.ExecuteNonQuery();
                        }
                        catch (MyException e)
                        {
                            // Only MyException is collected here; any other exception from
                            // ExecuteNonQuery leaves the loop before Commit and propagates after
                            // the outer finally closes the connection.
                            errMsg += "执行" + commandText + "失败：" + e.Message + "\r\n";
                        }
                        finally
                        {
                            command.Parameters.Clear();
                        }
                    }
                }
                try
                {
                    // Commit runs even when statement errors were collected, so successful
                    // statements are kept and the MyException below is still thrown with the
                    // failures.
                    command.Transaction.Commit();
                }
                catch (Exception e)
                {
                    // A failed commit is followed by a rollback; a rollback failure is handled
                    // through HandleException so the commit message still reaches errMsg.
                    try { command.Transaction.Rollback(); }
                    catch (Exception e2)
                    {
                        MyException.HandleException("0000", "1111", e2, true);
                    }
                    errMsg += "执行失败：" + e.Message + "\r\n";
                }
                finally
                {
                    command.Parameters.Clear();
                }
            }
            finally
            {
                try
                {
                    command.Connection.Close();
                    command.Connection.Dispose();
                    command.Dispose();
                }
                catch (Exception e)
                {
                    MyException.HandleException("0000", "1111", e, true);
                }
            }
            if (errMsg != "")
            {
                throw new MyException(errMsg);
            }
            return valSum;
        }

        /// <summary>
        /// 执行命令并返回DataSet
        /// </summary>
        /// <param name="m_connectionString"></param>
        /// <param name="commandText"></param>
        /// <param name="commandTimeout"></param>
        /// <returns></returns>
        public static DataSet ExecuteDataset(string m_connectionString, string commandText, int commandTimeout)
        {
            // The connection is not opened here; SQLiteDataAdapter.Fill opens a closed connection
            // for the fill and closes it again.
            SQLiteCommand cmd = new SQLiteCommand();
            try
            {
                PrepareCommand(m_connectionString, cmd, CommandType.Text, commandText, commandTimeout);
                SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                DataSet ds = new DataSet();
                // Each result set the command returns becomes one table in the DataSet.
                da.Fill(ds);
                cmd.Parameters.Clear();
                return ds;
            }
            catch (SQLiteException e)
            {
                throw new MyException(e.Message);
            }
            catch (MyException e)
            {
                throw e;
            }
            catch (Exception ex)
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
                catch (Exception e)
                {
                    MyException.HandleException("0000", "1111", e, true);
                }
            }
        }

        /// <summary>
        /// Like ExecuteDataset but binds the given parameters and fills a single DataTable; the
        /// connection is opened explicitly, and Fill leaves an already-open connection open, so the
        /// finally block closes it.
        /// </summary>
        public static DataTable ExecuteDatatable(string m_connectionString, string commandText, int commandTimeout, params System.Data.Common.DbParameter[] paras)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            try
            {
                PrepareCommand(m_connectionString, cmd, CommandType.Text, commandText, commandTimeout);
                cmd.Connection.Open();

                // An explicit null array adds no parameters; a call with no extra arguments gives
                // an empty array, which AddRange accepts.
                if (paras != null)
                {
                    cmd.Parameters.AddRange(paras);
                }

                SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                adapter.SelectCommand = cmd;
                DataTable da = new DataTable();
                da.Clear();
                adapter.Fill(da);
                cmd.Parameters.Clear();
                return da;
            }
            catch (SQLiteException e)
            {
                throw new MyException(e.Message);
            }
            catch (MyException e)
            {
                throw e;
            }
            catch (Exception ex)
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
                catch (Exception e)
                {
                    MyException.HandleException("0000", "1111", e, true);
                }
            }
        }

        /// <summary>
        /// 执行查询语句，返回SQLiteDataReader对象
        /// </summary>
        /// <param name="m_connectionString">数据库连接字符串</param>
        /// <param name="commandText">执行的sql语句</param>
        /// <param name="commandTimeout"></param>
        /// <returns>SQLiteDataReader</returns>
        public static SQLiteDataReader ExecuteReader(string m_connectionString, string commandText, int commandTimeout)
        {
            // Returns an open reader whose connection closes when the reader is closed
            // (CommandBehavior.CloseConnection), so the caller must close or dispose the reader.
            SQLiteCommand cmd = new SQLiteCommand();
            SQLiteDataReader reader = null;
            try
            {
                PrepareCommand(m_connectionString, cmd, CommandType.Text, commandText, commandTimeout);
                cmd.Connection.Open();//打开connection
                reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return reader;
            }
            catch (SQLiteException e)
            {
                throw new MyException(e.Message);
            }
            catch (MyException e)
            {
                throw e;
            }
            finally
            {
                try
                {
                    // Cleanup runs only when no reader was created, that is on failure; on success
                    // the connection must stay open for the reader.
                    if (reader == null)
                    {
                        cmd.Connection.Close();
                        cmd.Connection.Dispose();
                        cmd.Dispose();
                    }
                }
                catch (Exception e)
                {
                    MyException.HandleException("0000", "1111", e, true);
                }
            }
        }

        /// <summary>
        /// Returns the first row of the first result table, or null when that table is empty; the
        /// query must return a result set for Tables[0] to exist.
        /// </summary>
        public static DataRow ExecuteDatarow(string m_connectionString, string commandText, int commandTimeout)
        {
            DataSet ds = ExecuteDataset(m_connectionString, commandText, commandTimeout);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 返回查询的一个值
        /// </summary>
        /// <param name="m_connectionString"></param>
        /// <param name="commandText"></param>
        /// <param name="commandTimeout"></param>
        /// <returns>查询结果的第一行第一列</returns>
        public static object ExecuteScalar(string m_connectionString, string commandText, int commandTimeout)
        {
            // Returns the first column of the first row; with no rows the result is null, and a
            // SQL NULL comes back as DBNull.Value.
            SQLiteCommand cmd = new SQLiteCommand();
            try
            {
                PrepareCommand(m_connectionString, cmd, CommandType.Text, commandText, commandTimeout);
                cmd.Connection.Open();
                Object val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return val;
            }
            catch (SQLiteException e)
            {
                throw new MyException(e.Message);
            }
            catch (MyException e)
            {
                throw e;
            }
            finally
            {
                try
                {
                    cmd.Connection.Close();
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }
                catch (Exception e)
                {
                    MyException.HandleException("0000", "1111", e, true);
                }
            }
        }

        /// <summary>
        /// 返回查询的一个字符串值
        /// </summary>
        public static string ExecuteScalarString(string m_connectionString, string commandText, int commandTimeout)
        {
            // Null becomes ""; DBNull.Value.ToString() is also "", so both no row and a NULL value
            // yield an empty string.
            object val = ExecuteScalar(m_connectionString, commandText, commandTimeout);
            if (val == null)
            {
                return "";
            }
            return val.ToString();
        }

        public static int GetPK(string m_connectionString, string tableName, string columnName, int commandTimeout)
        {
            // Names are concatenated into the SQL; the result is the column's maximum plus one, or
            // 1 for an empty table, so a max of 41 gives 42.
            string str = "select ifnull(max(" + columnName + "),0)+1 as col from " + tableName;
            // ifnull keeps the scalar non-null, and it is parsed through its string form.
            return Int32.Parse(ExecuteScalar(m_connectionString, str, commandTimeout).ToString());
        }

        public static int GetPK(string m_connectionString, string tableName, string columnName, int minValue, int maxValue, int commandTimeout)
        {
            // Looks only at values in [minValue, maxValue) and returns the highest plus one, or
            // minValue when none are in range: with 1000 and 2000, no rows gives 1000 and a max of
            // 1500 gives 1501. When the highest in range is 1999 the result is 2000, equal to
            // maxValue, since the result is not checked against the upper bound.
            string str = "select ifnull(max(" + columnName + ")," + (minValue - 1).ToString() + ")+1 as col from " + tableName + " where " + columnName + ">=" + minValue + " and " + columnName + "<" + maxValue;
            return Int32.Parse(ExecuteScalar(m_connectionString, str, commandTimeout).ToString());
        }

        public static int GetInsertedPK(string m_connectionString, string tableName, int commandTimeout)
        {
            // Reads the table's row in sqlite_sequence, which SQLite keeps only for AUTOINCREMENT
            // tables and which holds the largest rowid handed out for that table, not a value tied
            // to this connection.
            DataTable seq = ExecuteDatatable(m_connectionString, "SELECT seq FROM sqlite_sequence WHERE name = @name", commandTimeout, new SQLiteParameter("@name", tableName));
            object m = seq.Rows.Count == 0 ? null : seq.Rows[0][0];
            if (m == null)
            {
                // Int32.MinValue signals that the table has no sequence entry.
                return Int32.MinValue;
            }
            return Int32.Parse(m.ToString());
        }

        public static string GetIndexId(string m_connectionString, string tableName, string columnName, string m_where, int commandTimeout)
        {
            // Uses a step of 100 when no amplitude is given.
            return GetIndexId(m_connectionString, tableName, columnName, m_where, 100, commandTimeout);
        }

        public static string GetIndexId(string m_connectionString, string tableName, string columnName, string m_where, int amplitude, int commandTimeout)
        {
            // Casts the column to bigint before max, so text values compare as numbers; the result
            // is the largest matching value plus amplitude, or amplitude itself when no row
            // matches: a max of 300 with amplitude 100 gives "400". m_where is inserted as raw SQL
            // and must be a non-empty condition.
            string str = "select ifnull(max(cast(" + columnName + " as bigint)),0)+" + amplitude + " as col from " + tableName + " where " + m_where;
            return ExecuteScalarString(m_connectionString, str, commandTimeout);
        }

        public static bool DataRowExists(string m_connectionString, string tableName, string m_where, int commandTimeout)
        {
            //返回
            return DataRowCount(m_connectionString, tableName, m_where, commandTimeout) > 0;
        }

        public static int DataRowCount(string m_connectionString, string tableName, string m_where, int commandTimeout)
        {
            // " where " is always appended, so m_where must be a non-empty condition such as "1=1"
            // to count all rows.
            string str = "select count(*) as count from " + tableName + " where " + m_where;
            // count(*) always returns one row, so the string parsed here is a number.
            return Int32.Parse(ExecuteScalarString(m_connectionString, str, commandTimeout));
        }

        #region 生成GUID

        public static string GUID()
        {
            // Guid.ToString() uses the D format, which has no braces, so the check below wraps the
            // upper-case value as {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}; wrapping is skipped only
            // if the text already starts with a brace.
            string tmpStr = Guid.NewGuid().ToString().ToUpper();
            if (tmpStr.IndexOf("{") != 0)
            {
                return "{" + tmpStr + "}";
            }
            return tmpStr;
        }
        #endregion

        /// <summary>
        /// Like ExecuteReader, but a MyException raised inside the try is handled silently
        /// (ExceptionManageType.Hiden), the command and connection are disposed and null is
        /// returned; callers must check for null.
        /// </summary>
        public static SQLiteDataReader CreateDataReader(string m_connectionString, string commandText, int commandTimeout)
        {
            SQLiteDataReader reader = null;
            SQLiteCommand cmd = new SQLiteCommand();
            try
            {
                PrepareCommand(m_connectionString, cmd, CommandType.Text, commandText, commandTimeout);
                cmd.Connection.Open();
                reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SQLiteException e)
            {
                // A MyException thrown from this catch is not caught by the catch below, since
                // sibling catch clauses do not see each other's exceptions, so SQLite errors still
                // reach the caller as a thrown MyException.
                throw new MyException(e);
            }
            catch (MyException ex)
            {
                ex.Handle("数据库操作！", ExceptionManageType.Hiden);
                reader = null;
                try
                {
                    cmd.Connection.Close();
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }
                catch { }
            }
            return reader;
        }

        /// <summary>
        /// 执行SQLite语句
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <param name="cmdParams"></param>
        /// <returns>影响行数</returns>
        public static int ExcuteSQLByParamters(string m_connectionString, string sqlStr, params SQLiteParameter[] cmdParams)
        {
            // The using blocks dispose the command and connection; PrepareCommand opens the
            // connection, and the statement runs without a transaction.
            using (SQLiteConnection con = new SQLiteConnection(m_connectionString))
            {
                using (SQLiteCommand command = new SQLiteCommand())
                {
                    try
                    {
                        PrepareCommand(command, con, null, sqlStr, cmdParams);

                        int val = command.ExecuteNonQuery();
                        command.Parameters.Clear();
                        return val;
                    }
                    catch (SQLiteException e)
                    {
                        throw new MyException(e);
                    }
                }
            }
        }

        /// <summary>
        /// 执行多条SQLite语句，实现数据库事务。
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="sqlStrList"></param>
        public static int ExcuteSQLByTransAndParams(string connectionString, Hashtable sqlStrList)
        {
            // Runs every parameter array of every key on one connection inside a single
            // transaction: all runs commit together, and any exception, including a bad cast of a
            // value to List<SQLiteParameter[]>, rolls back all of them and is rethrown wrapped in
            // MyException.
            int val = 0;
            using (SQLiteConnection con = new SQLiteConnection(connectionString))
            {
                con.Open();
                using (SQLiteTransaction tx = con.BeginTransaction())
                {
                    SQLiteCommand command = new SQLiteCommand();
                    try
                    {
                        //循环
                        foreach (DictionaryEntry objSql in sqlStrList)
                        {
                            string cmdTxt = objSql.Key.ToString();
                            List<SQLiteParameter[]> paraArrayList = (List<SQLiteParameter[]>)objSql.Value;
                            foreach (SQLiteParameter[] para in paraArrayList)
                            {
                                PrepareCommand(command, con, tx, cmdTxt, para);
                                val += command.ExecuteNonQuery();
                                // Cleared after each run because the same command object receives
                                // the next parameter array.
                                command.Parameters.Clear();
                            }
                        }
                        tx.Commit();
                        return val;
                    }
                    catch (Exception e)
                    {
                        tx.Rollback();
                        throw new MyException(e);
                    }
                }
            }
        }

        private static void PrepareCommand(SQLiteCommand cmd, SQLiteConnection conn, SQLiteTransaction trans, string cmdText, SQLiteParameter[] cmdParams)
        {
            // Opens the connection only when it is not already open, so callers can pass either a
            // fresh or a shared open connection.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            // A null trans leaves the command's existing Transaction unchanged rather than
            // clearing it.
            if (trans != null)
                cmd.Transaction = trans;

            cmd.CommandType = CommandType.Text;

            // Parameters are appended to any already on the command, which is why callers clear
            // them before reusing a command.
            if (cmdParams != null)
            {
                foreach (SQLiteParameter parm in cmdParams)
                {
                    cmd.Parameters.Add(parm);
                }
            }
        }

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="procedure"></param>
        /// <param name="cmdParams"></param>
        /// <returns>影响行数</returns>
        public static int ExecuteNonQueryProcedureByParamters(string connectionString, string procedure, params SQLiteParameter[] cmdParams)
        {
            using (SQLiteConnection con = new SQLiteConnection(connectionString))
            {
                using (SQLiteCommand command = new SQLiteCommand())
                {
                    try
                    {
                        PrepareCommand(command, con, null, procedure, cmdParams);
                        // Set after PrepareCommand, which always sets Text, so the name is sent as
                        // a StoredProcedure command.
                        command.CommandType = CommandType.StoredProcedure;
                        int val = command.ExecuteNonQuery();
                        command.Parameters.Clear();
                        return val;
                    }
                    catch (SQLiteException e)
                    {
                        throw new MyException(e);
                    }
                    catch (MyException e)
                    {
                        throw e;
                    }
                }
            }
        }
    }
}
