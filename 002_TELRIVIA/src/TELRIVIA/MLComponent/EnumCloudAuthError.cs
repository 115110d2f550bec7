/*
 * Gives each cloud authentication outcome the same value as a shared result code, so a member can
 * be returned directly as an integer result.
 */
namespace TELRIVIA.MLComponent
{
    /// <summary>
    /// クラウド認証の結果。値は ConstBase.Error の結果コードと同じ
    /// </summary>
    public enum EnumCloudAuthError
    {
        Success = 0,
        WebError = ConstBase.Error.CODE_SAS_EXCEPTION,
        SasError = ConstBase.Error.CODE_SAS_ERROR,
        TimeoutError = ConstBase.Error.CODE_SAS_TIMEOUT,
        PlanNotPossesedError = ConstBase.Error.SAS_ACCOUNT_EDITION_ERROR,
    }
}
