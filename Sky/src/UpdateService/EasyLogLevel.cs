/*
 * Undefined is member zero, so an unset EasyLogLevel field holds it.
 */
namespace UpdateService
{
    /// <summary>
    /// 日志级别，由低到高
    /// </summary>
    public enum EasyLogLevel
    {
        Undefined,
        Debug,
        Normal,
        Important,
        Critical
    }
}
