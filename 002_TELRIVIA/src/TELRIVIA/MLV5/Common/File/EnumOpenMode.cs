namespace TELRIVIA.MLV5.Common.File
{
    /// <summary>
    /// ファイルを開くモード
    /// </summary>
    public enum EnumOpenMode
    {
        /// <summary>参照（読み取りのみ、他のプロセスの書き込みを妨げない）</summary>
        Refer,
        /// <summary>編集（読み書き、他のプロセスは読み取りのみ）</summary>
        Edit
    }
}
