/*
 * Holds the description of one table column (name, caption, key flag, type, identity, default,
 * uniqueness, nullability, length, precision, scale and change state) as plain settable properties
 * behind IDataColumn. The constructors chain so that every overload sets name, caption and
 * uniqueness through the three-argument constructor and then adds the data type if given. Validate
 * picks a branch by DataType and, when a branch leaves a message, raises ValidateFail before
 * returning false. ReflectorFactory fills instances of this class from column attributes to build
 * a TableSchema.
 */
using System;

namespace Sky.Tax.UpdateDataBase.Helper
{
    public class MyDataColumn : IDataColumn
    {
        /// <summary>
        /// 列名称
        /// </summary>
        public string ColumnName
        {
            get
            {
                return this._columnName;
            }
            set
            {
                this._columnName = value;
            }
        }
        /// <summary>
        /// Starts empty rather than null, so a fresh column reports "" for both ColumnName and,
        /// through the fallback, Caption.
        /// </summary>
        private string _columnName = string.Empty;

        /// <summary>
        /// 列注释
        /// </summary>
        public string Caption
        {
            // Falls back to ColumnName when no caption was set or it was set to null or empty, so
            // a column built as ("Amount", "") reports "Amount" as its caption.
            get
            {
                if (!string.IsNullOrEmpty(this._caption))
                {
                    return this._caption;
                }
                return this.ColumnName;
            }
            set
            {
                this._caption = value;
            }
        }
        private string _caption = string.Empty;

        /// <summary>
        /// 是否主键
        /// </summary>
        public bool PrimaryKey
        {
            get
            {
                return this._primaryKey;
            }
            set
            {
                this._primaryKey = value;
            }
        }
        private bool _primaryKey = false;

        /// <summary>
        /// 数据类型
        /// </summary>
        public DbDataType DataType
        {
            get
            {
                return this._dataType;
            }
            set
            {
                this._dataType = value;
            }
        }
        /// <summary>
        /// Left at the enum's default value until a constructor or caller sets it; Validate's
        /// switch matches none of its cases for values other than String, Numeric and DateTime.
        /// </summary>
        private DbDataType _dataType;

        /// <summary>
        /// 是否自增
        /// </summary>
        public bool Identity
        {
            get
            {
                return this._identity;
            }
            set
            {
                this._identity = value;
            }
        }
        private bool _identity = false;

        /// <summary>
        /// 默认值
        /// </summary>
        public string Default
        {
            get
            {
                return this._default;
            }
            set
            {
                this._default = value;
            }
        }
        private string _default = string.Empty;

        /// <summary>
        /// 是否唯一性
        /// </summary>
        public bool Unique
        {
            get
            {
                return this._unique;
            }
            set
            {
                this._unique = value;
            }
        }
        private bool _unique = false;

        /// <summary>
        /// 否非空
        /// </summary>
        public bool NotNull
        {
            get
            {
                return this._notNull;
            }
            set
            {
                this._notNull = value;
            }
        }
        /// <summary>
        /// No initializer, so a new column allows nulls (false) until NotNull is set.
        /// </summary>
        private bool _notNull;

        /// <summary>
        /// 长度(字符型长度)
        /// </summary>
        public int Length
        {
            get
            {
                return this._length;
            }
            set
            {
                this._length = value;
            }
        }
        private int _length = 0;

        /// <summary>
        /// 精度(数字总长度)
        /// </summary>
        public int Precision
        {
            get
            {
                return this._precision;
            }
            set
            {
                this._precision = value;
            }
        }
        /// <summary>
        /// Defaults to 8 total digits; ReflectorFactory.GetTableSchema never sets Precision, so
        /// columns it builds keep this value while Scale comes from the attribute.
        /// </summary>
        private int _precision = 8;

        /// <summary>
        /// 小数位数
        /// </summary>
        public int Scale
        {
            get
            {
                return this._scale;
            }
            set
            {
                this._scale = value;
            }
        }
        private int _scale = 0;

        /// <summary>
        /// 记录状态
        /// </summary>
        public ColumnStateType State
        {
            get
            {
                return this._state;
            }
            set
            {
                this._state = value;
            }
        }
        /// <summary>
        /// Starts at the enum's default value; GetTableSchema marks every column it builds as
        /// ColumnStateType.Add.
        /// </summary>
        private ColumnStateType _state;

        /// <summary>
        /// Raised only from Validate, with this column as sender, and only when a message was
        /// produced and at least one handler is attached.
        /// </summary>
        public event ValidateFailEventHandler ValidateFail;
        /// <summary>
        /// Member内，构建一个DataColumn
        /// </summary>
        public MyDataColumn()
        {

        }

        /// <summary>
        /// Member内，构建一个DataColumn
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="caption">标签</param>
        public MyDataColumn(string name, string caption)
            : this(name, caption, false)
        {
        }

        /// <summary>
        /// Member内，构建一个DataColumn
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="caption">标签</param>
        /// <param name="unique">是否全局唯一</param>
        public MyDataColumn(string name, string caption, bool unique)
        {
            // Assigns through the properties, so a null or empty caption passed here still reads
            // back as the column name.
            this.ColumnName = name;
            this.Caption = caption;
            this.Unique = unique;
        }

        /// <summary>
        /// Member内，构建一个DataColumn
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="caption">标签</param>
        /// <param name="dataType">数据类型</param>
        public MyDataColumn(string name, string caption, DbDataType dataType)
            : this(name, caption, false)
        {
            // Runs after the chained constructor has set name, caption and Unique = false.
            this.DataType = dataType;
        }

        /// <summary>
        /// Member内，构建一个DataColumn
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="caption">标签</param>
        /// <param name="unique">是否全局唯一</param>
        /// <param name="dataType">数据类型</param>
        public MyDataColumn(string name, string caption, bool unique, DbDataType dataType)
            : this(name, caption, unique)
        {
            this.DataType = dataType;
        }

        #region IDataColumn 成员

        /// <summary>
        /// Chooses a branch by DataType; the result is true exactly when msg is still empty after
        /// the switch, and a non-empty msg is also reported through ValidateFail as a
        /// ValidateFailEventArgs.
        /// </summary>
        public bool Validate(object vlaue)
        {
            string msg = "";
            switch (this.DataType)
            {
                case DbDataType.String:

                    break;
                case DbDataType.Numeric:

                    break;
                case DbDataType.DateTime:

                    break;
            }
            // The null check keeps the call from throwing when nobody has subscribed; the return
            // value does not depend on whether the event fired.
            if (msg != "" && ValidateFail != null)
            {
                ValidateFail(this, new ValidateFailEventArgs(msg));
            }
            return msg == "";
        }

        #endregion
    }
}
