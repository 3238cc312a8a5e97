/*
 * Runs the UpdateServer program on a loopback port, serving a fresh temporary folder that holds
 * release notes, a settings file and a files folder, and lets tests drop single-entry zip archives
 * into that folder. The constructor sets Folder and BaseAddress before the server starts, so Url
 * and AddZip can be used as soon as it returns. Dispose stops the server but leaves the folder on
 * disk.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace BackEnd.Tests
{
    /// <summary>
    /// The update server stand-in of stubs/, on a free port of 127.0.0.1 with a data folder of its own.
    /// </summary>
    internal sealed class StandInServer : IDisposable
    {
        private readonly UpdateServer.Program server;

        public StandInServer()
        {
            Folder = TestFolder.Create();
            Directory.CreateDirectory(Path.Combine(Folder, "files"));
            // Each notes line is a version, a tab and a note; the full-width comma and colon in
            // the first note are checked later to come back as ASCII after JsonToDataTable.
            File.WriteAllText(Path.Combine(Folder, "notes.txt"), "3.0.1\t修复申报表，新增：导出\n3.0.2\t优化速度\n", Encoding.UTF8);
            File.WriteAllText(Path.Combine(Folder, "settings.txt"), "URI_GET_VERSION=http://version.example/\nURI_START_NEWS=http://news.example/\nURI_HELP_ONLINE=http://help.example/\nURI_REGIST_ONLINE=http://regist.example/\n", Encoding.UTF8);
            // Binding port 0 lets the system choose a free port; the probe is stopped at once so
            // the server can bind that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseAddress = "http://127.0.0.1:" + port;
            server = new UpdateServer.Program(port, Folder);
            server.Start();
        }

        public string Folder { get; private set; }

        public string BaseAddress { get; private set; }

        public string Url { get { return BaseAddress + "/UpdateService.asmx"; } }

        /// <summary>Puts files/{relativeZip} holding one entry.</summary>
        public string AddZip(string relativeZip, string entryName, string content)
        {
            string zip = Path.Combine(Folder, "files", relativeZip);
            // relativeZip may name a subfolder, as bin/lib.dll.zip does, so its parent folder is
            // created first.
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            // Disposing the ZipOutputStream finishes the archive and closes the file, so the zip
            // is complete when its path is returned.
            using (ZipOutputStream stream = new ZipOutputStream(File.Create(zip)))
            {
                stream.PutNextEntry(new ZipEntry(entryName));
                byte[] bytes = Encoding.UTF8.GetBytes(content);
                stream.Write(bytes, 0, bytes.Length);
            }
            return zip;
        }

        public void Dispose()
        {
            server.Stop();
        }
    }
}
