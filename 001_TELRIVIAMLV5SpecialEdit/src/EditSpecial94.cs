/*
 * Takes two factors from the argument, multiplies the target by the first, divides by 1000,
 * multiplies by the second, and writes the truncated digits in reverse, padded with spaces to the
 * target's length.
 */
using System;
using System.Linq;

namespace TELRIVIA.MLV5.SpecialEdit
{
    /// <summary>
    /// 特殊編集94（RFIDラベルにおける編集仕様を規定します）
    ///
    /// ・引数：先頭の数値（乗数）と、区切り文字に続く数値（乗数）
    ///
    /// ・編集対象情報に先頭の数値を乗じて1,000で除し、
    ///   さらに区切り文字に続く数値を乗じた結果を逆順に出力します。
    /// </summary>
    public class EditSpecial94
    {
        /// <summary>
        /// 変換処理
        /// </summary>
        /// <param name="sTarget">変換対象データ</param>
        /// <param name="sArgument">引数（2つの乗数を指定）</param>
        /// <param name="sOutData">変換結果</param>
        /// <returns></returns>
        public bool Edit(string sTarget, string sArgument, out string sOutData)
        {
            double inX;
            double.TryParse(sTarget, out inX);

            double inFirstFactor = 0;
            double inSecondFactor = 0;

            string strFirstFactor = SpanIncluding(sArgument, " 0123456789");

            // If the argument is all spaces and digits, there is no second factor, so the product
            // and the output are "0".
            if (strFirstFactor.Length >= sArgument.Length)
            {
                inSecondFactor = 0;
                double.TryParse(strFirstFactor, out inFirstFactor);
            }
            else
            {
                // The character after the run is skipped as the separator, and "25,4" gives a
                // second factor of 4. A run that is empty leaves the first factor at 0.
                double.TryParse(sArgument.Substring(strFirstFactor.Length + 1), out inSecondFactor);
                if (string.IsNullOrEmpty(strFirstFactor))
                {
                    inFirstFactor = 0;
                }
                else
                {
                    double.TryParse(strFirstFactor, out inFirstFactor);
                }
            }

            // For example, target 2000 with "25,4" gives 2000*25/1000*4 = 200, which is reversed
            // to "002".
            uint value = (uint)(inX * inFirstFactor / 1000 * inSecondFactor);

            string strValue = value.ToString("D");

            string reverseString = new string(strValue.ToCharArray().Reverse().ToArray());

            sOutData = reverseString.PadRight(sTarget.Length, ' ');

            return true;
        }
        /// <summary>
        /// Returns the longest prefix of sTarget whose characters all occur in sChars. It is empty
        /// when the first character is not in sChars.
        /// </summary>
        private string SpanIncluding(string sTarget, string sChars)
        {
            for (int i = 0; i < sTarget.Length; i++)
            {
                if (sChars.IndexOf(sTarget[i]) == -1)
                {
                    if (i == 0)
                    {
                        return string.Empty;
                    }
                    return sTarget.Substring(0, i);
                }
            }
            return sTarget;
        }
    }
}
