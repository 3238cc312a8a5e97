/*
 * Wraps another IDataReader and forwards every call to it. The typed getters first check IsDBNull
 * and return a fixed empty value for NULL instead of letting the inner reader throw. Cursor
 * movement, schema and lifetime all belong to the wrapped reader, so Read, NextResult, Close and
 * Dispose act on it directly.
 */
using System;
using System.Data;

namespace System.Data.CustomDataType
{
    /// <summary>
    /// 读取时把 DBNull 转为该类型的空值的 DataReader
    /// </summary>
    public class SafeDataReader : IDataReader
    {
        /// <summary>
        /// Never replaced after construction. A null passed in is not checked and fails on first
        /// use.
        /// </summary>
        private readonly IDataReader reader;

        public SafeDataReader(IDataReader dataReader)
        {
            reader = dataReader;
        }

        /// <summary>
        /// For NULL the getters return an empty string, zero for numbers, char.MinValue for
        /// characters and Guid.Empty for GUIDs.
        /// </summary>
        public string GetString(int i) { return reader.IsDBNull(i) ? "" : reader.GetString(i); }
        public int GetInt32(int i) { return reader.IsDBNull(i) ? 0 : reader.GetInt32(i); }
        public long GetInt64(int i) { return reader.IsDBNull(i) ? 0 : reader.GetInt64(i); }
        public short GetInt16(int i) { return reader.IsDBNull(i) ? (short)0 : reader.GetInt16(i); }
        public byte GetByte(int i) { return reader.IsDBNull(i) ? (byte)0 : reader.GetByte(i); }
        public char GetChar(int i) { return reader.IsDBNull(i) ? char.MinValue : reader.GetChar(i); }
        /// <summary>
        /// Returns false for NULL, so a NULL flag cannot be told from a stored false without
        /// calling IsDBNull.
        /// </summary>
        public bool GetBoolean(int i) { return !reader.IsDBNull(i) && reader.GetBoolean(i); }
        /// <summary>
        /// NULL becomes DateTime.MinValue, which is indistinguishable from a stored minimum date.
        /// </summary>
        public DateTime GetDateTime(int i) { return reader.IsDBNull(i) ? DateTime.MinValue : reader.GetDateTime(i); }
        public decimal GetDecimal(int i) { return reader.IsDBNull(i) ? 0 : reader.GetDecimal(i); }
        public double GetDouble(int i) { return reader.IsDBNull(i) ? 0 : reader.GetDouble(i); }
        public float GetFloat(int i) { return reader.IsDBNull(i) ? 0 : reader.GetFloat(i); }
        public Guid GetGuid(int i) { return reader.IsDBNull(i) ? Guid.Empty : reader.GetGuid(i); }
        /// <summary>
        /// For NULL these report 0 values read and leave the buffer untouched.
        /// </summary>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { return reader.IsDBNull(i) ? 0 : reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { return reader.IsDBNull(i) ? 0 : reader.GetChars(i, fieldoffset, buffer, bufferoffset, length); }


        /// <summary>
        /// The indexers, GetValue and GetValues do no conversion and still return DBNull.Value for
        /// NULL fields.
        /// </summary>
        public object this[int i] { get { return reader[i]; } }
        public object this[string name] { get { return reader[name]; } }
        public int FieldCount { get { return reader.FieldCount; } }
        public int Depth { get { return reader.Depth; } }
        public bool IsClosed { get { return reader.IsClosed; } }
        public int RecordsAffected { get { return reader.RecordsAffected; } }
        public IDataReader GetData(int i) { return reader.GetData(i); }
        public string GetDataTypeName(int i) { return reader.GetDataTypeName(i); }
        public Type GetFieldType(int i) { return reader.GetFieldType(i); }
        public string GetName(int i) { return reader.GetName(i); }
        public int GetOrdinal(string name) { return reader.GetOrdinal(name); }
        public object GetValue(int i) { return reader.GetValue(i); }
        public int GetValues(object[] values) { return reader.GetValues(values); }
        /// <summary>
        /// Reports the true NULL state, the only way to tell a stored zero or empty string from a
        /// converted NULL.
        /// </summary>
        public bool IsDBNull(int i) { return reader.IsDBNull(i); }
        public DataTable GetSchemaTable() { return reader.GetSchemaTable(); }
        public bool NextResult() { return reader.NextResult(); }
        public bool Read() { return reader.Read(); }
        public void Close() { reader.Close(); }
        /// <summary>
        /// Disposing the wrapper disposes the wrapped reader too, so whoever owns the wrapper owns
        /// the reader.
        /// </summary>
        public void Dispose() { reader.Dispose(); }
    }
}
