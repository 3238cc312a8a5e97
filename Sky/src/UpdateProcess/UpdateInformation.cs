/*
 * Shows the release notes for the pending update, then hands off to the update form. The
 * constructor only stores the download table, the path string and the argument array. On Load, the
 * grid columns are built first; a web service then returns JSON, which is turned into a DataTable
 * and bound to the grid. On confirmation, the dialog hides and passes the same three stored
 * values, unchanged, to frmProcess.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace UpdateProcess
{
    public partial class UpdateInformation : Form
    {
        private string pathOld = string.Empty;
        private DataTable dtDownload;
        private string[] args;
        public UpdateInformation(DataTable dt, string str, string[] argsInfo)
        {
            InitializeComponent();
            // 注册窗体的“Load”事件
            this.Load += new EventHandler(UpdateInformation_Load);
            // 注册按钮的“Click”事件
            this.btnOK.Click += new EventHandler(btnOK_Click);

            // dt and str are never read in this form; they are only kept so btnOK_Click can
            // forward them to frmProcess.
            dtDownload = dt;
            pathOld = str;
            args = argsInfo;
        }

        /// <summary>
        /// 处理窗体的“Load”事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateInformation_Load(object sender, EventArgs e)
        {
            // The columns must exist before DataSource is set, so the table's ProductVersionID and
            // UpdateInfo fields fill them through DataPropertyName.
            InitialBodyGridColumn(dgv_Info);

            Download dw = new Download();
            object[] objs = new string[] { args[2] };
            // args[0] is the service address and args[2] is the only argument to GetMainData, so
            // args needs at least three entries.
            string service = WebServiceGet.InvokeWebService(args[0], "GetMainData", objs).ToString();

            DataTable dtInfo = dw.JsonToDataTable(service);

            dgv_Info.DataSource = dtInfo;
        }


        /// <summary>
        /// 处理按钮的“Click”事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Hide();

            frmProcess frm = new frmProcess(dtDownload, pathOld, args);
            // ShowDialog blocks until frmProcess closes, and this form stays hidden rather than
            // closed.
            frm.ShowDialog();
        }

        /// <summary>
        /// 初始化列名
        /// </summary>
        /// <param name="dgv"></param>
        private void InitialBodyGridColumn(DataGridView dgv)
        {
            // 产品版本
            DataGridViewTextBoxColumn txtcolProductVersionID = new DataGridViewTextBoxColumn();
            txtcolProductVersionID.Name = "ProductVersionID";
            txtcolProductVersionID.HeaderText = "产品版本";
            txtcolProductVersionID.Width = 110;
            txtcolProductVersionID.ValueType = typeof(string);
            txtcolProductVersionID.Visible = true;
            // The cells still cannot be edited, because the designer sets the whole grid to
            // ReadOnly.
            txtcolProductVersionID.ReadOnly = false;
            txtcolProductVersionID.SortMode = DataGridViewColumnSortMode.NotSortable;
            txtcolProductVersionID.DataPropertyName = "ProductVersionID";
            dgv.Columns.Add(txtcolProductVersionID);

            // 升级说明
            DataGridViewTextBoxColumn txtcolUpdateInfo = new DataGridViewTextBoxColumn();
            txtcolUpdateInfo.Name = "UpdateInfo";
            txtcolUpdateInfo.HeaderText = "升级说明";
            txtcolUpdateInfo.Width = 270;
            txtcolUpdateInfo.ValueType = typeof(string);
            txtcolUpdateInfo.Visible = true;
            txtcolUpdateInfo.ReadOnly = false;
            txtcolUpdateInfo.SortMode = DataGridViewColumnSortMode.NotSortable;
            txtcolUpdateInfo.DataPropertyName = "UpdateInfo";
            // Wrapping works with the grid's row auto-sizing, so long notes make a row taller
            // instead of being cut off.
            txtcolUpdateInfo.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dgv.Columns.Add(txtcolUpdateInfo);
        }
    }
}
