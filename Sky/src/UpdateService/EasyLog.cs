/*
 * Writes leveled log lines to one file per day in a folder and also echoes each line to the
 * console. It can also read such a file back into entries. Log filters by MinLevel, formats
 * through OneLog and hands the text to WriteLine, which calls Setup under setupLock to open or
 * switch the day's file before writing. ReadLogFile reverses this with OneLog.TryLoad, attaching
 * lines without a header to the entry before them. DetailException flattens an exception and its
 * inner exceptions into text for logging.
 */
namespace UpdateService
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class EasyLog
    {
        /// <summary>
        /// The open writer and the name of the day file it belongs to; Setup replaces both when the
        /// date changes.
        /// </summary>
        private TextWriter writer;
        private string currentFileName;

        public EasyLog(string folderPath, EasyLogLevel minLevel)
            : this(folderPath, minLevel, Encoding.Default)
        {
        }

        /// <summary>
        /// Guards writer and currentFileName, so only one thread at a time can switch files or
        /// write.
        /// </summary>
        private readonly object setupLock = new object();
        public EasyLog(string folderPath, EasyLogLevel minLevel, Encoding encoding)
        {
            if (folderPath == null)
            {
                throw new ArgumentNullException("fileName");
            }
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }
            // Resolved once here, so a relative folder is taken relative to the current directory
            // at construction time.
            this.FullFolderPath = Path.GetFullPath(folderPath);
            this.Encoding = encoding;
            this.MinLevel = minLevel;
        }

        public bool Log(string s, EasyLogLevel level)
        {
            // Entries below MinLevel are dropped but still count as success, by numeric enum
            // order.
            if (level <MinLevel)
            {
                return true;
            }
            OneLog log = new OneLog(DateTime.Now, level, s);
            return this.WriteLine(log.ToString());
        }

        public Encoding Encoding { get; private set; }

        public EasyLogLevel MinLevel { get; set; }

                public bool WriteLine(string str)
        {
            try
            {
                // The console copy is written before the file step, so it appears even when the
                // file write fails.
                Console.WriteLine(str);
                // Setup takes the same lock again; C# locks are re-entrant for the owning thread,
                // so this does not deadlock.
                lock (setupLock)
                {
                    this.Setup();
                    writer.WriteLine(str);
                }
                return true;
            }

            catch (Exception ex)
            {
                // Every failure, including the file open inside Setup, is reported only on the
                // console and as false.
                Console.WriteLine("记录日志时发生异常：" + ex.Message);
                return false;
            }
        }

        public string FullFolderPath { get; private set; }

        private void Setup()
        {
            lock (setupLock)
            {
                string str = DateTime.Now.ToString("yyyy-MM-dd") + ".log";
                // Switches files only when the day's name differs; the first write of a day
                // disposes the old writer.
                if (this.currentFileName != str)
                {
                    if (this.writer != null)
                    {
                        this.writer.Dispose();
                    }
                    Directory.CreateDirectory(this.FullFolderPath);
                    // Append mode keeps earlier lines from the same day, and FileShare.Read lets
                    // ReadLogFile open the file while it is being written.
                    StreamWriter innerWriter = new StreamWriter(new FileStream(Path.Combine(this.FullFolderPath, str), FileMode.Append, FileAccess.Write, FileShare.Read), this.Encoding);
                    // AutoFlush pushes each line to disk at once, so a crash loses no logged
                    // lines.
                    innerWriter.AutoFlush = true;
                    this.writer = TextWriter.Synchronized(innerWriter);
                    this.currentFileName = str;
                }
            }

        }

        public static OneLog[] ReadLogFile(string filePath)
        {
            return ReadLogFile(filePath, Encoding.Default);
        }

        public static OneLog[] ReadLogFile(string filePath, Encoding encoding)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            List<OneLog> list = new List<OneLog>();
            OneLog log = null;
            List<string> rows = new List<string>();
            // FileShare.ReadWrite is needed to open a day file that a live EasyLog still holds
            // open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), encoding))
            {
                while (true)
                {
                    string s = reader.ReadLine();
                    if (s == null)
                    {
                        if (log != null)
                        {
                            list.Add(new OneLog(log.TimeStamp, log.Level, string.Join(Environment.NewLine, rows)));
                        }
                        break;
                    }

                    // A line with a valid header starts a new entry; any other line continues the
                    // current one. The lines "H1", "x", "H2" give two entries, the first holding
                    // "H1" text then "x".
                    OneLog lineLog = OneLog.TryLoad(s);
                    if (lineLog == null)
                    {
                        // Lines before the first header collect here but are dropped when the
                        // first header replaces rows.
                        rows.Add(s);
                    }
                    else
                    {
                        if (log != null)
                        {
                            list.Add(new OneLog(log.TimeStamp, log.Level, string.Join(Environment.NewLine, rows)));
                        }
                        log = lineLog;
                        rows = new List<string> { lineLog.Content };
                    }
                }
            }

            return list.ToArray();
        }

        public static string DetailException(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }
            return BuildExceptionDetails(null, ex);
        }

        /// <summary>
        /// Recursive over InnerException: an exception with one inner exception yields its own
        /// type, message and stack, then a blank line, and the same block for the inner one marked
        /// with the 内部 prefix.
        /// </summary>
        private static string BuildExceptionDetails(StringBuilder sb, Exception ex)
        {
            if (sb == null)
            {
                sb = new StringBuilder();
            }
            else
            {
                sb.AppendLine();
                sb.Append("内部");
            }
            sb.AppendLine("异常：" + ex.GetType());
            sb.Append("描述信息：" + ex.Message);
            if (!string.IsNullOrEmpty(ex.StackTrace))
            {
                sb.AppendLine();
                sb.Append(ex.StackTrace);
            }
            if (ex.InnerException == null)
            {
                return sb.ToString();
            }
            return BuildExceptionDetails(sb, ex.InnerException);
        }

    }

}
