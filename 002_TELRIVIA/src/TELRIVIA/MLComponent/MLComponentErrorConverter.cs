/*
 * Turns an error key from print command creation into a result code. Known keys are grouped by
 * kind and share a code. Any other key, including null, falls to the default code.
 */
namespace TELRIVIA.MLComponent
{
    /// <summary>
    /// 印刷コマンド作成のエラーキー（CreatePrinterCommandProc.ShowError）を結果コードに変換します。
    /// </summary>
    public static class MLComponentErrorConverter
    {
        /// <summary>
        /// エラーキーを結果コードに変換します。表にないキーは 201、内部エラーは 202 です。
        /// </summary>
        public static int ConvertPrintError(string sKey)
        {
            // Keys stacked above one return share its code, so adding a key to a group changes
            // only this switch.
            switch (sKey)
            {
                case "Err07040101":     // 2次元シンボル非対応
                case "Err07050101":     // 複合シンボル非対応
                    return ConstBase.Error.CODE_DONOT_SUPORT;
                case "Cmp00000320":     // レイアウト変数なし
                case "Err07010102":     // AIデータ変換エラー
                case "Err07010105":     // 記号描画エラー
                    return ConstBase.Error.CODE_INVALID_PRNDATA;
                case "Cmp00000321":     // 共通変数なし
                    return ConstBase.Error.CODE_LOAD_GLOBAL;
                case "Err05010001":     // 例外
                    return ConstBase.Error.CODE_UNKNOWN_ERROR2;
                default:
                    return ConstBase.Error.CODE_UNKNOWN_ERROR1;
            }
        }
    }
}
