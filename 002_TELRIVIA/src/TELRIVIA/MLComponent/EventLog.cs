/*
 * Supplies fixed event-source names for the three components and writes strings or exceptions
 * through LibEventLog.WriteEntry, always under the MLComponent source name. Both write methods
 * report failure as false instead of throwing.
 */
using System;
using System.Diagnostics;
using TELRIVIA.MLV5;
using TELRIVIA.MLV5.Common.Component;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Print;
using ReturnCode = TELRIVIA.MLComponent.ConstBase.Error;

namespace TELRIVIA.MLComponent
{
    /// <summary>
    /// MLComponent用のイベントログソース名を定義するクラス。
    /// </summary>
    internal static class EventLog
    {
        private static readonly string m_sMLComponetEventSourceName;
        private static readonly string m_sMLPreviewComponentEventSourceName;
        private static readonly string m_sMLWebComponentEventSourceName;

        /// <summary>
        /// Runs once before the class is first used, so the three names are set from literals and
        /// never change or read back as null.
        /// </summary>
        static EventLog()
        {
            m_sMLComponetEventSourceName = "TELRIVIA MLV6 MLComponent";
            m_sMLPreviewComponentEventSourceName = "TELRIVIA MLV6 MLPreviewComponent";
            m_sMLWebComponentEventSourceName = "TELRIVIA MLV6 MLWebComponent";
        }

        /// <summary>
        /// TELRIVIA MLV6 MLCompnent のイベントログのイベントソース名を取得する。
        /// </summary>
        public static string MLComponetEventSourceName
        {
            get
            {
                return m_sMLComponetEventSourceName;
            }
        }

        /// <summary>
        /// TELRIVIA MLV6 MLPreviewCompnent のイベントログのイベントソース名を取得する。
        /// </summary>
        public static string MLPreviewComponentEventSourceName
        {
            get
            {
                return m_sMLPreviewComponentEventSourceName;
            }
        }

        /// <summary>
        /// TELRIVIA MLV6 MLWebCompnent のイベントログのイベントソース名を取得する。
        /// </summary>
        public static string MLWebComponentEventSourceName
        {
            get
            {
                return m_sMLWebComponentEventSourceName;
            }
        }

        /// <summary>
        /// イベントログに例外メッセージを記入する。
        /// </summary>
        /// <param name="Error">記入する例外オブジェクト</param>
        /// <param name="EntryType">イベントログの記入タイプ</param>
        /// <returns>記入成功：true、記入失敗：false</returns>
        public static bool TryWriteEntry(Exception Error, EventLogEntryType EntryType)
        {
            // A null exception is not logged; the caller just gets false.
            if (Error == null)
                return false;

            // Exception.ToString includes the type, the message and the stack trace, so the entry
            // carries more than Message alone.
            return TryWriteEntry(Error.ToString(), EntryType);
        }

        /// <summary>
        /// イベントログに文字列を記入する。
        /// </summary>
        /// <param name="Message">記入する文字列</param>
        /// <param name="EntryType">イベントログの記入タイプ</param>
        /// <returns>記入成功：true、記入失敗：false</returns>
        public static bool TryWriteEntry(string Message, EventLogEntryType EntryType)
        {
            try
            {
                string sEventSourceName = string.Empty;
                sEventSourceName = MLComponetEventSourceName;

                if (string.IsNullOrEmpty(sEventSourceName))
                    return false;

                // Written under the MLComponent source whoever calls it; the preview and web names
                // are only exposed as properties and are not used by either write method.
                LibEventLog.WriteEntry(sEventSourceName, Message, EntryType);

                return true;
            }
            catch
            {
                // Any exception from the write is swallowed and reported as false, so a logging
                // problem does not propagate to the caller.
                return false;
            }
        }

    }
}
