namespace TELRIVIA.MLV5.Common.Design
{
    /// <summary>
    /// データ種別（固定値か変数か）
    /// </summary>
    public enum EnumDataType
    {
        Fix,
        Variable
    }

    /// <summary>
    /// QRコードの入力モード（値は描画クラス QRSymbol.ModeTypes と同じ）
    /// </summary>
    public enum EnumInputMode
    {
        Auto = 0,
        Numeric = 1,
        AlphaNumeric = 2,
        Binary = 3
    }

    /// <summary>
    /// バイナリデータの文字コード
    /// </summary>
    public enum EnumDataEncoding
    {
        ShiftJIS,
        IBM00858,
        UTF8
    }

    /// <summary>
    /// QRコードの誤り訂正レベル
    /// </summary>
    public enum EnumQRErrorCorrectionLevel
    {
        L,
        M,
        Q,
        H
    }

    /// <summary>
    /// マイクロPDFのモード
    /// </summary>
    public enum EnumMicroPDFMode
    {
        Auto
    }

    /// <summary>
    /// rMQR の型番
    /// </summary>
    public enum EnumRMQRVersion
    {
        Auto
    }

    /// <summary>
    /// MaxiCode のモード（値は描画クラス MaxiSymbol.ModeTypes と同じ）
    /// </summary>
    public enum EnumMAXICodeMode
    {
        Delivery_Numeric = 2,
        Delivery_AlphaNumeric = 3,
        Standard = 4,
        Reader = 6
    }
}
