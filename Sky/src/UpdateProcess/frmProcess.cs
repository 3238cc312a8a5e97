/*
 * Runs a file update in the background while this small progress form is shown. The constructor
 * stores the file table, the target folder and the arguments. Load then starts a worker thread for
 * DownLoad, and the timer copies nIndex and df.nPercent into the two progress bars. DownLoad
 * downloads and extracts each row's zip into a temp folder. Only if every row succeeded does it
 * rename each existing target to a _bak copy and move the new file in. It then either restores the
 * _bak copies (RecoverBackFile) or deletes them (DeleteBackFile), removes the temp folder and
 * launches args[3].
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using Sky.UpdateService.Util;
using System.Security.Principal;

namespace UpdateProcess
{
    public partial class frmProcess : Form
    {
        /// <summary>
        /// Each row is read through the FileAddress, FileName, DownAddress, ModifyTime and
        /// FileVersionID columns. DownLoad adds an issuccess column to it.
        /// </summary>
        public DataTable dtDownload = new DataTable();
        Download dl = new Download();
        Sky.UpdateService.Util.DownFile df = new Sky.UpdateService.Util.DownFile();
        /// <summary>
        /// Number of rows finished, polled by the timer. Each row raises it at most once, which
        /// keeps it within pbPercent.Maximum (the row count).
        /// </summary>
        public int nIndex = 0;
        public int nCount = 0;
        /// <summary>
        /// Passed by ref to df.Download. Once it is false, an exception in the download loop ends
        /// the loop instead of skipping the row.
        /// </summary>
        private bool isCanDownLoad = true;
        private bool isCanUpdate = true;
        public string pathOld = string.Empty;
        /// <summary>
        /// Must hold at least four entries, because args[3] is the program started when the update
        /// ends.
        /// </summary>
        private string[] args;

        public frmProcess(DataTable dt, string path, string[] argsInfo)
        {
            InitializeComponent();
            this.Load += new EventHandler(frmProcess_Load);
            dtDownload = dt;
            nCount = dt.Rows.Count;
            pathOld = path;
            nIndex = 0;
            args = argsInfo;
            pbPercent.Maximum = dt.Rows.Count;
            pbOnePercent.Maximum = 100;
            // Turns off the WinForms cross-thread check, so the worker thread can show message
            // boxes and set DialogResult on this form.
            CheckForIllegalCrossThreadCalls = false;
        }




        /// <summary>
        /// The worker is a foreground thread, so the process stays alive until DownLoad returns.
        /// </summary>
        private void frmProcess_Load(object sender, EventArgs e)
        {
            ThreadStart childref = new ThreadStart(DownLoad);
            Thread ChildThread = new Thread(childref);
            ChildThread.Start();
        }

        /// <summary>
        /// ProgressBar.Value throws outside its range, so df.nPercent must stay within 0..100 and
        /// nIndex within 0..nCount.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            lblJD.Text = string.Format(" 已下载 {0} / {1} ", nIndex, nCount);
            pbPercent.Value = nIndex;
            pbOnePercent.Value = df.nPercent;
        }

        private void DownLoad()
        {
            try
            {
                dl.BackUpTaxMasterDB(pathOld);
                // The temp folder is deleted and recreated, so files left by an earlier run are
                // never installed.
                string pathNew = pathOld + "\\temp";
                if (Directory.Exists(pathNew))
                {
                    Directory.Delete(pathNew,true);
                }
                if (!Directory.Exists(pathNew))
                {
                    Directory.CreateDirectory(pathNew);
                }
                // The column is added untyped, so it holds strings: a bool stored in it reads back
                // as "True" or "False", which is why the install loop compares lowercased text. It
                // is added before Clone so that dtHadDownload has the same columns and ItemArray
                // fits.
                dtDownload.Columns.Add("issuccess");
                DataTable dtHadDownload = dtDownload.Clone();
                foreach (DataRow row in dtDownload.Rows)
                {
                    {

                        try
                        {
                            // Both the zip path and the final path must resolve inside their
                            // folders. A row that fails this is counted as done, marked false and
                            // blocks the install phase.
                            if (!IsUnderFolder(pathNew, pathNew + row["FileAddress"].ToString() + row["FileName"].ToString() + ".zip")
                                || !IsUnderFolder(pathOld, pathOld + row["FileAddress"].ToString() + row["FileName"].ToString()))
                            {
                                Log.WriteToLog(string.Format("文件{0}路径无效", row["FileName"].ToString()));
                                row["issuccess"] = false;
                                isCanUpdate = false;
                                nIndex++;
                                continue;
                            }
                            // The zip is extracted into temp plus FileAddress, so the new file
                            // ends up at pathNew + FileAddress + FileName, where the install phase
                            // looks for it. A ModifyTime that Convert.ToDateTime cannot parse
                            // throws into the catch below.
                            bool downsucess = df.Download(row["DownAddress"].ToString(), pathNew + row["FileAddress"].ToString() + row["FileName"].ToString() + ".zip", row["FileName"].ToString(), ref isCanDownLoad);
                            bool exsucess = dl.Extract(pathNew + row["FileAddress"].ToString() + row["FileName"].ToString() + ".zip", pathNew + row["FileAddress"].ToString(), Convert.ToDateTime(row["ModifyTime"].ToString()));
                            row["issuccess"] = downsucess && exsucess;
                            if (!downsucess || !exsucess)
                            {
                                isCanUpdate = false;
                            }
                            nIndex++;
                        }
                        catch (Exception err)
                        {
                            // If isCanDownLoad is still true, the row is logged and skipped.
                            // Otherwise the loop stops, and the remaining rows keep an empty
                            // issuccess and are not counted in nIndex.
                            isCanUpdate = false;
                            if (isCanDownLoad)
                            {
                                Log.WriteToLog(string.Format("文件{0}下载失败：{1}", row["FileName"].ToString(), err.Message));
                                row["issuccess"] = false;
                                nIndex++;
                            }
                            else
                                break;
                        }

                    }
                }
                // The install phase runs only when no row failed to download, extract or pass the
                // path check.
                if (isCanUpdate)
                {
                    foreach (DataRow row in dtDownload.Rows)
                    {
                        //下载失败后跳出，防止替换一半的升级文件
                        if (row["issuccess"].ToString().ToLower() == "false")
                        {
                            break;
                        }
                        try
                        {
                            //已有文件改名
                            string file = row["FileAddress"].ToString() + row["FileName"].ToString();

                            // For example, FileAddress "\bin\" and FileName "a.dll" rename the
                            // existing ...\bin\a.dll to ...\bin\a_bak.dll. A stale _bak is deleted
                            // first because File.Move throws when the destination exists.
                            if (File.Exists(pathOld + file))
                            {
                                FileInfo fileReName = new FileInfo(pathOld + file);
                                string FileNewReameName = fileReName.FullName.Substring(0, fileReName.FullName.Length - fileReName.Extension.Length) + "_bak" + fileReName.Extension;
                                if (File.Exists(FileNewReameName))
                                {
                                    File.Delete(FileNewReameName);
                                }
                                File.Move(pathOld + file, FileNewReameName);
                            }
                            //移动文件
                            string newDir = pathOld + file.Substring(0, file.Length - row["FileName"].ToString().Length - 1);//需要建立的目录
                            // With the file "\bin\a.dll", cutting off the FileName length plus one
                            // character leaves "\bin". A failure here is only logged and shown;
                            // the move below then throws and is logged in turn.
                            try
                            {
                                if (!Directory.Exists(newDir))
                                {
                                    Directory.CreateDirectory(newDir);
                                }
                            }
                            catch (Exception err)
                            {
                                Log.WriteToLog(string.Format("文件夹{0}操作异常：{1}", newDir, err.Message));
                                MessageBox.Show(err.ToString());                  
                            }
                            try
                            {
                                // This only shows a message; the move is still attempted.
                                if (dl.IsFileInUse(pathNew + file))
                                {
                                    MessageBox.Show("正在占用");
                                }
                                File.Move(pathNew + file, pathOld + file);
                                // Only rows whose move succeeded are copied here, and the count is
                                // checked against nCount afterwards. A failed move is logged and
                                // the loop goes on to later rows.
                                dtHadDownload.Rows.Add(row.ItemArray);
                            }
                            catch (Exception err)
                            {
                                Log.WriteToLog(string.Format("文件{0}更新出现异常：{1}", row["FileName"].ToString(), err.Message));
                            }

                        }
                        catch (Exception err)
                        {
                            // Any other error stops installing the rest of the rows.
                            Log.WriteToLog(string.Format("文件{0}更新出现异常：{1}", row["FileName"].ToString(), err.Message));
                            MessageBox.Show("升级不成功");
                            break;
                        }
                    }
                }
                // For example, with 5 rows of which 4 were moved, every row goes through
                // RecoverBackFile. When the install phase was skipped, the count is 0, so recovery
                // also runs.
                if (dtHadDownload.Rows.Count < nCount)
                {
                    isCanUpdate = false;

                    this.RecoverBackFile(dtDownload, pathOld);


                }
                else
                {//如果正常复制到更新目录，需要将备份文件夹中的文件删除。

                    this.DeleteBackFile(dtDownload, pathOld);

                }

                // Failing to delete temp is only logged; the result of the update does not depend
                // on it.
                if (Directory.Exists(pathOld + "\\temp"))
                {
                    try
                    {
                        Directory.Delete(pathOld + "\\temp", true);
                    }
                    catch (Exception err)
                    {
                        try
                        {

                            Log.WriteToLog(string.Format("替换完成后删除整个temp文件夹出现异常：{0}", err.Message));
                            DirectoryInfo root = new DirectoryInfo(pathOld + "\\temp");
                        }
                        catch
                        {
                        }
                    }
                }
                // Setting DialogResult on a form shown with ShowDialog closes it.
                this.DialogResult = DialogResult.OK;
                // On failure, args[3] is started with the argument "N" and this thread waits for
                // it to exit. On success it is started without arguments and without waiting.
                if (!isCanDownLoad || !isCanUpdate)
                {
                    MessageBox.Show("下载失败，请手动下载软件升级包或者联系客服人员");

                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                    StringBuilder builder = new StringBuilder();
                    builder.Append("N");
                    p.StartInfo = new System.Diagnostics.ProcessStartInfo(args[3], builder.ToString());
                    p.Start();
                    p.WaitForExit();
                }
                else
                {
                    Process.Start(args[3]);
                }
                return;
            }
            catch (Exception err)
            {
                // Reached for errors outside the per-row handlers, such as the backup call or
                // creating the temp folder.
                MessageBox.Show(err.Message);
                this.DialogResult = DialogResult.Cancel;
                Process.Start(args[3], "N");
                return;
            }

        }


        /// <summary>
        /// 还原 更新目标 到更新前的状态
        /// </summary>
        /// <param name="downloadTable">下载的文件</param>
        /// <param name="pathOld">更新目标的目录</param>
        private void RecoverBackFile(DataTable downloadTable, string pathOld)
        {
            // Every row is checked, not only the failed ones. For each row it decides whether the
            // file now at the target is replaced by its _bak copy; per-row errors are logged and
            // the loop continues.
            foreach (DataRow row in downloadTable.Rows)
            {
                try
                {
                    //还原文件名_bak
                    //1、存在旧的文件，并且文件修改时间小于下载的文件，则还原文件名_bak
                    //2、不存在旧的文件，则还原文件名_bak
                    //当替换的文件是exe或者dll文件就判断版本号；
                    if (!IsUnderFolder(pathOld, pathOld + row["FileAddress"].ToString() + row["FileName"].ToString()))
                    {
                        continue;
                    }
                    // The _bak name is split at the last '.'. A FileName with no dot makes
                    // Substring throw, which the catch logs.
                    if (!File.Exists(pathOld + row["FileAddress"].ToString() + row["FileName"].ToString()))//如果文件不存在
                    {
                        //还原文件名
                        string Ordfile = pathOld + row["FileAddress"].ToString() + row["FileName"].ToString().Substring(0, row["FileName"].ToString().LastIndexOf('.')) + "_bak" + row["FileName"].ToString().Substring(row["FileName"].ToString().LastIndexOf('.'));
                        //还原被动过的文件 
                        if (File.Exists(Ordfile))
                        {
                            File.Move(Ordfile, pathOld + row["FileAddress"].ToString() + row["FileName"].ToString());
                        }
                    }
                    else if (row["FileName"].ToString().Contains(".dll") || row["FileName"].ToString().Contains(".exe"))
                    {
                        FileVersionInfo fileVsersion = FileVersionInfo.GetVersionInfo(pathOld + row["FileAddress"].ToString() + row["FileName"].ToString());
                        if (row["FileVersionID"].ToString() != "")//如果该文件有版本号
                        {
                            // dl.BDVersion receives the row's version and the on-disk FileVersion.
                            // When it returns true and a _bak exists, the backup replaces the
                            // file.
                            if (dl.BDVersion(row["FileVersionID"].ToString(), fileVsersion.FileVersion.ToString()))
                            {
                                FileInfo fileInfo = new FileInfo(pathOld + row["FileAddress"].ToString() + row["FileName"].ToString());//实例化
                                string reName = fileInfo.FullName.Substring(0, fileInfo.FullName.Length - fileInfo.Extension.Length) + "_bak" + fileInfo.Extension;
                                if (File.Exists(reName))
                                {
                                    File.Delete(fileInfo.FullName);
                                    File.Move(reName, fileInfo.FullName);
                                }
                            }
                        }
                        else
                        {  //没有指定版本的dll和exe都采用对比修改时间来覆盖备份文件
                            FileInfo fileInfo = new FileInfo(pathOld + "\\" + row["FileAddress"].ToString() + row["FileName"].ToString());//实例化
                            DateTime dt = fileInfo.LastWriteTime;
                            TimeSpan ts = dt.Subtract(Convert.ToDateTime(row["ModifyTime"]));
                            // A file written at or after the row's ModifyTime counts as the new
                            // copy and is replaced by its _bak. For example, a file written 5
                            // seconds after ModifyTime gives +5 and is restored, while one written
                            // an hour earlier gives -3600 and is kept.
                            if (ts.TotalSeconds >= 0)
                            {
                                string reName = fileInfo.FullName.Substring(0, fileInfo.FullName.Length - fileInfo.Extension.Length) + "_bak" + fileInfo.Extension;
                                if (File.Exists(reName))
                                {
                                    File.Delete(fileInfo.FullName);
                                    File.Move(reName, fileInfo.FullName);
                                }
                            }
                        }
                    }
                    else
                    {
                        FileInfo fileInfo = new FileInfo(pathOld + "\\" + row["FileAddress"].ToString() + row["FileName"].ToString());//实例化
                        DateTime dt = fileInfo.LastWriteTime;
                        TimeSpan ts = dt.Subtract(Convert.ToDateTime(row["ModifyTime"]));
                        // Names containing "sysperm" are restored whatever their write time.
                        if (ts.TotalSeconds >= 0 || fileInfo.Name.ToLower().Contains("sysperm"))//如果是备份数据库，直接复原
                        {
                            string reName = fileInfo.FullName.Substring(0, fileInfo.FullName.Length - fileInfo.Extension.Length) + "_bak" + fileInfo.Extension;//还原文件以_bak结束的文件
                            if (File.Exists(reName))
                            {
                                File.Delete(fileInfo.FullName);
                                File.Move(reName, fileInfo.FullName);
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    Sky.UpdateService.Util.Log.WriteToLog(string.Format("文件{0}还原失败：{1}", row["FileName"].ToString(), err.Message));
                }
            }
        }
        /// <summary>
        /// 更新成功后，清楚更新目录下的备份文件
        /// </summary>
        /// <param name="downloadTable">下载的文件</param>
        /// <param name="pathOld">更新目录</param>
        private void DeleteBackFile(DataTable downloadTable, string pathOld)
        {
            // Runs only when every row was installed. It removes each row's name_bak.ext copy,
            // except for file names containing the excluded string.
            foreach (DataRow row in downloadTable.Rows)
            {
                try
                {
                    //备份文件替换上去过后删除
                    if (!IsUnderFolder(pathOld, pathOld + row["FileAddress"].ToString() + row["FileName"].ToString()))
                    {
                        continue;
                    }
                    // Same dot-split as in RecoverBackFile; a name with no dot throws and is
                    // logged.
                    string file = pathOld + row["FileAddress"].ToString() + row["FileName"].ToString().Substring(0, row["FileName"].ToString().LastIndexOf('.')) + "_bak" + row["FileName"].ToString().Substring(row["FileName"].ToString().LastIndexOf('.'));
                    if (File.Exists(file))
                    {
                        if (!row["FileName"].ToString().Contains("Sky.Framework"))//不删除管控程序
                        {
                            File.Delete(file);
                        }
                    }

                }
                catch (Exception err)
                {
                    Sky.UpdateService.Util.Log.WriteToLog(string.Format("文件{0}还原失败：{1}", row["FileName"].ToString(), err.Message));
                }
            }
        }

        /// <summary>
        /// Both paths are normalized, so ".." segments are resolved before the prefix check. With
        /// baseDir C:\App, the root is "C:\App\". Then "C:\App\..\x.dll" becomes "C:\x.dll" and
        /// fails, and "C:\App2\x" also fails because of the trailing separator.
        /// </summary>
        private static bool IsUnderFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir + "\\");
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
