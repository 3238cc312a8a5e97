/*
 * Runs DataBaseUpdate.UpdateJinSanTable on small SQLite files built in a fresh folder. The first
 * test brings a user database up to a template's tables and columns and keeps its rows; the other
 * checks that each failing case gives false and leaves the user file as it was. The constructor
 * points both the current directory and the static update log at that folder, so backups and the
 * Info log read by InfoLog land there. Parallel runs are off because every test changes the
 * process-wide current directory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Sky.Tax.UpdateDataBase;
using Sky.Tax.UpdateDataBase.Helper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    public class DataBaseUpdateTests : IDisposable
    {
        private readonly string dir = TestFolder.Create();
        private readonly string oldDirectory = Environment.CurrentDirectory;

        public DataBaseUpdateTests()
        {
            Environment.CurrentDirectory = dir;
            DataBaseUpdate.Log.LogFileDirectory = dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDirectory;
        }

        /// <summary>
        /// Creates an empty SQLite file and runs all the statements in one ExecuteNonQuery call;
        /// the returned path serves as the connection value.
        /// </summary>
        private string Database(string name, params string[] sql)
        {
            string path = Path.Combine(dir, name);
            SqliteHelper.CreateNewDatabase(path);
            new SqliteHelper(path).ExecuteNonQuery(sql.ToList());
            return path;
        }

        private string InfoLog()
        {
            DataTable log = DataBaseUpdate.Log.GetLogFromFile(LogLevel.Info);
            // Joins the Description of each Info entry with newlines. The result is used as
            // Assert.True's failure message and is searched for the summary line.
            return log == null ? "" : string.Join("\n", log.AsEnumerable().Select(r => r["Description"].ToString()));
        }

        [Fact]
        public void UpdateJinSanTableUpgradesTheUserDatabaseToTheTemplate()
        {
            string template = Database("template.db",
                "create table customer (id integer primary key autoincrement, name varchar(50), city varchar(20) default '北京', score integer default 7)",
                "create table invoice (no varchar(20), code varchar(10) not null, amount numeric(18,2) default 0, primary key (no, code))",
                "create table taxrate (rate numeric(5,2) default 0.13, memo varchar(100))");
            // This copy lacks customer's id, city and score, invoice's code, and the whole taxrate
            // table; its three rows must survive.
            string user = Database("user.db",
                "create table customer (name varchar(50))",
                "insert into customer (name) values ('张三')",
                "insert into customer (name) values ('李四')",
                "create table invoice (no varchar(20), amount numeric(18,2))",
                "insert into invoice (no, amount) values ('A001', 12.5)");

            List<ReportProgress> reports = new List<ReportProgress>();
            DataBaseUpdate update = new DataBaseUpdate { ReportProgressHandle = reports.Add };
            bool result = update.UpdateJinSanTable(new DataMoveParams { Empty_SqlConnection = template, Target_SqlConnection = user, isSingle = true });

            Assert.True(result, InfoLog());
            SqliteHelper db = new SqliteHelper(user);
            Assert.True(db.TableExists("taxrate"));
            DataTable customers = db.ExecuteDatatable("select id, name, city, score from customer order by id");
            Assert.Equal(new[] { "张三", "李四" }, customers.AsEnumerable().Select(r => r["name"].ToString()));
            // The old rows get ids 1 and 2 from the new autoincrement key in insertion order, and
            // the template defaults fill city and score.
            Assert.Equal(new[] { "1", "2" }, customers.AsEnumerable().Select(r => r["id"].ToString()));
            Assert.Equal("北京", customers.Rows[0]["city"].ToString());
            Assert.Equal("7", customers.Rows[1]["score"].ToString());
            DataTable columns = db.ExecuteDatatable("PRAGMA table_info(invoice)");
            Assert.Equal(new[] { "no", "code", "amount" }, columns.AsEnumerable().Select(r => r["name"].ToString()));
            // The old row A001 gets code 1 for the new not-null key column, which has no default
            // in the template.
            Assert.Equal("A001 1", db.ExecuteScalarString("select no || ' ' || code from invoice"));
            Assert.Contains("autoincrement", db.ExecuteScalarString("select sql from sqlite_master where name = 'customer'").ToLower());
            Assert.Single(Directory.GetFiles(dir, "taxmaster_*.bak"));
            // Progress is expected to start at 10 and end at 100, with a summary of 3 tables
            // handled and 3 succeeded.
            Assert.Equal(10, reports.First().Percent);
            Assert.Equal(100, reports.Last().Percent);
            Assert.Equal("【数据库修复完成】，总共处理3张表，成功3张表。", reports.Last().Msg);
            Assert.Contains("【数据库修复完成】，总共处理3张表，成功3张表。", InfoLog());
        }

        /// <summary>Runs the upgrade on a worker thread and closes the message boxes it shows.</summary>
        private static bool UpgradeClosingMessages(DataMoveParams dataMoveParams)
        {
            bool result = true;
            Thread worker = new Thread(() => result = new DataBaseUpdate { ReportProgressHandle = r => { } }.UpdateJinSanTable(dataMoveParams));
            worker.Start();
            // Every 200 ms until the worker ends, each open form is closed through Invoke, because
            // a form may only be touched from its own thread. Without this loop, a modal message
            // would keep the worker from returning.
            while (!worker.Join(200))
            {
                foreach (Form message in Application.OpenForms.Cast<Form>().ToList())
                {
                    message.Invoke(new MethodInvoker(message.Close));
                }
            }
            return result;
        }

        [Fact]
        public void AFailedUpgradeLeavesTheUserDatabaseAsItWas()
        {
            string user = Database("user.db", "create table customer (name varchar(50))", "insert into customer (name) values ('张三')");
            DataBaseUpdate update = new DataBaseUpdate { ReportProgressHandle = r => { } };

            // A template path with no file and a null parameter object each give false.
            Assert.False(update.UpdateJinSanTable(new DataMoveParams { Empty_SqlConnection = Path.Combine(dir, "none.db"), Target_SqlConnection = user }));
            Assert.False(update.UpdateJinSanTable(null));
            string template = Database("template.db", "create table customer (id integer primary key autoincrement, name varchar(50))");
            File.WriteAllText(Path.Combine(dir, "broken.db"), "not a database");
            // A template that is not a SQLite file fails too. It runs through
            // UpgradeClosingMessages so that any message shown does not block the test.
            Assert.False(UpgradeClosingMessages(new DataMoveParams { Empty_SqlConnection = Path.Combine(dir, "broken.db"), Target_SqlConnection = user, isSingle = true }));

            // A new not-null primary key and a not-null name must not block the upgrade: both old
            // rows are kept, including the one with a null name.
            string keyTemplate = Database("key_template.db", "create table t_pk (guid varchar(36) not null primary key, name text not null)");
            string keyUser = Database("key_user.db", "create table t_pk (name text)", "insert into t_pk (name) values ('P')", "insert into t_pk (name) values (null)");
            Assert.True(update.UpdateJinSanTable(new DataMoveParams { Empty_SqlConnection = keyTemplate, Target_SqlConnection = keyUser, isSingle = true }));
            SqliteHelper keyDb = new SqliteHelper(keyUser);
            Assert.Equal(new[] { "t_pk" }, keyDb.GetTables().AsEnumerable().Select(r => r["name"].ToString()));
            Assert.Equal(2, keyDb.DataRowCount("t_pk", "1=1"));

            // the backup goes to the working folder, which is gone, so the backup fails
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(dir, "gone")).FullName;
            Directory.Delete(Environment.CurrentDirectory);
            Assert.False(update.UpdateJinSanTable(new DataMoveParams { Empty_SqlConnection = template, Target_SqlConnection = user, isSingle = true }));

            // The failures leave a 【数据库修复错误】 entry in the Info log, and the user database still
            // holds only customer with its one row.
            Assert.Contains("【数据库修复错误】", InfoLog());
            SqliteHelper db = new SqliteHelper(user);
            Assert.Equal(new[] { "customer" }, db.GetTables().AsEnumerable().Select(r => r["name"].ToString()));
            Assert.Equal("张三", db.ExecuteScalarString("select group_concat(name) from customer"));
        }
    }
}
