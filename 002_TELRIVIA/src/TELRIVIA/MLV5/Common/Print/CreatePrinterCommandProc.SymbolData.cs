/*
 * Builds the data string that a printer command carries for a two-dimensional symbol or a
 * composite symbol on a layout, and returns it as the single element of an out array. Each method
 * looks up the printer's Symbol entry for the object's type, then takes either fixed paste data or
 * variable data from GetVariableData. GS1 AI variable data is normalized through the variable's
 * AIEdit, prefixes and suffixes are added, and trailing spaces may be trimmed. When the layout
 * file is version 9 or later and the error settings ask for it, an optional drawing check builds
 * the symbol with the printer's encoding and rejects data it cannot draw. Both methods share the
 * layout file, printer, encoding, settings and StringBuilder fields, and each writes its result in
 * a finally block, so the out array holds the current string on every return path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TELRIVIA.MLV5.Common.Printer;
using TELRIVIA.MLV5.Common.Printer.Data;
using TELRIVIA.MLV5.Common.Variable;
using TELRIVIA.MLV5.Common.Variable.Data;
using TELRIVIA.MLV5.Common.Design;
using TELRIVIA.MLV5.Common.Design.Data;
using TELRIVIA.MLV5.Common.Design.Data.Base;
using TELRIVIA.MLV5.Common.File;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Input.Data;
using TELRIVIA.MLV5.Common.App;
using Telrivia.Designer.Drawing;

namespace TELRIVIA.MLV5.Common.Print
{
    public partial class CreatePrinterCommandProc
    {
        /// <summary>レイアウトファイル情報</summary>
        private MLFile m_oLayoutFile;

        /// <summary>プリンタ情報</summary>
        private Printer.Printer m_oPrinter;

        /// <summary>コマンドを固定か可変かを区別をつける</summary>
        private bool m_bIsGenerateFixedDataCommands;

        /// <summary>
        /// Encoding wrapper passed to AIEdit.MakeBarcodeString, and used by the composite drawing
        /// check to decode the first component's bytes back into text.
        /// </summary>
        private MLEncoding m_oMLEncoding;

        /// <summary>印刷操作設定情報</summary>
        private PrintOperationSettings m_oPrintOperationSettings;

        /// <summary>
        /// Scratch buffer shared by both methods. Each use clears it first and reads it with
        /// ToString before the next use, so no content carries over between steps.
        /// </summary>
        private StringBuilder m_oStringBuilder = new StringBuilder();

        #region コード生成(シンボル/２次元シンボル)
        private bool GetTwoDimensionCodeData(int nLayoutType, TwoDimensionCode oTwoDimensionCode, string[] sVariableData, bool bIsVariableLabel, out string[] oData)
        {
            // The array is created before the try, so the finally block can always write into it.
            oData = new string[1];

            string sRet = string.Empty;

            try
            {
                // The first printer symbol whose basic type equals the object's code type supplies
                // VariableLength, InCharRange and the drawing parameters used below.
                Symbol oSymbol = m_oPrinter.PrinterInfo.Symbols
                   .Where(oItem => oItem.SymbolBasic.Type == oTwoDimensionCode.TwoDimensionCodeType).FirstOrDefault();

                if (oSymbol == null)
                {
                    ShowError("Err07040101", oTwoDimensionCode.Name);
                    return false;
                }

                VariableItem oVariableItem = null;

                // The AI conversion error mode and the drawing check apply only when this flag is
                // true. With no layout file loaded, the flag stays false.
                bool bIsFileVer9AtLeast = false;
                if (m_oLayoutFile != null)
                {
                    bIsFileVer9AtLeast = m_oLayoutFile.IsFileVersionAtLeast(9, EnumMLFileFormat.MLV6, true);
                }

                // Fixed data is used as pasted, without VariablePrefix or VariableSuffix. The skip
                // flag is reset on every call so that a value left from an earlier call does not
                // persist.
                if (oTwoDimensionCode.DataType == EnumDataType.Fix)
                {
                    sRet = oTwoDimensionCode.PasteData;
                    oTwoDimensionCode.IsSkipPregenerateObject = false;
                    // On a variable label in fixed-command generation, a fixed object that has an
                    // UnderlyingObject is marked to be skipped. The method returns at once, and
                    // oData[0] still receives PasteData.
                    if (m_bIsGenerateFixedDataCommands && bIsVariableLabel && !string.IsNullOrEmpty(oTwoDimensionCode.UnderlyingObject))
                    {
                        oTwoDimensionCode.IsSkipPregenerateObject = true;
                        return true;
                    }
                }
                else
                {
                    //プレビューモードならば、変数データのゆくえを待たない
                    if (m_bIsGenerateFixedDataCommands)
                    {
                        // The placeholder goes out through the finally block. No variable lookup,
                        // trimming or drawing check runs for it.
                        sRet = "@NOT_PRINT_ITEM@";
                        return true;
                    }

                    if (!GetVariableData(nLayoutType, sVariableData, oTwoDimensionCode.VariableReference, oTwoDimensionCode.VariableNumber, true, true, out oVariableItem, out sRet))
                    {
                        // The message depends on whether the reference is global. In both cases
                        // oData[0] keeps whatever GetVariableData wrote to sRet.
                        if (oTwoDimensionCode.VariableReference == EnumVariableReference.Global)
                        {
                            ShowError("Cmp00000321");
                        }
                        else
                        {
                            ShowError("Cmp00000320");
                        }
                        return false;
                    }

                    // シンボルタイプがGS1/AIデータ(AI括弧なし)場合
                    if (oVariableItem.Type == EnumVariableType.Symbol && oVariableItem.SymbolSettings.SymbolType == EnumSymbolSettingType.AI)
                    {
                        // データバーの場合、０１ＡＩが補充されているかどうか

                        bool isDataBar = false;
                        // Only one of these four flags can be set, and they tell MakeBarcodeString
                        // which symbol family it is normalizing for. Types outside these lists
                        // leave all four false.
                        bool isDataBarTruncated = false;
                        bool isDataMatrix = false;
                        bool isQrCode = false;

                        // The Expanded family, including the stacked and composite variants, is
                        // the first group. The Omnidirectional, Truncated, Stacked and Limited
                        // variants form the second group.
                        if (oTwoDimensionCode.TwoDimensionCodeType == EnumSymbolTypes.Gs1DataBar_Expanded ||
                            oTwoDimensionCode.TwoDimensionCodeType == EnumSymbolTypes.Gs1DataBar_ExpandedStacked ||
                            oTwoDimensionCode.TwoDimensionCodeType == EnumSymbolTypes.Gs1DataBar_ExpandedComposite ||
                            oTwoDimensionCode.TwoDimensionCodeType == EnumSymbolTypes.Gs1DataBar_ExpandedStackedComposite)
                        {
                            isDataBar = true;
                        }
                        else if (oTwoDimensionCode.TwoDimensionCodeType == EnumSymbolTypes.Gs1DataBar_Omnidirectional ||
                            oTwoDimensionCode.TwoDimensionCodeType == EnumSymbolTypes.Gs1DataBar_Truncated ||
                            oTwoDimensionCode.TwoDimensionCodeType == EnumSymbolTypes.Gs1DataBar_StackedOmnidirectional ||
                            oTwoDimensionCode.TwoDimensionCodeType == EnumSymbolTypes.Gs1DataBar_Stacked ||
                            oTwoDimensionCode.TwoDimensionCodeType == EnumSymbolTypes.Gs1DataBar_Limited)
                        {
                            isDataBarTruncated = true;
                        }
                        else if (oTwoDimensionCode.TwoDimensionCodeType == EnumSymbolTypes.Gs1_DataMatrix)
                        {
                            isDataMatrix = true;
                        }
                        else if (oTwoDimensionCode.TwoDimensionCodeType == EnumSymbolTypes.Gs1_QrCode)
                        {
                            isQrCode = true;
                        }

                        // GS1/AIデータ(AI括弧なし)を対象のシンボルに合わせて正規化
                        string edited;
                        string message;
                        // If normalization fails and the strict AI conversion setting applies on a
                        // version 9 or later file, the method fails with the unconverted data in
                        // oData[0]. Otherwise it warns and continues with an empty string.
                        if (!oVariableItem.GetAIEdit().MakeBarcodeString(m_oMLEncoding, sRet,
                            isDataBar, isDataBarTruncated, isDataMatrix, isQrCode, false,
                            out edited, out message))
                        {
                            if (bIsFileVer9AtLeast && m_oPrintOperationSettings.ErrorSettings.IsAIDataConvert)
                            {
                                ShowError("Err07010102", oVariableItem.Name);
                                return false;
                            }
                            else
                            {
                                edited = string.Empty;
                                ShowError("Wrn07010102", oVariableItem.Name);
                            }
                        }
                        // 正規化したＡＩデータで置換
                        sRet = edited;
                    }

                    // Prefix and suffix wrap the variable data, including AI-normalized data. For
                    // example, prefix "[", data "123" and suffix "]" give "[123]".
                    m_oStringBuilder.Length = 0;
                    m_oStringBuilder.Append(oTwoDimensionCode.VariablePrefix);
                    m_oStringBuilder.Append(sRet);
                    m_oStringBuilder.Append(oTwoDimensionCode.VariableSuffix);
                    sRet = m_oStringBuilder.ToString();
                }

                //変数長さの場合にスペースカットする
                if (oSymbol.VariableLength && oTwoDimensionCode.IsRemoveTrailingSpaces)
                {
                    bool bIsBinaryData = false;
                    if (oTwoDimensionCode.DataType == EnumDataType.Variable 
                        && oVariableItem != null && oVariableItem.IsBinaryData 
                        && !string.IsNullOrEmpty(sRet) && sRet[sRet.Length - 1] == '\u0005')
                    {
                        bIsBinaryData = true;
                        sRet = sRet.Remove(sRet.Length - 1);
                    }
                    sRet = sRet.TrimEnd();
                    if (bIsBinaryData)
                    {
                        m_oStringBuilder.Clear();
                        m_oStringBuilder.Append(sRet);
                        m_oStringBuilder.Append('\u0005');
                        sRet = m_oStringBuilder.ToString();
                    }
                }

                #region "記号描画チェック"

                //記号描画チェック(印刷処理を実行時のみ)
                if (bIsFileVer9AtLeast
                    && m_oPrintOperationSettings.ErrorSettings.IsSymbolDrawing
                    && !m_bIsGenerateFixedDataCommands)
                {
                    bool bIsSuccess = false;
                    try
                    {
                        // Any exception from PrintableObject is ignored. If that leaves bIsSuccess
                        // false, the whole drawing check is skipped and the method returns true.
                        PrintableObject(nLayoutType, sVariableData, oTwoDimensionCode, out bIsSuccess);
                    }
                    catch
                    {
                    }

                    // 記号描画
                    if (bIsSuccess)
                    {
                        Encoding oTargetEnc;
                        BaseQRSettings oBaseQRSettings = oTwoDimensionCode.TwoDimensionCodeSettings as BaseQRSettings;
                        // && binds tighter than ||. The result is true for QR settings in binary
                        // input mode, and also for GS1QR or RMQR settings whatever their input
                        // mode. Only these settings let DataEncoding override the printer code
                        // page.
                        bool isBinaryDataSetting =
                            oBaseQRSettings != null && oBaseQRSettings.InputMode == EnumInputMode.Binary
                            || oBaseQRSettings is GS1QRSettings
                            || oBaseQRSettings is RMQRSettings;

                        try
                        {
                            // 漢字モードの場合エンコードでByte列を生成
                            if (m_oPrinter == null || m_oPrinter.BasicInfo == null || m_oPrinter.BasicInfo.Codepage == null)
                            {
                                oTargetEnc = Encoding.Default;
                            }
                            else
                            {
                                oTargetEnc = Encoding.GetEncoding(m_oPrinter.BasicInfo.Codepage);
                                if (isBinaryDataSetting)
                                {
                                    // A DataEncoding other than the three listed keeps the printer
                                    // code page encoding.
                                    switch (oBaseQRSettings?.DataEncoding)
                                    {
                                        case EnumDataEncoding.ShiftJIS:
                                            oTargetEnc = Encoding.GetEncoding(932);
                                            break;
                                        case EnumDataEncoding.IBM00858:
                                            oTargetEnc = Encoding.GetEncoding("IBM00858");
                                            break;
                                        case EnumDataEncoding.UTF8:
                                            oTargetEnc = Encoding.UTF8;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            oTargetEnc = Encoding.Default;
                        }

                        try
                        {
                            // Any exception in this block, whether from encoding,
                            // ValidateSymbolData or the InCharRange test, is reported as
                            // Err07010105 and makes the method return false.
                            byte[] baData = oTargetEnc.GetBytes(sRet);

                            LibUI.ValidateSymbolData(baData, oTwoDimensionCode.Name, oTwoDimensionCode, oTargetEnc);

                            bool valid = true;
                            // The bytes are tested against the printer symbol's allowed character
                            // range with the default Code 128 type argument. A failure is turned
                            // into an exception so that the shared catch reports it.
                            if (!oSymbol.InCharRange(baData, EnumCode128Types.Default))
                            {
                                valid = false;
                            }
                            if (!valid)
                            {
                                throw new InvalidOperationException("SymbolDrawingError_TwoDimensionCode");
                            }
                        }
                        catch
                        {
                            ShowError("Err07010105", oTwoDimensionCode.Name);
                            return false;
                        }
                        // 改行を考慮したシンボル描画チェック
                        byte[] oDrawByte = oTwoDimensionCode.GetSymbolDrawingCheckByte(sRet, oTargetEnc, false);
                        object oMSymbol = oTwoDimensionCode.GetSymbol(oDrawByte, m_oPrinter, false);

                        // Each symbol family gets its sizing values from the matching settings
                        // class, with fixed fallbacks when the settings type does not match. A
                        // nonzero drawing result is reported as Err07010105. Symbol objects of any
                        // other type pass without a drawing test.
                        if (oMSymbol is QRSymbol)
                        {
                            QRSymbol oQRSymbol = oMSymbol as QRSymbol;
                            int nCellSize;
                            int nVersion;
                            object oSetting = oTwoDimensionCode.TwoDimensionCodeSettings;
                            if (oSetting is QRModelOneSettings)
                            {
                                nCellSize = ((QRModelOneSettings)oSetting).CellSize;
                                nVersion = ((QRModelOneSettings)oSetting).Version;
                            }
                            else if (oSetting is QRModelTwoSettings)
                            {
                                nCellSize = ((QRModelTwoSettings)oSetting).CellSize;
                                nVersion = ((QRModelTwoSettings)oSetting).Version;
                            }
                            else if (oSetting is MicroQRSettings)
                            {
                                nCellSize = ((MicroQRSettings)oSetting).CellSize;
                                nVersion = ((MicroQRSettings)oSetting).Version;
                            }
                            else if (oSetting is SecurityQRSettings)
                            {
                                nCellSize = ((SecurityQRSettings)oSetting).CellSize;
                                nVersion = ((SecurityQRSettings)oSetting).Version;
                            }
                            else if (oSetting is GS1QRSettings)
                            {
                                nCellSize = ((GS1QRSettings)oSetting).CellSize;
                                nVersion = ((GS1QRSettings)oSetting).Version;
                            }
                            else if (oSetting is RMQRSettings)
                            {
                                nCellSize = ((RMQRSettings)oSetting).CellSize;
                                // The rMQR version is stored as a non-integer value and is cast to
                                // int for GetSymbolDrawingResult.
                                nVersion = (int)((RMQRSettings)oSetting).Version;
                            }
                            else
                            {
                                // Unrecognized QR settings fall back to cell size 1 and version 0.
                                nCellSize = 1;
                                nVersion = 0;
                            }

                            if (oQRSymbol.GetSymbolDrawingResult(nCellSize, nVersion) != 0)
                            {
                                ShowError("Err07010105", oTwoDimensionCode.Name);
                                return false;
                            }
                        }
                        else if (oMSymbol is Pdf417Symbol)
                        {
                            Pdf417Symbol oPdf417Symbol = oMSymbol as Pdf417Symbol;
                            int nMinModuleWidth;
                            int nMinModulePitch;
                            object oSetting = oTwoDimensionCode.TwoDimensionCodeSettings;
                            if (oSetting is PDF417Settings)
                            {
                                PDF417Settings s = (PDF417Settings)oSetting;
                                nMinModuleWidth = s.MinModuleWidth;
                                nMinModulePitch = s.MinModulePitch;
                            }
                            else if (oSetting is MicroPDFSettings)
                            {
                                MicroPDFSettings s = (MicroPDFSettings)oSetting;
                                nMinModuleWidth = s.MinModuleWidth;
                                nMinModulePitch = s.MinModulePitch;
                            }
                            else
                            {
                                // Settings that are neither PDF417 nor MicroPDF fall back to a
                                // module width and pitch of 1.
                                nMinModuleWidth = 1;
                                nMinModulePitch = 1;
                            }

                            if (oPdf417Symbol.GetSymbolDrawingResult(nMinModuleWidth, nMinModulePitch) != 0)
                            {
                                ShowError("Err07010105", oTwoDimensionCode.Name);
                                return false;
                            }
                        }
                        else if (oMSymbol is DataMatrixSymbol)
                        {
                            DataMatrixSymbol oDataMatrixSymbol = oMSymbol as DataMatrixSymbol;
                            int nCellSizeWidth;
                            int nCellSizeHeight;
                            object oSetting = oTwoDimensionCode.TwoDimensionCodeSettings;
                            if (oSetting is BaseDataMatrixSettings)
                            {
                                BaseDataMatrixSettings s = (BaseDataMatrixSettings)oSetting;
                                // The horizontal and vertical cell sizes of the Data Matrix
                                // settings are passed as width and height.
                                nCellSizeWidth = s.CellSizeH;
                                nCellSizeHeight = s.CellSizeV;
                            }
                            else
                            {
                                nCellSizeWidth = 1;
                                nCellSizeHeight = 1;
                            }

                            if (oDataMatrixSymbol.GetSymbolDrawingResult(nCellSizeWidth, nCellSizeHeight) != 0)
                            {
                                ShowError("Err07010105", oTwoDimensionCode.Name);
                                return false;
                            }
                        }
                        else if (oMSymbol is MaxiSymbol)
                        {
                            // MaxiCode's drawing result needs no size arguments.
                            if ((oMSymbol as MaxiSymbol).GetSymbolDrawingResult() != 0)
                            {
                                ShowError("Err07010105", oTwoDimensionCode.Name);
                                return false;
                            }
                        }
                    }
                }
                #endregion

                return true;
            }
            finally
            {
                // Runs on every exit, whether a return or an exception, so oData[0] always
                // reflects sRet at that moment.
                oData[0] = sRet;
            }
        }
        #endregion

        #region コード生成(コンポジットシンボル)
        /// <summary>
        /// Builds a composite symbol's data as the first component, followed by '|' and the second
        /// component when the second is non-empty. Returns false after ShowError, true otherwise,
        /// and writes sRet to oData[0] in the finally block on every exit.
        /// </summary>
        private bool GetCompositeSymbolData(int nLayoutType, CompositeSymbol oCompositeSymbol, string[] sVariableData, bool bIsVariableLabel, out string[] oData)
        {
            oData = new string[1];

            string sRet = string.Empty;

            try
            {
                Symbol oSymbol = m_oPrinter.PrinterInfo.Symbols
                   .Where(oItem => oItem.SymbolBasic.Type == oCompositeSymbol.CompositeType).FirstOrDefault();

                // A missing printer symbol for the composite type is reported with the
                // composite-specific message code.
                if (oSymbol == null)
                {
                    ShowError("Err07050101", oCompositeSymbol.Name);
                    return false;
                }

                string sData1 = string.Empty;
                string sData2 = string.Empty;
                VariableItem oVariableItem1 = null;
                VariableItem oVariableItem2 = null;

                bool bIsFileVer9AtLeast = false;
                if (m_oLayoutFile != null)
                {
                    bIsFileVer9AtLeast = m_oLayoutFile.IsFileVersionAtLeast(9, EnumMLFileFormat.MLV6, true);
                }

                // Fixed composites take both paste strings as they are. In the skip case the
                // method returns before sRet is assigned, so oData[0] is an empty string.
                if (oCompositeSymbol.DataType == EnumDataType.Fix)
                {
                    sData1 = oCompositeSymbol.PasteData1;
                    sData2 = oCompositeSymbol.PasteData2;
                    oCompositeSymbol.IsSkipPregenerateObject = false;
                    if (m_bIsGenerateFixedDataCommands && bIsVariableLabel && !string.IsNullOrEmpty(oCompositeSymbol.UnderlyingObject))
                    {
                        oCompositeSymbol.IsSkipPregenerateObject = true;
                        return true;
                    }
                }
                else
                {
                    //プレビューモードならば、変数データのゆくえを待たない
                    if (m_bIsGenerateFixedDataCommands)
                    {
                        // In fixed-command generation, a variable composite yields only the
                        // placeholder.
                        sRet = "@NOT_PRINT_ITEM@";
                        return true;
                    }

                    // bIsFound becomes true when either component's variable lookup succeeds. The
                    // method fails only when both lookups fail.
                    bool bIsFound = false;
                    bool bAIConvertSkip = false;

                    // 第1シンボルの編集用データを取得
                    if (!GetVariableData(nLayoutType, sVariableData, oCompositeSymbol.VariableReference1, oCompositeSymbol.VariableNumber1, true, true,
                        out oVariableItem1, out sData1))
                    {
                        sData1 = string.Empty;
                    }
                    else
                    {
                        bIsFound = true;

                        if (oVariableItem1.Type == EnumVariableType.Symbol && oVariableItem1.SymbolSettings.SymbolType == EnumSymbolSettingType.AI)
                        {
                            // データバーの場合、０１ＡＩが補充されているかどうか

                            bool isDataBar = false;
                            bool isDataBarTruncated = false;

                            // The composite variants of Omnidirectional, Truncated, Stacked and
                            // Limited count as the truncated group here. Data Matrix and QR flags
                            // are not used for composites.
                            if (oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_Expanded ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_ExpandedStacked ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_ExpandedComposite ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_ExpandedStackedComposite)
                            {
                                isDataBar = true;
                            }
                            else if (oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_OmnidirectionalComposite ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_TruncatedComposite ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_StackedOmnidirectionalComposite ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_StackedComposite ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_LimitedComposite)
                            {
                                isDataBarTruncated = true;
                            }

                            // GS1/AIデータ構成0の省略対応
                            AIEdit oAIEdit = oVariableItem1.GetAIEdit();
                            // For the truncated group, data that is not only AI "01" clears the
                            // first component. It also sets bAIConvertSkip, which later forces the
                            // second component to empty without a lookup.
                            if (isDataBarTruncated && oAIEdit != null && !oAIEdit.IsOnlyAIContained(sData1, "01"))
                            {
                                bAIConvertSkip = true;
                                sData1 = string.Empty;
                            }

                            // シンボルタイプがGS1/AIデータ(AI括弧なし)場合
                            // GS1/AIデータ(AI括弧なし)を対象のシンボルに合わせて正規化
                            string edited;
                            string message;
                            // Normalization runs even when the data was just cleared. A failure
                            // either ends the method under the strict version 9 setting, or warns
                            // and leaves the component empty.
                            if (!oAIEdit.MakeBarcodeString(m_oMLEncoding, sData1,
                                isDataBar, isDataBarTruncated, false, false, false,
                                out edited, out message))
                            {
                                if (bIsFileVer9AtLeast && m_oPrintOperationSettings.ErrorSettings.IsAIDataConvert)
                                {
                                    ShowError("Err07010102", oVariableItem1.Name);
                                    return false;
                                }
                                else
                                {
                                    edited = string.Empty;
                                    ShowError("Wrn07010102", oVariableItem1.Name);
                                }
                            }
                            // 正規化したＡＩデータで置換
                            sData1 = edited;
                        }
                    }

                    // The second component is left empty when the first component's AI check asked
                    // for a skip, or when its own lookup fails.
                    if (bAIConvertSkip
                        || !GetVariableData(nLayoutType, sVariableData, oCompositeSymbol.VariableReference2, oCompositeSymbol.VariableNumber2, true, true,
                        out oVariableItem2, out sData2))
                    {
                        sData2 = string.Empty;
                    }
                    else
                    {
                        bIsFound = true;

                        // The second component gets the same AI normalization, without the AI "01"
                        // check applied to the first component.
                        if (oVariableItem2.Type == EnumVariableType.Symbol && oVariableItem2.Type == EnumVariableType.Symbol && oVariableItem2.SymbolSettings.SymbolType == EnumSymbolSettingType.AI)
                        {
                            // データバーの場合、０１ＡＩが補充されているかどうか

                            bool isDataBar = false;
                            bool isDataBarTruncated = false;

                            if (oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_Expanded ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_ExpandedStacked ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_ExpandedComposite ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_ExpandedStackedComposite)
                            {
                                isDataBar = true;
                            }
                            else if (oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_OmnidirectionalComposite ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_TruncatedComposite ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_StackedOmnidirectionalComposite ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_StackedComposite ||
                                oCompositeSymbol.CompositeType == EnumSymbolTypes.Gs1DataBar_LimitedComposite)
                            {
                                isDataBarTruncated = true;
                            }

                            // シンボルタイプがGS1/AIデータ(AI括弧なし)場合
                            // GS1/AIデータ(AI括弧なし)を対象のシンボルに合わせて正規化
                            string edited;
                            string message;
                            if (!oVariableItem2.GetAIEdit().MakeBarcodeString(m_oMLEncoding, sData2,
                                isDataBar, isDataBarTruncated, false, false, false,
                                out edited, out message))
                            {
                                if (bIsFileVer9AtLeast && m_oPrintOperationSettings.ErrorSettings.IsAIDataConvert)
                                {
                                    ShowError("Err07010102", oVariableItem2.Name);
                                    return false;
                                }
                                else
                                {
                                    edited = string.Empty;
                                    ShowError("Wrn07010102", oVariableItem2.Name);
                                }
                            }
                            // 正規化したＡＩデータで置換
                            sData2 = edited;
                        }
                    }

                    if (!bIsFound)
                    {
                        // When neither component was found, the message is chosen by the second
                        // component's variable reference.
                        if (oCompositeSymbol.VariableReference2 == EnumVariableReference.Global)
                        {
                            ShowError("Cmp00000321");
                        }
                        else
                        {
                            ShowError("Cmp00000320");
                        }
                        return false;
                    }
                }

                // This flag is computed before trimming. A second component made only of spaces
                // still counts as present, so it adds the '|' separator even after it has been
                // trimmed to empty.
                bool bIsData2Exists = !string.IsNullOrEmpty(sData2);

                //変数長さの場合にスペースカットする
                if (oSymbol.VariableLength && oCompositeSymbol.IsRemoveTrailingSpaces)
                {
                    // Without a second component, the first component is trimmed only when it
                    // contains '|'. With a second component, only the second is trimmed and the
                    // first keeps its trailing spaces.
                    if (!bIsData2Exists)
                    {
                        // キャンセル記号を含むデータのスペースカットを行っておく。
                        if (sData1.Contains('|'))
                        {
                            bool bIsBinaryData = false;
                            if (oCompositeSymbol.DataType == EnumDataType.Variable
                                && oVariableItem1 != null && oVariableItem1.IsBinaryData
                                && !string.IsNullOrEmpty(sData1) && sData1[sData1.Length - 1] == '\u0005')
                            {
                                bIsBinaryData = true;
                                sData1 = sData1.Remove(sData1.Length - 1);
                            }
                            sData1 = sData1.TrimEnd();
                            if (bIsBinaryData)
                            {
                                m_oStringBuilder.Clear();
                                m_oStringBuilder.Append(sData1);
                                m_oStringBuilder.Append('\u0005');
                                sData1 = m_oStringBuilder.ToString();
                            }
                        }
                    }
                    else
                    {
                        bool bIsBinaryData = false;
                        if (oCompositeSymbol.DataType == EnumDataType.Variable
                            && oVariableItem2 != null && oVariableItem2.IsBinaryData
                            && !string.IsNullOrEmpty(sData2) && sData2[sData2.Length - 1] == '\u0005')
                        {
                            bIsBinaryData = true;
                            sData2 = sData2.Remove(sData2.Length - 1);
                        }
                        sData2 = sData2.TrimEnd();
                        if (bIsBinaryData)
                        {
                            m_oStringBuilder.Clear();
                            m_oStringBuilder.Append(sData2);
                            m_oStringBuilder.Append('\u0005');
                            sData2 = m_oStringBuilder.ToString();
                        }
                    }
                }

                // The join example: "0112345678901231" and "10ABC" give "0112345678901231|10ABC".
                // An empty second component gives just the first component.
                m_oStringBuilder.Length = 0;
                m_oStringBuilder.Append(sData1);
                if (bIsData2Exists)
                {
                    m_oStringBuilder.Append('|');
                    m_oStringBuilder.Append(sData2);
                }
                sRet = m_oStringBuilder.ToString();

                #region "記号描画チェック"

                //記号描画チェック(印刷処理を実行時のみ)
                if (bIsFileVer9AtLeast
                    && m_oPrintOperationSettings.ErrorSettings.IsSymbolDrawing
                    && !m_bIsGenerateFixedDataCommands)
                {
                    bool bIsSuccess = false;
                    try
                    {
                        // Exceptions are ignored here too. If bIsSuccess stays false, the drawing
                        // check is skipped.
                        PrintableObject(nLayoutType, sVariableData, oCompositeSymbol, out bIsSuccess);
                    }
                    catch
                    {
                    }

                    // 記号描画
                    if (bIsSuccess)
                    {
                        // キャンセル記号の削除
                        bool bRemoveLastByte = LibUI.IsRemoveLastByte(oCompositeSymbol);
                        Encoding oTargetEnc;
                        // Unlike the two-dimensional path, this code page lookup has no catch of
                        // its own, and there is no override based on DataEncoding.
                        if (m_oPrinter == null || m_oPrinter.BasicInfo == null || m_oPrinter.BasicInfo.Codepage == null)
                        {
                            oTargetEnc = Encoding.Default;
                        }
                        else
                        {
                            oTargetEnc = Encoding.GetEncoding(m_oPrinter.BasicInfo.Codepage);
                        }


                        // 区切り文字を分離
                        int nIndex = sRet.IndexOf('|');
                        string sPartData2;
                        byte[] baData1;
                        byte[] baData2;
                        if (nIndex == 0)
                        {
                            sPartData2 = sRet.Substring(1);
                            baData1 = null;
                            baData2 = CommandBuilder.GetByteData(sPartData2, oTargetEnc, false);
                        }
                        else if (nIndex == -1)
                        {
                            // GS1
                            string sPartData1 = sRet;
                            sPartData2 = string.Empty;
                            baData1 = CommandBuilder.GetByteData(sPartData1, oTargetEnc, false);
                            baData2 = null;
                        }
                        else
                        {
                            string sPartData1 = sRet.Substring(0, nIndex);
                            sPartData2 = sRet.Substring(nIndex + 1);
                            baData1 = CommandBuilder.GetByteData(sPartData1, oTargetEnc, false);
                            baData2 = CommandBuilder.GetByteData(sPartData2, oTargetEnc, false);
                        }

                        object oMSymbol;
                        // When the first component decodes to 16 characters starting with "01", it
                        // is cut to the 13 characters after "01". For example, "0104912345678904"
                        // becomes "010491234567890" and then "0491234567890". Note that decoding
                        // uses m_oMLEncoding, while re-encoding uses the printer encoding.
                        if (bRemoveLastByte && baData1 != null)
                        {
                            string stringData = m_oMLEncoding.Encoding.GetString(baData1);
                            if (!string.IsNullOrEmpty(stringData) && stringData.Length == 16 && stringData.StartsWith("01"))
                            {
                                stringData = stringData.Substring(0, 15);
                                stringData = stringData.Substring(2, 13);
                                baData1 = CommandBuilder.GetByteData(stringData, oTargetEnc, false);
                            }
                        }
                        try
                        {
                            // The names passed get "Data1" and "Data2" appended. Any exception,
                            // including a failed range test, is reported as Err07010105.
                            LibUI.ValidateSymbolData(baData1, baData2, oCompositeSymbol.Name + "Data1"
                                                                     , oCompositeSymbol.Name + "Data2", oCompositeSymbol, oTargetEnc);

                            bool valid = true;
                            // The first component is checked with InCharRange and the second with
                            // InCharRange2. Either failure marks the data invalid.
                            if (!oSymbol.InCharRange(baData1, EnumCode128Types.Default))
                            {
                                valid = false;
                            }
                            if (!oSymbol.InCharRange2(baData2))
                            {
                                valid = false;
                            }
                            if (!valid)
                            {
                                throw new InvalidOperationException("SymbolDrawingError_CompositeSymbol");
                            }
                        }
                        catch
                        {
                            ShowError("Err07010105", oCompositeSymbol.Name);
                            return false;
                        }
                        // Only a GS1CompositeSymbol result gets a drawing test. Other result types
                        // pass.
                        oMSymbol = oCompositeSymbol.GetSymbol(baData1, baData2, 0, m_oPrinter);

                        if (oMSymbol is GS1CompositeSymbol)
                        {
                            GS1CompositeSymbol oGS1CompositeSymbol = oMSymbol as GS1CompositeSymbol;

                            // Expanded and ExpandedStacked use CompositeHeight directly as the bar
                            // height. Other types divide it by Magnification with integer
                            // division, with a minimum of 1. For example, height 10 and
                            // magnification 3 give 3, and height 2 and magnification 3 give 1.
                            int nMagnification = oCompositeSymbol.Magnification;
                            int nBarHeight = 1;
                            switch (oGS1CompositeSymbol.SymbolType)
                            {
                                case GS1CompositeSymbol.SymbolTypes.GS1DatabarExpanded:
                                case GS1CompositeSymbol.SymbolTypes.GS1DatabarExpandedStacked:
                                    nBarHeight = Math.Max(oCompositeSymbol.CompositeHeight, 1);
                                    break;
                                default:
                                    nBarHeight = Math.Max(oCompositeSymbol.CompositeHeight / oCompositeSymbol.Magnification, 1);
                                    break;
                            }

                            if (oGS1CompositeSymbol.GetSymbolDrawingResult(nMagnification, nBarHeight) != 0)
                            {
                                ShowError("Err07010105", oCompositeSymbol.Name);
                                return false;
                            }

                        }

                    }
                }
                #endregion

                return true;
            }
            finally
            {
                // As in the two-dimensional method, the result is published on every exit,
                // including error returns.
                oData[0] = sRet;
            }
        }
        #endregion
    }
}
