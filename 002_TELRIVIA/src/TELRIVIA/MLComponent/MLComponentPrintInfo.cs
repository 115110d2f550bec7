using System.Collections.Generic;
using TELRIVIA.MLV5.Common.App.Data;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Print;

namespace TELRIVIA.MLComponent
{
    /// <summary>
    /// コンポーネント印刷の設定（COM プロパティの値）と、作成した送信コマンド。
    /// </summary>
    public class MLComponentPrintInfo
    {
        private int m_nPrcType;
        private int m_nStatusID;
        private string m_sJobName;
        private string m_sDarkness;
        private string m_sSpeed;
        private double m_dOffsetX;
        private double m_dOffsetY;
        private int m_nMultiCut;
        private bool m_bSortMark;
        private bool m_bEjectCut;
        private bool m_bHeaderTailSetting;
        private int m_nFormoverlayType;
        private string m_sLayoutNameCaption;
        private int m_nTotalQtyCaption;
        private string m_sTaxRate;
        private int m_nOutCut;
        private CommonSettings m_oCommonSettings;
        private string m_sPortType;
        private string m_sAlternativeFont;
        private bool m_bIsFileForwardCompatibleError;
        private bool m_bIsGraphicCommandConvert;
        private ArrayOfMLFileInfo m_oGlobalHeadTailFileInfos;
        private ArrayOfMLFileInfo m_oGlobalTableFileInfos;
        private ArrayOfMLFileInfo m_oGlobalCheckTableFileInfos;
        private EnumMLWatchDividePrintJob m_eMLWatchDividePrintJob;

        /// <param name="prcType">0 レイアウト、1 ヘッダ、2 テール</param>
        /// <param name="formoverlayType">0 なし、1 保存、2 呼出し、3 自動</param>
        /// <param name="outCut">0 Off、1 On、2 None</param>
        /// <param name="commonSettings">共通設定（読めなかったときは null）</param>
        public MLComponentPrintInfo(int prcType, int intStatusID, string jobName, string darkness, string speed,
            double offsetX, double offsetY, int multiCut, bool sortMark, bool ejectCut, bool headerTailCommands,
            int formoverlayType, string layoutNameCaption, int totalQtyCaption, string taxRate, int outCut,
            CommonSettings commonSettings, string portType, string alternativeFont, bool isFileForwardCompatibleError,
            bool isGraphicCommandConvert, ArrayOfMLFileInfo globalHeadTailFileInfos, ArrayOfMLFileInfo globalTableFileInfos,
            ArrayOfMLFileInfo globalCheckTableFileInfos, EnumMLWatchDividePrintJob mlWatchDividePrintJob)
        {
            m_nPrcType = prcType;
            m_nStatusID = intStatusID;
            m_sJobName = jobName;
            m_sDarkness = darkness;
            m_sSpeed = speed;
            m_dOffsetX = offsetX;
            m_dOffsetY = offsetY;
            m_nMultiCut = multiCut;
            m_bSortMark = sortMark;
            m_bEjectCut = ejectCut;
            m_bHeaderTailSetting = headerTailCommands;
            m_nFormoverlayType = formoverlayType;
            m_sLayoutNameCaption = layoutNameCaption;
            m_nTotalQtyCaption = totalQtyCaption;
            m_sTaxRate = taxRate;
            m_nOutCut = outCut;
            m_oCommonSettings = commonSettings;
            m_sPortType = portType;
            m_sAlternativeFont = alternativeFont;
            m_bIsFileForwardCompatibleError = isFileForwardCompatibleError;
            m_bIsGraphicCommandConvert = isGraphicCommandConvert;
            m_oGlobalHeadTailFileInfos = globalHeadTailFileInfos;
            m_oGlobalTableFileInfos = globalTableFileInfos;
            m_oGlobalCheckTableFileInfos = globalCheckTableFileInfos;
            m_eMLWatchDividePrintJob = mlWatchDividePrintJob;
            CommandInfos = new List<MLComponentCommandInfo>();
        }

        /// <summary>送信コマンド（1ラベル1件、送信順）</summary>
        public List<MLComponentCommandInfo> CommandInfos { get; private set; }

        /// <summary>印刷方式</summary>
        public EnumMLComponentPrintType PrintType
        {
            get { return EnumMLComponentPrintType.DIRECT; }
        }

        /// <summary>処理種別（0 レイアウト、1 ヘッダ、2 テール）</summary>
        public int PrcType
        {
            get { return m_nPrcType; }
        }

        /// <summary>ポート種別（"LAN"、"FILE"、"DRV" など）</summary>
        public string PortType
        {
            get { return m_sPortType; }
        }

        /// <summary>ヘッダ・テールのコマンドを作るか</summary>
        public bool HeaderTailSetting
        {
            get { return m_bHeaderTailSetting; }
        }

        /// <summary>ソートマークを貼るか</summary>
        public bool SortMark
        {
            get { return m_bSortMark; }
        }

        /// <summary>マルチカット枚数（0 はなし）</summary>
        public int MultiCut
        {
            get { return m_nMultiCut; }
        }

        /// <summary>
        /// ラベルの前に送るフレームのコマンド（ジョブ開始と印字条件）を作成します。
        /// </summary>
        public byte[] GetFrameHeader(MLV5.Common.Printer.Printer oPrinter, bool bIsFirstLabel)
        {
            // TODO(issue 7): build from the printer's templates: JobStart, then Darkness (unless "S"),
            // Speed (unless "S"), Offset (unless the 9999 sentinel), sort mark / cut / multi-cut / eject
            // cut, and form overlay save or load (m_nFormoverlayType) on the first label.
            return new byte[0];
        }

        /// <summary>
        /// ラベルの後に送るフレームのコマンド（枚数とジョブ終了）を作成します。
        /// </summary>
        public byte[] GetFrameFooter(MLV5.Common.Printer.Printer oPrinter, int nQty)
        {
            // TODO(issue 7): build from the printer's templates: Quantity with [Qty] = nQty, then JobEnd.
            return new byte[0];
        }
    }
}
