using System;
using System.Data;
using System.IO;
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
    }
}
