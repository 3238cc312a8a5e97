/*
 * Static helpers that run SQL Server commands through ADO.NET. Each method receives a connection
 * string, opens its own connection, runs text SQL or a stored procedure, and closes the connection
 * afterwards; no state is kept between calls. Text-based methods get a freshly opened connection
 * from the first PrepareCommand overload, which uses Cn. Parameterised methods open a
 * SqlConnection themselves and use the second PrepareCommand overload to bind the connection, an
 * optional transaction and the parameters. Batch methods collect the messages of failed statements
 * into one string and throw a single MyException once the connection is closed; reader methods
 * leave closing the connection to the returned reader.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using Sky.Tax.Doubt;
namespace Sky.Tax.UpdateDataBase.Helper
{
    /// <summary>数据库操作基础类。</summary>
    /// <remarks>
    /// 本类封装了一些基本的数据库操作（ADO.NET）。
    /// </remarks>
    internal sealed class MSSqlHelperBase
    {
        #region 根据指定的异步超时强制执行基础数据库 DataReader

        /// <summary>
        /// 根据指定的异步超时强制执行基础数据库 DataReader
        /// </summary>
        /// <returns></returns>
        public static SqlDataReader CreateDataReader(string m_connectionString, string commandText, int commandTimeout)
        {
            // The reader is opened with CommandBehavior.CloseConnection, so the caller must close
            // or dispose it to release the connection PrepareCommand opened; nothing here closes
            // it on success.
            SqlDataReader dataReader = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                PrepareCommand(m_connectionString, cmd, System.Data.CommandType.Text, commandText, commandTimeout);
                dataReader = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlex)
            {
                // Thrown from a catch clause, so the MyException handler below does not see it and
                // it leaves the method.
                throw new MyException(sqlex);
            }
            catch (MyException myex)
            {
                // Only a MyException raised inside the try reaches this handler. It is reported
                // through Handle, and the method then returns null instead of throwing.
                myex.Handle("数据库操作！", ExceptionManageType.Hiden);
                dataReader = null;
                // Cleanup failures are swallowed, so the caller sees only the null result.
                try { cmd.Connection.Close(); cmd.Connection.Dispose(); cmd.Dispose(); }
                catch { }
            }

            return dataReader;

        }

        #endregion

        public static int ExcuteNonQueryByTrans(String m_connectionString, string commandText, int commandTimeout)
        {
            // Runs one statement inside its own transaction on a new connection and returns the
            // affected row count; any SQL error rolls back and is rethrown as MyException.
            SqlCommand cmd = new SqlCommand();
            try
            {
                PrepareCommand(m_connectionString, cmd, CommandType.Text, commandText, commandTimeout);
                // The transaction must be assigned to the command before executing, because
                // SqlClient rejects a command on a connection with a pending transaction unless
                // the command carries that transaction.
                SqlTransaction trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;
                int i = cmd.ExecuteNonQuery();
                cmd.Transaction.Commit();
                cmd.Parameters.Clear();
                return i;
            }
            catch (SqlException sqlex)
            {
                
                // Rollback is tried first; the MyException is thrown from finally, so it replaces
                // any exception Rollback raises (for example when the failure came before
                // BeginTransaction and Transaction is still null). Only the message of the
                // SqlException is kept.
                try
                {
                    cmd.Transaction.Rollback();
                }
                finally
                {
                    throw new MyException(sqlex.Message);
                    
                }
            }
            catch (MyException myex)
            {
                try
                {
                    cmd.Transaction.Rollback();
                }
                finally
                {
                    
                    throw myex;
                }
            }
            finally
            {
                // Runs after the return or after any rethrow above; errors from closing are handed
                // to MyException.HandleException instead of being thrown from here.
                try
                {
                    cmd.Connection.Close();

                    cmd.Connection.Dispose();

                    cmd.Dispose();
                }
                catch (Exception ex)
                {
                    MyException.HandleException(ex, true);
                }
                
            }
        }

        public static Int32 ExcuteNonQueryByTrans(String m_connectionString, List<string> commandTextList, int commandTimeout)
        {
            // A null or empty list returns 0 without opening a connection.
            if (commandTextList == null || commandTextList.Count == 0)
            {
                return 0;
            }
            // Collects one message per failed statement; an empty string at the end means
            // everything succeeded.
            string result = string.Empty;

            int rowNum = 0;

            SqlCommand cmd = new SqlCommand();
            SqlTransaction trans = null;
            try
            {
                // The connection is opened with empty command text; each statement's text is set
                // just before it runs.
                PrepareCommand(m_connectionString, cmd, CommandType.Text, "", commandTimeout);
                // One transaction covers the whole list, so the statements are committed or rolled
                // back together.
                trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;
                foreach (string commandText in commandTextList)
                {
                    // Null or empty entries are skipped and add nothing to the row count.
                    if (!string.IsNullOrEmpty(commandText))
                    {
                        cmd.CommandText = commandText;
                        try
                        {
                            // A failing statement does not stop the loop. For example, statements
                            // affecting 2 rows, failing, then 5 rows give rowNum 7 and one
                            // message; the transaction is then rolled back and MyException is
                            // thrown, so the 7 is never returned.
                            rowNum += cmd.ExecuteNonQuery();

                        }
                        catch (SqlException sqlex)
                        {
                            result += "执行" + commandText + "失败:" + sqlex.Message + "。\r\n";
                        }
                        finally
                        {
                            cmd.Parameters.Clear();
                        }
                    }
                }
                try
                {
                    // Commit only when no statement failed; otherwise roll back everything,
                    // including the statements that succeeded.
                    if (string.IsNullOrEmpty(result))
                    {
                        cmd.Transaction.Commit();
                    }
                    else
                    {
                        cmd.Transaction.Rollback();
                    }
                }
                catch (InvalidCastException fristinnerex)
                {
                    // An InvalidCastException from Commit or Rollback is rewrapped in a plain
                    // Exception. Nothing below catches it, so it leaves the method after the outer
                    // finally.
                    throw new Exception(fristinnerex.Message, fristinnerex);
                }
                catch (Exception innerex)
                {
                    // For any other commit failure, a second rollback is tried and the message is
                    // added to result. If that rollback itself throws, its exception propagates
                    // after the message is added.
                    try
                    {
                        cmd.Transaction.Rollback();
                    }
                    finally
                    {
                        result += "执行失败:" + innerex.Message + "。\r\n";
                    }
                }
                finally
                {
                    cmd.Parameters.Clear();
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
                catch (Exception ex)
                {
                    MyException.HandleException(ex, true);
                }
            }


            // Thrown only after the connection has been closed, so the caller gets the error with
            // the connection already released.
            if (!string.IsNullOrEmpty(result))
            {
                throw new MyException(result);
            }
            return rowNum;
        }

        /// <summary>
        /// 事务执行
        /// </summary>
        /// <param name="m_connectionString"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="sqlList">key：sql,value:List<参数集合></param>
        /// <returns></returns>
        public static Int32 ExcuteNonQueryByTrans(String m_connectionString, int commandTimeout, Hashtable sqlList)
        {
            // Each Hashtable key is a SQL text and each value is a List<SqlParameter[]>; the
            // statement runs once per parameter array.
            int result = 0;
            string errMsg = "";
            // Unlike the other overloads, the connection and command are released by using blocks.
            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandTimeout = commandTimeout;
                    // Hashtable enumeration order is not insertion order, so callers cannot rely
                    // on the order in which statements run.
                    foreach (DictionaryEntry de in sqlList)
                    {
                        try
                        {
                            String commandText = de.Key.ToString();
                            // The `as` cast yields null for any other value type; the foreach then
                            // throws, and the catch below records that key as failed.
                            List<SqlParameter[]> paraLst = de.Value as List<SqlParameter[]>;
                            foreach (SqlParameter[] parms in paraLst)
                            {
                                // Every parameter array gets its own transaction, so rows
                                // committed for earlier arrays stay committed when a later one
                                // fails. With three arrays where the second fails, the first is
                                // committed, the third never runs and processing moves on to the
                                // next key.
                                using (SqlTransaction trans = conn.BeginTransaction())
                                {
                                    // Clearing first detaches the previous array's parameters, so
                                    // PrepareCommand can add the next set without a duplicate.
                                    cmd.Parameters.Clear();
                                    PrepareCommand(cmd, conn, trans, commandText, parms);
                                    result += cmd.ExecuteNonQuery();
                                    // If ExecuteNonQuery throws, Commit is skipped and disposing
                                    // the uncommitted SqlTransaction rolls that unit back.
                                    cmd.Transaction.Commit();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errMsg += "执行" + de.Key + "失败:" + ex.Message + "。\r\n";
                        }
                    }
                }
            }
            // After all keys have been tried, the collected failures are thrown together; the row
            // count of committed units is then not returned.
            if (errMsg != "")
            {
                throw new MyException(errMsg);
            }
            return result;
        }

        #region 事务执行
        /// <summary>
        /// 使用事务批量执行语句，在处理大量语句时会自动分批。
        /// </summary>
        /// <param name="commandTextList"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="frequence"></param>
        /// <returns></returns>
        public static Int32 ExcuteNonQueryByTrans(String m_connectionString, List<string> commandTextList, int commandTimeout, int frequence, Delegate callback, params object[] args)
        {
            // Collects one message per failed batch; it is thrown only after the connection has
            // been closed.
            string result = "";

            int rowNum = 0;
            int sqlNum = 0;
            // Statements are appended with nothing inserted between them, so each text must end so
            // that the joined batch still parses as T-SQL.
            StringBuilder sbCommand = new StringBuilder();


            SqlCommand cmd = new SqlCommand();
            try
            {
                PrepareCommand(m_connectionString, cmd, CommandType.Text, "", commandTimeout);
                // Unlike the other list overload, there is no early return: an empty list still
                // opens and closes a connection and returns 0.
                foreach (string commandText in commandTextList)
                {
                    // Only exactly "" is skipped. A null entry passes this test; Append adds
                    // nothing for it, but it still counts toward sqlNum.
                    if (commandText != "")
                    {
                        sbCommand.Append(commandText);
                        sqlNum++;
                        // frequence is the batch size, so a value of 0 makes the modulo throw
                        // DivideByZeroException. With frequence 100 and 250 statements, batches of
                        // 100 and 100 run here and the remaining 50 run in the block after the
                        // loop.
                        if (sqlNum % frequence == 0)
                        {
                            try
                            {
                                // Each batch runs in its own transaction on the shared connection,
                                // so a failed batch is rolled back while earlier batches stay
                                // committed.
                                SqlTransaction trans = cmd.Connection.BeginTransaction();
                                cmd.Transaction = trans;
                                cmd.CommandText = sbCommand.ToString();
                                rowNum += cmd.ExecuteNonQuery();
                                cmd.Transaction.Commit();
                            }
                            catch (SqlException myex)
                            {
                                // Rollback errors are reported but not thrown, so processing
                                // continues with the next batch.
                                try
                                {
                                    cmd.Transaction.Rollback();
                                }
                                catch (Exception ex)
                                {
                                    MyException.HandleException(ex, true);
                                }
                                result += "执行sql失败：" + myex.Message + "\r\n";
                            }
                            finally
                            {
                                // Reset in finally so the next batch starts empty whether this one
                                // succeeded or failed.
                                sqlNum = 0;
                                sbCommand.Remove(0, sbCommand.Length);
                                cmd.CommandText = "";
                                cmd.Parameters.Clear();


                                // The callback fires once per batch, after success or failure,
                                // with the same args each time. DynamicInvoke binds late, so args
                                // must match the delegate's parameter list or the call throws.
                                if (callback != null)
                                {
                                    callback.DynamicInvoke(args);
                                }
                            }
                        }
                    }
                }
                // Runs the leftover statements that did not fill a whole batch; it is skipped when
                // the count divided evenly.
                if (sqlNum > 0)
                {
                    try
                    {
                        SqlTransaction trans = cmd.Connection.BeginTransaction();
                        cmd.Transaction = trans;
                        cmd.CommandText = sbCommand.ToString();
                        rowNum += cmd.ExecuteNonQuery();
                        cmd.Transaction.Commit();
                    }
                    catch (SqlException myex)
                    {
                        try
                        {
                            cmd.Transaction.Rollback();
                        }
                        catch (Exception ex)
                        {
                            MyException.HandleException(ex, true);
                        }
                        result += "执行sql失败：" + myex.Message + "\r\n";
                    }
                    finally
                    {
                        sqlNum = 0;
                        cmd.Parameters.Clear();
                        sbCommand.Remove(0, sbCommand.Length);
                        cmd.CommandText = "";

                        if (callback != null)
                        {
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
                catch (Exception ex)
                {
                    MyException.HandleException(ex, true);
                }
            }
            // Rows from committed batches are already in the database even when this throws.
            if (result != "")
            {
                throw new MyException(result);
            }
            return rowNum;
        }
        #endregion

        #region 简单的程序调用方式

        public static SqlConnection Cn(string m_connectionString)
        {
            // An empty connection string yields null without an exception. A null string throws on
            // Length.
            SqlConnection conn = null;
            if (m_connectionString.Length > 0)
            {
                conn = new SqlConnection(m_connectionString);
                // Returns an open connection that the caller owns and must close.
                conn.Open();

            }
            return conn;
        }

        /// <summary>
        /// 准备执行一个命令
        /// </summary>
        /// <param name="m_connectionString">连接字符串</param>
        /// <param name="command">SqlCommand 对象</param>
        /// <param name="commandType">命令类型, 例如 存储过程 或者 T-SQL</param>
        /// <param name="commandText">SqlCommand 命令</param>
        /// <param name="commandTimeout">指定CommandTimeout属性。</param>
        private static void PrepareCommand(string m_connectionString, SqlCommand command, CommandType commandType, string commandText, int commandTimeout)
        {
            // Each call opens a new connection and stores it on the command. The methods that call
            // this close it in their finally block, except the reader methods, which hand that job
            // to the reader.
            command.Connection = Cn(m_connectionString);
            command.CommandText = commandText;
            command.CommandType = commandType;


            command.CommandTimeout = commandTimeout;

        }

        /// <summary>执行指定数据库连接对象的命令,直接返回结果。</summary>
        /// <param name="connection">数据库连接对象(自动维护连接关闭和打开)</param>
        /// <param name="CommandTimeout">指定CommandTimeout属性。</param>
        /// <param name="commandText">存储过程名称或者T-SQL命令行,比如：Select * from Products</param>
        /// <returns>返回受影响的行数</returns>
        public static int ExecuteNonQuery(string m_connectionString, string commandText, int commandTimeout)
        {
            // Runs one statement without a transaction and returns the affected row count.
            SqlCommand cmd = new SqlCommand();

            try
            {
                PrepareCommand(m_connectionString, cmd, System.Data.CommandType.Text, commandText, commandTimeout);
                int val = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return val;
            }
            catch (SqlException sqlex)
            {
                // Only the message of the SqlException is kept; the original is not attached as
                // the inner exception.
                throw new MyException(sqlex.Message);
            }
            catch (MyException myex)
            {
                throw myex;
            }
            finally
            {
                // Unlike most methods here, cleanup failures are silently ignored.
                try
                {
                    cmd.Connection.Close();
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }
                catch
                {

                }
            }


        }



        /// <summary>执行指定数据库连接对象的命令,直接返回结果。</summary>
        /// <param name="connection">数据库连接对象(自动维护连接关闭和打开)</param>
        /// <param name="CommandTimeout">指定CommandTimeout属性。</param>
        /// <param name="commandText">存储过程名称或者T-SQL命令行,比如：Select * from Products</param>
        /// <returns>返回受影响的行数</returns>
        public static Int32 ExecuteNonQuery(string m_connectionString, List<string> commandTextList, int commandTimeout)
        {
            // A null or empty list returns 0 without opening a connection.
            if (commandTextList == null || commandTextList.Count == 0)
            {
                return 0;
            }
            string result = string.Empty;

            int rowNum = 0;

            SqlCommand cmd = new SqlCommand();
            try
            {
                PrepareCommand(m_connectionString, cmd, CommandType.Text, "", commandTimeout);
                // No transaction is used, so each statement commits on its own. A failure is
                // recorded while earlier and later statements keep their effects.
                foreach (string commandText in commandTextList)
                {
                    if (!string.IsNullOrEmpty(commandText))
                    {
                        cmd.CommandText = commandText;
                        try
                        {
                            rowNum += cmd.ExecuteNonQuery();

                        }
                        catch (SqlException sqlex)
                        {
                            // Every failure adds its statement text and error, and the combined
                            // message is thrown after the connection is closed.
                            result += "执行： " + commandText + " 失败:" + sqlex.Message + "。\r\n";
                        }
                        finally
                        {
                            cmd.Parameters.Clear();
                        }
                    }
                }
            }
            catch (MyException myex)
            {
                throw myex;
            }
            finally
            {
                try
                {
                    cmd.Connection.Close();
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }
                catch (Exception ex)
                {
                    MyException.HandleException(ex, true);
                }
            }

            if (!string.IsNullOrEmpty(result))
            {
                throw new MyException(result);
            }
            return rowNum;
        }

        #region 返回DataSet
        /// <summary>执行指定数据库连接对象的命令,直接返回结果。</summary>
        /// <param name="connection">数据库连接对象(自动维护连接关闭和打开)</param>
        /// <param name="CommandTimeout">指定CommandTimeout属性。'</param>
        /// <param name="commandText">存储过程名称或者T-SQL命令行,比如：Select * from Products</param>
        /// <returns>返回结果集</returns>
        public static DataSet ExecuteDataset(string m_connectionString, string commandText, int commandTimeout)
        {
            SqlCommand cmd = new SqlCommand();

            try
            {
                PrepareCommand(m_connectionString, cmd, CommandType.Text, commandText, commandTimeout);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                // The connection is already open, so Fill leaves it open; the finally block below
                // closes it.
                da.Fill(ds);
                cmd.Parameters.Clear();
                return ds;
            }
            catch (SqlException sqlex)
            {
                // This overload keeps the SqlException as the inner exception.
                throw new MyException(sqlex.Message, sqlex);
            }
            catch (MyException myex)
            {
                throw myex;
            }
            finally
            {
                try
                {
                    // cmd.Connection is null when Cn received an empty connection string, so the
                    // close is guarded here.
                    if (cmd != null && cmd.Connection != null)
                    {
                        cmd.Connection.Close();
                        cmd.Connection.Dispose();
                    }
                    cmd.Dispose();
                }
                catch (Exception ex)
                {
                    MyException.HandleException(ex, true);
                }
            }

        }

        /// <summary>执行指定数据库连接对象的命令,直接返回结果。</summary>
        /// <param name="connection">数据库连接对象(自动维护连接关闭和打开)</param>
        /// <param name="CommandTimeout">指定CommandTimeout属性。</param>
        /// <param name="commandText">存储过程名称或者T-SQL命令行,比如：Select * from Products</param>
        /// <returns>返回结果表</returns>
        public static DataTable ExecuteDatatable(string m_connectionString, string commandText, int commandTimeout, params DbParameter[] paras)
        {

            SqlCommand cmd = new SqlCommand();
            try
            {
                PrepareCommand(m_connectionString, cmd, CommandType.Text, commandText, commandTimeout);
                if (paras != null)
                {
                    // AddRange on a SqlParameterCollection accepts only SqlParameter instances, so
                    // other DbParameter types fail here.
                    cmd.Parameters.AddRange(paras);
                }
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;

                DataTable table = new DataTable();
                table.Clear();
                da.Fill(table);
                // Clearing detaches the caller's parameters, since a SqlParameter can belong to
                // only one command's collection at a time and the caller may want to reuse them.
                cmd.Parameters.Clear();
                return table;
            }
            catch (SqlException sqlex)
            {
                throw new MyException(sqlex.Message);
            }
            catch (MyException myex)
            {
                throw myex;

            }
            finally
            {
                try
                {

                    cmd.Connection.Close();
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }
                catch (Exception ex)
                {
                    MyException.HandleException(ex, true);
                }
            }
        }
        #endregion

        /// <summary>返回SqlDataReader</summary>
        /// <param name="connection">数据库连接对象(自动维护连接关闭和打开)</param>
        /// <param name="CommandTimeout">指定CommandTimeout属性。</param>
        /// <param name="commandText">存储过程名称或者T-SQL命令行,比如：Select * from Products</param>
        /// <returns>返回SqlDataReader</returns>
        public static SqlDataReader ExecuteReader(string m_connectionString, string commandText, int commandTimeout)
        {

            SqlCommand cmd = new SqlCommand();
            SqlDataReader dr = null;
            try
            {
                PrepareCommand(m_connectionString, cmd, CommandType.Text, commandText, commandTimeout);
                // With CloseConnection, closing the returned reader also closes the connection.
                dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return dr;
            }
            catch (SqlException sqlex)
            {
                throw new MyException(sqlex.Message);

            }
            catch (MyException myex)
            {
                throw myex;

            }
            finally
            {
                try
                {
                    // The connection is closed here only when no reader was created; on success
                    // the open reader keeps it.
                    if (dr == null)
                    {
                        cmd.Connection.Close();
                        cmd.Connection.Dispose();
                        cmd.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    MyException.HandleException(ex, true);
                }
            }


        }

        #region 返回DataRow

        /// <summary>执行指定数据库连接对象的命令,直接返回结果。</summary>
        /// <param name="connection">数据库连接对象(自动维护连接关闭和打开)</param>
        public static DataRow ExecuteDatarow(string m_connectionString, string commandText, int commandTimeout)
        {
            // Returns the first row of the first result table, or null when that table has no
            // rows. A command that produces no result set leaves Tables empty, and indexing it
            // throws.
            DataSet dt = ExecuteDataset(m_connectionString, commandText, commandTimeout);
            if (dt.Tables[0].Rows.Count > 0)
                return dt.Tables[0].Rows[0];
            return null;
        }

        #endregion

        #region 返回第一行第一列

        /// <summary>执行指定数据库连接对象的命令,直接返回结果。</summary>
        /// <param name="connection">数据库连接对象(自动维护连接关闭和打开)</param>
        /// <param name="CommandTimeout">指定CommandTimeout属性。</param>
        /// <param name="commandText">存储过程名称或者T-SQL命令行,比如：Select * from Products</param>
        /// <returns>返回结果集的第一行第一列</returns>
        public static Object ExecuteScalar(string m_connectionString, string commandText, int commandTimeout)
        {
            SqlCommand cmd = new SqlCommand();

            try
            {
                PrepareCommand(m_connectionString, cmd, CommandType.Text, commandText, commandTimeout);
                // ExecuteScalar returns null when there are no rows and DBNull.Value when the
                // first column is SQL NULL.
                Object val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return val;
            }
            catch (SqlException sqlex)
            {
                throw new MyException(sqlex.Message);
            }
            catch (MyException myex)
            {
                throw myex;
            }
            finally
            {
                try
                {
                    cmd.Connection.Close();
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }
                catch (Exception ex)
                {
                    MyException.HandleException(ex, true);
                }
            }
        }

        /// <summary>执行Transact-SQL语句并以字符串返回结果集的第一行第一列。</summary>
        /// <param name="connection">数据库连接对象(自动维护连接关闭和打开)</param>
        /// <param name="CommandTimeout">指定CommandTimeout属性。</param>
        /// <param name="commandText">存储过程名称或者T-SQL命令行,比如：Select * from Products</param>
        public static string ExecuteScalarString(string m_connectionString, string commandText, int commandTimeout)
        {
            // Both outcomes become "": null through the check below, and DBNull through its
            // ToString, which returns an empty string.
            object obj = ExecuteScalar(m_connectionString, commandText, commandTimeout);
            if (obj == null)
            {
                return "";
            }
            return obj.ToString();
        }
        #endregion

        #region 获取主键

        /// <summary>
        /// 获取主键
        /// </summary>
        /// <param name="tableNames"></param>
        /// <param name="commandTimeout"></param>
        /// <returns></returns>
        public static int GetPK(string m_connectionString, string tableName, string columnName, int commandTimeout)
        {

            // Returns the column's maximum plus one, or 1 for an empty table (isnull turns NULL
            // into 0). With a maximum of 41 the result is 42.
            return Int32.Parse(ExecuteScalar(m_connectionString, string.Format("select isnull(max({0}),0)+1 as col from {1}", columnName, tableName), commandTimeout).ToString());
        }

        /// <summary>
        /// 获取中间表主键（via）
        /// </summary>
        /// <param name="tableNames"></param>
        /// <param name="commandTimeout"></param>
        /// <returns></returns>
        public static int GetPK(string m_connectionString, string tableName, string columnName, int minValue, int maxValue, int commandTimeout)
        {

            // Format slots: {0} column, {1} table, {2} minValue, {3} minValue-1, {4} unused, {5}
            // maxValue. The result is one more than the largest value in [minValue, maxValue), or
            // minValue when there is none. With 1000 and 2000, an empty range gives 999+1=1000 and
            // a maximum of 1500 gives 1501.
            return Int32.Parse(ExecuteScalar(m_connectionString, string.Format("select isnull(max({0}),{3})+1 as col from {1} where {0}>={2} and {0}<{5}", columnName, tableName, minValue, (minValue - 1).ToString(), minValue, maxValue), commandTimeout).ToString());
        }

        /// <summary>
        /// 获取上一次新插入后的主键
        /// </summary>
        /// <param name="m_connectionString"></param>
        /// <param name="tableName"></param>
        /// <param name="commandTimeout"></param>
        /// <returns></returns>
        public static int GetInsertedPK(string m_connectionString, string tableName, int commandTimeout)
        {
            // IDENT_CURRENT returns the last identity value generated for the named table in any
            // session and scope. int.MinValue is returned only when ExecuteScalar yields null.
            object obj = ExecuteScalar(m_connectionString, "SELECT IDENT_CURRENT('" + tableName + "')", commandTimeout);
            if (obj == null)
            {
                return int.MinValue;
            }
            return int.Parse(obj.ToString());

        }

        /// <summary>
        /// 根据条件获取索引Id
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="where"></param>
        /// <param name="commandTimeout"></param>
        /// <returns></returns>
        public static string GetIndexId(string m_connectionString, string tableName, string columnName, string m_where, int commandTimeout)
        {

            // Uses a default step of 100 between index values.
            return GetIndexId(m_connectionString, tableName, columnName, m_where, 100, commandTimeout);
        }

        /// <summary>
        /// 根据条件获取索引Id
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="where"></param>
        /// <param name="amplitude">振幅</param>
        /// <param name="commandTimeout"></param>
        /// <returns></returns>
        public static string GetIndexId(string m_connectionString, string tableName, string columnName, string m_where, int amplitude, int commandTimeout)
        {

            // The cast to bigint and the string result keep values beyond the int range. With a
            // maximum of 1200 and amplitude 100 the result is "1300"; with no matching rows it is
            // "100". m_where is required because " where " is always appended.
            return ExecuteScalarString(m_connectionString, "select isnull(max(cast(" + columnName + " as bigint)),0)+" + amplitude.ToString() + " as col from " + tableName + " where " + m_where, commandTimeout);
        }



        #endregion

        #region 判断是否存在
        public static bool DataRowExists(string m_connectionString, string tableName, string m_where, int commandTimeout)
        {

            // True when at least one row in tableName matches m_where.
            return (DataRowCount(m_connectionString, tableName, m_where, commandTimeout) > 0);
        }
        #endregion

        #region 获取记录数
        public static int DataRowCount(string m_connectionString, string tableName, string m_where, int commandTimeout)
        {

            // m_where is inserted verbatim after " where ", so it must be a non-empty condition.
            // The count comes back as a string and is parsed again.
            return Int32.Parse(ExecuteScalarString(m_connectionString, "select count(*) as count from " + tableName + " where " + m_where, commandTimeout));

        }
        #endregion
        #region 生成GUID

        /// <summary>
        /// 生成GUID
        /// </summary>
        /// <param name="m_connectionString"></param>
        /// <returns></returns>
        public static string NewGUID(string m_connectionString)
        {
            // The connection string is not used. Guid.ToString() with no format uses the
            // hyphenated form without braces, so the result is wrapped, for example
            // "{0F8FAD5B-D9CB-469F-A165-70867728950E}".
            string NewGuid = Guid.NewGuid().ToString().ToUpper();
            if (NewGuid.IndexOf("{") != 0)
            {
                return "{" + NewGuid + "}";
            }
            return NewGuid;
        }
        #endregion
        #endregion

        #region 执行带参数的SQL语句
        /// <summary>
        /// 执行带参数的SQL语句并返回影影响的行数
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdParams"></param>
        /// <returns></returns>
        public static int ExcuteSQLByParamters(string m_connectionString, string sqlStr, params SqlParameter[] cmdParams)
        {

            // The using blocks close the connection even when the command throws. PrepareCommand
            // opens it and adds the parameters.
            using (SqlConnection conn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    try
                    {
                        #region parameters
                        PrepareCommand(cmd, conn, null, sqlStr, cmdParams);
                        int result = cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        return result;
                        #endregion
                    }
                    catch (SqlException ex)
                    {
                        throw new MyException(ex);
                    }
                }
            }
        }


        /// <summary>
        /// 事务带参数执行SQL语句
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="sqlStrList">SQL语句集合</param>
        /// <returns></returns>
        public static int ExcuteSQLByTransAndParams(string connectionString, Hashtable sqlStrList)
        {
            // All keys and all parameter sets share one transaction, so any failure rolls back
            // everything and is rethrown as MyException.
            int val = 0;
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlTransaction trans = conn.BeginTransaction())
                {
                    SqlCommand cmd = new SqlCommand();
                    try
                    {

                        foreach (DictionaryEntry de in sqlStrList)
                        {
                            String strCommand = de.Key.ToString();
                            // A value that is not a List<SqlParameter[]> becomes null; the foreach
                            // then throws, which rolls back the whole transaction.
                            List<SqlParameter[]> paraLst = de.Value as List<SqlParameter[]>;
                            foreach (SqlParameter[] parms in paraLst)
                            {
                                PrepareCommand(cmd, conn, trans, strCommand, parms);
                                val += cmd.ExecuteNonQuery();
                                // Clearing after each run detaches the parameters so the next set
                                // can be added and the caller's parameters can be reused.
                                cmd.Parameters.Clear();
                            }
                        }
                        trans.Commit();
                        return val;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new MyException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// 准备执行一个命令
        /// </summary>
        /// <param name="cmd">SqlCommand 对象</param>
        /// <param name="conn">SqlConnection 对象</param>
        /// <param name="trans">SqlTransaction 对象</param>
        /// <param name="cmdText">SqlCommand 命令</param>
        /// <param name="cmdParams">SqlCommand 参数</param>
        private static void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, string cmdText, SqlParameter[] cmdParams)
        {
            // The connection is opened only when it is not already open, so repeated calls inside
            // a loop reuse it.
            if (conn.State != ConnectionState.Open)
                conn.Open();

            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            // A null transaction leaves the command's current Transaction as it is.
            if (trans != null)
                cmd.Transaction = trans;

            // Always resets the type to Text; the stored-procedure callers switch it afterwards.
            cmd.CommandType = CommandType.Text;

            if (cmdParams != null)
            {
                foreach (SqlParameter parameter in cmdParams)
                {
                    // Adding a SqlParameter that still belongs to another command's collection
                    // throws, which is why callers clear the collection after each run.
                    cmd.Parameters.Add(parameter);
                }
            }
        }
        #endregion

        #region 根据指定的connectionString 执行SqlCommand(带参数)

        /// <summary>
        /// 实现一个ExecuteNonQuery方法
        /// </summary>
        /// <param name="procedure">存储过程名称</param>
        /// <param name="cmdParams">参数集合</param>
        /// <returns>返回受影响的行数</returns>
        public static int ExecuteNonQueryProcedureByParamters(string connectionString, string procedure, params SqlParameter[] cmdParams)
        {

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    try
                    {
                        #region parameters
                        PrepareCommand(cmd, conn, null, procedure, cmdParams);
                        // Must come after PrepareCommand, which sets the type to Text.
                        cmd.CommandType = CommandType.StoredProcedure;
                        int result = cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        return result;
                        #endregion
                    }
                    catch (SqlException ex)
                    {
                        throw new MyException(ex);
                    }
                    catch (MyException ex)
                    {
                        throw ex;
                    }
                }
            }
        }


        /// <summary>
        /// 异步执行存储过程
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="procedure"></param>
        /// <param name="cmdParams"></param>
        /// <returns></returns>
        public static int AsyExecuteNonQueryProcedureByParamters(string connectionString, string procedure, params SqlParameter[] cmdParams)
        {

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    try
                    {
                        #region parameters
                        PrepareCommand(cmd, conn, null, procedure, cmdParams);
                        cmd.CommandType = CommandType.StoredProcedure;
                        // EndExecuteNonQuery is called right away and blocks until the procedure
                        // finishes, so the caller waits just as with ExecuteNonQuery.
                        IAsyncResult reset = cmd.BeginExecuteNonQuery();

                        int result = cmd.EndExecuteNonQuery(reset);

                        cmd.Parameters.Clear();
                        return result;
                        #endregion
                    }
                    catch (SqlException ex)
                    {
                        throw new MyException(ex);
                    }
                    catch (MyException ex)
                    {
                        throw ex;
                    }
                }
            }
        }


        #endregion
    }
}
