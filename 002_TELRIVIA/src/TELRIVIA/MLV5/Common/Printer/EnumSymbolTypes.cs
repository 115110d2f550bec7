/*
 * Lists the two-dimensional and composite symbol kinds a printer definition can name, and the
 * component kinds that load definitions. XmlSerializer reads enum values by name. Renaming a
 * member therefore stops existing definition data from matching it.
 */
namespace TELRIVIA.MLV5.Common.Printer
{
    /// <summary>
    /// 2次元シンボルと複合シンボルの種別。名前はプリンタ定義のコマンドテンプレートのキーです。
    /// </summary>
    public enum EnumSymbolTypes
    {
        QrCode_Model1,
        QrCode_Model2,
        MicroQr,
        SecurityQr,
        Gs1_QrCode,
        RmQr,
        Pdf417,
        MicroPdf,
        DataMatrix,
        Gs1_DataMatrix,
        MaxiCode,
        Gs1DataBar_Omnidirectional,
        Gs1DataBar_Truncated,
        Gs1DataBar_Stacked,
        Gs1DataBar_StackedOmnidirectional,
        Gs1DataBar_Limited,
        Gs1DataBar_Expanded,
        Gs1DataBar_ExpandedStacked,
        Gs1DataBar_OmnidirectionalComposite,
        Gs1DataBar_TruncatedComposite,
        Gs1DataBar_StackedComposite,
        Gs1DataBar_StackedOmnidirectionalComposite,
        Gs1DataBar_LimitedComposite,
        Gs1DataBar_ExpandedComposite,
        Gs1DataBar_ExpandedStackedComposite
    }

    /// <summary>
    /// プリンタ定義を読むコンポーネントの種別
    /// </summary>
    public enum EnumComponentType
    {
        /// <summary>
        /// MLWatch has no assembly slot in ManagerBase, so it reads resources from the assembly
        /// that contains ManagerBase.
        /// </summary>
        MLWatch,
        MLComponent,
        MLWebComponent,
        MLPreviewComponent
    }
}
