namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// 分割印刷ジョブの印刷キューペイロード（1ジョブ分）。コンポーネントの印刷（dividePrintJob -1）では作られません。
    /// </summary>
    public class DividePrintJobFilePrintData
    {
    }
}
