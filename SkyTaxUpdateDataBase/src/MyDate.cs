/*
 * Formats a date value as text in one of the fixed patterns in Formats, which DateFormatType picks
 * by its numeric value; null, DBNull or blank input gives an empty string.
 */
using System;

namespace Sky.Tax.UpdateDataBase
{
    /// <summary>
    /// 日期格式化
    /// </summary>
    public static class MyDate
    {
        // 按 DateFormatType 的顺序排列
        private static readonly string[] Formats = { null, "yyyy-MM-dd", "yyyy年MM月dd日", "yyyy-MM", "yyyy年MM月", "MM-dd", "MM月dd日",
            "MM-dd HH:mm", "MM月dd日HH时mm分", "HH时mm分", "HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy年MM月dd日HH时mm分ss秒", "yyyyMMdd" };

        public static string GetString(object date, DateFormatType type)
        {
            if (date == null || Convert.IsDBNull(date) || date.ToString().Trim() == "") { return ""; }
            if (type == DateFormatType.NO_Convert) { return date.ToString(); }
            // Convert.ToDateTime also parses strings, so text that is not a date throws
            // FormatException here.
            return Convert.ToDateTime(date).ToString(Formats[(int)type]);
        }
    }
}
