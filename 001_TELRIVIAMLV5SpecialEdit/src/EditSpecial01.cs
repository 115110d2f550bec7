/*
 * Writes a decimal number as its thousands, then the letter A, then the last three digits with
 * trailing zeros removed, padded with spaces to the input's length; for 12340 the result is
 * "12A34".
 */
using System;

namespace TELRIVIA.MLV5.SpecialEdit
{
    /// <summary>
    /// インタフェース名 : 特殊編集01
    /// 　　　引　　数 : なし
    /// 
    /// RFID付きラベルにおける編集仕様を規定します。
    /// </summary>
    public class EditSpecial01
    {
        /// <summary>
        /// 変換処理
        /// </summary>
        /// <param name="sTarget">変換対象データ</param>
        /// <param name="sArgument">引数</param>
        /// <param name="sOutData">変換結果</param>
        /// <returns></returns>
        public bool Edit(string sTarget, string sArgument, out string sOutData)
        {
            UInt32 uiEPC, uiTmp;
            // Text that does not parse as an unsigned 32-bit integer leaves uiEPC at 0, which
            // gives "A".
            UInt32.TryParse(sTarget, out uiEPC);
            string strCom = string.Empty;
            string strFractionPart, strData;

            // Below 1000 nothing comes before the A, so 5 gives "A005".
            if (uiEPC / 1000 > 0) //1,000で除した整数部が1以上の場合
            {
                //整数部：「整数部の数値」
                int iIntegerPart = (int)(uiEPC / 1000);
                strCom = iIntegerPart.ToString("D");
            }

            strCom = strCom + 'A'; //変換結果「トランスポンダID」

            //1,000で除した小数部（1,000を掛けた1,000以下の整数値）
            uiTmp = uiEPC % 1000;
            //小数部の文字列
            strFractionPart = uiTmp.ToString("D");

            // Padding before trimming keeps the inner zeros: 50 becomes "050", then "05".
            if (strFractionPart.Length < 3)
                strFractionPart = strFractionPart.PadLeft(3, '0'); //3文字になるよう0を詰める

            //下3桁の数値の末尾の0を除去
            strFractionPart = strFractionPart.TrimEnd(new char[] { '0' });

            //3)：変換結果を結合
            strData = strCom + strFractionPart;

            // PadRight only lengthens, so a result longer than sTarget is kept whole.
            sOutData = strData.PadRight(sTarget.Length, ' ');

            return true;
        }
    }
}
