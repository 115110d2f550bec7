/*
 * Multiplies the target number by the argument, divides by 1000, truncates to uint and pads the
 * digits with spaces to the target's length; 2500 with 4 gives "10".
 */
namespace TELRIVIA.MLV5.SpecialEdit
{
    /// <summary>
    /// 特殊編集93（RFIDラベルにおける編集仕様を規定します）
    /// </summary>
    public class EditSpecial93
    {
        /// <summary>
        /// 変換処理
        /// </summary>
        /// <param name="sTarget">変換対象データ</param>
        /// <param name="sArgument">引数（乗数）</param>
        /// <param name="sOutData">変換結果</param>
        /// <returns></returns>
        public bool Edit(string sTarget, string sArgument, out string sOutData)
        {
            double inX;
            double.TryParse(sTarget, out inX);

            double inY;
            double.TryParse(sArgument, out inY);

            // Input that does not parse counts as 0.
            uint value = (uint)(inY * inX / 1000);

            string strValue = value.ToString("D");

            sOutData = strValue.PadRight(sTarget.Length, ' ');

            return true;
        }

    }
}
