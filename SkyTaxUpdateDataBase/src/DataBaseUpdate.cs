/*
 * Brings a target database's schema in line with a template database file: it backs up the target,
 * lists the tables on both sides, then creates the tables the target lacks, adds missing columns,
 * restores identity columns and widens varchar/nvarchar columns. UpdateJinSanTable is the entry
 * point: it builds Target_SqlHelper and Empty_SqlHelper, runs BackupDataBaseMethod and then
 * UpdateData_Method, which passes both table lists to UpdateTable_Method. That method first caches
 * column details for every table, then walks the template tables again and dispatches to
 * SetIdentity, ReCreateTable, TableAddColumn, AlertTableAlertColumn or CreateTable. The two helper
 * fields are shared state read by every step, and progress leaves through ReportProgressHandle
 * while errors go to the log.
 */
using Sky.Tax.Doubt;
using Sky.Tax.UpdateDataBase.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Sky.Tax.UpdateDataBase
{
    /// <summary>
    /// 数据库比对
    /// </summary>
    public class DataBaseUpdate
    {
        #region 变量参数定义

        /// <summary>
        /// Backing field for Log, created on first access and shared by all instances.
        /// </summary>
        private static DefaultSkyLog log;

        /// <summary>
        /// Static totals that UpdateJinSanTable passes to UpdateData_Method as out arguments and
        /// then prints in its completion message.
        /// </summary>
        private static int tableCount;

        private static int successCount;

        /// <summary>
        /// Receives every progress report; RefeshMsgAndProcess invokes it without a null check, so
        /// it must be assigned before UpdateJinSanTable or BackupDataBaseMethod is called.
        /// </summary>
        public Action<ReportProgress> ReportProgressHandle { get; set; }

        /// <summary>
        /// Helper for the template database whose tables and column definitions the target is
        /// brought up to; UpdateJinSanTable assigns it only when the template file exists.
        /// </summary>
        public IDatabaseAccess Empty_SqlHelper;

        /// <summary>
        /// Helper for the database being modified; every ALTER, CREATE, INSERT and DROP statement
        /// in this class runs through it.
        /// </summary>
        public IDatabaseAccess Target_SqlHelper;
        #endregion
        /// <summary>
        /// 测试程序日志
        /// </summary>
        public static DefaultSkyLog Log
        {
            get
            {
                // Lazy creation on first read, so the logger exists only once something logs.
                if (log == null)
                {
                    log = DefaultSkyLog.Create("");
                }
                return log;
            }
        }

        /// <summary>
        /// Returns true only when the backup and the whole comparison finish without an exception
        /// escaping; any escaping exception is logged and leads to false.
        /// </summary>
        public bool UpdateJinSanTable(DataMoveParams dataMoveParams)
        {
            bool result = false;
            try
            {


                //数据源
                if(dataMoveParams == null)
                {
                    return false;
                }

                JinSanSqlHelper jinSanSqlHelper = new JinSanSqlHelper();

                // The caller's parameters yield the helper for the database to be updated; it must
                // exist before the backup, which reads its type and connection string.
                Target_SqlHelper = jinSanSqlHelper.SetJinSanSqlHelper(dataMoveParams);

                string error = "";

                // The static counters are reset so a failed run does not report the numbers from
                // an earlier one.
                tableCount = 0;
                successCount = 0;
                RefeshMsgAndProcess(new object[] { " 正在修复数据库,需要花费较长时间，请您稍候...", 10 });

                #region 获取数据库备份


                // Runs before any schema change; BackupDataBaseMethod rethrows on failure, so a
                // failed backup ends in the catch below and nothing is altered.
                BackupDataBaseMethod(Target_SqlHelper);


                #endregion

                //检查版本升级的库

               string startConnString = dataMoveParams.Empty_SqlConnection;
             

                // The template is used only when this path names an existing file; otherwise
                // Empty_SqlHelper keeps its earlier value, and if that is null the table listing
                // in UpdateData_Method throws and the run returns false.
                if (System.IO.File.Exists(startConnString))
                {
                    //更新者

                    DataMoveParams demoParams = new DataMoveParams();

                    // The template file path is placed in the target slot of a fresh parameter
                    // object so the same factory call yields a helper for the template.
                    demoParams.isSingle = true;

                    demoParams.Target_SqlConnection = startConnString;

                    Empty_SqlHelper = jinSanSqlHelper.SetJinSanSqlHelper(demoParams);

                    Empty_SqlHelper.TestingConnection(ref error);
                }

                // Both branches run the same comparison; result becomes true as soon as it returns
                // without throwing.
                if (Target_SqlHelper.DBType == DatabaseType.Sqlite)
                {
                    UpdateData_Method(out tableCount, out successCount);

                    result = true;
                }
                else
                {
                    UpdateData_Method(out tableCount, out successCount);

                    result = true;

                }
                if (result)
                {

                    // Reports 100 percent together with the table total and the success count
                    // written by UpdateData_Method.
                    RefeshMsgAndProcess(new object[] { string.Format("【数据库修复完成】，总共处理{0}张表，成功{1}张表。", tableCount, successCount), 100 });

                    Log.Info(string.Format("【数据库修复完成】，总共处理{0}张表，成功{1}张表。", tableCount, successCount));
                }
              

            }
            catch (Exception ex)
            {

                Log.Info(string.Format("【数据库修复错误】，详细信息{0}。", ex));

            }

            return result;
        }


        /// <summary>
        /// Expects objs[0] as the message and objs[1] as something whose text parses as an int
        /// percent; with null or fewer than two elements nothing is reported, while an unparsable
        /// second element throws FormatException.
        /// </summary>
        private void RefeshMsgAndProcess(object[] objs)
        {
            if (objs == null)
            {
                return;
            }

            if (objs.Count() < 2)
            {
                return;
            }
            //进度
            ReportProgress reportProgress =new ReportProgress();

            // ToString on the first element throws if it is null; every caller in this class
            // passes a formatted string.
            reportProgress.Msg = objs[0].ToString();

            reportProgress.Percent = int.Parse(objs[1].ToString());

            ReportProgressHandle(reportProgress);
        }


        /// <summary>
        /// Returns the user table names of the given database: SQLite system tables whose names
        /// start with sqlite_ are excluded, and for other types only sysobjects entries of type 'U'
        /// are read.
        /// </summary>
        private static List<string> GetDataTableName(IDatabaseAccess SqlHelper)
        {
            string sql = "";
            if (SqlHelper.DBType == DatabaseType.Sqlite)
            {
                sql = "SELECT * from sqlite_master WHERE type='table' and name not like 'sqlite_%';";
            }
            else
            {
                sql = "select * from sysobjects  where xtype='U';";
            }

            DataTable dt_Table = SqlHelper.ExecuteDatatable(sql);

            // Both queries expose the table name in a column called name, so one projection serves
            // either database type.
            return dt_Table.AsEnumerable().Select(x => x.Field<string>("name")).ToList();
        }
        #region 备份数据库


        /// <summary>
        /// 获取本地数据库备份
        /// </summary>
        /// <param name="bizHelper"></param>
        public void BackupDataBaseMethod(IDatabaseAccess bizHelper)
        {
            try
            {
                string backupFile = "";

                // A SQLite target is backed up by copying its file; any other type is assumed to
                // be SQL Server and backed up with a BACKUP DATABASE statement.
                if (bizHelper.DBType == DatabaseType.Sqlite)
                {
                    // DbConnectionStringBuilder parses the connection string, so only the Data
                    // Source value, the database file path, is copied.
                    string source = bizHelper.ConnectionString;
                    //数据连接字符串
                    source = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = source }["Data Source"].ToString();

                    // The copy is written to the process's current directory with a
                    // second-resolution timestamp, so two backups within the same second share a
                    // name and the second overwrites the first.
                    backupFile = Environment.CurrentDirectory + "\\taxmaster_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";

                    if (File.Exists(backupFile))
                    {
                        File.Copy(source, backupFile, true);
                    }
                    else
                    {
                        File.Copy(source, backupFile);
                    }
                }
                else
                {
                    // Drops everything up to the first ';', so the database name must be the
                    // second key. Example: "Data Source=srv;Initial Catalog=Tax;User ID=sa" leaves
                    // "Initial Catalog=Tax;User ID=sa", and the next line takes "Tax" between '='
                    // and ';'.
                    string connectionStr = bizHelper.ConnectionString.Substring(bizHelper.ConnectionString.IndexOf(";")+1);                   
                    // Needs a ';' after the name; if the name is the last key, IndexOf returns -1,
                    // Substring gets a negative length and throws, and the catch rethrows.
                    string dbName = connectionStr.Substring(connectionStr.IndexOf("=") + 1, connectionStr.IndexOf(";") - connectionStr.IndexOf("=") - 1).Trim();

                    // sp_helpfile lists the database's files; the directory of the first file's
                    // path becomes the backup folder, so the .bak is written on the server's disk
                    // next to the data file.
                    string path = bizHelper.ExecuteDatatable("exec sp_helpfile;").Rows[0]["filename"].ToString();

                    path = path.Substring(0, path.LastIndexOf("\\"));

                    backupFile = path + "\\" + dbName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";

                    // Closing brackets in the name and quotes in the path are doubled for the
                    // bracketed identifier and the string literal, and WITH INIT overwrites any
                    // backup sets already in that file.
                    string CommandText = string.Format("BACKUP DATABASE[{0}] TO DISK='{1}' with init ;", dbName.Replace("]", "]]"), backupFile.Replace("'", "''"));

                    bizHelper.ExecuteNonQuery(CommandText);
                }

                RefeshMsgAndProcess(new object[] { string.Format("【修复数据库日志】:数据库备份成功！备份路径：{0}", backupFile), 10 });

                Log.Info(string.Format("【修复数据库日志】:数据库备份成功！备份路径：{0}", backupFile));

            }
            catch (Exception ex)
            {
                RefeshMsgAndProcess(new object[] { string.Format("【金三版升级数据库日志】:数据库备份错误"), 10 });

                Log.Info(string.Format("【修复数据库日志】:数据库备份错误！错误提示：{0}", ex));
                // Rethrown so UpdateJinSanTable stops before changing any schema.
                throw;
            }


        }
        #endregion

        /// <summary>
        /// 集合分组
        /// </summary>
        /// <param name="splitCount"></param>
        /// <param name="sourceList"></param>
        /// <returns></returns>
        public static List<List<string>> SplitList(int splitCount, List<string> sourceList)
        {
            // A running upper bound of the next Take. Example with five items and splitCount 2:
            // Take(2).Skip(0) gives items 0–1, Take(4).Skip(2) gives 2–3, Take(6).Skip(4) gives
            // item 4 alone.
            int splitCount_ = splitCount;

            // A null source gives an empty result rather than an exception.
            if (sourceList == null)
            {
                return new List<List<string>>();
            }

            List<List<string>> result = new List<List<string>>();

            for (int i = 0; i < sourceList.Count; i += splitCount)
            {
                List<string> childList = new List<string>();

                childList = sourceList.Take(splitCount_).Skip(i).ToList();
                splitCount_ += splitCount;

                result.Add(childList);
            }

            return result;
        }

        /// <summary>
        /// Copies the table's CREATE statement from the template's sqlite_master and runs it on the
        /// target; failures, including a table missing from the template (Rows[0] throws), are only
        /// logged, so callers see no exception.
        /// </summary>
        private void CreateTable(string Empty_CurrentTableName)
        {
            try
            {
                DataTable dt_Table = Empty_SqlHelper.ExecuteDatatable(string.Format("SELECT * from sqlite_master WHERE type='table' and name='{0}';", Empty_CurrentTableName.Replace("'", "''")));

                string sql = dt_Table.Rows[0]["sql"].ToString();

                if (Target_SqlHelper.DBType != DatabaseType.Sqlite)
                {
                    // Turns SQLite syntax into SQL Server syntax: localtime defaults become
                    // getdate(), timestamp becomes datetime, AUTOINCREMENT becomes identity(1,1),
                    // and nvarchar(8000) is cut to the 4000-character nvarchar limit. The
                    // replacements are plain text substitutions over the whole statement.
                    sql = sql.Replace("datetime('now','localtime')", "getdate()").Replace("datetime(CURRENT_TIMESTAMP,'localtime')", "getdate()").Replace("timestamp", "datetime").Replace("AUTOINCREMENT", "identity(1,1)").Replace("nvarchar(8000)", "nvarchar(4000)");
                }
                Target_SqlHelper.ExecuteNonQuery(sql);

            }
            catch (Exception ex)
            {
                Log.Info(string.Format("【金三版升级数据库日志】:表{0}出错。{1}", Empty_CurrentTableName, ex.ToString()));
            }
        }
        #region 修改数据表
        /// <summary>
        /// 设置自增长
        /// </summary>
        /// <param name="FiledList_Empty"></param>
        /// <param name="FiledList_Target"></param>
        /// <param name="Empty_CurrentTableName"></param>
        private bool SetIdentity(List<DbTableColumn> FiledList_Empty, List<DbTableColumn> FiledList_Target, string Empty_CurrentTableName)
        {
            // Stays true unless the table is rebuilt; false tells UpdateTable_Method to skip
            // column-by-column work for this table.
            bool result = true;
            DbTableColumn DbTableColumn_Identity_Empty = FiledList_Empty.Where(x => x.IsIdentity).FirstOrDefault();

            DbTableColumn DbTableColumn_Identity_Target = FiledList_Target.Where(x => x.IsIdentity).FirstOrDefault();

            // Acts only when the template has an identity column and the target has none; tables
            // where both or neither have one are left as they are.
            if (DbTableColumn_Identity_Empty != null && DbTableColumn_Identity_Target == null)
            {
                try
                {
                    List<string> CommandTextList = new List<string>();

                    switch (Target_SqlHelper.DBType)
                    {
                        case DatabaseType.Access:
                            break;
                        case DatabaseType.MSSqlServer2000:
                        case DatabaseType.MSSqlServer2005:
                        case DatabaseType.MSSqlServer2008:
                            // SQL Server cannot make an existing column an identity, so the column
                            // is dropped and re-added as int identity(1,1); its old values are
                            // lost and SQL Server fills the new column with fresh numbers.
                            string sql = string.Format("ALTER TABLE {0} drop column {1};", Empty_CurrentTableName, DbTableColumn_Identity_Empty.ColName);
                            string sql2 = string.Format("ALTER TABLE {0} ADD {1} int identity(1,1);", Empty_CurrentTableName, DbTableColumn_Identity_Empty.ColName);
                            CommandTextList.Add(sql);
                            CommandTextList.Add(sql2);
                            break;
                        case DatabaseType.None:
                            break;
                        case DatabaseType.Sqlite:
                            // SQLite is handled by rebuilding the table from the template
                            // definition, which brings the identity column and all template
                            // columns at once.
                            ReCreateTable(FiledList_Empty, FiledList_Target, Empty_CurrentTableName);
                            result = false;
                            break;
                        case DatabaseType.VFP:
                            break;
                    }
                    if (CommandTextList.Count > 0)
                    {
                        Target_SqlHelper.ExecuteNonQuery(CommandTextList);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed; result stays true, so the caller continues
                    // with the per-column steps.
                    Log.Info(string.Format("【金三版升级数据库日志】:表{0}出错。{1}", Empty_CurrentTableName, ex.ToString()));
                }
            }
            return result;

        }



        /// <summary>
        /// Rebuilds a target table to the template definition while keeping its rows: rename the
        /// old table, create the template table, copy the shared columns, drop the old one.
        /// Filed_Empty names a template column missing from the target that is filled from the old
        /// table's rowid.
        /// </summary>
        private void ReCreateTable(List<DbTableColumn> FiledList_Empty, List<DbTableColumn> FiledList_Target, string Empty_CurrentTableName, DbTableColumn Filed_Empty = null)
        {
            // Name under which the old table is kept while the new one is created and filled.
            string tableBak = Empty_CurrentTableName + "_JinBak2021";
            bool renamed = false;
            try
            {
                Target_SqlHelper.ExecuteNonQuery(string.Format(" alter table {0} RENAME TO {1}", Empty_CurrentTableName, tableBak));
                // Marks that the original table now exists only under the backup name, so the
                // catch knows a rollback is needed.
                renamed = true;

                CreateTable(Empty_CurrentTableName);

                string insert_sql = "";
                string field_colums = "";
                string field_colums_select = "";

                // Only template columns that also exist in the target, matched case-insensitively,
                // are copied; template-only columns get their defaults, and target-only columns
                // are dropped with the old table.
                foreach (var item in FiledList_Empty)
                {
                    DbTableColumn dt = FiledList_Target.Where(x => x.ColName.Equals(item.ColName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                    // The missing column passed in is copied too, even though the old table lacks
                    // it, by reading rowid in its place.
                    if (dt != null || (Filed_Empty != null && item.ColName.Equals(Filed_Empty.ColName)))
                    {
                        field_colums += string.Format("{0},", item.ColName);


                        if (Filed_Empty != null && item.ColName.Equals(Filed_Empty.ColName))
                        {
                            // Example: template (id primary key, name, memo), target (name, memo),
                            // Filed_Empty id gives "insert into T(id,name,memo) select rowid as
                            // id,name,memo from" the backup table.
                            field_colums_select += string.Format("rowid as {0},", item.ColName);
                        }
                        else
                        {
                            field_colums_select += string.Format("{0},", item.ColName);
                        }
                    }


                }
                insert_sql = string.Format("insert into {0}({1}) select {2} from {3} ;",
                    Empty_CurrentTableName,
                    field_colums.Trim(','),
                    field_colums_select.Trim(','),
                    tableBak);

                Target_SqlHelper.ExecuteNonQuery(insert_sql);

                // The old table is dropped only after the insert succeeds, so a failed copy leaves
                // the rows recoverable.
                Target_SqlHelper.ExecuteNonQuery(string.Format("drop table {0}", tableBak));


            }
            catch (Exception ex)
            {
                Log.Info(string.Format("【金三版升级数据库日志】:表{0}出错。{1}", Empty_CurrentTableName, ex.ToString()));
                // Rollback removes the half-built table and restores the original name; these two
                // statements sit outside any try, so if they fail the exception reaches the
                // caller's catch.
                if (renamed)
                {
                    Target_SqlHelper.ExecuteNonQuery(string.Format("drop table if exists {0}", Empty_CurrentTableName));
                    Target_SqlHelper.ExecuteNonQuery(string.Format(" alter table {0} RENAME TO {1}", tableBak, Empty_CurrentTableName));
                }
            }
        }
        /// <summary>
        /// 表新增列
        /// </summary>
        /// <param name="Empty_CurrentTableName"></param>
        /// <param name="x"></param>
        private void TableAddColumn(string Empty_CurrentTableName, DbTableColumn x)
        {
            // Builds the ALTER statements for one template column missing from the target and runs
            // them as one batch; errors are swallowed.
            List<string> CommandTextList = new List<string>();
            try
            {
                // On SQL Server the column, its primary key and its default are added as separate
                // statements.
                if (Target_SqlHelper.DBType != DatabaseType.Sqlite)
                {

                    //添加列
                    string sql = string.Format("ALTER TABLE {0} ADD {1} {2};", Empty_CurrentTableName, x.ColName, x.ColumnFullType);
                    CommandTextList.Add(sql);

                    if (x.IsPrimaryKey)
                    {
                        string sql2 = string.Format("ALTER TABLE {0} ADD  primary key({1});", Empty_CurrentTableName, x.ColName);

                        CommandTextList.Add(sql2);
                    }

                    // The template default is inserted verbatim as SQL text, so it must already be
                    // a valid expression or quoted literal.
                    if (!string.IsNullOrEmpty(x.DefaultValue))
                    {
                        string DefaultValue = x.DefaultValue;

                        string sql5 = string.Format("ALTER TABLE {0} ADD  DEFAULT {1} FOR {2};", Empty_CurrentTableName, DefaultValue, x.ColName);

                        CommandTextList.Add(sql5);
                    }
                }
                else
                {
                    string DefaultValue_ = "";
                    // SQLite gets the default inline in the single ADD COLUMN statement.
                    if (!string.IsNullOrEmpty(x.DefaultValue))
                    {
                        DefaultValue_ = string.Format(" DEFAULT {0};", x.DefaultValue);
                    }

                    //timestamp没有默认值
                    if (x.ColumnFullType.ToLower().Equals("timestamp"))
                    {
                        // For timestamp columns this fixed default replaces any template default.
                        DefaultValue_ = string.Format(" DEFAULT '{0}'", "1990-01-01");
                    }

                    string sql = string.Format("ALTER TABLE {0} ADD {1} {2} {3};", Empty_CurrentTableName, x.ColName, x.ColumnFullType, DefaultValue_);
                    CommandTextList.Add(sql);
                }
                if (CommandTextList.Count > 0)
                {

                    if (Target_SqlHelper.DBType != DatabaseType.Sqlite)
                    {
                        // Same SQLite-to-SQL Server text translation as CreateTable, applied to
                        // each statement, so a type or default copied from the template runs on
                        // SQL Server.
                        CommandTextList = CommandTextList.Select(t => t.Replace("datetime('now','localtime')", "getdate()").Replace("datetime(CURRENT_TIMESTAMP,'localtime')", "getdate()").Replace("timestamp", "datetime").Replace("AUTOINCREMENT", "identity(1,1)")).ToList();

                    }
                    Target_SqlHelper.ExecuteNonQuery(CommandTextList);

                }
            }
            catch (Exception ex)
            {
                // An already existing column is not logged; this happens, for example, after
                // ReCreateTable has rebuilt the table while the caller still works from the column
                // list read before the rebuild.
                if (!ex.Message.Contains("duplicate column name"))
                {
                    Log.Info(string.Format("【修复数据库日志】:表{0}出错。{1}", Empty_CurrentTableName, ex.ToString()));
                }
            }
        }

        #region 表结构
        /// <summary>
        /// 获取字段的详细信息
        /// </summary>
        /// <returns></returns>

        private List<DbTableColumn> GetFiledDetailList(IDatabaseAccess cer, string Empty_CurrentTableName)
        {
            // Access, None and VFP leave this empty, which the caller treats as a table with no
            // columns.
            List<DbTableColumn> FiledList = new List<DbTableColumn>();

            switch (cer.DBType)
            {
                case DatabaseType.Access:
                    break;
                case DatabaseType.MSSqlServer2000:
                case DatabaseType.MSSqlServer2005:
                case DatabaseType.MSSqlServer2008:
                    // The query text is chosen by Target_SqlHelper's database type but runs
                    // against cer, and each result row becomes one DbTableColumn.
                    cer.ExecuteDatatable(GetAllColumnsSql(Target_SqlHelper, Empty_CurrentTableName)).AsEnumerable().ToList().ForEach(x =>
                    {
                        FiledList.Add(new DbTableColumn(new object[] { x }, cer.DBType));
                    });
                    break;
                case DatabaseType.None:
                    break;
                case DatabaseType.Sqlite:
                    DataTable dt_TableInfo = cer.ExecuteDatatable(String.Format("PRAGMA table_info({0});", Empty_CurrentTableName));

                    DataTable dt_Schema = cer.GetDbSchemaTable_Old(Empty_CurrentTableName);

                    foreach (DataRow row in dt_Schema.Rows)
                    {
                        string defaultValue = dt_TableInfo.AsEnumerable().Where(x => x.Field<string>("name").Equals(row.Field<string>("ColumnName"))).FirstOrDefault().Field<string>("dflt_value");

                        string type = dt_TableInfo.AsEnumerable().Where(x => x.Field<string>("name").Equals(row.Field<string>("ColumnName"))).FirstOrDefault().Field<string>("type");


                        // For SQLite the constructor gets the schema row plus the default and
                        // declared type; for SQL Server it gets only the query row.
                        FiledList.Add(new DbTableColumn(new object[] { row, defaultValue, type }, cer.DBType));
                    }
                    break;
                case DatabaseType.VFP:
                    break;
            }
            return FiledList;
        }
        /// <summary>
        /// Returns a query whose columns ColName, IsIdentity, IsPrimaryKey, ColumnType,
        /// ColumnLength, NumericPrecision, NumericScale, IsNullable, DefaultValue and Comment
        /// describe one user table in column order; any type other than the three SQL Server
        /// versions gets an empty string.
        /// </summary>
        private string GetAllColumnsSql(IDatabaseAccess cer, string tableName)
        {
            string sql = String.Empty;
            // Single quotes are doubled because the name is concatenated into a string literal; a
            // null name becomes an empty one.
            string safeTableName = (tableName ?? string.Empty).Replace("'", "''");
            switch (cer.DBType)
            {
                case DatabaseType.MSSqlServer2000:


                    // IsPrimaryKey is 1 when any index covering the column belongs to a PK object;
                    // the default comes from syscomments, and Comment is always empty for SQL
                    // Server 2000.
                    sql = @"SELECT   a.name AS ColName, CONVERT(bit, (CASE WHEN COLUMNPROPERTY(a.id, a.name, 'IsIdentity') 
                = 1 THEN 1 ELSE 0 END)) AS IsIdentity, CONVERT(bit, (CASE WHEN
                    (SELECT   COUNT(*) FROM sysobjects WHERE(name IN (SELECT  name FROM  sysindexes WHERE (id = a.id) AND (indid IN
                                                              (SELECT   indid FROM  sysindexkeys WHERE   (id = a.id) AND (colid IN
                                                                  (SELECT   colid FROM syscolumns WHERE   (id = a.id) AND (name = a.name))))))) AND (xtype = 'PK')) 
                > 0 THEN 1 ELSE 0 END)) AS IsPrimaryKey, b.name AS ColumnType, COLUMNPROPERTY(a.id, a.name, 'PRECISION') 
                AS ColumnLength,a.xprec as NumericPrecision,a.xscale as NumericScale,  CONVERT(bit, (CASE WHEN a.isnullable = 1 THEN 1 ELSE 0 END)) AS IsNullable, ISNULL(e.text, '') 
                AS DefaultValue, '' AS Comment
               FROM      syscolumns AS a LEFT OUTER JOIN
                systypes AS b ON a.xtype = b.xusertype INNER JOIN
                sysobjects AS d ON a.id = d.id AND d.xtype = 'U' AND d.name <> 'dtproperties' LEFT OUTER JOIN
                syscomments AS e ON a.cdefault = e.id 
               WHERE   (b.name IS NOT NULL) AND (d.name = '" + safeTableName + @"')
               ORDER BY a.id, a.colorder";

                    break;

                case DatabaseType.MSSqlServer2005:
                case DatabaseType.MSSqlServer2008:
                    // Same shape on the sys.* catalog views, with the column comment taken from
                    // extended_properties, or a single space when there is none.
                    sql = @"SELECT   a.name AS ColName, CONVERT(bit, (CASE WHEN COLUMNPROPERTY(a.id, a.name, 'IsIdentity') 
                = 1 THEN 1 ELSE 0 END)) AS IsIdentity, CONVERT(bit, (CASE WHEN
                    (SELECT   COUNT(*) FROM sysobjects WHERE(name IN (SELECT  name FROM  sysindexes WHERE (id = a.id) AND (indid IN
                                                              (SELECT   indid FROM  sysindexkeys WHERE   (id = a.id) AND (colid IN
                                                                  (SELECT   colid FROM syscolumns WHERE   (id = a.id) AND (name = a.name))))))) AND (xtype = 'PK')) 
                > 0 THEN 1 ELSE 0 END)) AS IsPrimaryKey, b.name AS ColumnType, COLUMNPROPERTY(a.id, a.name, 'PRECISION') 
                AS ColumnLength,a.xprec as NumericPrecision,a.xscale as NumericScale,  CONVERT(bit, (CASE WHEN a.isnullable = 1 THEN 1 ELSE 0 END)) AS IsNullable, ISNULL(e.text, '') 
                AS DefaultValue, ISNULL(g.value, ' ') AS Comment
               FROM      sys.syscolumns AS a LEFT OUTER JOIN
                sys.systypes AS b ON a.xtype = b.xusertype INNER JOIN
                sys.sysobjects AS d ON a.id = d.id AND d.xtype = 'U' AND d.name <> 'dtproperties' LEFT OUTER JOIN
                sys.syscomments AS e ON a.cdefault = e.id LEFT OUTER JOIN
                sys.extended_properties AS g ON a.id = g.major_id AND a.colid = g.minor_id LEFT OUTER JOIN
                sys.extended_properties AS f ON d.id = f.class AND f.minor_id = 0
               WHERE   (b.name IS NOT NULL) AND (d.name = '" + safeTableName + @"')
               ORDER BY a.id, a.colorder";
                    break;
            }
            return sql;
        }
        #endregion


        #region Update方式

        /// <summary>
        /// tableCount becomes the number of template tables; successCount ends equal to it because
        /// UpdateTable_Method sets its counter to the total before returning.
        /// </summary>
        public void UpdateData_Method(out int tableCount, out int successCount)
        {
            List<string> Empty_TableList = null;

            try
            {
                Empty_TableList = GetDataTableName(Empty_SqlHelper);
            }
            catch (Exception ex)
            {
                // A failure to list either side's tables ends the whole run through
                // UpdateJinSanTable's catch.
                throw ex;
            }

            List<string> Target_TableList = null;

            try
            {
                Target_TableList = GetDataTableName(Target_SqlHelper);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            int count = Empty_TableList.Count;

            int successCount_2 = 0;

            // Progress starts at 10, the value the backup already reported, and rises by one with
            // each report that follows.
            int process = 10;

            UpdateTable_Method(Empty_TableList, Target_TableList, count, ref successCount_2, ref process);

            tableCount = Empty_TableList.Count;
            successCount = successCount_2;
        }

        /// <summary>
        /// Two passes: first the column lists of every table are read into the dictionaries, then
        /// each template table is compared and repaired. Exceptions in the first pass abort the
        /// run; those in the second are caught per table, so one bad table does not stop the rest.
        /// </summary>
        private void UpdateTable_Method(List<string> Empty_TableList, List<string> Target_TableList, int sum, ref int m, ref int process)
        {
            Dictionary<string, List<DbTableColumn>> dict_Tables_1 = new Dictionary<string, List<DbTableColumn>>();

            Dictionary<string, List<DbTableColumn>> dict_Tables_2 = new Dictionary<string, List<DbTableColumn>>();

            int count_temp = 0;

            foreach (string Empty_CurrentTableName in Empty_TableList)
            {
                // sqlite_stat1 gets no dictionary entry, so if it were listed the second pass
                // would throw KeyNotFoundException for it, which the per-table catch logs.
                if ("sqlite_stat1".Equals(Empty_CurrentTableName))
                {
                    continue;
                }
                List<DbTableColumn> Filed_Empty_List = GetFiledDetailList(Empty_SqlHelper, Empty_CurrentTableName);
                dict_Tables_1.Add(Empty_CurrentTableName, Filed_Empty_List);

                // Table names are matched case-insensitively, and the target's columns are stored
                // under the template's spelling of the name.
                if (Target_TableList.Contains(Empty_CurrentTableName, StringComparer.OrdinalIgnoreCase))
                {
                    List<DbTableColumn> Filed_Target_List = GetFiledDetailList(Target_SqlHelper, Empty_CurrentTableName);
                    dict_Tables_2.Add(Empty_CurrentTableName, Filed_Target_List);
                }

                count_temp += 1;
                // Reports roughly every 2.5 percent of tables. Example: 200 tables give t = 5, so
                // 40 reports; 100 tables give 2.5, which Convert.ToInt32 rounds half to even, so t
                // = 2.
                int t = Math.Max(1, Convert.ToInt32(Empty_TableList.Count * 0.025));

                if (count_temp % t == 0)
                {
                    int pro = (int)(((double)count_temp / Empty_TableList.Count) * 100);

                    process += 1;
                    RefeshMsgAndProcess(new object[] { string.Format("正在获取表相关信息,当前进度为{0}%，请稍候。。。", pro), process });
                }

                // Guarantees a final 100 percent report even when the last table does not fall on
                // a multiple of t; when it does, both reports fire.
                if (count_temp == Empty_TableList.Count)
                {
                    process += 1;
                    RefeshMsgAndProcess(new object[] { string.Format("正在获取表相关信息,当前进度为{0}%，请稍候。。。", 100), process });
                }

            }

            foreach (string Empty_CurrentTableName in Empty_TableList)
            {
                try
                {

                    List<DbTableColumn> Filed_Empty_List = dict_Tables_1[Empty_CurrentTableName];

                    if (Target_TableList.Contains(Empty_CurrentTableName, StringComparer.OrdinalIgnoreCase))
                    {
                        //master库存在表
                        List<DbTableColumn> Filed_Target_List = dict_Tables_2[Empty_CurrentTableName];

                        //1.自增长修改
                        bool ret = SetIdentity(Filed_Empty_List, Filed_Target_List, Empty_CurrentTableName);

                        // A rebuilt table already matches the template, so its columns are
                        // skipped; continue also skips m++ below.
                        if (!ret)
                        {
                            continue;
                        }

                        // Identity columns are skipped here because SetIdentity already dealt with
                        // them.
                        foreach (DbTableColumn Filed_Empty in Filed_Empty_List)
                        {
                            //自增长列之外
                            if (!Filed_Empty.IsIdentity)
                            {
                                // The target column list was read before any changes to this
                                // table, so it does not include columns added earlier in this
                                // loop.
                                DbTableColumn dt = Filed_Target_List.Where(x => x.ColName.Equals(Filed_Empty.ColName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                //2.新字段添加
                                if (dt == null)
                                {
                                    // A primary key column cannot be added to a SQLite table with
                                    // ADD COLUMN, so the table is rebuilt instead, filling the new
                                    // key from rowid.
                                    if (Target_SqlHelper.DBType == DatabaseType.Sqlite && Filed_Empty.IsPrimaryKey)
                                    {
                                        ReCreateTable(Filed_Empty_List, Filed_Target_List, Empty_CurrentTableName, Filed_Empty);
                                    }
                                    else
                                    {
                                        TableAddColumn(Empty_CurrentTableName, Filed_Empty);
                                    }

                                }
                                else
                                {
                                    //3.字段类型修改


                                    //4.字段类型长度修改
                                    if (Filed_Empty.ColumnType.Equals(dt.ColumnType, StringComparison.OrdinalIgnoreCase) || "datetime,timestamp,integer,int,numeric,decimal".Contains(Filed_Empty.ColumnType))
                                    {
                                        // Contains here tests substrings of the comma list, so
                                        // e.g. "char", "varchar" and "nvarchar" all pass, as do
                                        // "int" and "integer" in the check above; only same-typed
                                        // or listed columns with a string type reach the length
                                        // check.
                                        if ("varchar,nvarchar".Contains(Filed_Empty.ColumnType))
                                        {
                                            AlertTableAlertColumn(Empty_CurrentTableName, Filed_Empty, dt);
                                        }
                                    }
                                    else
                                    {
                                        // Columns whose types differ and are not in the list go to
                                        // AlertTableAlertColumn, which changes only
                                        // varchar/nvarchar columns and logs any type it does not
                                        // handle.
                                        AlertTableAlertColumn(Empty_CurrentTableName, Filed_Empty, dt);
                                    }


                                }

                            }

                        }
                    }
                    else
                    {
                        CreateTable(Empty_CurrentTableName);
                    }

                    m++;
                    // Repair progress is reported about every 2 percent of tables; 200 tables give
                    // t = 4.
                    int t = Math.Max(1, Convert.ToInt32(Empty_TableList.Count * 0.02));
                    if (m % t == 0)
                    {
                        process += 1;
                        RefeshMsgAndProcess(new object[] { string.Format("正在修复数据库,总共 {0} 张表,已处理 {1} 张表", sum, m), process });
                    }
                  


                }
                catch (Exception ex)
                {
                    // The error report repeats the current progress value, so the bar does not
                    // move for a failed table.
                    RefeshMsgAndProcess(new object[] { string.Format("正在修复数据库,总共 {0} 张表,已处理 {1} 张表,当前表名{2}出错，详细信息查看日志", sum, m,Empty_CurrentTableName), process });

                    Log.Info(string.Format("【修复数据库日志】:表{0}出错。{1}", Empty_CurrentTableName, ex.ToString()));


                }
            }

            process += 1;
            // Overwrites the counted successes with the total, so the caller's success count
            // equals the table count whenever this method returns normally.
            m = sum;
            RefeshMsgAndProcess(new object[] { string.Format("正在修复数据库,总共 {0} 张表,已处理 {1} 张表", sum, sum), 100 });
        }

        /// <summary>
        /// 修改表的某列
        /// </summary>
        /// <param name="Empty_CurrentTableName"></param>
        /// <param name="Filed_Empty"></param>
        /// <param name="Filed_Target"></param>
        private void AlertTableAlertColumn(string Empty_CurrentTableName, DbTableColumn Filed_Empty, DbTableColumn Filed_Target)
        {
            // Only widens string columns on non-SQLite targets; it never shrinks a column and
            // never alters a primary key column. Statements are collected and run as one batch,
            // and any error is logged and swallowed.
            try
            {
                List<string> CommandTextList = new List<string>();

                bool result = false;

                switch (Filed_Empty.ColumnType.ToLower())
                {
                    case "varchar":

                        if (Target_SqlHelper.DBType != DatabaseType.Sqlite)
                        {
                            // A length of 0 or less, or a target column in a primary key, leaves
                            // the column as it is.
                            if (Filed_Empty.ColumnLength > 0 && !Filed_Target.IsPrimaryKey)
                            {
                                if (Filed_Target.ColumnType.Equals("varchar"))
                                {
                                    // Widens only when the template is longer; a varchar longer
                                    // than 8000 is capped at varchar(8000), the SQL Server limit.
                                    if (Filed_Empty.ColumnLength > Filed_Target.ColumnLength)
                                    {
                                        string AlterSql = string.Format("ALTER TABLE {0} alter column {1} {2};",
                              Empty_CurrentTableName,
                              Filed_Empty.ColName,
                              (Filed_Empty.ColumnLength > 8000) ? "varchar(8000)" : Filed_Empty.ColumnFullType);

                                        CommandTextList.Add(AlterSql);
                                    }
                                }

                                if (Filed_Target.ColumnType.Equals("nvarchar"))
                                {
                                    // Against an nvarchar target the comparison doubles the target
                                    // length. Example: template varchar(100), target nvarchar(40):
                                    // 100 > 80 so it becomes varchar(100); against nvarchar(60),
                                    // 100 > 120 fails and nothing changes.
                                    if (Filed_Empty.ColumnLength > (Filed_Target.ColumnLength * 2))
                                    {
                                        string AlterSql = string.Format("ALTER TABLE {0} alter column {1} {2};",
                              Empty_CurrentTableName,
                              Filed_Empty.ColName,
                              (Filed_Empty.ColumnLength > 8000) ? "varchar(8000)" : Filed_Empty.ColumnFullType);

                                        CommandTextList.Add(AlterSql);
                                    }

                                }
                            }
                        }

                        result = true;
                        /*VARCHAR在SQL Server中不支持定义超过8000字符的长度*/
                        break;
                    case "nvarchar":

                        if (Target_SqlHelper.DBType != DatabaseType.Sqlite)
                        {
                            if (Filed_Empty.ColumnLength > 0 && !Filed_Target.IsPrimaryKey)
                            {
                                if (Filed_Target.ColumnType.Equals("nvarchar"))
                                {
                                    // Widens when the template is longer; anything over 4000 is
                                    // capped at nvarchar(4000).
                                    if (Filed_Empty.ColumnLength > Filed_Target.ColumnLength)
                                    {
                                        string AlterSql = string.Format("ALTER TABLE {0} alter column {1} {2};",
                              Empty_CurrentTableName,
                              Filed_Empty.ColName,
                              (Filed_Empty.ColumnLength > 4000) ? "nvarchar(4000)" : Filed_Empty.ColumnFullType);

                                        CommandTextList.Add(AlterSql);
                                    }
                                }


                                if (Filed_Target.ColumnType.Equals("varchar"))
                                {
                                    // Against a varchar target the template length is doubled.
                                    // Example: template nvarchar(50), target varchar(90): 100 > 90
                                    // so the column becomes nvarchar(50).
                                    if ((Filed_Empty.ColumnLength * 2) > Filed_Target.ColumnLength)
                                    {
                                        string AlterSql = string.Format("ALTER TABLE {0} alter column {1} {2};",
                              Empty_CurrentTableName,
                              Filed_Empty.ColName,
                              (Filed_Empty.ColumnLength > 4000) ? "nvarchar(4000)" : Filed_Empty.ColumnFullType);

                                        CommandTextList.Add(AlterSql);
                                    }
                                }

                            }
                        }
                        result = true;
                        break;
                    // These listed types count as handled with no statement; a type not listed,
                    // including numeric and decimal, leaves result false and is logged below.
                    case "char":
                        result = true;
                        break;
                    case "integer":
                    case "int":
                        result = true;
                        break;


                    case "datetime":
                        result = true;
                        break;
                    case "varbinary":
                        result = true;
                        break;
                    case "text":
                        result = true;
                        break;
                }

                if (CommandTextList.Count > 0)
                {
                    // This one column of this one table is never altered, even when a widening
                    // statement was built for it.
                    if (Filed_Empty.ColName.Equals("spmc") && Empty_CurrentTableName.ToLower().Equals("t_bymsspcode_info"))
                    {
                        //不处理
                    }
                    else
                    {
                        Target_SqlHelper.ExecuteNonQuery(CommandTextList);
                    }


                }

                // Logs a mismatch for a template type this switch does not handle; it does not
                // stop the caller.
                if (!result)
                {
                    Log.Info(string.Format("【修复数据库日志】:表{0}出错。字段{1}类型不一致,模板库类型{2},用户库类型{3}", Empty_CurrentTableName, Filed_Empty, Filed_Empty.ColumnType, Filed_Target.ColumnType));
                }
            }
            catch (Exception ex)
            {
                Log.Info(string.Format("【修复数据库日志】:表{0}出错。{1}", Empty_CurrentTableName, ex.ToString()));
            }



        }

        #endregion
        #endregion
    }
}
