namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// 印刷先
    /// </summary>
    public enum EnumPrintDestination
    {
        /// <summary>ローカルのプリンタ（コンポーネントは常にこれ）</summary>
        LocalPrinter
    }
}
