namespace TELRIVIA.MLV5.Common.Variable.Data
{
    /// <summary>
    /// 変数
    /// </summary>
    public class VariableItem
    {
        /// <summary>変数番号</summary>
        public int Number { get; set; }

        /// <summary>変数名</summary>
        public string Name { get; set; }

        /// <summary>変数種別</summary>
        public EnumVariableType Type { get; set; }

        /// <summary>シンボル用データの設定</summary>
        public SymbolSettings SymbolSettings { get; set; } = new SymbolSettings();

        /// <summary>バイナリデータか（末尾の ENQ はバイナリデータの印）</summary>
        public bool IsBinaryData { get; set; }

        /// <summary>
        /// GS1/AI データ（AI括弧なし）の編集クラスを返します。
        /// </summary>
        public AIEdit GetAIEdit()
        {
            return new AIEdit();
        }

        /// <summary>
        /// レコードごとに値が進む通番の変数か。通番の変数種別はまだないため、常に false です。
        /// </summary>
        public bool IsRecordSequenceItem()
        {
            return false;
        }
    }

    /// <summary>
    /// シンボル用データの設定
    /// </summary>
    public class SymbolSettings
    {
        /// <summary>データの形式</summary>
        public EnumSymbolSettingType SymbolType { get; set; }
    }

    /// <summary>
    /// 変数種別
    /// </summary>
    public enum EnumVariableType
    {
        Input,
        Symbol
    }

    /// <summary>
    /// シンボル用データの形式（AI は括弧なしの GS1/AI データ）
    /// </summary>
    public enum EnumSymbolSettingType
    {
        Normal,
        AI
    }

    /// <summary>
    /// オブジェクトが参照する変数の種別
    /// </summary>
    public enum EnumVariableReference
    {
        Layout,
        Global
    }

    /// <summary>
    /// 印刷時に編集する変数の種別
    /// </summary>
    public enum EnumPrintVariableReference
    {
        Layout,
        Global
    }
}
