namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// 印刷履歴ハンドラ
    /// </summary>
    public class PrintHistoryHandler
    {
    }
}
