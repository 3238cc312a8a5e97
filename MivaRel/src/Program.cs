/*
 * Fetches an update file list and shows it in an update dialog. args[0] is the web service address
 * and args[1] goes to its GetFileData method. Download.JsonToDataTable turns the returned text
 * into the table the UpdateProcess form shows.
 */
using System;
using System.Data;
using System.Windows.Forms;
using UpdateProcess;

namespace MivaRel
{
    static class Program
    {
        /// <summary>
        /// MivaRel.exe 服务地址 参数，在要更新的目录中运行
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string fileData = WebServiceGet.InvokeWebService(args[0], "GetFileData", new string[] { args[1] }).ToString();
            DataTable dtDown = new Download().JsonToDataTable(fileData);
            new UpdateProcess(dtDown).ShowDialog();
        }
    }
}
