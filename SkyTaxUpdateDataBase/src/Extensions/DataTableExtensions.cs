/*
 * Turns a sequence of objects into a DataTable with one column per public property of T and one
 * row per item.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Reflection;

namespace Sky.Tax.UpdateDataBase.Extensions
{
    public static class DataTableExtensions
    {
        public static DataTable ToDataTable<T>(this IEnumerable<T> list)
        {
            List<PropertyInfo> plist = new List<PropertyInfo>();

            Type type = typeof(T);

            DataTable dt = new DataTable();
            // Nullable property types are unwrapped, so an int? property gets an Int32 column.
            Array.ForEach<PropertyInfo>(type.GetProperties(), p => { plist.Add(p); dt.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType); });

            foreach (var item in list)
            {
                DataRow row = dt.NewRow();
                // Null property values are stored as DBNull, which DataRow needs for empty cells.
                plist.ForEach(p => row[p.Name] = p.GetValue(item, null) ?? DBNull.Value);
                dt.Rows.Add(row);
            }
            return dt;
        }
    }
}
