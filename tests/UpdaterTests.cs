/*
 * Exercises the updater against StandInServer, with its own server and install folder for each
 * test instance. The install folder holds old app and library files, a database whose path is
 * given in App.config, and a shell script that writes its arguments to started.txt. The frmProcess
 * tests fetch file data from GetFileData, show the progress window modally, then check the
 * replaced files, the leftover files, the database backup and the script launch. The other tests
 * call Download, ExeHandler, the web service proxy, MyWebService and EasyLog directly. Dispose
 * stops the server, but the temp folders stay.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Sky.UpdateService.Exe;
using Sky.UpdateService.Util;
using UpdateProcess;
using UpdateService;
using Xunit;

namespace BackEnd.Tests
{
    public class UpdaterTests : IDisposable
    {
        private readonly StandInServer server = new StandInServer();
        private readonly string install = TestFolder.Create();
        private readonly string marker;
        private readonly string afterProgram;

        public UpdaterTests()
        {
            File.WriteAllText(Path.Combine(install, "app.txt"), "old app");
            Directory.CreateDirectory(Path.Combine(install, "bin"));
            File.WriteAllText(Path.Combine(install, "bin", "lib.dll"), "old lib");
            File.WriteAllText(Path.Combine(install, "taxmaster.db"), "user data");
            // GlobalConnectionString points at taxmaster.db; the success test expects a zipped
            // copy of that file in BackDB.
            File.WriteAllText(Path.Combine(install, "App.config"), "<configuration><appSettings><add key=\"GlobalConnectionString\" value=\"" + Path.Combine(install, "taxmaster.db") + "\"/></appSettings></configuration>");
            marker = Path.Combine(install, "started.txt");
            afterProgram = Path.Combine(install, "after.sh");
            // The script writes "started" followed by its arguments, so a test can tell both that
            // it ran and what it was given.
            File.WriteAllText(afterProgram, "#!/bin/sh\necho \"started $@\" > " + marker + "\n");
            // The script needs the execute bit to be started directly; WaitForExit makes sure
            // chmod has finished before any test runs it.
            Process.Start("chmod", "+x " + afterProgram).WaitForExit();
            // The two zips match the installed app.txt and bin/lib.dll, and the second one sits in
            // the same subfolder on the server.
            server.AddZip("app.txt.zip", "app.txt", "new app");
            server.AddZip("bin/lib.dll.zip", "lib.dll", "new lib");
        }

        public void Dispose()
        {
            server.Dispose();
        }

        private DataTable FileData()
        {
            // Calls GetFileData with version 3.0.0 through the dynamic web service proxy and turns
            // its JSON answer into the DataTable that frmProcess takes.
            return new Download().JsonToDataTable(WebServiceGet.InvokeWebService(server.Url, "GetFileData", new string[] { "3.0.0" }).ToString());
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Fails the test if the condition is still false after Wait.Until polls it, which by
            // default is 200 tries 50 ms apart, about ten seconds.
            Assert.True(Wait.Until(condition));
        }

        [Fact]
        public void TheProgressWindowReplacesTheInstalledFilesFromTheServer()
        {
            // The array carries the service URL, the install folder, the current version and the
            // program to start afterwards; ShowDialog blocks until the window closes.
            frmProcess form = new frmProcess(FileData(), install, new[] { server.Url, install, "3.0.0", afterProgram });
            form.ShowDialog();

            Assert.Equal("new app", File.ReadAllText(Path.Combine(install, "app.txt")));
            Assert.Equal("new lib", File.ReadAllText(Path.Combine(install, "bin", "lib.dll")));
            // No file with _bak in its name may be left anywhere under the install folder, and the
            // temp folder must be gone.
            Assert.Empty(Directory.GetFiles(install, "*_bak*", SearchOption.AllDirectories));
            Assert.False(Directory.Exists(Path.Combine(install, "temp")));
            // The backup name carries the current date in yyyyMMdd form, so the test computes it
            // from DateTime.Now.
            Assert.True(File.Exists(Path.Combine(install, "BackDB", "taxmaster_" + DateTime.Now.ToString("yyyyMMdd") + ".db.ZIP")));
            // The script runs in a separate process, so its marker file is polled for instead of
            // checked once.
            WaitFor(() => File.Exists(marker));
            // nIndex is expected to end at 2, matching the two zips added in the constructor.
            Assert.Equal(2, form.nIndex);
        }

        [Fact]
        public void AFailedDownloadKeepsTheOldFilesAndStartsTheProgramWithN()
        {
            // The file data is fetched before lib.dll.zip is deleted, so the window still lists
            // that file and its download fails.
            DataTable fileData = FileData();
            File.Delete(Path.Combine(server.Folder, "files", "bin", "lib.dll.zip"));
            new frmProcess(fileData, install, new[] { server.Url, install, "3.0.0", afterProgram }).ShowDialog();

            // Even app.txt, whose zip is still on the server, must keep its old content.
            Assert.Equal("old app", File.ReadAllText(Path.Combine(install, "app.txt")));
            Assert.Equal("old lib", File.ReadAllText(Path.Combine(install, "bin", "lib.dll")));
            Assert.Empty(Directory.GetFiles(install, "*_bak*", SearchOption.AllDirectories));
            Form message = null;
            // The failure opens a second form besides the progress window titled 升级程序; the test
            // waits for it and closes it through Invoke on the form's own thread.
            WaitFor(() => (message = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text != "升级程序")) != null);
            message.Invoke(new MethodInvoker(message.Close));
            WaitFor(() => File.Exists(marker));
            // On failure the script is expected to receive the single argument N.
            Assert.Equal("started N", File.ReadAllText(marker).Trim());
        }

        [Fact]
        public void JsonToDataTableReadsEveryRowAndTurnsFullWidthSeparatorsBack()
        {
            // The table name keeps the quotes of the JSON key, full-width comma and colon in
            // values become ASCII, and a URL with an ordinary colon passes through unchanged.
            DataTable table = new Download().JsonToDataTable("{\"UpdateInfo\":[{\"ProductVersionID\":\"3.0.1\",\"UpdateInfo\":\"修复，新增：导出\"},{\"ProductVersionID\":\"3.0.2\",\"UpdateInfo\":\"http://a.example/x\"}]}");
            Assert.Equal("\"UpdateInfo\"", table.TableName);
            Assert.Equal(new[] { "ProductVersionID", "UpdateInfo" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("修复,新增:导出", table.Rows[0]["UpdateInfo"]);
            Assert.Equal("http://a.example/x", table.Rows[1]["UpdateInfo"]);
        }

        [Fact]
        public void BDVersionComparesEachNumberOfTheVersion()
        {
            Download download = new Download();
            // Parts are compared as numbers: 3.0.2 against 3.0.10 gives true though it sorts
            // higher as text, 3.01.0 and 3.1.0 count as equal and give true, a higher first
            // version gives false, and 3.1 against 3.1.0 gives false.
            Assert.True(download.BDVersion("3.0.2", "3.0.10"));
            Assert.True(download.BDVersion("3.01.0", "3.1.0"));
            Assert.False(download.BDVersion("3.1.0", "3.0.9"));
            Assert.False(download.BDVersion("3.1", "3.1.0"));
        }

        [Fact]
        public void ExtractRefusesAnEntryThatLeavesItsFolder()
        {
            // An entry named ../evil.txt would land beside the target folder, so Extract must
            // return false and write nothing there; the nested entry sub/good.txt must unpack into
            // a new subfolder.
            string zip = server.AddZip("evil.zip", "../evil.txt", "x");
            string target = Path.Combine(install, "unzip");
            Assert.False(new Download().Extract(zip, target));
            Assert.False(File.Exists(Path.Combine(install, "evil.txt")));
            Assert.True(new Download().Extract(server.AddZip("good.zip", "sub/good.txt", "good"), target));
            Assert.Equal("good", File.ReadAllText(Path.Combine(target, "sub", "good.txt")));
        }

        [Fact]
        public void TheWebServiceAnswersThroughTheDynamicProxyAndTheClient()
        {
            // GetMainData is expected to return one row per line of notes.txt, in file order.
            DataTable notes = new Download().JsonToDataTable(WebServiceGet.InvokeWebService(server.Url, "GetMainData", new object[] { "3.0.0" }).ToString());
            Assert.Equal(new[] { "3.0.1", "3.0.2" }, notes.AsEnumerable().Select(r => r["ProductVersionID"].ToString()));
            Assert.Equal("修复申报表,新增:导出", notes.Rows[0]["UpdateInfo"]);
            // GetXService looks up a key from settings.txt; the second argument is passed empty.
            Assert.Equal("http://help.example/", WebServiceGet.InvokeWebService(server.Url, "GetXService", new object[] { "URI_HELP_ONLINE", "" }));

            MyWebService client = new MyWebService(server.Url);
            Assert.Equal("http://news.example/", client.GetXService("URI_START_NEWS", ""));
            string result = null;
            ManualResetEvent completed = new ManualResetEvent(false);
            // The handler is attached before GetXServiceAsync so the completion cannot be missed;
            // it sets the event the test waits on for up to ten seconds.
            client.GetXServiceCompleted += (sender, e) => { result = e.Result; completed.Set(); };
            client.GetXServiceAsync("URI_REGIST_ONLINE", "");
            Assert.True(completed.WaitOne(10000));
            Assert.Equal("http://regist.example/", result);

            // Reflesh is expected to put URI_GET_VERSION into UrlNewVersion and write the other
            // three keys to Info.txt in the startup folder, one "key value" line each, in settings
            // order.
            client.Reflesh();
            Assert.Equal("http://version.example/", client.UrlNewVersion);
            Assert.Equal(new[] { "URI_START_NEWS http://news.example/", "URI_HELP_ONLINE http://help.example/", "URI_REGIST_ONLINE http://regist.example/" },
                File.ReadAllLines(Path.Combine(Application.StartupPath, "Info.txt"), Encoding.UTF8));
        }

        [Fact]
        public void ExeHandlerFindsAndDownloadsTheInstaller()
        {
            // Only the first line is expected to become DownLoadUrl; the second line checks that
            // the rest is ignored.
            File.WriteAllText(Path.Combine(server.Folder, "files", "version.txt"), server.BaseAddress + "/files/setup.zip\nnext line");
            // Four million random bytes, base64 encoded, make a download large enough to report
            // progress more than once, and Random(1) keeps the content the same on every run.
            byte[] installer = new byte[4000000];
            new Random(1).NextBytes(installer);
            server.AddZip("setup.zip", "setup.exe", Convert.ToBase64String(installer));
            MyFormatUrl.Obj.AddParam("name", "version");
            // The [name] placeholder is expected to be filled from the parameter added to
            // MyFormatUrl.Obj, giving files/version.txt.
            ExeHandler handler = new ExeHandler(server.BaseAddress + "/files/[name].txt", "region", "3.0", 1);
            Assert.True(new Download().ValidateVersion(handler.Url));
            Assert.True(handler.ValidateVersion());
            Assert.Equal(server.BaseAddress + "/files/setup.zip", handler.DownLoadUrl);

            string events = "";
            handler.DownLoadStart += (sender, e) => events += "start ";
            int progress = 0;
            handler.DownLoading += (sender, e) => progress++;
            handler.DownLoadSucceed += (sender, e) => events += "done";
            handler.DownLoadFailed += (sender, e) => events += "failed";
            try
            {
                // The saved file must equal the zip on the server byte for byte, progress must
                // fire at least once and at most once per 100 bytes, and the events must begin
                // with start and end with done.
                handler.DownLoad();
                byte[] zip = File.ReadAllBytes(Path.Combine(server.Folder, "files", "setup.zip"));
                Assert.Equal(zip, File.ReadAllBytes(ExeHandler.AutoUpdateExeName));
                Assert.InRange(progress, 1, zip.Length / 100);
                Assert.StartsWith("start ", events);
                Assert.EndsWith("done", events);
            }
            finally
            {
                // The file is deleted even when an assertion fails, so it is not left behind for
                // later runs.
                File.Delete(ExeHandler.AutoUpdateExeName);
            }
            // A missing version file makes ValidateVersion return false.
            Assert.False(new ExeHandler(server.BaseAddress + "/files/none.txt", "", "", 0).ValidateVersion());
        }

        [Fact]
        public void StartProcessRunsAProgramAndStopProcessEndsOne()
        {
            // StartProcess returns false for a missing file; StopProcess ends a running process by
            // id and also returns true for -1, which matches no process.
            Assert.False(ExeHandler.StartProcess(Path.Combine(install, "none.sh")));
            Assert.True(ExeHandler.StartProcess(afterProgram));
            WaitFor(() => File.Exists(marker));
            Process sleeper = Process.Start("sleep", "30");
            Assert.True(ExeHandler.StopProcess(sleeper.Id));
            Assert.True(sleeper.WaitForExit(5000));
            Assert.True(ExeHandler.StopProcess(-1));
        }

        [Fact]
        public void EasyLogWritesTheDailyLogAndReadsItBack()
        {
            string folder = TestFolder.Create();
            EasyLog log = new EasyLog(folder, EasyLogLevel.Normal);
            // At level Normal a Debug entry is not written, yet Log still returns true; the later
            // read shows only the Important and Critical entries, with the two-line content kept
            // as one entry.
            Assert.True(log.Log("不记录", EasyLogLevel.Debug));
            Assert.True(log.Log("第一行" + Environment.NewLine + "第二行", EasyLogLevel.Important));
            Assert.True(log.Log("关键", EasyLogLevel.Critical));

            OneLog[] logs = EasyLog.ReadLogFile(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            Assert.Equal(new[] { EasyLogLevel.Important, EasyLogLevel.Critical }, logs.Select(l => l.Level).ToArray());
            Assert.Equal("第一行" + Environment.NewLine + "第二行", logs[0].Content);

            // LogHelper is expected to write the exception at Important level to the day's file in
            // the log folder under the application base directory.
            UpdateService.LogHelper.Log(new InvalidOperationException("日志异常"));
            string daily = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            Assert.Contains(EasyLog.ReadLogFile(daily), l => l.Level == EasyLogLevel.Important && l.Content.Contains("日志异常"));
        }
    }
}
