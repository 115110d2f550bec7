/*
 * Shared design helpers: a runtime probe of whether the 2D drawing engine works, and a test that
 * picks out the GS1 DataBar types that are not Expanded.
 */
using System.Text;
using Telrivia.Designer.Drawing;
using TELRIVIA.MLV5.Common.Printer;

namespace TELRIVIA.MLV5.Common.Design
{
    /// <summary>
    /// デザインオブジェクトの共通処理
    /// </summary>
    public static class Library
    {
        /// <summary>
        /// 2次元シンボルの描画エンジン（BCD32）が使えるか。小さな QR コードを作って大きさを測ります。
        /// </summary>
        public static bool CheckCreateSymbolObject()
        {
            try
            {
                // The probe is a one-character QR model 2 symbol at level M. Any exception, such
                // as the engine failing to load, is caught and reported as false.
                QRSymbol oSymbol = new QRSymbol(QRSymbol.SymbolTypes.QR2, QRSymbol.ErrorCorrectionLevelTypes.M15,
                    QRSymbol.ModeTypes.Auto, Encoding.ASCII.GetBytes("1"), null, null);
                // An empty drawing size also counts as the engine not working.
                return !oSymbol.GetDrawingSize(1).IsEmpty;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// エクスパンデッド以外の GS1 データバー（合成を含む）か。これらは GTIN のチェックデジットをプリンタが付けます。
        /// </summary>
        public static bool IsGs1DataBarNotExpanded(EnumSymbolTypes eSymbolType)
        {
            // Expanded and ExpandedStacked, with their composite versions, fall to default. So
            // does every type outside the DataBar family.
            switch (eSymbolType)
            {
                case EnumSymbolTypes.Gs1DataBar_Omnidirectional:
                case EnumSymbolTypes.Gs1DataBar_Truncated:
                case EnumSymbolTypes.Gs1DataBar_Stacked:
                case EnumSymbolTypes.Gs1DataBar_StackedOmnidirectional:
                case EnumSymbolTypes.Gs1DataBar_Limited:
                case EnumSymbolTypes.Gs1DataBar_OmnidirectionalComposite:
                case EnumSymbolTypes.Gs1DataBar_TruncatedComposite:
                case EnumSymbolTypes.Gs1DataBar_StackedComposite:
                case EnumSymbolTypes.Gs1DataBar_StackedOmnidirectionalComposite:
                case EnumSymbolTypes.Gs1DataBar_LimitedComposite:
                    return true;
                default:
                    return false;
            }
        }
    }
}
