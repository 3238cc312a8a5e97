/*
 * Writes log entries to monthly XML files, with separate OperationLog and ExceptionLog folders
 * chosen by level, under a configured directory or the entry assembly's folder. Entries can be
 * read back as a DataTable or XmlDocument, or deleted by ID. Every WriteLogToFile overload, and
 * Info, Warn and Error, ends in the four-argument version, which maps the level to a PropertyCode,
 * builds the path with GetLogFilePath and passes it to SaveLog2File. SaveLog2File appends to an
 * existing file or creates a new one. Create shares one static instance and Dispose clears it,
 * while the public constructor builds independent instances.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Sky.Tax.UpdateDataBase
{

    public class DefaultSkyLog : ISkyLog
    {
        private const string TEXT_EXCEPTION_LOG = "执行{0}失败，失败原因：{1}";        

        private string opuserID = "";
        private string logFileDirectory = "";
        /// <summary>
        /// Shared instance returned by Create; Dispose resets it to null, so the next Create builds
        /// a new one.
        /// </summary>
        private static DefaultSkyLog log;

        public string OpuserID
        {
            get { return opuserID; }
            set { opuserID = value; }
        }

        public string LogFileDirectory
        {
            get
            {
                // An empty value means not set: the first read falls back to the directory of the
                // entry assembly and caches it, so later reads reuse that path.
                if (logFileDirectory == "")
                { logFileDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location); }
                return logFileDirectory;
            }
            set { logFileDirectory = value; }
        }       

        public DefaultSkyLog()
        {
            opuserID = "0";
        }

        private DefaultSkyLog(string userID)
        {
            opuserID = userID;
        }

        /// <summary>
        /// userID only takes effect when the shared instance is first built; later calls return the
        /// existing instance with its original OpuserID.
        /// </summary>
        public static DefaultSkyLog Create(string userID)
        {
            if (log == null)
                log = new DefaultSkyLog(userID);
            return log;
        }

        /// <summary>
        /// Clears only the shared static reference, even when called on an instance made by the
        /// public constructor; no file stays open between writes.
        /// </summary>
        public void Dispose()
        {
            log = null;
        }

        public void WriteLogToFile(string description)
        {
            WriteLogToFile("0", description, LogLevel.Info);
        }

        /// <summary>
        /// Logs under this instance's OpuserID.
        /// </summary>
        public void WriteLogToFile(string operationCode, string description, LogLevel level)
        {
            WriteLogToFile(OpuserID, operationCode, description, level);
        }

        public void WriteLogToFile(string userID, string operationCode, string description, LogLevel level)
        {
            string propertyCode = "";
            // Info maps to OPERATION, and Error and Warn both map to EXCEPTION; any other level
            // leaves the code empty.
            switch (level)
            {
                case LogLevel.Info:
                    propertyCode = "OPERATION";
                    break;
                case LogLevel.Error:
                case LogLevel.Warn:
                    propertyCode = "EXCEPTION";
                    break;
                default:
                    break;
            }

            // Any failure while writing is swallowed, so logging does not throw to the caller; a
            // level other than Info, Warn or Error yields an empty path, the write fails and the
            // entry is dropped here.
            try
            {
                string logFilePath = GetLogFilePath(DateTime.Now.Year, DateTime.Now.Month, level);
                SaveLog2File(logFilePath, propertyCode, userID, operationCode, description);
            }
            catch { }
        }

        public void SaveLog2File(string logFilePath, string propertyCode, string userID, string operationCode, string description)
        {
            // An existing file is loaded, the new Log element is appended under the root and the
            // whole document is saved back; otherwise the folder and a new file holding this
            // single entry are created.
            if (File.Exists(logFilePath))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, Load does not fetch external resources that the file refers
                // to.
                doc.XmlResolver = null;
                doc.Load(logFilePath);

                XmlElement ele_log = doc.CreateElement("Log");
                XmlAttribute att = doc.CreateAttribute("ID");
                // The upper-case GUID becomes the ID that DeleteLog later matches.
                att.Value = Guid.NewGuid().ToString().ToUpper();
                ele_log.Attributes.Append(att);

                att = doc.CreateAttribute("PropertyCode");
                att.Value = propertyCode;
                ele_log.Attributes.Append(att);

                XmlElement ele = doc.CreateElement("Time");
                ele.InnerXml = DateTime.Now.ToString();
                ele_log.AppendChild(ele);

                ele = doc.CreateElement("Opusr");
                ele.InnerXml = userID;
                ele_log.AppendChild(ele);

                ele = doc.CreateElement("OperationCode");
                ele.InnerXml = operationCode;
                ele_log.AppendChild(ele);

                // InnerXml parses its value as markup, so angle brackets become square brackets
                // and ampersands are removed; e.g. "a<b & c>" becomes "a[b  c]".
                description = description.Replace('<', '[').Replace('>', ']').Replace("&", "");
                ele = doc.CreateElement("Description");
                ele.InnerXml = description;
                ele_log.AppendChild(ele);

                // Expects the root element to be named Logs, as the create branch below writes it.
                doc["Logs"].AppendChild(ele_log);
                doc.Save(logFilePath);
            }
            else
            {
                // Creates the OperationLog or ExceptionLog folder if it does not exist yet.
                Directory.CreateDirectory(Directory.GetParent(logFilePath).FullName);

                // The first entry goes through the writer, which escapes the description itself;
                // the file encoding is Encoding.Default, which depends on the runtime and system.
                XmlTextWriter writer = new XmlTextWriter(logFilePath, Encoding.Default);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();

                writer.WriteStartElement("Logs");
                writer.WriteStartElement("Log");
                writer.WriteAttributeString("ID", Guid.NewGuid().ToString().ToUpper());
                writer.WriteAttributeString("PropertyCode", propertyCode);
                writer.WriteElementString("Time", DateTime.Now.ToString());
                writer.WriteElementString("Opusr", userID);
                //操作代码
                writer.WriteElementString("OperationCode", operationCode);
                //日志描述
                writer.WriteElementString("Description", description);
                // Closes only the Log element; the open Logs root is completed when the writer is
                // closed.
                writer.WriteEndElement();

                writer.Flush();
                writer.Close();
            }
        }

        public DataTable GetLogFromFile(LogLevel level)
        {
            return GetLogFromFile(DateTime.Now.Year, DateTime.Now.Month, level);
        }

        /// <summary>
        /// Returns null when the month's file is missing or ReadXml infers no tables; otherwise
        /// returns the first inferred table.
        /// </summary>
        public DataTable GetLogFromFile(int year, int month, LogLevel level)
        {
            DataTable dt = null;
            string logFilePath = GetLogFilePath(year, month, level);

            if (File.Exists(logFilePath))
            {
                DataSet ds = new DataSet();
                ds.ReadXml(logFilePath);

                if (ds.Tables.Count > 0)
                { dt = ds.Tables[0]; }
            }

            return dt;
        }

        /// <summary>
        /// A missing file yields an empty XmlDocument rather than null.
        /// </summary>
        public XmlDocument GetXMLLogFromFile(int year, int month, LogLevel level)
        {
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            string logFilePath = GetLogFilePath(year, month, level);

            if (File.Exists(logFilePath))
            {
                xd.Load(logFilePath);
            }

            return xd;
        }

        /// <summary>
        /// The file name is the entry assembly's file name, then "Log_M", then the four-digit year
        /// and a month padded to two digits (month 3 becomes "03"); other levels return an empty
        /// path.
        /// </summary>
        private string GetLogFilePath(int year, int month, LogLevel level)
        {
            FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
            string date = year.ToString() + month.ToString().PadLeft(2, '0');
            string directoryPath = "";
            string logFilePath = "";

            switch (level)
            {
                case LogLevel.Info:
                    directoryPath = LogFileDirectory + "\\OperationLog";
                    // The verbatim string keeps both backslashes, so the path has a doubled
                    // separator, which Windows file APIs treat as a single one.
                    logFilePath = String.Format(@"{0}\\{1}Log_M" + date + ".xml", directoryPath, fi.Name);
                    break;
                case LogLevel.Error:
                case LogLevel.Warn:
                    directoryPath = LogFileDirectory + "\\ExceptionLog";
                    logFilePath = String.Format(@"{0}\\{1}Log_M" + date + ".xml", directoryPath, fi.Name);
                    break;
                default:
                    break;
            }

            return logFilePath;
        }

        public bool DeleteLog(LogLevel level, string id)
        {
            return DeleteLog(DateTime.Now.Year, DateTime.Now.Month, level, id);
        }

        /// <summary>
        /// Returns false when the file is missing or no entry has the ID; otherwise removes that
        /// entry, saves the file and returns true.
        /// </summary>
        public bool DeleteLog(int year, int month, LogLevel level, string id)
        {
            bool result = false;
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            string logFilePath = GetLogFilePath(year, month, level);
            if (!File.Exists(logFilePath))
            {
                return result;
            }
            xd.Load(logFilePath);
            // Selects only the first Log whose ID attribute equals id, so duplicate IDs need
            // repeated calls.
            XmlNode node = xd.SelectSingleNode(string.Format("Logs/Log[@ID='{0}']", id));
            if (node != null)
            {
                xd["Logs"].RemoveChild(node);
                xd.Save(logFilePath);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Info, Warn and Error all log with operation code "0" under this instance's OpuserID.
        /// </summary>
        public void Info(string msg)
        {
            WriteLogToFile("0", msg, LogLevel.Info);
        }

        public void Warn(string msg)
        {
            WriteLogToFile("0", msg, LogLevel.Warn);
        }

        public void Error(string msg)
        {
            WriteLogToFile("0", msg, LogLevel.Error);
        }

        /// <summary>
        /// Records ex.ToString(), so the type, message and stack trace are all kept.
        /// </summary>
        public void Error(Exception ex)
        {
            WriteLogToFile("0", ex.ToString(), LogLevel.Error);
        }
    }
}
