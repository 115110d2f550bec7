namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// 印刷コマンド作成の結果
    /// </summary>
    public enum EnumResult
    {
        /// <summary>正常</summary>
        OK,
        /// <summary>エラー（PrintErrorCorection に理由のキー）</summary>
        Error,
        /// <summary>キャンセル</summary>
        Cancel
    }
}
