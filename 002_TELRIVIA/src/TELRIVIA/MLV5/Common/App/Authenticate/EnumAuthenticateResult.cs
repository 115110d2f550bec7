namespace TELRIVIA.MLV5.Common.App.Authenticate
{
    /// <summary>
    /// 認証結果（Reader.Read と LicenseInformation.DoValidate の結果）
    /// </summary>
    public enum EnumAuthenticateResult
    {
        OK = 0,                             // 認証OK
        NotExistFile,                       // 認証ファイルが存在しない
        IoError,                            // 認証ファイルの読み込み失敗
        InvalidFormat,                      // 認証ファイルのフォーマット不正
        Falsificated,                       // 認証ファイルの改ざん
        Expired,                            // 期限切れ
        MismatchedKey,                      // 認証キーの不一致
        MismatchedApplication,              // アプリケーション名の不一致
        NotAllowColorLayout,                // カラーレイアウト不許可
    }
}
