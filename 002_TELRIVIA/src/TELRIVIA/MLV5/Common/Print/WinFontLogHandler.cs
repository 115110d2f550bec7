/*
 * Holds the collection folder path passed to the constructor, stored as given without any check
 * that the folder exists.
 */
namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// Windowsフォント出力ログハンドラ（採取フォルダを保持する）
    /// </summary>
    public class WinFontLogHandler
    {
        public WinFontLogHandler(string sFolderPath)
        {
            FolderPath = sFolderPath;
        }

        /// <summary>採取フォルダ</summary>
        public string FolderPath { get; private set; }
    }
}
