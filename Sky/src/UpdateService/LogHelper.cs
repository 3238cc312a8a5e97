/*
 * Gives the program one shared EasyLog, set up once, that writes to a "log" folder under the base
 * directory and keeps only entries at Important or above.
 */
namespace UpdateService
{
    using System;

    public static class LogHelper
    {
        private static EasyLog easyLog;

        static LogHelper()
        {
            easyLog = new EasyLog(AppDomain.CurrentDomain.BaseDirectory + @"log", EasyLogLevel.Important);
        }

        public static void Log(string content, EasyLogLevel level)
        {
            easyLog.Log(content, level);
        }

        public static void Log(Exception ex)
        {
            // Exceptions are logged at Important, so they pass the filter; a null exception throws
            // from DetailException.
            Log(EasyLog.DetailException(ex), EasyLogLevel.Important);
        }
    }
}
