/*
 * Two plain append-only text logs. WriteLog writes a stamped block to Error.txt in the
 * application's startup folder and lets I/O errors reach the caller. WriteToLog writes to log.txt
 * in the base directory and ignores its own failures.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Sky.UpdateService.Util
{
    /// <summary>
    /// 记录操作日志
    /// </summary>
    public class Log
    {
        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="msg"></param>
        public static void WriteLog(params string[] msgList)
        {
            string strMsg = "UpdateService.exe " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + System.Environment.NewLine;
            string path1 = Path.Combine(Application.StartupPath, "Error.txt");
            foreach (string msg in msgList)
            {
                strMsg += msg + System.Environment.NewLine;
            }
            // Each call appends one block: a header line with the program name and time, one line
            // per message, then a blank line.
            File.AppendAllText(path1, strMsg + Environment.NewLine, Encoding.UTF8);
        }

       public static void WriteToLog(string message)
        {
            try
            {
                // Example entry: the timestamp followed by ">>", then a new line holding a space
                // and the message.
                File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log.txt", string.Format("{0}>>\r\n {1}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), message));
            }
            catch
            {

            }
        }
    }
}
