using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using TELRIVIA.MLComponent;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Printer;
using TELRIVIA.MLV5.Common.Record.Data;
using TELRIVIA.MLV5.Common.Variable.Data;

namespace TELRIVIA.MLV5.Common.Print
{
    public partial class CreatePrinterCommandProc
    {
        /// <summary>レイアウト種別（GetVariableData の nLayoutType）：本体、ヘッダ、テール</summary>
        private const int LAYOUT_TYPE_BODY = 0;
        private const int LAYOUT_TYPE_HEAD = 1;
        private const int LAYOUT_TYPE_TAIL = 2;

        /// <summary>レコードの先頭列の数（変数のデータはこの列から）</summary>
        private const int VARIABLE_FIELD_INDEX = RecordHead.FieldCount;

        private string m_sLayoutPath;
        private string m_sLayoutName;
        private DateTime m_dtBaseDateTime;
        private DateTime m_dtSystemDateTime;
        private string m_sSelectedPrinterDriver;
        private PrinterManager m_oPrinterManager;
        private bool m_bIsMonochromeEnable;
        private string m_sLayoutSettingFolderPath;
        private bool m_bIsMidPrintState;
        private bool m_bIsIgnoreEmptyEdit;
        private bool m_bIsComponentPrint;
        private bool m_bIsRemoteUsbPrint;
        private bool m_bIsMLDesignTemp;
        private int m_nDividePrintJob;
        private int m_nDividePrintJobMax;
        private string m_sCreatorProductName;
        private string m_sClpJobName;
        private int m_nPrintJobInfoId;
        private EnumPrintDestination m_ePrintDestination;
        private string m_sPdfFilePath;
        private string m_sPdfFileName;
        private string m_sEncryptPdfPassword;
        private bool m_bIsCreatePdf;
        private bool m_bIsSelectPrinterError;
        private bool m_bIsUseExtAPI;

        /// <summary>ヘッダレイアウト、テールレイアウト、共通ファイル（ないときは null）</summary>
        private MLFile m_oHeadFile;
        private MLFile m_oTailFile;
        private MLFile m_oGlobalFile;

        /// <summary>最初のページ・最後のページのファイルか（連続印刷の途中でないとき）</summary>
        private bool m_bFirstPageFile;
        private bool m_bFinalPageFile;

        /// <summary>レコードの終わりをページの終わり・次のソートカットとみなすか（連続印刷の指定）</summary>
        private bool m_bIsRecordEndAsPageEnd;
        private bool m_bIsRecordEndAsNextSortCut;

        /// <summary>印刷するレコード（RecordHead の14列と変数の列）</summary>
        private MemoryMappedFile m_oCurrentMappedFile;

        /// <summary>範囲の前のレコード番号と、範囲の最後のレコード番号</summary>
        private int m_nBeginRecordNumber;
        private int m_nEndRecordNumber;

        /// <summary>レコードごとのページ番号と、ソートカット項目の値（レコード番号 - 1 の位置）</summary>
        private List<string> m_aRecordPages = new List<string>();
        private List<string> m_aRecordSortCutKeys = new List<string>();

        private TargetVariableInfos m_oTargetVariableInfos = new TargetVariableInfos();
        private CancellationToken? m_oCancelToken;
        private MLComponentPrintInfo m_oMLComponentPrintInfo;

        public CreatePrinterCommandProc(string layoutPath, MLFile layoutFile, string layoutName, object deviceIds,
            MemoryMappedFile printData, DateTime baseDateTime, DateTime systemDateTime, string selectedPrinterDriver,
            PrinterManager printerManager, Printer.Printer printer, bool isMonochromeEnable, string layoutSettingFolderPath,
            bool isMidPrintState, object onlinePrintOptions, bool isIgnoreEmptyEdit, bool isComponentPrint, bool isRemoteUsbPrint,
            object printContinuityOptions, bool isFirstPage, bool isFinalPage, bool isMLDesignTemp, int dividePrintJob,
            int dividePrintJobMax, object printSettingsInfo, object barcodeResult, string creatorProductName, string clpJobName,
            int printJobInfoId, EnumPrintDestination printDestination, string pdfFilePath, string pdfFileName,
            string encryptPdfPassword, bool isCreatePdf, bool isSelectPrinterError, bool isUseExtAPI)
        {
            m_sLayoutPath = layoutPath;
            m_oLayoutFile = layoutFile;
            m_sLayoutName = layoutName;
            m_oCurrentMappedFile = printData;
            m_dtBaseDateTime = baseDateTime;
            m_dtSystemDateTime = systemDateTime;
            m_sSelectedPrinterDriver = selectedPrinterDriver;
            m_oPrinterManager = printerManager;
            m_oPrinter = printer;
            m_bIsMonochromeEnable = isMonochromeEnable;
            m_sLayoutSettingFolderPath = layoutSettingFolderPath;
            m_bIsMidPrintState = isMidPrintState;
            m_bIsIgnoreEmptyEdit = isIgnoreEmptyEdit;
            m_bIsComponentPrint = isComponentPrint;
            m_bIsRemoteUsbPrint = isRemoteUsbPrint;
            m_bFirstPageFile = isFirstPage;
            m_bFinalPageFile = isFinalPage;
            m_bIsMLDesignTemp = isMLDesignTemp;
            m_nDividePrintJob = dividePrintJob;
            m_nDividePrintJobMax = dividePrintJobMax;
            m_sCreatorProductName = creatorProductName;
            m_sClpJobName = clpJobName;
            m_nPrintJobInfoId = printJobInfoId;
            m_ePrintDestination = printDestination;
            m_sPdfFilePath = pdfFilePath;
            m_sPdfFileName = pdfFileName;
            m_sEncryptPdfPassword = encryptPdfPassword;
            m_bIsCreatePdf = isCreatePdf;
            m_bIsSelectPrinterError = isSelectPrinterError;
            m_bIsUseExtAPI = isUseExtAPI;

            m_oPrintOperationSettings = layoutFile.InputSettings.PrintOperationSettings;
            m_oMLEncoding = new MLEncoding(printer.BasicInfo.Codepage);

            PrintErrorCorection = new List<string>();
            ListDividePrintJobFilePrintData = new List<DividePrintJobFilePrintData>();
        }

        #region プロパティ
        public PrintHistoryHandler PrintHistoryHandler { get; set; }

        public TraceLogHandler TraceLogHandler { get; set; }

        public WinFontLogHandler WinFontLogHandler { get; set; }

        public int WinFontLogDrawingNumOfTimes { get; set; }

        /// <summary>レコードごとの印字枚数（CreatePrintFile が作成）</summary>
        public List<int> ListDividePrintJobPrintQtys { get; set; }

        /// <summary>コンポーネント印刷の設定と、作成した送信コマンド</summary>
        public MLComponentPrintInfo MLComponentPrintInfo
        {
            get { return m_oMLComponentPrintInfo; }
            set { m_oMLComponentPrintInfo = value; }
        }

        /// <summary>分割印刷ジョブの印刷キューペイロード</summary>
        public List<DividePrintJobFilePrintData> ListDividePrintJobFilePrintData { get; private set; }

        /// <summary>エラーのキー（ShowError の順）。最後のものが結果コードになります。</summary>
        public List<string> PrintErrorCorection { get; private set; }

        /// <summary>印刷プリセット（コンポーネントでは null）</summary>
        public PrintPresetData PrintPresetData { get; set; }

        /// <summary>コンポーネントの印刷か</summary>
        private bool IsMLComponent
        {
            get { return m_bIsComponentPrint; }
        }

        /// <summary>レイアウトの変数の数（共通ファイルの変数の列はこの後）</summary>
        private int LocalVariableCount
        {
            get { return m_oLayoutFile.Variables.Count; }
        }
        #endregion

        /// <summary>
        /// 印刷コマンドを作成して MLComponentPrintInfo.CommandInfos に入れます。
        /// </summary>
        public EnumResult Run()
        {
            try
            {
                // TODO(issue 7): load the head/tail layouts (m_oHeadFile/m_oTailFile) when prcType is 1/2 or
                // HeaderTailSetting is set; convert the controller's rows [page, line, qty, "False", fields...]
                // of m_oCurrentMappedFile into RecordHead (14 columns) plus variable columns (input -> variable
                // through Input.VariableNumber), filling m_aRecordPages, m_aRecordSortCutKeys and
                // m_nEndRecordNumber; run EditRecord(); then per record build head, body and tail labels
                // (frame header + BodyCommandBuilder.Build per design object with the data of
                // GetTwoDimensionCodeData / GetCompositeSymbolData + frame footer with the quantity) into
                // MLComponentPrintInfo.CommandInfos. Until then no command is made and the job fails (202).
                ShowError("Err05010001", "Command generation is not written yet.");
                return EnumResult.Error;
            }
            catch (Exception exp)
            {
                PutExceptionLog(exp);
                ShowError("Err05010001", exp.Message);
                return EnumResult.Error;
            }
        }

        #region レコード編集の補助
        /// <summary>
        /// レコードを枚数で分けるか（マルチカットの指定があるとき）。
        /// </summary>
        private bool CanDividRecord()
        {
            return m_oMLComponentPrintInfo.MultiCut > 0;
        }

        /// <summary>
        /// コンポーネントのヘッダ・テール印刷のとき、レコードのヘッド・テールを決めます。決めたときは true です。
        /// </summary>
        private bool SetMLComponetHeadTail(ref RecordHead oRecordHead)
        {
            switch (m_oMLComponentPrintInfo.PrcType)
            {
                case LAYOUT_TYPE_HEAD:
                    oRecordHead.HeadLayout = 1;
                    oRecordHead.TailLayout = 0;
                    return true;
                case LAYOUT_TYPE_TAIL:
                    oRecordHead.HeadLayout = 0;
                    oRecordHead.TailLayout = 1;
                    return true;
                default:
                    if (!m_oMLComponentPrintInfo.HeaderTailSetting)
                    {
                        oRecordHead.HeadLayout = 0;
                        oRecordHead.TailLayout = 0;
                        return true;
                    }
                    return false;
            }
        }

        /// <summary>
        /// ページの最初（bIsHead）または最後のレコードか。
        /// </summary>
        private bool SearchNewPageRecord(int nRecordNum, bool bIsHead)
        {
            return IsBoundaryRecord(m_aRecordPages, nRecordNum, bIsHead);
        }

        /// <summary>
        /// ソートカット項目の値が変わる最初（bIsHead）または最後のレコードか。
        /// </summary>
        private bool SearchSortCutItemRecord(int nRecordNum, bool bIsHead)
        {
            return IsBoundaryRecord(m_aRecordSortCutKeys, nRecordNum, bIsHead);
        }

        /// <summary>
        /// 前（bIsHead）または次のレコードと値が違うか。範囲の端のレコードは true です。
        /// </summary>
        private bool IsBoundaryRecord(List<string> aValues, int nRecordNum, bool bIsHead)
        {
            int nIndex = nRecordNum - 1;
            int nOther = bIsHead ? nIndex - 1 : nIndex + 1;
            if (nIndex < 0 || nIndex >= aValues.Count || nOther < 0 || nOther >= aValues.Count)
            {
                return true;
            }
            return aValues[nIndex] != aValues[nOther];
        }

        /// <summary>
        /// 通番の変数の値をレコードに入れます。通番の変数はまだないため、何もしません。
        /// </summary>
        private void SetSequenceValueOfRecord(bool bFirstRecord, int nFieldIndex, bool bIsLayout, VariableItem oVariableItem,
            List<VariableItem> oVariables, string[] aFields)
        {
        }

        /// <summary>
        /// 通番の変数の次の値を保存します。通番の変数はまだないため、何もしません。
        /// </summary>
        private void UpdateSequenceValue(VariableItem oVariableItem, List<VariableItem> oVariables)
        {
        }
        #endregion

        #region データの取得
        /// <summary>
        /// レコードから変数のデータを取得します。変数がないときは false です。
        /// </summary>
        private bool GetVariableData(int nLayoutType, string[] sVariableData, EnumVariableReference eVariableReference, int nVariableNumber,
            bool bIsEdit, bool bIsPrint, out VariableItem oVariableItem, out string sData)
        {
            oVariableItem = null;
            sData = string.Empty;

            MLFile oFile;
            int nFieldIndex = VARIABLE_FIELD_INDEX;
            if (eVariableReference == EnumVariableReference.Global)
            {
                oFile = m_oGlobalFile;
                nFieldIndex += LocalVariableCount;
            }
            else
            {
                oFile = (nLayoutType == LAYOUT_TYPE_HEAD) ? m_oHeadFile : (nLayoutType == LAYOUT_TYPE_TAIL) ? m_oTailFile : m_oLayoutFile;
            }
            if (oFile == null || sVariableData == null)
            {
                return false;
            }

            int nIndex = oFile.Variables.FindIndex(oItem => oItem.Number == nVariableNumber);
            if (nIndex < 0 || nFieldIndex + nIndex >= sVariableData.Length)
            {
                return false;
            }
            oVariableItem = oFile.Variables[nIndex];
            sData = sVariableData[nFieldIndex + nIndex] ?? string.Empty;
            return true;
        }

        /// <summary>
        /// オブジェクトをこのレコードで印刷するか。オブジェクトに印刷条件はないため、常に印刷します。
        /// </summary>
        private void PrintableObject(int nLayoutType, string[] sVariableData, object oDesignObject, out bool bIsPrintable)
        {
            bIsPrintable = true;
        }
        #endregion

        #region エラー
        /// <summary>
        /// エラー（警告）のキーを記録します。
        /// </summary>
        private void ShowError(string sKey, params string[] aArgs)
        {
            PrintErrorCorection.Add(sKey);
        }

        /// <summary>
        /// 例外をイベントログに書きます。
        /// </summary>
        private void PutExceptionLog(Exception oException)
        {
            TELRIVIA.MLComponent.EventLog.TryWriteEntry(oException, EventLogEntryType.Error);
        }
        #endregion
    }
}
