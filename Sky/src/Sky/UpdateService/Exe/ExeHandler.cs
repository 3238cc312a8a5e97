/*
 * Checks for and fetches an installer update, and starts or stops local processes around the
 * install. ValidateVersion asks a version URL, expanded through the shared MyFormatUrl instance,
 * for a download address and keeps the first line of the reply in DownLoadUrl. DownLoad then saves
 * that address to AutoUpdateExeName through DownFile, passing on the handlers attached to this
 * object's events. So ValidateVersion has to succeed before DownLoad has an address to fetch. The
 * static StopProcess and StartProcess work on their own, with no shared state, apart from the
 * static ProcessID field that callers can set.
 */
using System.IO;
using System.Net;
using System.Text;
using Sky.UpdateService.Util;
using System;
using System.Diagnostics;
using System.Windows.Forms;


namespace Sky.UpdateService.Exe
{
    /// <summary>
    /// 操作可执行程序
    /// </summary>
    public class ExeHandler
    {

        /// <summary>
        /// Starts empty and is set only by ValidateVersion; DownLoad reads it as the address to
        /// fetch.
        /// </summary>
        string _downLoadUrl = "";
        public string DownLoadUrl
        {
            get { return this._downLoadUrl; }
            private set { this._downLoadUrl = value; }
        }


        string _url = "";
        public string Url
        {
            get { return this._url; }
            private set { this._url = value;}
        }

        string _region = "";
        public string Region
        {
            get { return this._region;}
            private set { this._region = value; }
        }

        string _version = "";
        public string Version
        {
            get { return _version; }
            private set { _version = value; }
        }

        int _v_id = 0;
        public int V_id
        {
            get { return _v_id; }
            private set { _v_id = value; }
        }

        bool _showError = false;
        /// <summary>
        /// 显示出错信息（自动更新需要关闭此属性，在后台工作）
        /// </summary>
        public bool ShowError
        {
            get { return _showError; }
            set { _showError = value; }
        }

        private bool needUpdateFlag=false;
        /// <summary>
        /// 是否需要更新
        /// </summary>
        public bool NeedUpdateFlag
        {
            get { return needUpdateFlag; }
            set { needUpdateFlag = value; }
        }

         
        /// <summary>
        /// Only stores its arguments; Url is the one value used later in this code, as the
        /// version-check address.
        /// </summary>
        public ExeHandler(string url, string region, string ver, int v_id)
        {
            this._url = url;
            this._region = region;
            this._version = ver;
            _v_id = v_id;
        }

        /// <summary>
        /// 验证文件版本
        /// </summary>
        /// <returns></returns>
        public bool ValidateVersion()
        {

            try
            {

                //这里设定了一个5秒的超时验证,这是一个较为安全的值
                HttpWebRequest request =  (HttpWebRequest)WebRequest.Create(MyFormatUrl.Obj.FormatUriStr(this.Url));
                // Timeout is in milliseconds, so the request gives up after 5 seconds; a timeout
                // lands in the empty catch and leaves DownLoadUrl unchanged.
                request.Timeout = 5000;
                HttpWebResponse rep = (HttpWebResponse)request.GetResponse();
                StreamReader sr = new StreamReader(rep.GetResponseStream(), Encoding.UTF8);
                 // Only the first line of the reply is kept as the download address; ReadLine
                 // returns null on an empty body, which makes the check fail.
                 this.DownLoadUrl= sr.ReadLine();
                rep.Close();
            }
            catch 
            {

            }
            // Any network, HTTP or read failure is swallowed, so the result only reports whether
            // an address is now held, including one kept from an earlier call.
            return !string.IsNullOrEmpty(this.DownLoadUrl);
        }

        /// <summary>
        /// 开始使用下载包更新安装包
        /// </summary>
        public void DownLoad()
        {
            DownFile download = new DownFile();
            // Inside the class, an event name reads the current delegate, so only handlers
            // attached before DownLoad is called are forwarded; attaching null is a no-op.
            download.DownloadStart += this.DownLoadStart;
            download.Downloading += this.DownLoading;
            download.DownloadSucceed += this.DownLoadSucceed;
            download.DownloadFailed += this.DownLoadFailed;
            bool isCanDownLoad = true;
            // The name without extension lets DownFile cut name plus four characters off the full
            // path to get the folder. For "C:\app\SetupX.exe" and "SetupX" that is 17 - 10 = 7
            // characters, giving "C:\app\". AutoUpdateExeName is fixed once per process from the
            // startup folder and that day's date, and the result of Download is not used here.
            download.Download(this.DownLoadUrl, AutoUpdateExeName, Path.GetFileNameWithoutExtension(AutoUpdateExeName), ref isCanDownLoad);
        }

        public event EventHandler DownLoadStart;
        public event EventHandler DownLoadSucceed;
        public event DownloadingEventHandler DownLoading;
        public event DownloadFailedEventHandler DownLoadFailed;

        /// <summary>
        /// 自动安装应用程序
        /// </summary>
        public static string AutoUpdateExeName = Path.Combine(Application.StartupPath, string.Format("Setup{0}.exe",DateTime.Now.ToString("yyyy-MM-dd")));

        public static bool IsNeedUpdate = false;
        /// <summary>
        /// 需要停止的进程ID
        /// </summary>
        public static int ProcessID = -1;

        /// <summary>
        /// 停止处理，即关闭应用程序
        /// </summary>
        /// <param name="processID">ID不合法直接返回true</param>
        /// <returns>关闭成功返回<c>true</c></returns>
        public static bool StopProcess(int processID)
        {
            // Starts true, so a negative id, an id with no running process, or a process that has
            // already exited all count as success; only an exception from HasExited, Kill or Close
            // gives false.
            bool result = true;
            //processID的合理范围
            if (processID >= 0)
            {
                Process model = null;
                try
                {
                    // GetProcessById throws when no process has that id; the catch turns that into
                    // null so the method reports success.
                    model = Process.GetProcessById(processID);
                }
                catch
                {
                    model = null;
                }

                if (model != null)
                {
                    //如果目标进程已经结束
                    try
                    {
                        if (model.HasExited)
                        {
                            //已经终止则释放资源。**实际编程时这句话不能
                            //放在这里，因为可能在其他地方调用了CloseMainHandle
                            //编程时应认真考虑这个问题
                            model.Close();
                        }
                        else
                        {
                            //否则终止该进程
                            model.Kill();
                            // Kill only requests termination and does not wait, so the process may
                            // still be shutting down when this returns; Close frees this handle
                            // either way.
                            model.Close();
                        }
                    }
                    catch
                    {
                        result = false;
                    }

                }
            }
            return result;
        }




        /// <summary>
        /// 开始过程
        /// </summary>
        /// <param name="processFileFullname">要执行的exe全称.</param>
        /// <returns>操作是否成功</returns>
        public static bool StartProcess(string processFileFullname)
        {
            // An empty argument string means ProcessStartInfo.Arguments is left unset.
            return StartProcess(processFileFullname, string.Empty);
        }


        /// <summary>
        /// 开始过程
        /// </summary>
        /// <param name="processFileFullname">要执行的exe全称</param>
        /// <param name="arguments">开始过程中需要的参数</param>
        /// <returns></returns>
        private static bool StartProcess(string processFileFullname, string arguments)
        {
            //处理结果
            bool result = false;
            // A missing file gives false without trying to start anything.
            if (File.Exists(processFileFullname))
            {
                //配置信息
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = processFileFullname;
                //设置参数
                if (arguments.Length > 0)
                {
                    info.Arguments = arguments;
                }
                info.WindowStyle = ProcessWindowStyle.Normal;
                // Exceptions from Process.Start are not caught here, so true means only that the
                // start call returned without throwing.
                Process.Start(info);
                result = true;
            }
            return result;
        }
    }
}
