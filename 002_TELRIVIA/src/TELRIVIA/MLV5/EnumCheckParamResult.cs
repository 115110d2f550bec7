// MLV5 エラー情報共通
namespace TELRIVIA.MLV5
{
    /// <summary>
    /// Shared result codes for parameter checks; zero is OK, and Unknown is the value for any other
    /// failure.
    /// </summary>
    public enum EnumCheckParamResult
    {
        OK = 0,                             // チェック結果 = OK
        Empty = 1,                          // チェック結果 = 未入力
        Format = 2,                         // チェック結果 = 書式エラー
        OutOfRange = 3,                     // チェック結果 = 値域エラー
        NotExist = 4,                       // チェック結果 = 存在しないエラー
        Unknown =5,                         // チェック結果 = 不明
    }
}
