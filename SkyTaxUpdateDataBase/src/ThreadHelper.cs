/*
 * Applies one customized zh-CN culture to a given thread, separately for formatting and parsing
 * (CurrentCulture) and for resource lookup (CurrentUICulture). Each call builds a fresh copy, and
 * a null thread is ignored.
 */
using System.Threading;
using System.Globalization;

namespace Sky.Tax.UpdateDataBase
{
public sealed class ThreadHelper
{
    public ThreadHelper(){}

    public static void SetCulture(Thread thread)
    {
        if (thread != null)
        {
            thread.CurrentCulture = GetCulture();
        }
    }
    /// <summary>
    /// 设置类型
    /// </summary>
    /// <param name="thread"></param>
    public static void SetUICulture(Thread thread)
    {
        if (thread != null)
        {
            thread.CurrentUICulture = GetCulture();
        }
    }
    /// <summary>
    /// 为全局化提供区域信息
    /// </summary>
    /// <returns></returns>
    private static CultureInfo GetCulture()
    {
        // GetCultureInfo returns a read-only cached instance, so it is cloned before it is
        // changed. Dates use '-', times are 24-hour, and the separators '.' and ',' hold whatever
        // the machine's settings.
        CultureInfo culture = (CultureInfo)CultureInfo.GetCultureInfo("zh-CN").Clone();
        //日期格式
        culture.DateTimeFormat.DateSeparator = "-";
        culture.DateTimeFormat.TimeSeparator = ":";
        culture.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
        culture.DateTimeFormat.LongDatePattern = "yyyy-MM-dd";
        culture.DateTimeFormat.ShortTimePattern = "HH:mm:ss";
        culture.DateTimeFormat.LongTimePattern = "HH:mm:ss";

        //数字格式
        culture.NumberFormat.CurrencyDecimalSeparator = ".";//小数分隔符
        culture.NumberFormat.CurrencyGroupSeparator = ",";//千位分割符，如123,456,789.00
        culture.NumberFormat.CurrencySymbol = "RMB";//货币符号
        culture.NumberFormat.NumberDecimalSeparator = ".";//数字小数分隔符
        culture.NumberFormat.NumberGroupSeparator = ",";//数字进位分隔符
        culture.NumberFormat.PercentDecimalSeparator = ".";
        culture.NumberFormat.PercentGroupSeparator = ",";
        return culture;
    }
}
}
