namespace TELRIVIA.MLV5.Common.Design.Data.Base
{
    /// <summary>
    /// QRコード系の設定
    /// </summary>
    public abstract class BaseQRSettings
    {
        /// <summary>入力モード</summary>
        public EnumInputMode InputMode { get; set; }

        /// <summary>バイナリデータの文字コード</summary>
        public EnumDataEncoding DataEncoding { get; set; }

        /// <summary>誤り訂正レベル</summary>
        public EnumQRErrorCorrectionLevel ErrorCorrectionLevel { get; set; } = EnumQRErrorCorrectionLevel.M;

        /// <summary>セルサイズ（ドット）</summary>
        public int CellSize { get; set; } = 4;
    }

    /// <summary>
    /// データマトリックス系の設定
    /// </summary>
    public abstract class BaseDataMatrixSettings
    {
        /// <summary>セルの横サイズ（ドット）</summary>
        public int CellSizeH { get; set; } = 4;

        /// <summary>セルの縦サイズ（ドット）</summary>
        public int CellSizeV { get; set; } = 4;

        /// <summary>1行のセル数（0 は自動）</summary>
        public int CellParLine { get; set; }

        /// <summary>セル行数（0 は自動）</summary>
        public int LineCount { get; set; }

        /// <summary>データをこのバイト数まで NUL で埋めます（0 は埋めない）</summary>
        public int AutoNullCount { get; set; }
    }

    /// <summary>
    /// デザインオブジェクト
    /// </summary>
    public abstract class DesignObjectBase
    {
        /// <summary>オブジェクト名</summary>
        public string Name { get; set; }

        /// <summary>横位置（ドット）</summary>
        public int X { get; set; }

        /// <summary>縦位置（ドット）</summary>
        public int Y { get; set; }

        /// <summary>回転角度（0, 90, 180, 270）</summary>
        public int Rotation { get; set; }

        /// <summary>データ種別</summary>
        public EnumDataType DataType { get; set; }

        /// <summary>可変長シンボルで末尾の空白を取り除くか</summary>
        public bool IsRemoveTrailingSpaces { get; set; }

        /// <summary>下敷きにするオブジェクト名（固定データのコマンドを先に作る場合）</summary>
        public string UnderlyingObject { get; set; }

        /// <summary>コマンドの事前生成を飛ばすか（実行時のみ）</summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsSkipPregenerateObject { get; set; }

        /// <summary>両面印刷の裏面に置くか</summary>
        public bool IsBackSide { get; set; }
    }
}
