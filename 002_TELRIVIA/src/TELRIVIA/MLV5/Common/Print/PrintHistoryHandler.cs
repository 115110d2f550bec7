namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// 印刷履歴ハンドラ（履歴ファイルのパスを保持する）
    /// </summary>
    public class PrintHistoryHandler
    {
        public PrintHistoryHandler(string sFilePath)
        {
            FilePath = sFilePath;
        }

        /// <summary>履歴ファイルのパス</summary>
        public string FilePath { get; private set; }
    }
}
