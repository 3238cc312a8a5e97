/*
 * Checks helper code: string, money, date and byte-length conversions in MyString and MyDate,
 * culture setup for threads, building and filtering DataTables, the ODBC helper for DBF files, and
 * exception logging through MyException and DefaultSkyLog. Each test stands alone; the logging
 * test points the shared log at a fresh temp folder before writing to it.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Threading;
using Sky.Tax.UpdateDataBase;
using Sky.Tax.UpdateDataBase.Extensions;
using Sky.Tax.UpdateDataBase.Helper;
using Xunit;

namespace BackEnd.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void MyStringConvertsMoneyHashesDatesAndByteLengths()
        {
            // Amounts become Chinese uppercase numerals with 元, 角 and 分 units; a negative amount
            // starts with 负 and a whole amount ends with 整.
            Assert.Equal("壹仟贰佰叁拾肆元伍角陆分", MyString.MoneyToChinese("1234.56"));
            Assert.Equal("负壹佰元整", MyString.MoneyToChinese("-100"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MyString.Md5NoBase64("abc"));
            Assert.Equal("qZk+NkcGgWq6PiVxeFDCbJzQ2J0=", MyString.Encrypt("abc"));
            Assert.Equal("20261218", MyString.DateTimeConvertToString(new DateTime(2026, 12, 18, 9, 5, 0)));
            Assert.Equal("2026-12-18", MyString.StringConvertToDateTime("20261218"));
            Assert.Equal("", MyString.DateTimeConvertToString(DBNull.Value));
            Assert.Equal("2026年12月18日09时05分00秒", MyDate.GetString("2026-12-18 09:05", DateFormatType.YYYY_MM_DD_HH_MM_SSChs));
            // Each Chinese character counts as two bytes and each ASCII letter as one, so 税务ab is
            // 2×2+2 = 6; padding 税务 (4 bytes) to 6 adds two fill characters.
            Assert.Equal(6, MyString.GetByteLen("税务ab"));
            Assert.Equal("税务", MyString.GetSubstr("税务申报表", 6));
            Assert.Equal("税务  ", MyString.PadRightStr("税务", ' ', 6));
            Assert.Equal("00税务", MyString.PadLeftStr("税务", '0', 6));
            // The zero thousands in 120500 become 零, and 12.5 still ends with 整 after its 角 part.
            Assert.Equal("壹拾贰万零伍佰元整", MyString.changeMoneyFromLowerToUpper("120500"));
            Assert.Equal("壹拾贰元伍角整", MyString.changeMoneyFromLowerToUpper("12.5"));
            // The braces go, hyphens become underscores, letters are uppercased and 列 is put in
            // front.
            Assert.Equal("列C653E43A_5FFF_46BE_A178_B80834563CAE", MyString.ConvertGUIDToVarstring("{C653E43A-5FFF-46be-A178-B80834563CAE}"));
        }

        [Fact]
        public void ThreadHelperSetsTheDashedCulture()
        {
            // SetCulture works on a thread that is never started, and the short date pattern it
            // sets separates the parts with dashes.
            Thread thread = new Thread(() => { });
            ThreadHelper.SetCulture(thread);
            Assert.Equal("2026-12-18", new DateTime(2026, 12, 18).ToString("d", thread.CurrentCulture));

            string money = null;
            decimal amount = 0;
            // The formatting runs inside the thread so it uses that culture: 1234.5 becomes
            // 1,234.50, and ToDecimal reads it back as 1234.50, keeping two decimals.
            thread = new Thread(() => { money = MyString.ConvertDataToFmt(1234.5); amount = MyString.ToDecimal(money); });
            ThreadHelper.SetCulture(thread);
            thread.Start();
            thread.Join();
            Assert.Equal("1,234.50 1234.50", money + " " + amount);
        }

        [Fact]
        public void ToDataTableMakesAColumnForEachProperty()
        {
            // Columns follow property order and types; a nullable int property still becomes an
            // int column, and its null value is stored as DBNull.
            DataTable table = new[] { new { Name = "a", Count = 1 }, new { Name = "b", Count = 2 } }.ToDataTable();
            Assert.Equal(new[] { "Name", "Count" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(typeof(int), table.Columns["Count"].DataType);
            Assert.Equal("b", table.Rows[1]["Name"]);
            table = new[] { new { Name = "a", Count = (int?)1 }, new { Name = "b", Count = (int?)null } }.ToDataTable();
            Assert.Equal(typeof(int), table.Columns["Count"].DataType);
            Assert.Equal(DBNull.Value, table.Rows[1]["Count"]);
        }

        [Fact]
        public void AFilteredCopyLeavesTheSourceTableWhole()
        {
            DataTable table = new[] { new { Name = "a", Count = 1 }, new { Name = "b", Count = 2 } }.ToDataTable();
            // The filter "Count > 1" and sort "Name" apply to the copy; a copy made without a
            // filter keeps both rows.
            Assert.Equal("b", ObjectBase.GetClonedDataTable(table, "Count > 1", "Name").Rows.Cast<DataRow>().Single()["Name"]);
            Assert.Equal(2, ObjectBase.GetClonedDataTable(table).Rows.Count);
        }

        [Fact]
        public void DBFHelperBuildsTheOdbcConnectionAndParameters()
        {
            DBFHelper dbf = new DBFHelper("/data/dbf", DBFHelper.DBFProviderType.VFPODBC);
            // The connection string starts with the driver name for the VFPODBC provider and ends
            // with the folder given as SourceDB.
            Assert.StartsWith("Driver={Microsoft Visual FoxPro Driver};", dbf.ConnectionString);
            Assert.EndsWith("SourceDB=/data/dbf", dbf.ConnectionString);
            Assert.Equal(OdbcType.Char, ((OdbcParameter)dbf.CreateParameter("@name", "Char", 10, "name")).OdbcType);
        }

        [Fact]
        public void HandleExceptionWritesTheMonthlyExceptionLog()
        {
            // LogHelper.Log is expected to be a DefaultSkyLog; its directory is moved to a temp
            // folder so the files checked below start empty.
            DefaultSkyLog log = (DefaultSkyLog)LogHelper.Log;
            log.LogFileDirectory = TestFolder.Create();
            // The last argument true writes the exception and false skips it; Handle with Hiden
            // logs the inner exception's message under operation code 0.
            MyException.HandleException("U1", "OP7", new MyException("磁盘已满"), true);
            MyException.HandleException("U1", "OP8", new MyException("不记录"), false);
            new MyException("外层", new InvalidOperationException("内层")).Handle("数据库操作！", ExceptionManageType.Hiden);
            log.Info("普通信息");

            DataTable errors = log.GetLogFromFile(LogLevel.Error);
            Assert.Equal(new[] { "OP7", "0" }, errors.AsEnumerable().Select(r => r["OperationCode"].ToString()));
            Assert.Equal("U1", errors.Rows[0]["Opusr"]);
            Assert.Contains("磁盘已满", errors.Rows[0]["Description"].ToString());
            Assert.Contains("内层", errors.Rows[1]["Description"].ToString());
            Assert.Equal("普通信息", log.GetLogFromFile(LogLevel.Info).Rows[0]["Description"]);
            // Exception entries go to a single monthly XML file named by yyyyMM in an ExceptionLog
            // subfolder.
            Assert.Single(Directory.GetFiles(Path.Combine(log.LogFileDirectory, "ExceptionLog"), "*Log_M" + DateTime.Now.ToString("yyyyMM") + ".xml"));

            // After Dispose, Create for the same user must return a different instance.
            DefaultSkyLog shared = DefaultSkyLog.Create("U1");
            shared.Dispose();
            Assert.NotSame(shared, DefaultSkyLog.Create("U1"));
        }
    }
}
