/*
 * Builds the shared database access object from DataMoveParams. The target connection string and
 * isSingle flag are copied into static fields, and HandleDBPath creates a SqliteHelper, passed
 * through CheckPwd, or an MSSqlHelper. ConnectDB sets CommandTimeout to 60. SetJinSanSqlHelper
 * keeps the result in the static sqlHelper only if a connection test passes. Failures are shown in
 * message boxes rather than thrown.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Sky.Tax.Doubt;
using Sky.Tax.UpdateDataBase.Helper;


namespace Sky.Tax.UpdateDataBase
{
    public class JinSanSqlHelper
    {
        public static IDatabaseAccess sqlHelper = null;
        private static String GlobalConnectionString = "";
        private static bool isSingle = true;

        public IDatabaseAccess SetJinSanSqlHelper(DataMoveParams dataMoveParams)
        {
            try
            {
                if (dataMoveParams == null)
                {
                    return null;
                }
                // Cleared first, so a failed test or an exception returns null instead of the
                // previous helper.
                sqlHelper = null;
                GlobalConnectionString = dataMoveParams.Target_SqlConnection;
                isSingle = dataMoveParams.isSingle;

                IDatabaseAccess tempgSqlHelper = ConnectDB();

                string strErr = string.Empty;

                if (tempgSqlHelper.TestingConnection(ref strErr))
                {
                    sqlHelper = tempgSqlHelper;
                }

                Thread.Sleep(200);
            }
            catch (Exception eExe)
            {
                MessageBox.Show(eExe.Message);
            }
            return sqlHelper;
        }

        private IDatabaseAccess ConnectDB()
        {
            IDatabaseAccess sq = HandleDBPath();
            // An empty connection string makes HandleDBPath return null, which becomes this
            // exception and is shown by SetJinSanSqlHelper's catch.
            if (sq == null)
                throw new Exception("数据库连接异常");            

            sq.CommandTimeout = 60;

            return sq;
        }

        private IDatabaseAccess HandleDBPath()
        {
            IDatabaseAccess sq = null;
            string strErr = string.Empty;

            if (!String.IsNullOrEmpty(GlobalConnectionString))
            {
                if (isSingle)
                {
                    sq = new SqliteHelper(GlobalConnectionString);
                    CheckPwd(ref sq);
                }
                else
                {
                    sq = new MSSqlHelper(GlobalConnectionString);
                }

                // A failed test here only warns and the helper is still returned;
                // SetJinSanSqlHelper tests it again before keeping it.
                if (!sq.TestingConnection(ref strErr))
                {
                    MessageBox.Show("数据库无法正常连接，请重新配置！");
                }
            }

            return sq;
        }


        /// <summary>
        /// Calls SetP with NUitTest.jet2 and tests the connection; if that fails it tries
        /// NUitTest.jet1 and, when that connects, calls ChangeP with jet2.
        /// </summary>
        private void CheckPwd(ref IDatabaseAccess bizHlp)
        {
            string strErr = string.Empty;

            (bizHlp as SqliteHelper).SetP(NUitTest.jet2);
            if (!bizHlp.TestingConnection(ref strErr))
            {
                (bizHlp as SqliteHelper).SetP(NUitTest.jet1);
                if (bizHlp.TestingConnection(ref strErr))
                {
                    (bizHlp as SqliteHelper).ChangeP(NUitTest.jet2);
                }
                else
                {
                    MessageBox.Show("数据库无法正常连接，请重新配置！");
                }
            }
        }
    }
}
