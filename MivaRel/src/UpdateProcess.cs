/*
 * Downloads and installs one update file for the form that shows its progress. Building the form
 * stores the table, and showing it raises Load, which starts a worker thread that runs DownLoad.
 * DownLoad reads the first row, checks its paths, fetches a zip into a temp folder, extracts it,
 * moves the extracted file over the one under the starting directory, then sets DialogResult. A
 * timer copies df.nPercent into the progress bar. DownloadFailedEventArgs carries a failure's
 * message and exception.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Sky.UpdateService.Util;
using UpdateProcess;


namespace MivaRel
{
    /// <summary>
    /// Holds a failure's message and exception; the parameterless constructor leaves Message empty
    /// and Ex null.
    /// </summary>
    public class DownloadFailedEventArgs : EventArgs 
    {
        private string message = string.Empty;
        private Exception ex = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public DownloadFailedEventArgs()
        {
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ex">异常</param>
        public DownloadFailedEventArgs(Exception ex)
        {
            // A null ex throws NullReferenceException here.
            this.Message = ex.Message;
            this.Ex = ex;
        }

        /// <summary>
        /// 异常消息描述
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }

        /// <summary>
        /// 异常类型
        /// </summary>
        public Exception Ex
        {
            get
            {
                return ex;
            }
            set
            {
                ex = value;
            }
        }
    }
    public partial class UpdateProcess : Form
    {
        DownFile df = new DownFile();
        Download dl = new Download();
        bool isCanDownLoad = true;
        DataTable dtDown = new DataTable();
        /// <summary>
        /// Captured when the form is built, so later changes to the current directory don't move
        /// the install or temp paths.
        /// </summary>
        private string pathOld = Environment.CurrentDirectory;
        public UpdateProcess(DataTable dt)
        {
            this.InitializeComponent();
            // The download starts when the form loads, not in the constructor, so dtDown is
            // already set when it runs.
            this.Load += new EventHandler(UpdateProcess_Load);
            this.timer1.Tick += new EventHandler(timer1_Tick);

            this.dtDown = dt;
            this.pbPercent.Maximum = 100;
        }
        private void UpdateProcess_Load(object sender, EventArgs e)
        {
            Thread thread = new Thread(new ThreadStart(DownLoad));
            thread.Start();
        }
        private void DownLoad()
        {
            try
            {
                // Paths are joined by plain string concatenation, so FileAddress must begin with a
                // separator to land inside temp.
                string strPath = pathOld + "\\temp";
                if (Directory.Exists(strPath))
                {
                    // Clears any temp folder left by an earlier run before downloading.
                    Directory.Delete(strPath, true);
                }
                // Only the first row is used; an empty table throws here, and the outer catch sets
                // Cancel.
                DataRow row = this.dtDown.Rows[0];
                // Every path is checked before anything is written; a path that escapes its folder
                // throws to the outer catch, which shows the error and sets Cancel.
                EnsureUnderFolder(strPath, row["FileAddress"].ToString());
                EnsureUnderFolder(strPath, row["FileAddress"].ToString() + row["FileName"].ToString());
                EnsureUnderFolder(strPath, row["FileAddress"].ToString() + row["FileName"].ToString() + ".zip");
                EnsureUnderFolder(pathOld, row["FileAddress"].ToString() + row["FileName"].ToString());
                try
                {
                    if (!df.Download(row["DownAddress"].ToString(), strPath + row["FileAddress"].ToString() + row["FileName"].ToString() + ".zip", row["FileName"].ToString(), ref isCanDownLoad))
                    {
                        throw new IOException("文件" + row["FileName"].ToString() + "下载失败");
                    }
                    if (!dl.Extract(strPath + row["FileAddress"].ToString() + row["FileName"].ToString() + ".zip", strPath + row["FileAddress"].ToString()))
                    {
                        throw new IOException("文件" + row["FileName"].ToString() + "解压失败");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteToLog("MivaRel文件下载：" + ex.Message);
                    this.DialogResult = DialogResult.OK;
                    return;
                }
                string rootPath = row["FileAddress"].ToString() + row["FileName"].ToString();
                // The old file is deleted only when the extracted one exists, so a zip without
                // that file leaves the installed copy in place.
                if (File.Exists(pathOld + rootPath) && File.Exists(strPath + rootPath))
                {
                    File.Delete(pathOld + rootPath);

                }
                try
                {
                    // A failed move is logged only; cleanup still runs and the result is still OK.
                    File.Move(strPath + rootPath, pathOld + rootPath);
                }
                catch (Exception ex)
                {
                    Log.WriteToLog("MivaRel文件替换Move：" + ex.Message);
                }

                if (Directory.Exists(strPath))
                {
                    try
                    {
                        Directory.Delete(strPath, true);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteToLog("MivaRel文件删除Delete：" + ex.Message);
                    }
                }
                this.DialogResult = DialogResult.OK;

            }
            catch (Exception ex)
            {
                Log.WriteToLog("MivaRel：" + ex.Message);
                MessageBox.Show(ex.ToString());
                this.DialogResult = DialogResult.Cancel;
            }
        }
        /// <summary>
        /// Throws unless baseDir + relative resolves inside baseDir or to baseDir itself. For
        /// example, with "C:\app\temp", "\bin\a.dll" resolves to "C:\app\temp\bin\a.dll" and
        /// passes, "\..\x" resolves to "C:\app\x" and throws, and "" resolves to the base and
        /// passes.
        /// </summary>
        private static void EnsureUnderFolder(string baseDir, string relative)
        {
            // One trailing separator stops "C:\app\temp2" from matching the base "C:\app\temp".
            string basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(baseDir + relative);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar, basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("路径不在目录内：" + relative);
            }
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Runs on each timer tick and copies the download's current percentage into the bar,
            // whose maximum is 100.
            this.pbPercent.Value = df.nPercent;
        }
    }
}
