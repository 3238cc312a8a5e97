/*
 * Exercises SqliteHelper on a fresh SQLite file that holds one empty person table. The tests cover
 * plain and transactional statements, batches and their rollback, queries and readers, schema
 * building and changes, version and key helpers, object-to-row mapping and SqlHelper's shared
 * instance. Goods maps to a goods table through the Table and Column attributes on an ObjectBase.
 * Person is a plain class whose properties the reflection-based insert, update and read methods
 * match to person's columns by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.CustomDataType;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Sky.Tax.UpdateDataBase;
using Sky.Tax.UpdateDataBase.Helper;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Declares two columns; the table built from it also has id, adder, addtime, moder, modtime
    /// and delstatus, as BuildsAndReadsTheSchema checks. Initial runs after the base constructor
    /// has the row, and ID, Adder and Delstatus are read back from such a row.
    /// </summary>
    [Table("goods")]
    public class Goods : ObjectBase
    {
        public Goods(DataRow row) : base(row)
        {
            Initial();
        }

        [Column("name", DbDataType.Varchar, 20)]
        public string Name { get; set; }

        [Column("price", DbDataType.Numeric, 10, 2, "0")]
        public decimal? Price { get; set; }
    }

    /// <summary>
    /// age is nullable so that SQL null survives the round trip; income, a plain decimal, reads an
    /// empty value as 0.
    /// </summary>
    public class Person
    {
        public string id { get; set; }
        public string name { get; set; }
        public int? age { get; set; }
        public decimal income { get; set; }
    }

    public class SqliteHelperTests
    {
        private readonly string dir = TestFolder.Create();
        private readonly SqliteHelper db;

        public SqliteHelperTests()
        {
            string path = Path.Combine(dir, "data.db");
            // An empty string from CreateNewDatabase means the file was created.
            Assert.Equal("", SqliteHelper.CreateNewDatabase(path));
            db = new SqliteHelper(path);
            db.ExecuteNonQuery("create table person (id varchar(40) primary key, name varchar(20), age integer, income numeric(10,2))");
        }

        [Fact]
        public void RunsStatementsQueriesAndReaders()
        {
            Assert.Equal(1, db.ExecuteNonQuery("insert into person values ('1', '张三', 30, 100.5)"));
            Assert.Equal(2, db.ExecuteNonQuery(new List<string> { "insert into person values ('2', 'li-si', null, 0)", "insert into person values ('3', 'wang', 40, 1)" }));
            Assert.Equal(1, db.ExcuteNonQueryByTrans("update person set age = 41 where id = '3'"));
            Assert.Equal(2, db.ExcuteNonQueryByTrans(new List<string> { "update person set income = 2 where id = '3'", "update person set income = 3 where id = '2'" }));
            // The Hashtable maps each SQL text to a list of parameter sets, and the text runs once
            // per set.
            Hashtable statements = new Hashtable { { "update person set name = @name where id = @id", new List<SQLiteParameter[]> { new[] { new SQLiteParameter("@name", "王五"), new SQLiteParameter("@id", "3") } } } };
            Assert.Equal(1, db.ExcuteNonQueryByTrans(statements));
            int callbacks = 0;
            Action<string> callback = s => callbacks++;
            // With a batch size of 2, the three statements run as batches of 2 and 1, so the
            // callback fires twice.
            Assert.Equal(3, db.ExcuteNonQueryByTrans(new List<string> { "update person set income = income + 1 where id = '1';", "update person set income = income + 1 where id = '2';", "update person set income = income + 1 where id = '3';" }, 2, callback, "x"));
            Assert.Equal(2, callbacks);
            db.ExecuteNonQuery("update person set name = replace(name, '-', '_') where id = '2'");
            Assert.Equal("li_si", db.ExecuteScalarString("select name from person where id = '2'"));

            Assert.Equal("王五", db.ExecuteDatatable("select name from person where age > @age", new SQLiteParameter("@age", 40)).Rows[0]["name"]);
            // ToUpper makes the check hold whatever case the alias comes back in.
            Assert.Equal("NAME", db.ExecuteDatatable("select name as NAME from person", true).Columns[0].ColumnName.ToUpper());
            Assert.Equal(3, db.ExecuteDataset("select * from person").Tables[0].Rows.Count);
            Assert.Equal("张三", db.ExecuteDatarow("select * from person order by id")["name"]);
            Assert.Equal(3L, Convert.ToInt64(db.ExecuteScalar("select count(*) from person")));
            using (SafeDataReader reader = db.CreateDataReader("select name, age from person where id = '2'"))
            {
                Assert.True(reader.Read());
                Assert.Equal("li_si", reader.GetString(0));
                // id 2 has a null age, and the SafeDataReader gives 0 for it from GetInt32.
                Assert.Equal(0, reader.GetInt32(1));
            }
            string error = "";
            Assert.True(db.TestingConnection(ref error));
        }

        [Fact]
        public void UpdatesWithReplaceAreRewrittenRowByRow()
        {
            db.ExecuteNonQuery(new List<string> { "insert into person values ('1', '王五', 41, 1)", "insert into person values ('2', 'li_si', 20, 1)" });
            // replace works on age as text, so 41 becomes 51; each update must touch only its own
            // row.
            db.ExecuteNonQuery("update person set name = replace(name, '五', '六'), age = replace(age, '4', '5') where id = '1'");
            db.ExecuteNonQuery("update person set name = replace(name, '_', ' ') where id = '2'");
            Assert.Equal("王六 51|li si 20", db.ExecuteScalarString("select group_concat(name || ' ' || age, '|') from person"));
            // Upper-case keywords, and replace inside an insert ... select, must give the same
            // results.
            db.ExecuteNonQuery("UPDATE person SET name = REPLACE(name, ' ', '-') WHERE id = '2'");
            db.ExecuteNonQuery("insert into person (id, name) select '3', replace(name, '-', '+') from person where id = '2'");
            Assert.Equal("li-si li+si", db.ExecuteScalarString("select group_concat(name, ' ') from person where id in ('2', '3')"));
        }

        [Fact]
        public void TestingConnectionGivesTheMessageForAMissingFile()
        {
            SqliteHelper missing = new SqliteHelper(Path.Combine(dir, "missing.db"));
            string error = "";
            // error is passed by ref and is filled with a message naming the missing file.
            Assert.False(missing.TestingConnection(ref error));
            Assert.Contains("missing.db", error);
        }

        [Fact]
        public void AFailingStatementRollsTheWholeTransactionBack()
        {
            // The second statement names a table that does not exist, so the first insert must be
            // undone as well.
            Assert.ThrowsAny<Exception>(() => db.ExcuteNonQueryByTrans(new List<string> { "insert into person (id) values ('9')", "insert into nowhere values (1)" }));
            Assert.Equal(0, db.DataRowCount("person", "1=1"));
            // With a batch size of 5, both statements fall in one batch, and a null callback is
            // allowed.
            Assert.ThrowsAny<Exception>(() => db.ExcuteNonQueryByTrans(new List<string> { "insert into person (id) values ('9');", "insert into nowhere values (1);" }, 5, null));
            Assert.Equal(0, db.DataRowCount("person", "1=1"));
        }

        [Fact]
        public void EachBatchOrParameterSetCommitsAloneAndAFailureIsReported()
        {
            // With a batch size of 1, each statement commits alone: the middle failure is thrown
            // as MyException, but the inserts before and after it are kept, giving 2 rows.
            Assert.Throws<MyException>(() => db.ExcuteNonQueryByTrans(new List<string> { "insert into person (id) values ('1');", "insert into nowhere values (1);", "insert into person (id) values ('2');" }, 1, null));
            Assert.Equal(2, db.DataRowCount("person", "1=1"));
            Hashtable statements = new Hashtable
            {
                { "insert into person (id) values (@id)", new List<SQLiteParameter[]> { new[] { new SQLiteParameter("@id", "1") } } },
                { "update person set name = @name where id = @id", new List<SQLiteParameter[]> { new[] { new SQLiteParameter("@name", "李四"), new SQLiteParameter("@id", "2") } } }
            };
            // Each parameter set commits on its own. Inserting id 1 again breaks the key and
            // throws, but the update of id 2 is kept whichever runs first.
            Assert.Throws<MyException>(() => db.ExcuteNonQueryByTrans(statements));
            Assert.Equal("李四", db.ExecuteScalarString("select name from person where id = '2'"));
        }

        [Fact]
        public void BuildsAndReadsTheSchema()
        {
            TableSchema schema = new TableSchema("invoice");
            // State Add marks a column to be created; the true argument makes no the key, as the
            // duplicate insert below shows.
            schema.ColumnCollection.Add(new MyDataColumn("no", "号码", true, DbDataType.Varchar) { Length = 20, State = ColumnStateType.Add });
            schema.ColumnCollection.Add(new MyDataColumn("amount", "金额", DbDataType.Numeric) { Precision = 18, Scale = 2, Default = "0", State = ColumnStateType.Add });
            db.CreateTable(schema);
            new ReflectorFactory(db).CreateTable(typeof(Goods));

            Assert.True(db.TableExists("invoice"));
            Assert.Equal(new[] { "goods", "invoice", "person" }, db.GetTables().AsEnumerable().Select(r => r["name"].ToString()));
            // Both sides are sorted, so only the set of columns is checked, not their order.
            Assert.Equal(new[] { "id", "adder", "addtime", "moder", "modtime", "delstatus", "name", "price" }.OrderBy(n => n), db.GetTableColumns("goods").AsEnumerable().Select(r => r["name"].ToString()).OrderBy(n => n));
            Assert.Equal(new[] { "no", "amount" }, db.GetDbSchemaTable("invoice").ColumnCollection.Select(c => c.ColumnName));
            db.ExecuteNonQuery("insert into invoice (no) values ('A1')");
            Assert.Equal("0", db.ExecuteScalarString("select amount from invoice"));
            Assert.Throws<MyException>(() => db.ExecuteNonQuery("insert into invoice (no) values ('A1')"));
            TableSchema change = new TableSchema("invoice");
            // Default is SQL text, so a string default carries its own quotes, unlike amount's 0.
            change.ColumnCollection.Add(new MyDataColumn("memo", "备注") { Length = 50, Default = "'无'", State = ColumnStateType.Add });
            change.ColumnCollection.Add(new MyDataColumn("amount", "金额") { State = ColumnStateType.Drop });
            // Adds memo with its default and drops amount while keeping the A1 row, so that row
            // then has memo 无.
            db.AlterTable(change);
            Assert.Equal(new[] { "no", "memo" }, db.GetTableColumns("invoice").AsEnumerable().Select(r => r["name"].ToString()));
            Assert.Equal("无", db.ExecuteScalarString("select memo from invoice"));

            // With no dbversion table the version is 1.0; once the table exists, dbv and productid
            // are read from its row.
            Assert.Equal("1.0", db.GetDBVersion());
            db.ExecuteNonQuery("create table dbversion (dbv varchar(10), productid integer)");
            db.ExecuteNonQuery("insert into dbversion values ('3.2', 5)");
            Assert.Equal("3.2", db.GetDBVersion());
            Assert.Equal(5, db.GetProductId());
            db.UpdateProductId(7);
            Assert.Equal(7, db.GetProductId());

            db.ReIndex("invoice");
            db.ClearTable("invoice");
            Assert.Equal(0, db.DataRowCount("invoice", "1=1"));

            string copyPath = Path.Combine(dir, "copy.db");
            // The copy is taken while person is empty, and then each file gets a different row.
            File.Copy(db.DBFilePath, copyPath);
            new SqliteHelper(copyPath).ExecuteNonQuery("insert into person values ('7', 'copy', 1, 1)");
            db.ExecuteNonQuery("insert into person values ('1', 'mine', 1, 1)");
            // Recover is expected to replace this database's person rows with the copy's, so only
            // copy remains.
            Assert.True(db.AttachDB(copyPath, SqliteHelper.AttachType.Recover));
            Assert.Equal("copy", db.ExecuteScalarString("select group_concat(name) from person"));
            // GetAttachDataBaseSQL gives attach text that can prefix a query, here attaching the
            // copy as other.
            Assert.True(db.ExecuteDatatable(db.GetAttachDataBaseSQL(copyPath, "other", "") + "select * from other.sqlite_master").Rows.Count > 0);
        }

        [Fact]
        public void GivesKeysAndCounts()
        {
            db.ExecuteNonQuery("create table seqtest (id integer primary key autoincrement, code varchar(10), amount numeric(10,2))");
            // Before any insert there is no sequence value, and GetInsertedPK gives int.MinValue.
            Assert.Equal(int.MinValue, db.GetInsertedPK("seqtest"));
            db.ExecuteNonQuery(new List<string> { "insert into seqtest (code, amount) values ('105', 1.5)", "insert into seqtest (code, amount) values ('230', null)", "insert into seqtest (code, amount) values ('900', 2)" });
            Assert.Equal(3, db.GetInsertedPK("seqtest"));
            // The next key is max + 1: 4 after ids 1 to 3.
            Assert.Equal(4, db.GetPK("seqtest", "id"));
            // Within 200 to 300, the largest code is 230, giving 231. With the upper bound 230,
            // the expected result is the lower bound, 200.
            Assert.Equal(231, db.GetPK("seqtest", "code", 200, 300));
            Assert.Equal(200, db.GetPK("seqtest", "code", 200, 230));
            // Codes under '900' (compared as text) are 105 and 230. The next index is the max plus
            // 100 by default, 330, or plus the given step, 240.
            Assert.Equal("330", db.GetIndexId("seqtest", "code", "code < '900'"));
            Assert.Equal("240", db.GetIndexId("seqtest", "code", "code < '900'", 10));
            Assert.True(db.DataRowExists("seqtest", "code = '105'"));
            Assert.False(db.DataRowExists("seqtest", "code = '106'"));
            Assert.Equal(2, db.DataRowCount("seqtest", "code < '900'"));
            // Nulls add nothing: 1.5 + 2 gives 3.50 to two decimals, and no rows give 0.00.
            Assert.Equal("3.50", db.GetSumData("select amount from seqtest", "amount"));
            Assert.Equal("0.00", db.GetSumData("select amount from seqtest where 1<>1", "amount"));
            Assert.True(MyString.IsGUID(db.NewGUID()));
            Assert.Equal("20261218", db.ExecuteScalarString("select " + db.GetSubSqlDate("'2026-12-18 10:30:00'", DateFormatType.YYYYMMDD)));
        }

        [Fact]
        public void MapsObjectsToRowsAndBack()
        {
            Assert.Equal(1, db.InsertObject2Relation(new Person { id = "1", name = "张三", age = null, income = 10.5m }, typeof(Person), "person"));
            Assert.Equal(2, db.BatchInsertObjects2Relation(new List<object> { new Person { id = "2", name = null, age = 20 }, new Person { id = "3", name = "王五", age = 30 } }, typeof(Person), "person"));
            // The last argument names the key column that finds the row to update.
            Assert.Equal(1, db.UpdateObject2Realtion(new Person { id = "1", name = "张三丰", age = 99, income = 1 }, typeof(Person), "person", "id"));
            // Every property is written, so a null name or age overwrites the stored value.
            Assert.Equal(2, db.BatchUpdateObjects2Realtion(new List<object> { new Person { id = "2", name = "李四", age = null }, new Person { id = "3", name = null, age = 31 } }, typeof(Person), "person", "id"));

            Person one = db.GetObjectFromRelation<Person>("person", "id = '1'");
            Assert.Equal("张三丰", one.name);
            Assert.Equal(99, one.age);
            Assert.Null(db.GetObjectFromRelation<Person>("person", "id = 'none'"));
            List<Person> all = db.GetObjectsFromRelation<Person>("person");
            Assert.Equal(new[] { "张三丰", "李四", null }, all.Select(p => p.name));
            Assert.Equal(new int?[] { 99, null, 31 }, all.Select(p => p.age));
            // people stores each column as text so that empty strings fit. Reading them gives null
            // for the string and for the nullable int, and 0 for the decimal.
            db.ExecuteNonQuery("create table people (id varchar(40), name varchar(20), age varchar(5), income varchar(10))");
            db.ExecuteNonQuery("insert into people values ('5', '', '', '')");
            Person blank = db.GetObjectsFromRelation<Person>("people").Single();
            Assert.Equal(new object[] { "5", null, null, 0m }, new object[] { blank.id, blank.name, blank.age, blank.income });

            new ReflectorFactory(db).CreateTable(typeof(Goods));
            // adder is stored with spaces around it, and the loaded Adder comes back trimmed.
            db.ExecuteNonQuery("insert into goods (id, adder, delstatus, name, price) values ('G1', ' admin ', 1, '笔', 2.5)");
            Goods loaded = new Goods(db.ExecuteDatarow("select * from goods"));
            Assert.True(loaded.Exist);
            Assert.Equal("G1", loaded.ID);
            Assert.Equal("admin", loaded.Adder);
            Assert.Equal(1, loaded.Delstatus);
        }

        [Fact]
        public void SqlHelperKeepsTheFirstHelperItIsGiven()
        {
            // SetHelper returns the helper it keeps: db is kept, later arguments are ignored, and
            // Create gives db as well.
            Assert.Same(db, SqlHelper.SetHelper(db));
            Assert.Same(db, SqlHelper.SetHelper(new SqliteHelper()));
            Assert.Same(db, SqlHelper.Create());
        }
    }
}
