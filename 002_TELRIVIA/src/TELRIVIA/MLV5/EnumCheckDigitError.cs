/*
 * Check-digit validation results, with OK as zero and each failure kind numbered one to four.
 */
namespace TELRIVIA.MLV5
{
    public enum EnumCheckDigitError
    {
        OK = 0,                 // NO_Error
        LengthError = 1,        // 桁数エラー
        DigitError = 2,         // 数値エラー
        CalculationError = 3,   // 演算エラー
        UnmatchError = 4,       // 演算してチェックデジット作成後の一致エラー
    }
}
