namespace TELRIVIA.MLV5
{
    /// <summary>
    /// Zero means success; every nonzero value names the check that failed.
    /// </summary>
    public enum EnumCheckDateRangeError
    {
        OK = 0, 
        FormatError = 1,            // 書式エラー （バッファチェック＝true）
        GetDateExceptionError = 2,  // 現在時刻 取得に失敗
        LowerError = 3,             // 上限以下（経過年数以降）
        UpperError = 4,             // 下限以下（経過年数以内）
    }
}
