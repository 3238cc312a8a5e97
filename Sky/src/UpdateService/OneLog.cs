/*
 * One log entry, holding a time, a level and content, that turns into a single header line and
 * back. ToString writes a 23-character timestamp, a two-character level name in 【】 brackets, then
 * the content. TryLoad parses only that exact shape, and the level names must stay two characters
 * long to keep the format and its regex in step. GetLevelString and ReadLevel are the two
 * directions of that name mapping.
 */
namespace UpdateService
{
    using System;
    using System.Text.RegularExpressions;

    public class OneLog
    {
        public DateTime TimeStamp { get; private set; }

        public EasyLogLevel Level { get; private set; }

        public string Content { get; private set; }

        public OneLog(DateTime timeStamp, EasyLogLevel level, string content)
        {
            this.TimeStamp = timeStamp;
            this.Level = level;
            this.Content = content;
        }

        public override string ToString()
        {
            // Example: 2-second mark at 5 ms becomes "…:02.005【重要】text"; the timestamp format
            // always yields 23 characters.
            return (this.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff") + "【" + GetLevelString(this.Level) + "】" + this.Content);
        }

        internal static OneLog TryLoad(string str)
        {
            // The pattern mirrors ToString: exactly 23 characters, then exactly two inside the
            // brackets. "." does not match a newline, so only the first line of multi-line content
            // can be read back this way.
            Match match = Regex.Match(str, @"^(.{23})【(.{2})】(.*)$");
            if (!match.Success)
            {
                return null;
            }
            DateTime time;
            // Twenty-three arbitrary characters that are not a valid timestamp make the line count
            // as a continuation instead of a header.
            if (!DateTime.TryParseExact(match.Groups[1].Value, "yyyy-MM-dd HH:mm:ss.fff", null, System.Globalization.DateTimeStyles.None, out time))
            {
                return null;
            }
            EasyLogLevel level = ReadLevel(match.Groups[2].Value);
            string content = match.Groups[3].Value;
            return new OneLog(time, level, content);
        }

        private string GetLevelString(EasyLogLevel level)
        {
            switch (level)
            {
                case EasyLogLevel.Debug:
                    return "调试";

                case EasyLogLevel.Normal:
                    return "常规";

                case EasyLogLevel.Important:
                    return "重要";

                case EasyLogLevel.Critical:
                    return "关键";
               
            }
            // The fallback name is also two characters, so entries with an unknown level still
            // match TryLoad's pattern.
            return "未定";
        }

        private static EasyLogLevel ReadLevel(string s)
        {
            switch (s)
            {
                case "调试":
                    return EasyLogLevel.Debug;

                case "常规":
                    return EasyLogLevel.Normal;

                case "重要":
                    return EasyLogLevel.Important;

                case "关键":
                    return EasyLogLevel.Critical;
            }
            // The fallback name "未定" and any other unknown text map to Undefined, so an Undefined
            // entry survives a write and read-back.
            return EasyLogLevel.Undefined;
        }
    }

}
