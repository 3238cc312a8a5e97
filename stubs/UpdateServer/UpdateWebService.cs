// Stand-in for the vendor's update web service, which cannot be had: its answers are computed
// from the data folder (zips, notes.txt, settings.txt) on every call.
using System;
using System.IO;
using System.Text;
using System.Web.Services;

namespace UpdateServer
{
    [WebService(Namespace = "http://updatewebservice.example/")]
    public class MyWebService
    {
        public string DataFolder;

        /// <summary>http://host:port of the request, for the download addresses.</summary>
        public string BaseAddress;

        /// <summary>
        /// One FileInfo row for each zip under files/: FileAddress is its folder (\ or \sub\),
        /// FileName the zip's name without .zip.
        /// </summary>
        [WebMethod]
        public string GetFileData(string arg)
        {
            string files = Path.Combine(DataFolder, "files");
            StringBuilder rows = new StringBuilder();
            foreach (string zip in Directory.GetFiles(files, "*.zip", SearchOption.AllDirectories))
            {
                string relative = zip.Substring(files.Length + 1).Replace('\\', '/');
                string folder = Path.GetDirectoryName(relative).Replace('/', '\\');
                rows.AppendFormat("{0}{{\"FileAddress\":\"{1}\",\"FileName\":\"{2}\",\"DownAddress\":\"{3}/files/{4}\",\"ModifyTime\":\"{5}\",\"FileVersionID\":\"\"}}",
                    rows.Length == 0 ? "" : ",", folder == "" ? "\\" : "\\" + folder + "\\", Path.GetFileNameWithoutExtension(zip),
                    BaseAddress, Uri.EscapeUriString(relative), File.GetLastWriteTime(zip).ToString("yyyy-MM-dd HH:mm:ss"));
            }
            return "{\"FileInfo\":[" + rows + "]}";
        }

        /// <summary>
        /// One row for each line "version TAB notes" of notes.txt.
        /// </summary>
        [WebMethod]
        public string GetMainData(string arg)
        {
            StringBuilder rows = new StringBuilder();
            foreach (string line in File.ReadAllLines(Path.Combine(DataFolder, "notes.txt"), Encoding.UTF8))
            {
                string[] parts = line.Split(new char[] { '\t' }, 2);
                if (parts.Length == 2)
                {
                    rows.AppendFormat("{0}{{\"ProductVersionID\":\"{1}\",\"UpdateInfo\":\"{2}\"}}", rows.Length == 0 ? "" : ",", Value(parts[0]), Value(parts[1]));
                }
            }
            return "{\"UpdateInfo\":[" + rows + "]}";
        }

        /// <summary>
        /// The value of the line "name=value" of settings.txt, or "" when it has none.
        /// </summary>
        [WebMethod]
        public object GetXService(string name, string args)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(DataFolder, "settings.txt"), Encoding.UTF8))
            {
                if (line.StartsWith(name + "="))
                {
                    return line.Substring(name.Length + 1);
                }
            }
            return "";
        }

        /// <summary>
        /// Download.JsonToDataTable splits on these characters: give them in their full-width forms,
        /// which it turns back for ',' and ':'.
        /// </summary>
        private static string Value(string s)
        {
            return s.Replace(",", "，").Replace("{", "｛").Replace("}", "｝").Replace("[", "［").Replace("]", "］").Replace("\"", "”");
        }
    }
}
