/*
 * Streams an HTTP resource into a local file in 1 KB chunks and reports progress through events
 * and the public nPercent and nDown fields. Download creates the target folder and file, raises
 * DownloadStart after the first chunk arrives, raises Downloading after each later read and
 * DownloadSucceed at the end. Any exception raises DownloadFailed, writes a line to the log and
 * clears the caller's isCanDownLoad flag. The response and file are closed in finally on every
 * path, including the early returns.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows.Forms;

namespace Sky.UpdateService.Util
{
    /// <summary>
    /// 下载文件（下载package.zip包）
    /// </summary>
    public class DownFile
    {
        public event EventHandler DownloadStart;
        public event EventHandler DownloadSucceed;
        public event DownloadingEventHandler Downloading;
        public event DownloadFailedEventHandler DownloadFailed;

        /// <summary>
        /// 执行下载
        /// </summary>
        /// <param name="url">下载的地址</param>
        /// <param name="saveFileName">存储路径</param>
        /// <param name="FileName">文件名</param>
        /// <param name="isCanDownLoad">是否可以下载</param>
        /// <returns></returns>
        public bool Download(string url, string saveFileName, string FileName, ref bool isCanDownLoad)
        {

            bool torf = false;
            HttpWebResponse myrp = null;
            EventArgs eventargs = new EventArgs();
            DownloadingEventArgs downloadingeventargs = new DownloadingEventArgs();
            FileStream fs = null;
            try
            {
                //在指定目录创建同名文件，准备写入
                string savePath = saveFileName.Substring(0, saveFileName.Length - FileName.Length - 4);
                // savePath comes from cutting FileName plus four characters (an extension such as
                // ".exe") off saveFileName, so FileName must be that path's file name without a
                // four-character extension.
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }

                // FileMode.Create truncates any existing file of that name before the URL is
                // checked or any data arrives.
                fs = new FileStream(saveFileName, FileMode.Create);
                //HttpWebRequest类继承于WebRequest，并没有自己的构造函数，需要通过WebRequest的Creat方法
                //建立，并进行相应的强制转换，也可根据具体情况而选用HttpWebRequest、FtpWebRequest等派生类
                if (url.Equals(string.Empty))
                {
                    // Thrown into the catch below, so an empty URL is reported as an ordinary
                    // download failure.
                    throw new Exception("下载地址为空，无法下载。");
                }
                HttpWebRequest myrq = (HttpWebRequest)WebRequest.Create(new Uri(url));
                // 300000 ms allows five minutes for the request.
                myrq.Timeout = 300000;
                myrp = (HttpWebResponse)myrq.GetResponse();
                // A return inside try still runs finally, so the response and file are closed on
                // this path.
                if (myrp.StatusCode == HttpStatusCode.RequestTimeout)
                {
                    //请求超时
                    return false;
                }
                Stream st = myrp.GetResponseStream();
                // Despite its name, CompletedSize holds the expected total length from the
                // response header; HttpWebResponse gives -1 when that header is missing.
                downloadingeventargs.CompletedSize = myrp.ContentLength;

                //通过Stream类的Read方法，依次读取该数据资源至缓冲区，注意Read方法的返回值
                //是已读入缓冲区的字节数，读到末尾的返回0
                int readsize = 1024;
                byte[] bytes = new byte[readsize];
                // The first chunk is read before DownloadStart, so the start event fires only once
                // data is available.
                readsize = st.Read(bytes, 0, readsize);
                if (DownloadStart != null)
                {
                    DownloadStart.Invoke(this, eventargs);
                }
                nDown = readsize;
                downloadingeventargs.DownloadedSize = readsize;
                // An empty body returns false with neither the success nor the failure event
                // raised.
                if (readsize == 0)
                {
                    return false;
                }
                while (readsize > 0)
                {
                    //利用带有三个入口参数的FileStream的Write方法，将缓冲区数据写入文件
                    fs.Write(bytes, 0, readsize);
                    readsize = st.Read(bytes, 0, bytes.Length);
                    // nDown counts every byte read, while DownloadedSize below advances only when
                    // Downloading has subscribers.
                    nDown += readsize;
                    if (Downloading != null)
                    {
                        downloadingeventargs.DownloadedSize += readsize;
                        Downloading.Invoke(this, downloadingeventargs);
                    }
                    if (downloadingeventargs.CompletedSize > 0)
                    {
                        // Worked example: 512 bytes read of a 2048-byte total gives 512 * 100 /
                        // 2048 = 25. A total of zero or less skips the update.
                        nPercent = Convert.ToInt32((nDown) * 100 / downloadingeventargs.CompletedSize);
                    }
                }
                // Forced to 100 at the end whatever the last computed value was, including when
                // the total length was unknown.
                nPercent = 100;
                st.Close();
                fs.Close();
                torf = true;

                if (DownloadSucceed != null)
                {
                    DownloadSucceed.Invoke(this, eventargs);
                }

            }
            catch (Exception ex)
            {
                torf = false;
                // Passed back through ref so the caller learns of the failure even when nothing
                // listens to DownloadFailed.
                isCanDownLoad = false;
                if (DownloadFailed != null)
                {
                    DownloadFailed.Invoke(this, new DownloadFailedEventArgs(ex));
                }
                //捕获下载发生的异常信息，写日志
                try
                {
                    Log.WriteToLog(string.Format("文件{0}下载失败：{1}", FileName, ex.Message));
                    // This Close sits in its own try, so a null fs (failure before the file
                    // opened) is ignored; finally closes it again.
                    fs.Close();
                }
                catch
                {
                }
            }
            finally
            {
                if (myrp != null)
                {
                    myrp.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return torf;
        }

        /// <summary>
        /// Public progress fields: nDown is reset at the first read, but nPercent keeps its value
        /// from any earlier call until the loop updates it.
        /// </summary>
        public int nPercent;
        public long nDown;
    }
}
