/*
 * Turns a type's attributes into a table definition and hands it to a database access object.
 * GetTableSchema reads the TableAttribute on the type for the table name and the ColumnAttribute
 * on each public property, copying each attribute's settings into a new MyDataColumn marked as
 * added. CreateTable passes that schema to the IDatabaseAccess given to the constructor and
 * returns its integer result.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Sky.Tax.UpdateDataBase.Helper
{
    /// <summary>
    /// 对反射的对象进行简单分析，反射器。
    /// </summary>
    public class ReflectorFactory
    {
        public IDatabaseAccess Ihelper
        {
            get { return _ihelper; }
            private set { _ihelper = value; }
        }
        private IDatabaseAccess _ihelper;

        /// <summary>
        /// 反射器，根据反射的类型生成对应的对象
        /// </summary>
        public ReflectorFactory(IDatabaseAccess iHelper)
        {
            // Stored once; every CreateTable call goes through this same object.
            this.Ihelper = iHelper;
        }

        /// <summary>
        /// 获取列特性
        /// </summary>
        /// <param name="reflectorType">反射的类型对象</param>
        /// <returns>列特性集合</returns>
        private List<ColumnAttribute> GetColumnAttributes(Type reflectorType)
        {
            List<ColumnAttribute> list = new List<ColumnAttribute>();

            // Only public properties are examined, and columns follow the order this array comes
            // back in; properties without the attribute are skipped.
            PropertyInfo[] pis = reflectorType.GetProperties();
            object[] atts;
            ColumnAttribute ca;
            foreach (PropertyInfo pi in pis)
            {
                atts = pi.GetCustomAttributes(typeof(ColumnAttribute), true);
                if (atts != null && atts.Length != 0)
                {
                    // Only the first ColumnAttribute found on a property is used; inherited
                    // attributes count because of the true argument above.
                    ca = atts[0] as ColumnAttribute;
                    list.Add(ca);
                }
            }
            return list;
        }
        /// <summary>
        /// 获取表特性
        /// </summary>
        /// <param name="reflectorType">反射的类型对象</param>
        /// <returns>表特性</returns>
        private TableAttribute GetTableAttribute(Type reflectorType)
        {
            // A type without TableAttribute still yields this freshly constructed instance, so the
            // schema's TableName is whatever TableAttribute's constructor leaves it at.
            TableAttribute ta = new TableAttribute();

            object[] atts;
            atts = reflectorType.GetCustomAttributes(typeof(TableAttribute), true);
            if (atts != null && atts.Length != 0)
            {
                ta = atts[0] as TableAttribute;
            }
            return ta;
        }
        /// <summary>
        /// 获取表模式
        /// </summary>
        /// <param name="reflectorType">反射的类型对象</param>
        /// <returns>模式</returns>
        public TableSchema GetTableSchema(Type reflectorType)
        {
            TableSchema ts = new TableSchema();
            List<ColumnAttribute> cas = GetColumnAttributes(reflectorType);
            ts.TableName = GetTableAttribute(reflectorType).TableName;
            IDataColumn dc = null;
            foreach (ColumnAttribute ca in cas)
            {
                dc = new MyDataColumn();

                dc.ColumnName = ca.ColumnName;
                dc.DataType = ca.Type;
                dc.Length = ca.Length;
                // The attribute's Rigor value becomes the column's Scale; Precision, Caption,
                // Identity and Unique are not copied and keep MyDataColumn's defaults (Precision
                // 8, Caption falling back to the column name, false flags).
                dc.Scale = ca.Rigor;
                dc.NotNull = ca.NotNull;
                dc.Default = ca.Default;
                dc.PrimaryKey = ca.PrimayKey;
                dc.State = ColumnStateType.Add;

                ts.ColumnCollection.Add(dc);
            }
            return ts;
        }

        /// <summary>
        /// 根据对象创建一个表
        /// </summary>
        /// <param name="reflectorType">反射的类型对象</param>
        /// <returns>执行结果</returns>
        public int CreateTable(Type reflectorType)
        {
            // The schema is rebuilt by reflection on each call.
            return Ihelper.CreateTable(GetTableSchema(reflectorType));
        }
    }
}
