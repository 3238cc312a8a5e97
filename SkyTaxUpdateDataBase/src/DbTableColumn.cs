/*
 * Describes one database column, filled from a row whose layout depends on the database type. For
 * SQLite, objs[0] is a DataRow with schema-table columns such as ColumnName and AllowDBNull, and
 * objs[1] and objs[2] hold the default value and full type text. For the three SQL Server types,
 * objs[0] is a DataRow with its own column names. For Access, VFP and any other type nothing is
 * read, so every property keeps its default.
 */
using System;
using System.Data;
using System.Threading;

namespace Sky.Tax.UpdateDataBase
{
    /// <summary>
    /// T_GD_TABLECOLUMN实体类
    /// </summary>
    [Serializable]
    public class DbTableColumn
    {
        /// <summary>
        /// 属性名
        /// </summary>
        public string PropertyName
        {
            // Lowercases ColName, then capitalises each word using the current thread's culture.
            // For example, "USERID" gives "Userid" and "user id" gives "User Id". Results can
            // differ between cultures, and a null ColName throws.
            get { return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(ColName.ToLower()); }
        }

        /// <summary>
        /// 字段名
        /// </summary>
        public string ColName { set; get; }

        /// <summary>
        /// 是否标识
        /// </summary>
        public bool IsIdentity { set; get; }

        /// <summary>
        /// 是否为对应表的主键
        /// </summary>
        public bool IsPrimaryKey { get; set; }

        /// <summary>
        /// 字段类型
        /// </summary>
        public string ColumnType { set; get; }

        /// <summary>
        /// 字段类型 + 类型长度
        /// </summary>
        public string ColumnFullType { set; get; }

        /// <summary>
        /// 字段类型长度
        /// </summary>
        public long? ColumnLength { set; get; }

        /// <summary>
        /// 是否允许为空
        /// </summary>
        public bool IsNullable { set; get; }

        /// <summary>
        /// 字段默认值
        /// </summary>
        public string DefaultValue { set; get; }

        /// <summary>
        /// 列备注
        /// </summary>
        public string Comment { set; get; }

        /// <summary>
        /// 数据精度
        /// </summary>
        public int? NumericPrecision { set; get; }

        /// <summary>
        /// 小数点位数
        /// </summary>
        public int? NumericScale { set; get; }

        /// <summary>
        /// 字段C#对应类型
        /// </summary>
        public string CSharpType { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public DbTableColumn
            (object[] objs, DatabaseType DBType)
        {
            // Only the SQLite and SQL Server branches set any property.
            switch (DBType)
            {
                case DatabaseType.Sqlite:
                    try
                    {
                        DataRow dr = objs[0] as DataRow;
                        // A missing default value or full type becomes an empty string rather than
                        // null.
                        string dv = objs[1] == null ? "" : objs[1].ToString();
                        string ft = objs[2] == null ? "" : objs[2].ToString();
                        DefaultValue = dv;
                        // The name, type and full type are stored lowercased, so later comparisons
                        // can assume lower case.
                        ColName = dr.Field<string>("ColumnName").ToLower();
                        // Field<int?> maps DBNull to null, so a column without size or precision
                        // gets null here.
                        ColumnLength = dr.Field<int?>("ColumnSize");
                        ColumnType = dr.Field<string>("DataTypeName").ToLower();
                        ColumnFullType = ft.ToLower();
                        NumericPrecision = dr.Field<int?>("NumericPrecision");
                        NumericScale = dr.Field<int?>("NumericScale");
                        IsPrimaryKey = dr.Field<bool>("IsKey");
                        // The CLR type's short name without namespace, such as "Int64" or
                        // "String".
                        CSharpType = dr.Field<Type>("DataType").Name;
                        IsNullable = dr.Field<bool>("AllowDBNull");
                        IsIdentity = dr.Field<bool>("IsAutoIncrement");                     
                    }
                    catch (Exception eE)
                    {
                        throw eE;
                    }
                    break;
                // The three SQL Server versions share one branch and read the same column names.
                case DatabaseType.MSSqlServer2000:                  
                case DatabaseType.MSSqlServer2005:
                case DatabaseType.MSSqlServer2008:
                    {
                        try
                        {
                            DataRow dr = objs[0] as DataRow;
                            // Comment is filled only by this branch, and CSharpType only by the
                            // SQLite branch.
                            ColName = dr["ColName"].ToString().ToLower();
                            IsIdentity = Convert.ToBoolean(dr["IsIdentity"] ?? false);
                            IsPrimaryKey = Convert.ToBoolean(dr["IsPrimaryKey"] ?? false);
                            ColumnType = dr["ColumnType"].ToString().ToLower();
                            // Convert accepts numeric or string cells, so a stored "10" becomes
                            // 10.
                            ColumnLength = Convert.ToInt32(dr["ColumnLength"] ?? "0");
                            IsNullable = Convert.ToBoolean(dr["IsNullable"] ?? false);
                            DefaultValue = dr["DefaultValue"].ToString();
                            Comment = dr["Comment"].ToString();
                            NumericPrecision = Convert.ToInt32(dr["NumericPrecision"] ?? "0");
                            NumericScale = Convert.ToInt32(dr["NumericScale"] ?? "0");
                        }
                        catch (Exception eE)
                        {
                            throw eE;
                        }
                        break;
                    }
                // Access, VFP and unknown types leave null strings, false flags and null lengths.
                case DatabaseType.Access:
                    break;
                case DatabaseType.VFP:
                    break;
                default:
                    break;
            }

        }
    }
}
