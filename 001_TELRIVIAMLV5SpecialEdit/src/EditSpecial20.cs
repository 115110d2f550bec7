using System;
using System.Linq;

namespace TELRIVIA.MLV5.SpecialEdit
{
    /// <summary>
    /// 特殊編集20
    /// 指定した編集対象情報を逆順に並び替えます。
    ///
    /// ・引数：指定できない
    /// ・出力例：編集対象情報：『1234』、出力：『4321』
    /// </summary>
    public class EditSpecial20
    {
        /// <summary>
        /// 変換処理
        /// </summary>
        /// <param name="sTarget">変換対象データ</param>
        /// <param name="sArgument">引数（使用しない）</param>
        /// <param name="sOutData">変換結果</param>
        /// <returns></returns>
        public bool Edit(string sTarget, string sArgument, out string sOutData)
        {
            // 数値変換
            UInt32 inX;
            // Input that is not a number gives 0, which reverses to "0".
            UInt32.TryParse(sTarget, out inX);

            // 編集対象を10進数の文字列に変換
            string strX = inX.ToString("D");

            // 文字を逆順に
            strX = new string(strX.ToCharArray().Reverse().ToArray());

            // Leading zeros are lost in the parse. For example, "0120" reverses to "021" and then
            // gets one space of padding.
            sOutData = strX.PadRight(sTarget.Length, ' ');

            return true;
        }
    }
}
