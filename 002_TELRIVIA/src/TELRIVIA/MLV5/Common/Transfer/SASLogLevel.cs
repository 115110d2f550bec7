/*
 * Log levels, ordered from Error (0) to Trace (3).
 */
namespace TELRIVIA.MLV5.Common.Transfer
{
    /// <summary>
    /// SAS連携ログのレベル
    /// </summary>
    public enum SASLogLevel
    {
        Error,
        Warn,
        Info,
        Trace,
    }
}
