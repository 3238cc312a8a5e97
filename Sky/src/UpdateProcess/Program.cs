/*
 * Fetches the update file list and opens the update dialog. args[0] is the service address and
 * args[2] goes to GetFileData. The resulting DataTable, args[1] and the whole args array are
 * passed to UpdateInformation.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace UpdateProcess
{
    static class Program
    {
        /// <summary>
        /// UpdateService.exe 服务地址 安装目录 参数 升级后启动的程序
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string fileData = WebServiceGet.InvokeWebService(args[0], "GetFileData", new string[] { args[2] }).ToString();
            DataTable dtDownload = new Download().JsonToDataTable(fileData);
            new UpdateInformation(dtDownload, args[1], args).ShowDialog();
        }
    }
}
