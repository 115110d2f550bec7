/*
 * Sends one design object to the builder for its symbol kind; that builder writes into the base
 * class command buffer, which is then drained as the result.
 */
using TELRIVIA.MLV5.Common.Design.Data;
using TELRIVIA.MLV5.Common.Design.Data.Base;

namespace TELRIVIA.MLV5.Common.Print
{
    public partial class BodyCommandBuilder
    {
        public BodyCommandBuilder(Printer.Printer oPrinter) : base(oPrinter)
        {
        }

        /// <summary>
        /// オブジェクト（2次元シンボル、複合シンボル）のコマンドを作成して返します。
        /// 対応しないシンボルは BodyCommandBuilderException です。
        /// </summary>
        public byte[] Build(DesignObjectBase oDesignObject, string sDesignObjectData, DesignSettings oDesignSettings)
        {
            if (oDesignObject is TwoDimensionCode)
            {
                BuildTwoDimensionCodeObjectCommand((TwoDimensionCode)oDesignObject, sDesignObjectData, oDesignSettings);
            }
            else if (oDesignObject is CompositeSymbol)
            {
                BuildCompositeSymbolObjectCommand((CompositeSymbol)oDesignObject, sDesignObjectData, oDesignSettings);
            }
            // TakeCommand returns everything registered since the last take. An object of neither
            // type adds nothing, so the result is whatever was registered before, or empty if
            // nothing was.
            return TakeCommand();
        }
    }
}
