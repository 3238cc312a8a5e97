using System;

namespace Sky.Tax.UpdateDataBase.Helper
{
    /// <summary>
    /// 描述实体类属性与数据库表列关系的Attribute 
    /// </summary>
    public class ColumnAttribute : Attribute
    {
        /// <summary>
        /// 列名
        /// </summary>
        public string ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }
        /// <summary>
        /// 类型
        /// </summary>
        public DbDataType Type
        {
            get { return _type; }
            set { _type = value; }
        }
        /// <summary>
        /// 长度
        /// </summary>
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }
        /// <summary>
        ///  精度
        /// </summary>
        public int Rigor
        {
            get { return _rigor; }
            set { _rigor = value; }
        }
        /// <summary>
        /// 是否空
        /// </summary>
        public bool NotNull
        {
            get { return _notNull; }
            set { _notNull = value; }
        }
        /// <summary>
        /// 默认值
        /// </summary>
        public string Default
        {
            get { return _default; }
            set { _default = value; }
        }
        /// <summary>
        /// 是否为主键
        /// </summary>
        public bool PrimayKey
        {
            get { return _primayKey; }
            set { _primayKey = value; }
        }

        private string _columnName = "";
        private DbDataType _type = DbDataType.Varchar;
        private int _length = 10;
        private int _rigor = 0;
        private bool _notNull = true;
        private string _default = string.Empty;
        private bool _primayKey = false;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="columnName">数据库列名</param>
        /// <param name="type">类型</param>
        /// <param name="length">长度</param>
        /// <param name="rigor">精度</param>
        /// <param name="notnull">是否非空</param>
        /// <param name="defaultvalue">默认值</param>
        /// <param name="primarykey">是否为主键</param>
        public ColumnAttribute(string columnName, DbDataType type, int length, int rigor, bool notnull, string defaultvalue, bool primarykey)
        {
            ColumnName = columnName;
            Type = type;
            Length = length;
            Rigor = rigor;
            NotNull = notnull;
            Default = defaultvalue;
            PrimayKey = primarykey;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="columnName">数据列名</param>
        /// <param name="type">类型</param>
        /// <param name="length">长度</param>
        /// <param name="rigor">精度</param>
        /// <param name="notnull">是否空</param>
        /// <param name="defaultvalue">默认值</param>
        public ColumnAttribute(string columnName, DbDataType type, int length, int rigor, bool notnull, string defaultvalue)
            : this(columnName, type, length, rigor, notnull, defaultvalue, false)
        { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="columnName">数据列</param>
        /// <param name="type">类型</param>
        /// <param name="length">长度</param>
        /// <param name="defaultvalue">默认值</param>
        public ColumnAttribute(string columnName, DbDataType type, int length, string defaultvalue)
            : this(columnName, type, length, 0, false, defaultvalue, false)
        { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="columnName">数据列</param>
        /// <param name="type">类型</param>
        /// <param name="length">长度</param>
        /// <param name="rigor">精度</param>
        /// <param name="defalutvalue">默认值</param>
        public ColumnAttribute(string columnName, DbDataType type, int length, int rigor, string defalutvalue)
            : this(columnName, type, length, rigor, false, defalutvalue, false)
        { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="columnName">数据列</param>
        /// <param name="type">类型</param>
        /// <param name="length">长度</param>
        /// <param name="primarykey">是否为主建</param>
        public ColumnAttribute(string columnName, DbDataType type, int length, bool primarykey)
            : this(columnName, type, length, 0, false, "", primarykey)
        { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="columnName">数据列名</param>
        /// <param name="type">类型</param>
        /// <param name="length">长度</param>
        public ColumnAttribute(string columnName, DbDataType type, int length)
            : this(columnName, type, length, 0, false, "", false)
        { }
    }
}
