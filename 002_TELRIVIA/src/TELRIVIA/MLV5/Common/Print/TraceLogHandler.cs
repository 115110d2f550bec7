/*
 * Holds the folder path given at construction. It is stored as given and cannot be reassigned from
 * outside.
 */
namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// プリントトレースログハンドラ（採取フォルダを保持する）
    /// </summary>
    public class TraceLogHandler
    {
        public TraceLogHandler(string sFolderPath)
        {
            FolderPath = sFolderPath;
        }

        /// <summary>採取フォルダ</summary>
        public string FolderPath { get; private set; }
    }
}
