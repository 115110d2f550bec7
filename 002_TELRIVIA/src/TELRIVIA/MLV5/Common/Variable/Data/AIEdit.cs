using System.Linq;

namespace TELRIVIA.MLV5.Common.Variable.Data
{
    /// <summary>
    /// GS1/AI データ（AI括弧なし）をシンボルに合わせて正規化します。
    /// 正規化の規則（AI ごとの桁数、FNC1 の補充）はまだなく、データはそのまま使います。
    /// </summary>
    public class AIEdit
    {
        /// <summary>
        /// シンボル用の文字列を作成します。データをそのまま返し、常に成功します。
        /// </summary>
        public bool MakeBarcodeString(MLEncoding oMLEncoding, string sData, bool bIsDataBar, bool bIsDataBarTruncated,
            bool bIsDataMatrix, bool bIsQrCode, bool bIsPreview, out string sEdited, out string sMessage)
        {
            sEdited = sData;
            sMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// データが指定の AI だけからなるか（先頭の FNC1 を除き、AI の後は数字だけ）。
        /// </summary>
        public bool IsOnlyAIContained(string sData, string sAI)
        {
            // Example: "0104912345678904" with AI "01" leaves only digits, so the result is true,
            // while "10AB" with "10" gives false. Data equal to the AI alone gives true, since All
            // is true on an empty rest, and null data counts as empty.
            string sText = (sData ?? string.Empty).TrimStart('\u0007');
            return sText.StartsWith(sAI) && sText.Substring(sAI.Length).All(char.IsDigit);
        }
    }
}
