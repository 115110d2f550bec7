/*
 * A GS1 DataBar design object that can carry a composite part, with separate fixed data and
 * variable references for the linear part and the composite part. GetSymbol turns it into a
 * GS1CompositeSymbol for drawing. It maps each DataBar symbol type to the drawing library's type,
 * joins the two data parts with '|', and chooses the segment count. Symbol types outside the
 * DataBar family produce null, so callers must handle a missing drawing symbol.
 */
using System.Collections.Generic;
using Telrivia.Designer.Drawing;
using TELRIVIA.MLV5.Common.Design.Data.Base;
using TELRIVIA.MLV5.Common.Printer;
using TELRIVIA.MLV5.Common.Variable.Data;

namespace TELRIVIA.MLV5.Common.Design.Data
{
    /// <summary>
    /// 複合シンボル（GS1 データバーと合成コンポーネント）
    /// </summary>
    public class CompositeSymbol : DesignObjectBase
    {
        /// <summary>シンボル種別</summary>
        public EnumSymbolTypes CompositeType { get; set; }

        /// <summary>固定データ（1次元部）</summary>
        public string PasteData1 { get; set; }

        /// <summary>固定データ（合成コンポーネント部）</summary>
        public string PasteData2 { get; set; }

        /// <summary>1次元部が参照する変数の種別</summary>
        public EnumVariableReference VariableReference1 { get; set; }

        /// <summary>合成コンポーネント部が参照する変数の種別</summary>
        public EnumVariableReference VariableReference2 { get; set; }

        /// <summary>1次元部が参照する変数の番号</summary>
        public int VariableNumber1 { get; set; }

        /// <summary>合成コンポーネント部が参照する変数の番号</summary>
        public int VariableNumber2 { get; set; }

        /// <summary>倍率（モジュール幅、ドット）</summary>
        public int Magnification { get; set; } = 2;

        /// <summary>高さ（ドット）</summary>
        public int CompositeHeight { get; set; } = 60;

        /// <summary>段あたりのセグメント数（エクスパンデッドスタック）</summary>
        public int Segment { get; set; } = 22;

        /// <summary>
        /// 描画シンボルを作成します。データは "1次元部|合成コンポーネント部"（合成部がなければ1次元部のみ）。
        /// nSegment が 0 ならオブジェクトのセグメント数を使います。GS1 データバー以外は null です。
        /// </summary>
        public object GetSymbol(byte[] baData1, byte[] baData2, int nSegment, Printer.Printer oPrinter)
        {
            GS1CompositeSymbol.SymbolTypes eType;
            // Each plain DataBar type and its Composite twin map to the same drawing type. Whether
            // a composite part is drawn depends only on whether baData2 is passed.
            switch (CompositeType)
            {
                case EnumSymbolTypes.Gs1DataBar_Omnidirectional:
                case EnumSymbolTypes.Gs1DataBar_OmnidirectionalComposite:
                    eType = GS1CompositeSymbol.SymbolTypes.GS1DatabarOmnidirectional;
                    break;
                case EnumSymbolTypes.Gs1DataBar_Truncated:
                case EnumSymbolTypes.Gs1DataBar_TruncatedComposite:
                    eType = GS1CompositeSymbol.SymbolTypes.GS1DatabarTruncated;
                    break;
                case EnumSymbolTypes.Gs1DataBar_Stacked:
                case EnumSymbolTypes.Gs1DataBar_StackedComposite:
                    eType = GS1CompositeSymbol.SymbolTypes.GS1DatabarStacked;
                    break;
                case EnumSymbolTypes.Gs1DataBar_StackedOmnidirectional:
                case EnumSymbolTypes.Gs1DataBar_StackedOmnidirectionalComposite:
                    eType = GS1CompositeSymbol.SymbolTypes.GS1DatabarStackedOmnidirectional;
                    break;
                case EnumSymbolTypes.Gs1DataBar_Limited:
                case EnumSymbolTypes.Gs1DataBar_LimitedComposite:
                    eType = GS1CompositeSymbol.SymbolTypes.GS1DatabarLimited;
                    break;
                case EnumSymbolTypes.Gs1DataBar_Expanded:
                case EnumSymbolTypes.Gs1DataBar_ExpandedComposite:
                    eType = GS1CompositeSymbol.SymbolTypes.GS1DatabarExpanded;
                    break;
                case EnumSymbolTypes.Gs1DataBar_ExpandedStacked:
                case EnumSymbolTypes.Gs1DataBar_ExpandedStackedComposite:
                    eType = GS1CompositeSymbol.SymbolTypes.GS1DatabarExpandedStacked;
                    break;
                default:
                    // Any non-DataBar symbol type returns null before any data is joined.
                    return null;
            }

            // Joining works like this: "0101234" and "10ABC" become "0101234|10ABC". A null
            // baData2 adds no bar, an empty baData2 leaves a trailing "|", and a null baData1 with
            // baData2 gives a leading "|".
            List<byte> oData = new List<byte>();
            if (baData1 != null)
            {
                oData.AddRange(baData1);
            }
            if (baData2 != null)
            {
                oData.Add((byte)'|');
                oData.AddRange(baData2);
            }
            // An nSegment of 0 falls back to the Segment property (22 unless it has been changed).
            // Any other value, including a negative one, is passed through unchanged.
            return new GS1CompositeSymbol(eType, (nSegment == 0) ? Segment : nSegment, oData.ToArray());
        }
    }
}
