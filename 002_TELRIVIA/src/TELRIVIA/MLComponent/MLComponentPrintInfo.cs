/*
 * Keeps the component's print settings and the list of per-label send commands, and builds the
 * frame commands placed around each label body. GetFrameHeader and GetFrameFooter fill
 * printer-specific templates through AppendCommand and return ASCII bytes. These bytes match the
 * header part (job start to before the body) and the footer part (quantity to job end) of a label.
 * The constructor stores only the values its methods and properties read. The formoverlay choice
 * depends on whether the label is the first one, so the caller passes that flag for each label.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TELRIVIA.MLV5.Common.App.Data;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Print;
using TELRIVIA.MLV5.Common.Record.Data;

namespace TELRIVIA.MLComponent
{
    /// <summary>
    /// コンポーネント印刷の設定（COM プロパティの値）と、作成した送信コマンド。
    /// </summary>
    public class MLComponentPrintInfo
    {
        /// <summary>印字濃度・速度の「プリンタの設定」</summary>
        private const string SYSTEM_SET = "S";

        /// <summary>オフセットの「プリンタの設定」（"S" は 9999 で保持）</summary>
        private const double OFFSET_SYSTEM_SET = 5000.0;

        /// <summary>
        /// Formoverlay modes as passed to the constructor. Mode 0 (none) has no constant, so it
        /// sends neither a save nor a load.
        /// </summary>
        private const int FORMOVERLAY_SAVE = 1;
        private const int FORMOVERLAY_LOAD = 2;
        private const int FORMOVERLAY_AUTO = 3;

        private int m_nPrcType;
        private string m_sDarkness;
        private string m_sSpeed;
        private double m_dOffsetX;
        private double m_dOffsetY;
        private int m_nMultiCut;
        private bool m_bSortMark;
        private bool m_bEjectCut;
        private bool m_bHeaderTailSetting;
        private int m_nFormoverlayType;
        private string m_sPortType;

        /// <param name="prcType">0 レイアウト、1 ヘッダ、2 テール</param>
        /// <param name="formoverlayType">0 なし、1 保存、2 呼出し、3 自動</param>
        /// <param name="outCut">0 Off、1 On、2 None</param>
        /// <param name="commonSettings">共通設定（読めなかったときは null）</param>
        public MLComponentPrintInfo(int prcType, int statusID, string jobName, string darkness, string speed,
            double offsetX, double offsetY, int multiCut, bool sortMark, bool ejectCut, bool headerTailCommands,
            int formoverlayType, string layoutNameCaption, int totalQtyCaption, string taxRate, int outCut,
            CommonSettings commonSettings, string portType, string alternativeFont, bool isFileForwardCompatibleError,
            bool isGraphicCommandConvert, ArrayOfMLFileInfo globalHeadTailFileInfos, ArrayOfMLFileInfo globalTableFileInfos,
            ArrayOfMLFileInfo globalCheckTableFileInfos, EnumMLWatchDividePrintJob mlWatchDividePrintJob)
        {
            m_nPrcType = prcType;
            m_sDarkness = darkness;
            m_sSpeed = speed;
            m_dOffsetX = offsetX;
            m_dOffsetY = offsetY;
            m_nMultiCut = multiCut;
            m_bSortMark = sortMark;
            m_bEjectCut = ejectCut;
            m_bHeaderTailSetting = headerTailCommands;
            m_nFormoverlayType = formoverlayType;
            m_sPortType = portType;
            // Starts empty; commands are added later, one per label, in send order.
            CommandInfos = new List<MLComponentCommandInfo>();
        }

        /// <summary>送信コマンド（1ラベル1件、送信順）</summary>
        public List<MLComponentCommandInfo> CommandInfos { get; private set; }

        /// <summary>印刷方式</summary>
        public EnumMLComponentPrintType PrintType
        {
            // Always DIRECT, whatever the settings.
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

        /// <summary>フォームオーバーレイを保存するか（保存、または自動の最初のラベル）</summary>
        public bool IsFormoverlaySave(bool bIsFirstLabel)
        {
            // Example: mode 3 with the first label gives true, and with a later label gives false.
            // GetFrameHeader then sends a load instead. Mode 1 saves only on the first label.
            return bIsFirstLabel && (m_nFormoverlayType == FORMOVERLAY_SAVE || m_nFormoverlayType == FORMOVERLAY_AUTO);
        }

        /// <summary>
        /// ラベルの前に送るフレームのコマンドを作成します：ジョブ開始、印字濃度（"S" 以外）、
        /// 印字速度（"S" 以外）、オフセット（"S" 以外、0.1mm 単位）、ソートマーク、カット（マルチカットの
        /// 枚数、またはレコードのカットでラベルの枚数）、排出カット、フォームオーバーレイの保存・呼出し。
        /// </summary>
        public byte[] GetFrameHeader(MLV5.Common.Printer.Printer oPrinter, RecordHead oRecordHead, int nQty, bool bIsFirstLabel)
        {
            // Steps are appended in this fixed order, so the printer receives the commands in the
            // order written here. A command whose template is missing for the model is simply left
            // out.
            StringBuilder oCommand = new StringBuilder();
            AppendCommand(oCommand, oPrinter, "JobStart");
            // Null, empty or "S" leaves the printer's own darkness in place. Commas are removed
            // before the value goes into the template, so "1,5" becomes "15".
            if (!string.IsNullOrEmpty(m_sDarkness) && m_sDarkness != SYSTEM_SET)
            {
                AppendCommand(oCommand, oPrinter, "Darkness", "[Darkness]", m_sDarkness.Replace(",", string.Empty));
            }
            if (!string.IsNullOrEmpty(m_sSpeed) && m_sSpeed != SYSTEM_SET)
            {
                AppendCommand(oCommand, oPrinter, "Speed", "[Speed]", m_sSpeed);
            }
            // Both offsets must be below 5000 for the command to be sent. A "printer setting"
            // value (kept as 9999) on either axis drops the whole offset command.
            if (m_dOffsetX < OFFSET_SYSTEM_SET && m_dOffsetY < OFFSET_SYSTEM_SET)
            {
                // Millimetre values are scaled by 10 and rounded to whole 0.1 mm units. Math.Round
                // rounds halves to even, so 1.25 gives 12.5 and then 12, while 1.35 gives 14.
                AppendCommand(oCommand, oPrinter, "Offset", "[OffsetX]", (int)Math.Round(m_dOffsetX * 10), "[OffsetY]", (int)Math.Round(m_dOffsetY * 10));
            }
            // Any positive SortType sends the sort mark.
            if (oRecordHead.SortType > 0)
            {
                AppendCommand(oCommand, oPrinter, "SortMark");
            }
            // Multi-cut takes precedence over the record's cut. MultiCut 5 gives 5 whatever the
            // record says. MultiCut 0 with CutType 1 and nQty 3 gives 3. MultiCut 0 with CutType 0
            // gives 0, and no Cut command is sent.
            int nCutQty = (m_nMultiCut > 0) ? m_nMultiCut : (oRecordHead.CutType > 0) ? nQty : 0;
            if (nCutQty > 0)
            {
                AppendCommand(oCommand, oPrinter, "Cut", "[CutQty]", nCutQty);
            }
            if (m_bEjectCut)
            {
                AppendCommand(oCommand, oPrinter, "EjectCut");
            }
            // Save and load exclude each other. In auto mode the first label saves and later
            // labels load; in load mode every label loads.
            if (IsFormoverlaySave(bIsFirstLabel))
            {
                AppendCommand(oCommand, oPrinter, "FormOverlaySave");
            }
            else if (m_nFormoverlayType == FORMOVERLAY_LOAD || m_nFormoverlayType == FORMOVERLAY_AUTO)
            {
                AppendCommand(oCommand, oPrinter, "FormOverlayLoad");
            }
            // Encoding.ASCII replaces any non-ASCII character from a template or value with '?'.
            return Encoding.ASCII.GetBytes(oCommand.ToString());
        }

        /// <summary>
        /// ラベルの後に送るフレームのコマンド（枚数とジョブ終了）を作成します。
        /// </summary>
        public byte[] GetFrameFooter(MLV5.Common.Printer.Printer oPrinter, int nQty)
        {
            StringBuilder oCommand = new StringBuilder();
            // Quantity goes before JobEnd, because the footer runs from quantity to job end.
            AppendCommand(oCommand, oPrinter, "Quantity", "[Qty]", nQty);
            AppendCommand(oCommand, oPrinter, "JobEnd");
            return Encoding.ASCII.GetBytes(oCommand.ToString());
        }

        /// <summary>
        /// プリンタ定義のテンプレートにパラメータ（名前と値の組）を入れて追加します。テンプレートのない機種では何もしません。
        /// </summary>
        private static void AppendCommand(StringBuilder oCommand, MLV5.Common.Printer.Printer oPrinter, string sKey, params object[] aParams)
        {
            // When the lookup returns null, the whole command is left out, placeholders and all.
            string sTemplate = CommandBuilder.GetTemplate(oPrinter, sKey, string.Empty);
            if (sTemplate == null)
            {
                return;
            }
            // Parameters come as name/value pairs. A trailing name with no value is ignored
            // because i + 1 must stay in range. Each name must be a string, or the cast throws.
            // Example: ("[OffsetX]", 12, "[OffsetY]", 3) makes two passes, one per placeholder.
            for (int i = 0; i + 1 < aParams.Length; i += 2)
            {
                // Replace changes every occurrence of the placeholder, using the value as
                // formatted for this printer.
                sTemplate = sTemplate.Replace((string)aParams[i], CommandBuilder.FormatParam(oPrinter, (string)aParams[i], aParams[i + 1]));
            }
            oCommand.Append(sTemplate);
        }
    }
}
