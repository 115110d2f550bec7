namespace TELRIVIA.MLComponent
{
    /// <summary>
    /// コンポーネントの印刷方式
    /// </summary>
    public enum EnumMLComponentPrintType
    {
        /// <summary>プリンタへコマンドを直接送る（コンポーネントは常にこれ）</summary>
        DIRECT
    }
}
