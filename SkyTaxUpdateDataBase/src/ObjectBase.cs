/*
 * Serves as the base for data entities. It maps the common columns id, adder, addtime, moder,
 * modtime and delstatus through Column attributes. It can wrap a DataRow, whose values Initial
 * copies into those properties when the matching columns exist. New objects get a fresh GUID and
 * today's short date for both timestamps. Static helpers escape single quotes for SQL, cut a
 * number to a given precision and copy DataTables through a DataView.
 */
using System;
using System.Data;

using Sky.Tax.UpdateDataBase.Helper;

namespace Sky.Tax.UpdateDataBase
{
    /// <summary>
    /// 所有数据实体类的基类   
    /// </summary>
    [Serializable]
    public abstract class ObjectBase
    {
        /// <summary>
        /// 是否存在当前对象
        /// </summary>
        public bool Exist
        {
            // True only when the object wraps a DataRow.
            get { return _value != null; }
        }

        //id varchar(40) not null primary key
        /// <summary>
        /// UUID
        /// </summary>
        [Column("id", DbDataType.String, 40, true)]
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        [Column("adder", DbDataType.String, 10)]       
        public string Adder
        {
            get { return adder; }
            set { adder = value; }
        }

        [Column("addtime", DbDataType.DateTime, 20)]
        public string Addtime
        {
            get { return addtime; }
            set { addtime = value; }
        }

        [Column("moder", DbDataType.String, 10)]
        public string Moder
        {
            get { return moder; }
            set { moder = value; }
        }

        [Column("modtime", DbDataType.DateTime, 10)]
        public string Modtime
        {
            get { return modtime; }
            set { modtime = value; }
        }

        /// <summary>
        /// Kept as a field so Initial can pass it by out to int.TryParse; a failed parse sets it to
        /// 0.
        /// </summary>
        int delstatus = 0;
        [Column("delstatus", DbDataType.Int, 8)]
        public int Delstatus
        {
            get { return delstatus; }
            set { delstatus = value; }
        }


        /// <summary>
        /// The row is excluded from serialization, so after binary deserialization _value is null
        /// and Exist is false.
        /// </summary>
        [NonSerialized][System.Xml.Serialization.XmlIgnore][CLSCompliant(false)]
        protected System.Data.DataRow _value;
        /// <summary>
        /// New objects get a fresh GUID and today's date in the culture's short format; Initial
        /// overwrites these from the row.
        /// </summary>
        private string id = Guid.NewGuid().ToString();
        private string adder = string.Empty;
        private string addtime = DateTime.Now.ToShortDateString();
        private string moder = string.Empty;
        private string modtime = DateTime.Now.ToShortDateString();

        /// <summary>
        /// 构造函数
        /// </summary>
        public ObjectBase() { }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="value">数据节点对象</param>
        protected ObjectBase(DataRow value)
        {
            // Storing the row does not load it; the values are copied only when Initial runs.
            _value = value;
        }

        /// <summary>
        /// 初始化对象参数
        /// </summary>
        protected virtual void Initial()
        {
            // Without a row nothing changes, so the initializer defaults stay.
            if (Exist)
            {
                try
                {
                    // Each column is optional and a missing one keeps the current value; only
                    // adder is trimmed.
                    if (_value.Table.Columns.Contains("id"))
                    { ID = _value["id"].ToString(); }

                    if (_value.Table.Columns.Contains("adder"))
                    { Adder = _value["adder"].ToString().Trim(); }

                    if (_value.Table.Columns.Contains("addtime"))
                    { Addtime = _value["addtime"].ToString(); }

                    if (_value.Table.Columns.Contains("moder"))
                    { Moder = _value["moder"].ToString(); }

                    if (_value.Table.Columns.Contains("modtime"))
                    { Modtime = _value["modtime"].ToString(); }

                    if (_value.Table.Columns.Contains("delstatus"))
                    { int.TryParse(_value["delstatus"].ToString(), out delstatus); }
                }
                catch (MyException ex)
                {
                    // Only MyException is caught, handled and replaced by a new MyException; other
                    // exception types propagate unchanged.
                    ex.Handle("初始化ObjectBase时出错");
                    throw new MyException("初始化ObjectBase时出错");
                }
            }
        }

        /// <summary>
        /// 判断字段是否存在
        /// </summary>
        /// <param name="colName">字段名称</param>
        /// <returns>Boelan</returns>
        public virtual bool ExistCol(string colName)
        {
            // With no wrapped row, every column is reported as present.
            if (_value == null)
            {
                return true;
            }
            else
            {
                return _value.Table.Columns.Contains(colName);
            }
        }

        /// <summary>
        /// 转义单引号
        /// </summary>
        /// <param name="str">string</param>
        /// <returns>string</returns>
        protected static string SqlEncode(string str)
        {
            // Doubles single quotes for SQL string literals, e.g. it's becomes it''s; a null str
            // throws.
            return str.Replace("'", "''");
        }

        #region 对数据进行精度截断操作

        /// <summary>
        /// 返回截取指定精度的字符串值
        /// </summary>
        /// <param name="num">数值</param>
        /// <param name="rigor">精度</param>
        /// <returns>截取后字符串值</returns>
        public static string ExRound(object num, int rigor)
        {
            // Goes through double, so the decimal's scale is lost: ExRound(5, 2) returns "5", not
            // "5.00".
            return ExRoundDouble(num, rigor).ToString();
        }

        /// <summary>
        /// 返回截取指定精度的双精度值
        /// </summary>
        /// <param name="num">数值</param>
        /// <param name="rigor">精度</param>
        /// <returns>截取后双精度值</returns>
        public static double ExRoundDouble(object num, int rigor)
        {
            return Convert.ToDouble(ExRoundDecimal(num, rigor));
        }

        /// <summary>
        /// 返回截取指定精度的小数值
        /// </summary>
        /// <param name="num">数值</param>
        /// <param name="rigor">精度</param>
        /// <returns>截取后小数</returns>
        public static decimal ExRoundDecimal(object num, int rigor)
        {
            // A null num is treated as "0.00".
            string str = "0.00";
            if (num != null)
            {
                str = num.ToString();
            }
            if (str.IndexOf('.') < 0)
            {
                str = str + ".";
                for (int i = 0; i < rigor; i++)
                {
                    str = str + "0";
                }
                // The extra 1 past the kept digits is rounded away, so 5 with rigor 2 becomes
                // "5.001" and rounds to 5.00.
                str = str + "1";
                decimal d;
                try
                {
                    d = decimal.Parse(str);
                }
                catch
                {
                    // Unparseable text falls back to 0.
                    d = 0.0m;
                }
                d = decimal.Round(d, rigor);
                return d;
            }
            else
            {
                string[] strs = str.Split('.');
                if (strs[1].Length <= rigor)
                {
                    // A trailing dot gets a 0 first, so "2." with rigor 2 becomes "2.0001" and
                    // rounds to 2.00.
                    if (strs[1] == "")
                    {
                        str = str + "0";
                    }
                    // Pads to rigor digits before the extra 1, so "2.5" with rigor 2 becomes
                    // "2.501" and rounds to 2.50.
                    for (int i = 0; i < rigor - strs[1].Length; i++)
                    {
                        str = str + "0";
                    }
                    str = str + "1";
                    decimal d;
                    try
                    {
                        d = decimal.Parse(str);
                    }
                    catch
                    {
                        d = 0.0m;
                    }
                    d = decimal.Round(d, rigor);
                    return d;
                }
                // With more digits than rigor, the 1 breaks ties under decimal.Round's to-even
                // default: "2.345" becomes "2.3451" and rounds to 2.35, while 2.345 alone would
                // round to 2.34.
                str = str + "1";
                decimal de;
                try
                {
                    de = decimal.Parse(str);
                }
                catch
                {
                    de = 0.0m;
                }
                de = decimal.Round(de, rigor);
                return de;
            }
        }
        #endregion

        #region Copy DataTable
        /// <summary>
        /// 按默认设置复制表
        /// </summary>
        /// <param name="dt">源表</param>
        /// <returns>目标表</returns>
        public static DataTable GetClonedDataTable(DataTable dt)
        {
            // Copies through the default view, so that view's current filter and sort apply to the
            // copy.
            return dt.DefaultView.ToTable();
        }

        /// <summary>
        /// 按指定设置进行复制
        /// </summary>
        /// <param name="dt">源表</param>
        /// <param name="filterExpression">过滤设置</param>
        /// <param name="sortExpression">排序设置</param>
        /// <returns>目标表</returns>
        public static DataTable GetClonedDataTable(DataTable dt, string filterExpression, string sortExpression)
        {
            // Either expression may be empty to skip it; the copy holds only the rows that pass
            // the filter, in sorted order.
            DataView view = new DataView(dt);
            view.Sort = sortExpression;
            view.RowFilter = filterExpression;
            return view.ToTable();
        }
        #endregion
    }
}
