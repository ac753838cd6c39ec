/*
 * Names five logging levels, with OFF first, then TRACE through WARN.
 */
namespace CustomControlsNameSpace
{
    public enum LogLevel { OFF, TRACE, DEBUG, INFO, WARN }
}
