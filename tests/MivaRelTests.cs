/*
 * Drives MivaRel.UpdateProcess against a StandInServer. The file list is fetched by SOAP through
 * WebServiceGet and turned into a table by Download.JsonToDataTable, and the form is then shown
 * modally so it replaces files in the current directory. Each test starts from an old MivaTax.exe
 * in a fresh folder and a server zip that holds a new one, then checks whether the file was
 * replaced.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using UpdateProcess;
using Xunit;

namespace BackEnd.Tests
{
    public class MivaRelTests : IDisposable
    {
        private readonly StandInServer server = new StandInServer();
        private readonly string folder = TestFolder.Create();
        private readonly string oldDirectory = Environment.CurrentDirectory;

        public MivaRelTests()
        {
            File.WriteAllText(Path.Combine(folder, "MivaTax.exe"), "old exe");
            server.AddZip("MivaTax.exe.zip", "MivaTax.exe", "new exe");
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDirectory;
            server.Dispose();
        }

        private void RunUpdate(bool serverLosesTheZip)
        {
            // The list is fetched before the zip may be deleted, so the form gets a row whose
            // download then answers 404.
            DataTable fileData = new Download().JsonToDataTable(WebServiceGet.InvokeWebService(server.Url, "GetFileData", new string[] { "1.0" }).ToString());
            if (serverLosesTheZip)
            {
                File.Delete(Path.Combine(server.Folder, "files", "MivaTax.exe.zip"));
            }
            new MivaRel.UpdateProcess(fileData).ShowDialog();
        }

        [Fact]
        public void TheFormReplacesTheFileFromTheServer()
        {
            RunUpdate(false);
            Assert.Equal("new exe", File.ReadAllText(Path.Combine(folder, "MivaTax.exe")));
            Assert.False(Directory.Exists(Path.Combine(folder, "temp")));
        }

        [Fact]
        public void AZipThatTheServerLacksLeavesTheOldFile()
        {
            RunUpdate(true);
            Assert.Equal("old exe", File.ReadAllText(Path.Combine(folder, "MivaTax.exe")));
        }

        [Fact]
        public void AZipThatDoesNotGiveTheFileLeavesTheOldFile()
        {
            byte[] exe = Encoding.UTF8.GetBytes("new exe");
            Crc32 crc = new Crc32();
            crc.Update(exe);
            string zip = Path.Combine(server.Folder, "files", "MivaTax.exe.zip");
            using (ZipOutputStream stream = new ZipOutputStream(File.Create(zip)))
            {
                // The entry is Stored, not deflated, so the file's bytes sit in the zip as plain
                // text and can be found and altered below.
                stream.PutNextEntry(new ZipEntry("MivaTax.exe") { CompressionMethod = CompressionMethod.Stored, Size = exe.Length, Crc = crc.Value });
                stream.Write(exe, 0, exe.Length);
            }
            // damaged on the way: the stored entry no longer matches its CRC
            byte[] damaged = File.ReadAllBytes(zip);
            // XOR with 0x20 turns the first stored byte 'n' into 'N', so the data no longer
            // matches the CRC in the header.
            damaged[Encoding.ASCII.GetString(damaged).IndexOf("new exe")] ^= 0x20;
            File.WriteAllBytes(zip, damaged);
            RunUpdate(false);
            Assert.Equal("old exe", File.ReadAllText(Path.Combine(folder, "MivaTax.exe")));
            server.AddZip("MivaTax.exe.zip", "Other.exe", "other");
            RunUpdate(false);
            Assert.Equal("old exe", File.ReadAllText(Path.Combine(folder, "MivaTax.exe")));
        }

        [Fact]
        public void NoFileToUpdateClosesTheWindowAfterTheMessage()
        {
            File.Delete(Path.Combine(server.Folder, "files", "MivaTax.exe.zip"));
            DataTable fileData = new Download().JsonToDataTable(WebServiceGet.InvokeWebService(server.Url, "GetFileData", new string[] { "1.0" }).ToString());
            MivaRel.UpdateProcess form = new MivaRel.UpdateProcess(fileData);
            bool forced = false;
            Thread closer = new Thread(() =>
            {
                Form message = null;
                // Waits for any form other than the update window, the message shown when there is
                // nothing to update, and closes it on that form's thread.
                Wait.Until(() => (message = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form)) != null);
                message.Invoke(new MethodInvoker(message.Close));
                // The window must then close on its own within Wait.Until's limit of 100. Only if
                // it stays visible does this thread close it and mark the test failed, which also
                // keeps ShowDialog from blocking forever.
                if (!Wait.Until(() => !form.Visible, 100))
                {
                    forced = true;
                    form.Invoke(new MethodInvoker(form.Close));
                }
            });
            closer.Start();
            form.ShowDialog();
            closer.Join();
            Assert.False(forced);
        }
    }
}
