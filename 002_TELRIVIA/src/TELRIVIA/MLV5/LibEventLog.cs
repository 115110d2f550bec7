/*
 * Writes one Windows event log entry through EventLog.WriteEntry, passing the source, text and
 * entry type through unchanged.
 */
using System.Diagnostics;

namespace TELRIVIA.MLV5
{
    /// <summary>
    /// イベントログ書き込み
    /// </summary>
    public static class LibEventLog
    {
        /// <summary>
        /// イベントログに記入する。失敗は呼び出し元へ例外で返す。
        /// </summary>
        public static void WriteEntry(string sSource, string sMessage, EventLogEntryType eEntryType)
        {
            System.Diagnostics.EventLog.WriteEntry(sSource, sMessage, eEntryType);
        }
    }
}
