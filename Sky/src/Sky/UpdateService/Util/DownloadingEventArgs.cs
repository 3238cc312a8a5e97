/*
 * Holds the total size (CompletedSize) and the amount received so far (DownloadedSize) for
 * DownloadingEventHandler subscribers, and Progress derives a whole percentage from the two.
 */
using System;

namespace Sky.UpdateService.Util
{
    public delegate void DownloadingEventHandler(object sender, DownloadingEventArgs e);

    /// <summary>
    /// 下载状态和进度
    /// </summary>
    public class DownloadingEventArgs : EventArgs
    {
        private long completedSize = 0;
        /// <summary>
        /// 下载总量
        /// </summary>
        public long CompletedSize
        {
            get { return completedSize; }

            set { completedSize = value; }
        }

        private long downloadedSize = 0;
        /// <summary>
        /// 已经下载的量
        /// </summary>
        public long DownloadedSize
        {
            get { return downloadedSize; }
            set { downloadedSize = value; }
        }

        /// <summary>
        /// 下载进度（百分比）
        /// </summary>
        public int Progress
        {
            get
            {
                // A zero total counts as finished, which also keeps the division below from
                // throwing DivideByZeroException.
                if (CompletedSize == 0)
                {
                    return 100;
                }
                // Multiplies before dividing so integer division keeps precision: 512 of 2048
                // gives 51200 / 2048 = 25. Nothing clamps the result, so more downloaded than the
                // total gives over 100.
                return (int)(DownloadedSize * 100 / CompletedSize);
            }
        }
    }
}
