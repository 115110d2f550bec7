namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// ML分割印刷実行指示
    /// </summary>
    public enum EnumMLWatchDividePrintJob
    {
        /// <summary>レイアウト単位（既定）</summary>
        Layout
    }
}
