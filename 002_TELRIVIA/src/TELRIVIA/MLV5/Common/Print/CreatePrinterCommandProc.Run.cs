/*
 * Turns component print rows into printer command frames for a layout and its optional header and
 * tail layouts. Run sets the order: it loads the header and tail layouts, ConvertRecords rewrites
 * the caller's rows into a new memory-mapped record file, EditRecord runs, and CreateCommands
 * reads the records back to append command frames to MLComponentPrintInfo.CommandInfos.
 * ConvertRecords also fills the per-record page and sort-cut key lists that the boundary helpers
 * compare, so it must run before them. Failures become error keys in PrintErrorCorection and an
 * EnumResult, and Run turns any exception into Err05010001.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using TELRIVIA.MLComponent;
using TELRIVIA.MLV5.Common.Design.Data;
using TELRIVIA.MLV5.Common.Design.Data.Base;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Input.Data;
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

        /// <summary>コンポーネントの行の入力項目の最初の列（ページ、行、枚数、"False" の後）</summary>
        private const int ROW_FIELD_INDEX = 4;

        private string m_sLayoutPath;
        private string m_sSelectedPrinterDriver;
        private bool m_bIsMonochromeEnable;
        private bool m_bIsComponentPrint;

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

        /// <summary>
        /// Cancellation is checked once per record in CreateCommands, and a null token means the
        /// loop never stops early.
        /// </summary>
        private TargetVariableInfos m_oTargetVariableInfos = new TargetVariableInfos();
        private CancellationToken? m_oCancelToken;
        private MLComponentPrintInfo m_oMLComponentPrintInfo;

        /// <summary>
        /// Only some arguments are kept. printData stays owned by the caller, and Run disposes only
        /// the converted file that replaces it.
        /// </summary>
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
            m_oCurrentMappedFile = printData;
            m_sSelectedPrinterDriver = selectedPrinterDriver;
            m_oPrinter = printer;
            m_bIsMonochromeEnable = isMonochromeEnable;
            m_bIsComponentPrint = isComponentPrint;
            m_bFirstPageFile = isFirstPage;
            m_bFinalPageFile = isFinalPage;

            // The header/tail settings and the sorting/cut print number are read from here, so a
            // layout without InputSettings fails right here.
            m_oPrintOperationSettings = layoutFile.InputSettings.PrintOperationSettings;
            m_oMLEncoding = new MLEncoding(printer.BasicInfo.Codepage);

            // Both lists start empty, so callers can read them without a null check even when Run
            // fails early.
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
            // Global variable columns sit after these in each record, so GetVariableData adds this
            // count as their offset.
            get { return m_oLayoutFile.Variables.Count; }
        }
        #endregion

        /// <summary>
        /// 印刷コマンドを作成して MLComponentPrintInfo.CommandInfos に入れます。
        /// ヘッダ・テールのレイアウトを読み、コンポーネントの行をレコードに変換して EditRecord で編集し、
        /// レコードごとにヘッダ、本体、テールのラベルを作成します。ドキュメント印刷（DRVX）では、コマンドの代わりに
        /// ラベルのページを作成し、指定のプリンタへ印刷します。
        /// </summary>
        public EnumResult Run()
        {
            // Remember the caller's file so that the finally block disposes only the file
            // ConvertRecords created.
            MemoryMappedFile oPrintData = m_oCurrentMappedFile;
            try
            {
                HeaderTailSettings oHeaderTailSettings = m_oPrintOperationSettings.HeaderTailSettings;
                bool bHeaderTail = m_oMLComponentPrintInfo.HeaderTailSetting;
                // A header or tail layout is loaded when the component prints only that layout, or
                // when the header/tail setting is on and the layout's settings ask for that
                // output. Otherwise the field stays null and those labels are skipped.
                if (m_oMLComponentPrintInfo.PrcType == LAYOUT_TYPE_HEAD || (bHeaderTail && oHeaderTailSettings.HasHeaderOutput))
                {
                    m_oHeadFile = LoadHeadTailFile(oHeaderTailSettings.HeaderFileName);
                }
                if (m_oMLComponentPrintInfo.PrcType == LAYOUT_TYPE_TAIL || (bHeaderTail && oHeaderTailSettings.HasTailOutput))
                {
                    m_oTailFile = LoadHeadTailFile(oHeaderTailSettings.TailFileName);
                }

                // After this, m_oCurrentMappedFile is the converted file, and the record page and
                // sort-cut lists hold one entry per row.
                ConvertRecords();
                EnumResult eResult = EditRecord();
                if (eResult != EnumResult.OK)
                {
                    return eResult;
                }
                eResult = CreateCommands();
                // ドキュメント印刷（DRVX）は作成したページをプリンタへ印刷します
                return (eResult == EnumResult.OK && IsDocumentPrint) ? PrintDocumentPages() : eResult;
            }
            catch (Exception exp)
            {
                // The exception goes to the event log, and only its key reaches the result list.
                PutExceptionLog(exp);
                ShowError("Err05010001", exp.Message);
                return EnumResult.Error;
            }
            finally
            {
                // 印字データ（呼出し元のファイル）は呼出し元が破棄します
                if (m_oCurrentMappedFile != oPrintData)
                {
                    // This runs only when ConvertRecords reached its final assignment, so a
                    // failure during conversion leaves nothing of ours to dispose.
                    m_oCurrentMappedFile.Dispose();
                }
            }
        }

        #region レコードとコマンドの作成
        /// <summary>
        /// ヘッダ・テールのレイアウトを、レイアウトのフォルダからの相対パスでも読み込みます。
        /// </summary>
        private MLFile LoadHeadTailFile(string sFileName)
        {
            // A null or empty name means the layout has no such header or tail, and callers treat
            // null as absent.
            if (string.IsNullOrEmpty(sFileName))
            {
                return null;
            }
            // A relative name is resolved against the main layout's path, so header and tail files
            // can sit next to the layout.
            string sPath = Path.IsPathRooted(sFileName) ? sFileName : LibString.GetRootedPathFromBasePath(m_sLayoutPath, sFileName);
            string sError;
            FileStream oStream = File.Library.OpenMLFile(sPath, File.EnumOpenMode.Refer, out sError);
            MLFile oFile = null;
            if (oStream != null)
            {
                try
                {
                    oFile = File.Library.LoadMLFile(oStream, out sError);
                }
                finally
                {
                    // The stream is closed whether loading succeeds or throws.
                    File.Library.CloseMLFile(oStream);
                }
            }
            if (oFile == null)
            {
                // Both a failed open and a failed load end here with the library's message. Run
                // catches the exception and records Err05010001.
                throw new InvalidOperationException(sError);
            }
            return oFile;
        }

        /// <summary>
        /// コンポーネントの行 [ページ, 行, 枚数, "False", 列...] を、RecordHead の14列とレイアウトの変数の列
        /// （変数 k は入力項目の VariableNumber で結んだ列）のレコードに変換します。
        /// </summary>
        private void ConvertRecords()
        {
            ArrayOfInput oInputObjects = m_oLayoutFile.InputSettings.InputObjects;
            PrintFieldInfos oFieldInfos = PrintFieldInfos.Create(oInputObjects);
            // For each layout variable, the input column comes from the first Input object with
            // the same VariableNumber, by InputOrder. If no input matches, the value is -1, and
            // that variable's field stays empty.
            int[] aVariableColumns = m_oLayoutFile.Variables.Select(oVariable =>
            {
                Input.Data.Input oInput = oInputObjects.Where(oItem => oItem.InputObjectType == EnumInputObjectType.Input && oItem.VariableNumber == oVariable.Number)
                    .OrderBy(oItem => oItem.InputOrder).FirstOrDefault();
                return (oInput == null) ? -1 : oFieldInfos.Fields[oInput.ObjectID];
            }).ToArray();
            // Only flagged inputs that have a field column take part, and their order sets the
            // order of the joined key.
            int[] aSortCutKeyColumns = oInputObjects.Where(oItem => oItem.IsSortingCutHeaderTailKey && oFieldInfos.Fields.ContainsKey(oItem.ObjectID))
                .Select(oItem => oFieldInfos.Fields[oItem.ObjectID]).ToArray();
            // カットポーズの枚数：マルチカット、なければ枚数指定のソーティング／カットの枚数
            int nCutQty = (m_oMLComponentPrintInfo.MultiCut > 0) ? m_oMLComponentPrintInfo.MultiCut : m_oPrintOperationSettings.PrintSettings.PrintNumber;

            // The 1024000-byte starting size is only initial capacity, because WriteLine moves the
            // data into a larger file when a record does not fit.
            MemoryMappedFile oFile = MemoryMappedFile.CreateNew(Path.GetRandomFileName(), 1024000L);
            MemoryMappedViewStream oWriter = oFile.CreateViewStream();
            try
            {
                using (MemoryMappedViewStream oReader = m_oCurrentMappedFile.CreateViewStream())
                {
                    while (!MemoryMappedStreamController.EndOfData(oReader))
                    {
                        string[] aRow = MemoryMappedStreamController.ReadFields(oReader);
                        // Each record has the RecordHead columns followed by one column per layout
                        // variable. Every field starts as an empty string, so unmapped variables
                        // and unset head columns are never null.
                        string[] aFields = Enumerable.Repeat(string.Empty, VARIABLE_FIELD_INDEX + aVariableColumns.Length).ToArray();
                        // The record number is 1-based and sequential, because the page list grows
                        // by one per row. The first row gets "1", the second "2", and so on.
                        aFields[0] = (m_aRecordPages.Count + 1).ToString();
                        aFields[1] = aRow[0];
                        aFields[2] = aRow[1];
                        aFields[3] = aRow[2];
                        aFields[4] = nCutQty.ToString();
                        for (int k = 0; k < aVariableColumns.Length; k++)
                        {
                            if (aVariableColumns[k] >= 0)
                            {
                                // Row columns are offset by the four leading items. If variable 0
                                // maps to input column 1 in the row ["3","1","2","False","A","B"],
                                // the field at VARIABLE_FIELD_INDEX gets aRow[5], which is "B".
                                aFields[VARIABLE_FIELD_INDEX + k] = aRow[ROW_FIELD_INDEX + aVariableColumns[k]] ?? string.Empty;
                            }
                        }
                        m_aRecordPages.Add(aRow[0]);
                        // Keys are compared as whole strings, so a tab join makes a record a
                        // sort-cut boundary when any key column changes.
                        m_aRecordSortCutKeys.Add(string.Join("\t", aSortCutKeyColumns.Select(nColumn => aRow[ROW_FIELD_INDEX + nColumn])));
                        // Both arguments are passed by ref because WriteLine may swap in a larger
                        // file and view. oFile and oWriter then point to the new ones.
                        MemoryMappedStreamController.WriteLine(ref oFile, ref oWriter, LibString.MakeSeparatorText(aFields, ',', '"', true, true));
                    }
                }
            }
            finally
            {
                // This disposes the view that is current after any growth. The file stays open as
                // the new record source.
                oWriter.Dispose();
            }
            // Begin is 0, meaning the range starts before record 1. End is the last record number.
            m_oCurrentMappedFile = oFile;
            m_nBeginRecordNumber = 0;
            m_nEndRecordNumber = m_aRecordPages.Count;
        }

        /// <summary>
        /// 編集したレコードごとに、ヘッダ（HeadLayout &gt; 0）、本体（レイアウトの印刷のとき）、
        /// テール（TailLayout &gt; 0）のラベルのコマンドを作成します。ヘッダ・テールは1枚です。
        /// </summary>
        private EnumResult CreateCommands()
        {
            // 前回のコマンドの再利用はレイアウトごと（オブジェクト名が重なるため）
            BodyCommandBuilder oBodyBuilder = new BodyCommandBuilder(m_oPrinter) { IsPreviousCommandDiversion = true };
            BodyCommandBuilder oHeadBuilder = new BodyCommandBuilder(m_oPrinter) { IsPreviousCommandDiversion = true };
            BodyCommandBuilder oTailBuilder = new BodyCommandBuilder(m_oPrinter) { IsPreviousCommandDiversion = true };
            // This flag is shared across every record and layout type, so only the very first
            // label, or the front side of a two-sided first label, gets the first-label frame
            // header and overlay save.
            bool bIsFirstLabel = true;
            using (MemoryMappedViewStream oReader = m_oCurrentMappedFile.CreateViewStream())
            {
                while (!MemoryMappedStreamController.EndOfData(oReader))
                {
                    string[] aFields = MemoryMappedStreamController.ReadFields(oReader);
                    RecordHead oRecordHead = new RecordHead(aFields);
                    // A header label is always one copy and needs both the record's HeadLayout
                    // flag and a loaded header file.
                    if (oRecordHead.HeadLayout > 0 && m_oHeadFile != null
                        && !AddLabel(LAYOUT_TYPE_HEAD, m_oHeadFile, oHeadBuilder, oRecordHead, aFields, 1, ref bIsFirstLabel))
                    {
                        return EnumResult.Error;
                    }
                    // Body labels are made only when the component prints the main layout, with
                    // the record's own print quantity.
                    if (m_oMLComponentPrintInfo.PrcType == LAYOUT_TYPE_BODY
                        && !AddLabel(LAYOUT_TYPE_BODY, m_oLayoutFile, oBodyBuilder, oRecordHead, aFields, oRecordHead.PrintQty, ref bIsFirstLabel))
                    {
                        return EnumResult.Error;
                    }
                    if (oRecordHead.TailLayout > 0 && m_oTailFile != null
                        && !AddLabel(LAYOUT_TYPE_TAIL, m_oTailFile, oTailBuilder, oRecordHead, aFields, 1, ref bIsFirstLabel))
                    {
                        return EnumResult.Error;
                    }
                    // Cancellation is checked only after all of a record's labels are added, so a
                    // record's labels are never cut in half.
                    if (m_oCancelToken != null && m_oCancelToken.Value.IsCancellationRequested)
                    {
                        ShowError("Wrn99000001");
                        return EnumResult.Cancel;
                    }
                }
            }
            return EnumResult.OK;
        }

        /// <summary>
        /// 1ラベル分（両面のレイアウトは表と裏の2件）のフレームと本文を CommandInfos に追加します。
        /// </summary>
        private bool AddLabel(int nLayoutType, MLFile oFile, BodyCommandBuilder oBuilder, RecordHead oRecordHead, string[] aFields,
            int nQty, ref bool bIsFirstLabel)
        {
            // Document printing makes pages instead of commands, so none of the frame logic below
            // applies.
            if (IsDocumentPrint)
            {
                return AddDocumentPages(nLayoutType, oFile, aFields, nQty);
            }
            bool bIsBothSide = oFile.DesignSettings.PrinterBothSide;
            // A two-sided layout adds two command entries, front first and back second. Each has
            // only the objects of that side.
            foreach (bool bIsBack in bIsBothSide ? new[] { false, true } : new[] { false })
            {
                MemoryStream oBody = new MemoryStream();
                foreach (DesignObjectBase oObject in oFile.DesignObjects.Where(oItem => oItem.IsBackSide == bIsBack))
                {
                    string[] aData;
                    if (!GetObjectData(nLayoutType, oObject, aFields, out aData))
                    {
                        return false;
                    }
                    byte[] baCommand;
                    try
                    {
                        // Only the first value of the object's data is printed.
                        baCommand = oBuilder.Build(oObject, aData[0], oFile.DesignSettings);
                    }
                    catch (BodyCommandBuilderException)
                    {
                        ShowUnsupportedSymbolError(oObject);
                        return false;
                    }
                    oBody.Write(baCommand, 0, baCommand.Length);
                }
                // nQty goes into both the frame header and the footer, so a body label with
                // PrintQty 3 is one command entry repeated by the printer, not three entries.
                m_oMLComponentPrintInfo.CommandInfos.Add(new MLComponentCommandInfo(
                    m_oMLComponentPrintInfo.GetFrameHeader(m_oPrinter, oRecordHead, nQty, bIsFirstLabel),
                    oBody.ToArray(),
                    m_oMLComponentPrintInfo.GetFrameFooter(m_oPrinter, nQty))
                {
                    FormoverlayClear = m_oMLComponentPrintInfo.IsFormoverlaySave(bIsFirstLabel),
                    IsBothSide = bIsBothSide,
                    IsBackCommand = bIsBack
                });
                // This is cleared after the front side, so the back side of the first label is not
                // treated as first.
                bIsFirstLabel = false;
            }
            return true;
        }

        /// <summary>
        /// オブジェクト（2次元シンボルまたは合成シンボル）の印字データを取得します。
        /// </summary>
        private bool GetObjectData(int nLayoutType, DesignObjectBase oObject, string[] aFields, out string[] aData)
        {
            // Any object that is not a TwoDimensionCode is cast to CompositeSymbol, so only these
            // two object types can reach this point.
            return (oObject is TwoDimensionCode)
                ? GetTwoDimensionCodeData(nLayoutType, (TwoDimensionCode)oObject, aFields, true, out aData)
                : GetCompositeSymbolData(nLayoutType, (CompositeSymbol)oObject, aFields, true, out aData);
        }

        /// <summary>
        /// 機種が対応していないシンボルのエラーを記録します。
        /// </summary>
        private void ShowUnsupportedSymbolError(DesignObjectBase oObject)
        {
            ShowError((oObject is TwoDimensionCode) ? "Err07040101" : "Err07050101", oObject.Name);
        }
        #endregion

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
            // When it returns true, the record's head and tail flags are fixed here. When it
            // returns false, which happens only for a body print with the header/tail setting on,
            // the caller decides them.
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
            // Record numbers are 1-based, so record n is at list index n-1.
            int nIndex = nRecordNum - 1;
            int nOther = bIsHead ? nIndex - 1 : nIndex + 1;
            // A record whose neighbour is outside the list counts as a boundary, so the first
            // record is always a head and the last is always a tail.
            if (nIndex < 0 || nIndex >= aValues.Count || nOther < 0 || nOther >= aValues.Count)
            {
                return true;
            }
            // With pages ["1","1","2"], record 2 as head compares index 1 with 0 ("1" vs "1") and
            // returns false. Record 3 as head compares "2" with "1" and returns true.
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
            // Global variables come from the common file, and their columns follow all layout
            // variable columns.
            if (eVariableReference == EnumVariableReference.Global)
            {
                oFile = m_oGlobalFile;
                nFieldIndex += LocalVariableCount;
            }
            else
            {
                // Local variables are looked up in the layout of the label being built, either the
                // header, the tail or the main layout.
                oFile = (nLayoutType == LAYOUT_TYPE_HEAD) ? m_oHeadFile : (nLayoutType == LAYOUT_TYPE_TAIL) ? m_oTailFile : m_oLayoutFile;
            }
            if (oFile == null || sVariableData == null)
            {
                return false;
            }

            // The column is the variable's position in that file's list, not its Number. Variable
            // number 7 at position 2 reads column VARIABLE_FIELD_INDEX+2, and as a global with 5
            // layout variables it reads VARIABLE_FIELD_INDEX+7.
            int nIndex = oFile.Variables.FindIndex(oItem => oItem.Number == nVariableNumber);
            // A variable not found, or a record too short for its column, gives false with empty
            // data and a null item.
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
            // Only the key is added, in call order, so the last added key is the one read as the
            // result code.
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
