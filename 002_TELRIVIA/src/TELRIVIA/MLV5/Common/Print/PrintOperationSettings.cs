/*
 * Plain settings objects for a print operation. One container holds three groups: header/tail
 * output, sorting-mark/cut with its count, and error checks. Each group is created non-null by
 * default. The enums choose when headers or tails are emitted and how records are split. No logic
 * lives here; callers read and write the values.
 */
namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// 印刷操作設定
    /// </summary>
    public class PrintOperationSettings
    {
        /// <summary>ヘッダー／テール設定</summary>
        public HeaderTailSettings HeaderTailSettings { get; set; } = new HeaderTailSettings();

        /// <summary>印刷設定</summary>
        public PrintSettings PrintSettings { get; set; } = new PrintSettings();

        /// <summary>エラー設定</summary>
        public ErrorSettings ErrorSettings { get; set; } = new ErrorSettings();
    }

    /// <summary>
    /// ヘッダー／テール設定
    /// </summary>
    public class HeaderTailSettings
    {
        /// <summary>ヘッダーを出力するか</summary>
        public bool HasHeaderOutput { get; set; }

        /// <summary>テールを出力するか</summary>
        public bool HasTailOutput { get; set; }

        /// <summary>ヘッダーのレイアウトファイル（相対パスはこのレイアウトのフォルダから）</summary>
        public string HeaderFileName { get; set; }

        /// <summary>テールのレイアウトファイル（相対パスはこのレイアウトのフォルダから）</summary>
        public string TailFileName { get; set; }

        /// <summary>ヘッダーの出力タイミング</summary>
        public EnumHeaderOutputTiming HeaderOutputTiming { get; set; }

        /// <summary>テールの出力タイミング</summary>
        public EnumTailOutputTiming TailOutputTiming { get; set; }
    }

    /// <summary>
    /// 印刷設定
    /// </summary>
    public class PrintSettings
    {
        /// <summary>ソーティング／カットの区切り方</summary>
        public EnumSortingMarkCutType SortingMarkCutType { get; set; }

        /// <summary>枚数指定の枚数</summary>
        public int PrintNumber { get; set; }
    }

    /// <summary>
    /// エラー設定（ファイルバージョン 9 から）
    /// </summary>
    public class ErrorSettings
    {
        /// <summary>AI データの変換失敗をエラーにするか</summary>
        public bool IsAIDataConvert { get; set; }

        /// <summary>シンボルを描画できないデータをエラーにするか</summary>
        public bool IsSymbolDrawing { get; set; }
    }

    /// <summary>
    /// ヘッダーの出力タイミング
    /// </summary>
    public enum EnumHeaderOutputTiming
    {
        /// <summary>
        /// The header and tail timing enums declare the same names in the same order, so their
        /// underlying values match (Operation 0 through ItemValue 4). They remain distinct types,
        /// and converting one to the other needs a cast.
        /// </summary>
        Operation,
        SortingCut,
        Row,
        Page,
        ItemValue
    }

    /// <summary>
    /// テールの出力タイミング
    /// </summary>
    public enum EnumTailOutputTiming
    {
        Operation,
        SortingCut,
        Row,
        Page,
        ItemValue
    }

    /// <summary>
    /// ソーティングマーク／カットの区切り方
    /// </summary>
    public enum EnumSortingMarkCutType
    {
        /// <summary>
        /// Disable is 0 and Enable is 1. The count for PrintNumber (6) travels separately, in
        /// PrintSettings.PrintNumber or in the nPrintNumber out value of PrintPresetData.
        /// </summary>
        Disable,
        Enable,
        Row,
        Page,
        ItemValue,
        Operation,
        PrintNumber
    }
}
