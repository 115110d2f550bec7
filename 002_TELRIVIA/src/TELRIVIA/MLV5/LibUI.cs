/*
 * Guards used before drawing symbols. The two ValidateSymbolData overloads reject missing data
 * with ArgumentException, and IsRemoveLastByte decides from a composite symbol's type whether the
 * last GTIN digit is dropped.
 */
using System;
using System.Text;
using TELRIVIA.MLV5.Common.Design.Data;

namespace TELRIVIA.MLV5
{
    /// <summary>
    /// 記号描画チェックの共通処理
    /// </summary>
    public static class LibUI
    {
        /// <summary>
        /// シンボルのデータがあるか確かめます。ないときは ArgumentException です。
        /// </summary>
        public static void ValidateSymbolData(byte[] baData, string sName, object oDesignObject, Encoding oEncoding)
        {
            if (baData == null || baData.Length == 0)
            {
                // Null and zero-length arrays both count as no data, and the exception's ParamName
                // is sName.
                throw new ArgumentException("The symbol has no data.", sName);
            }
        }

        /// <summary>
        /// 複合シンボルのデータ（1次元部と合成コンポーネント部のどちらか）があるか確かめます。ないときは ArgumentException です。
        /// </summary>
        public static void ValidateSymbolData(byte[] baData1, byte[] baData2, string sName1, string sName2, object oDesignObject, Encoding oEncoding)
        {
            // Throws only when both parts are empty, so a composite with just one part passes.
            // ParamName joins both names with a comma.
            if ((baData1 == null || baData1.Length == 0) && (baData2 == null || baData2.Length == 0))
            {
                throw new ArgumentException("The symbol has no data.", sName1 + "," + sName2);
            }
        }

        /// <summary>
        /// 1次元部の GTIN から最後の桁（チェックデジット）を除くか。エクスパンデッド以外の GS1 データバーはプリンタが付けます。
        /// </summary>
        public static bool IsRemoveLastByte(CompositeSymbol oCompositeSymbol)
        {
            // A null oCompositeSymbol throws NullReferenceException before the type check.
            return Common.Design.Library.IsGs1DataBarNotExpanded(oCompositeSymbol.CompositeType);
        }
    }
}
