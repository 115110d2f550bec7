namespace TELRIVIA.MLV5.Common.File
{
    /// <summary>
    /// ストリームの保存形式
    /// </summary>
    public enum FileFormat
    {
        Binary = 0,                         // BinaryFormatter
    }
}
