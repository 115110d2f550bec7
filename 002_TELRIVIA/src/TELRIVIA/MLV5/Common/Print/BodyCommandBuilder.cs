/*
 * Builds printer command bytes from a two-dimensional symbol or a composite symbol design object.
 * Each builder first checks the symbol type against the printer's supported symbols. It then tries
 * to reuse a previously generated command, keyed by the object's data, or by its name when the
 * data is empty. Only when that fails does it fetch a command template by type and subkey, fill
 * its placeholders and register the bytes. Text placeholders are replaced in the command string,
 * while [Data] and [Cipher] are spliced in as bytes after the string is encoded. Both builders
 * then cache the command under the same key that was used for the lookup.
 */
using System;
using System.Linq;
using System.Text;
using DesignData = TELRIVIA.MLV5.Common.Design.Data;
using PrintData = TELRIVIA.MLV5.Common.Printer.Data;
using DPrint = System.Diagnostics.Debug;
using Library = TELRIVIA.MLV5.Common.Design.Library;
using PrinterLibrary = TELRIVIA.MLV5.Common.Printer;
using TELRIVIA.MLV5.Common.Design;

namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// SBPLコマンド生成クラス(本文)を表します。
    /// </summary>
    public partial class BodyCommandBuilder : CommandBuilder
    {
        /// <summary>
        /// 2次元シンボルのオブジェクトを元に出力コマンドを生成します。
        /// </summary>
        /// <param name="oTwoDimensionCode">2次元シンボル</param>
        private void BuildTwoDimensionCodeObjectCommand
            (DesignData.TwoDimensionCode oTwoDimensionCode, string sDesignObjectData, DesignData.DesignSettings oDesignSettings)
        {
            //プリンタが対応しているか
            if (!m_oPrinter.PrinterInfo.SupportSymbols.Any(
                oElement => oElement.Type == oTwoDimensionCode.TwoDimensionCodeType)
                )
            {
                // An unsupported type fails before any cache lookup or command generation, so
                // nothing is registered or cached for it.
                throw new BodyCommandBuilderException("E_NotSupportCommand");
            }

            //以下の順にどれで処理するかを決める
            //  1.タイプとパラメータをキーに”前回のSBPLを利用（変数・カウンタ）” 
            //　2.タイプのみをキーに”前回のSBPLを利用（文字列）”
            //  3.SBPLコマンド

            //オブジェクトの設計時の文字列データ
            string sDesignValue = oTwoDimensionCode.Name;

            // bRet records whether the previous-command path produced the output; while it stays
            // false, the full template path below runs.
            bool bRet = false;

            #region " Build by previous SBPL command "
            //最初にオブジェクトの設計時の値を持つ 2次元シンボルの前回SBPLコマンドを利用をチャレンジ
            if (!string.IsNullOrEmpty(sDesignObjectData))
            {
                // Non-empty data selects the data-keyed reuse; null or empty data falls back to
                // the lookup keyed by the object name, and the same choice is repeated when
                // caching at the end.
                bRet = BuildCommadWithPreviousSBPLCommand_object(oTwoDimensionCode, sDesignObjectData, oDesignSettings);
            }
            else
            {
                bRet = BuildCommadWithPreviousSBPLCommand_string(oTwoDimensionCode, sDesignValue, oDesignSettings);
            }
            #endregion

            #region " Build by SBPL command "
            // Everything in this block runs only when no previous command could be reused.
            if (!bRet)
            {
                // Only settings that change which template variant is chosen are gathered here,
                // for the subkey below; types not listed in the switch, such as PDF417,
                // DataMatrix, GS1 DataMatrix and MaxiCode, leave all of them null or false.
                EnumMicroPDFMode? eMicroPDFMode = null;
                EnumInputMode? eInputMode = null;
                bool bSQR = false;
                bool bRMQR = false;
                bool bRMVRAddVersion = false;
                switch (oTwoDimensionCode.TwoDimensionCodeType)
                {
                    case PrinterLibrary.EnumSymbolTypes.MicroPdf:
                        // Each as-cast assumes the settings object matches the symbol type; a
                        // different settings type gives null and throws on the property access.
                        eMicroPDFMode = (oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.MicroPDFSettings).Mode;
                        break;

                    case PrinterLibrary.EnumSymbolTypes.MicroQr:
                        eInputMode = (oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.MicroQRSettings).InputMode;
                        break;

                    case PrinterLibrary.EnumSymbolTypes.QrCode_Model1:
                        eInputMode = (oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.QRModelOneSettings).InputMode;
                        break;

                    case PrinterLibrary.EnumSymbolTypes.QrCode_Model2:
                        eInputMode = (oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.QRModelTwoSettings).InputMode;
                        break;

                    case PrinterLibrary.EnumSymbolTypes.SecurityQr:
                        eInputMode = (oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.SecurityQRSettings).InputMode;
                        // Security QR is flagged so that the version part stays out of the subkey
                        // even when the printer reports QR version support.
                        bSQR = true;
                        break;

                    case PrinterLibrary.EnumSymbolTypes.Gs1_QrCode:
                        eInputMode = (oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.GS1QRSettings).InputMode;
                        break;

                    case PrinterLibrary.EnumSymbolTypes.RmQr:
                        eInputMode = (oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.RMQRSettings).InputMode;
                        // bRMQR is true only for an Auto rMQR version, while the version flag is
                        // forced on for rMQR whatever the printer reports.
                        bRMQR = (oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.RMQRSettings).Version == EnumRMQRVersion.Auto;
                        bRMVRAddVersion = true;
                        break;
                }

                // Example: a printer with QR version support gives true for Model 2 QR and false
                // for Security QR; rMQR gives true even on a printer without that support.
                bool bQrVersionAdd = (m_oPrinter.PrinterInfo.SymbolCommand.QRCodeVersionSupport && !bSQR) || bRMVRAddVersion;

                // The type name plus the gathered mode and version flags form the subkey that
                // GetCommand uses, together with the type name, to pick the template.
                string sKeyData = GetSumbolSubKey(
                    oTwoDimensionCode.TwoDimensionCodeType.ToString(),
                    null,
                    null,
                    eMicroPDFMode,
                    eInputMode,
                    bQrVersionAdd,
                    bRMQR
                    );

                // Non-QR symbols keep Encoding.Default. Among QR-family settings, ordinary QR
                // types in a non-binary input mode use the printer's encoding, while GS1 QR, rMQR
                // and binary-mode QR use the encoding chosen in the design. A DataEncoding value
                // not matched below leaves Encoding.Default.
                Encoding encData = Encoding.Default;
                if (oTwoDimensionCode.TwoDimensionCodeSettings is DesignData.Base.BaseQRSettings)
                {
                    DesignData.Base.BaseQRSettings baseqr =
                        oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.Base.BaseQRSettings;
                    if (!(baseqr is DesignData.GS1QRSettings) &&
                        !(baseqr is DesignData.RMQRSettings) &&
                         baseqr.InputMode != EnumInputMode.Binary)
                    {
                        encData = m_oPrinter.BasicInfo.PrinterEncoding;
                    }
                    else
                    {
                        //文字コード
                        switch (baseqr.DataEncoding)
                        {
                            case EnumDataEncoding.IBM00858:
                                encData = Encoding.GetEncoding("IBM00858");
                                break;

                            case EnumDataEncoding.ShiftJIS:
                                encData = Encoding.GetEncoding("shift_jis");
                                break;

                            case EnumDataEncoding.UTF8:
                                encData = Encoding.UTF8;
                                break;
                        }
                    }
                }

                // Cipher handling is switched on only when HasSecurityQRCipheredData reports
                // ciphered data; it receives sDesignObjectData by reference, so the split and
                // length steps below see any value it sets. Auto input mode selects the automatic
                // cipher variant, and any other mode selects the manual one.
                bool bSQRManual = false, bSQRAuto = false, bMaxiMode2or3 = false;
                if (oTwoDimensionCode.TwoDimensionCodeType == PrinterLibrary.EnumSymbolTypes.SecurityQr)
                {
                    DesignData.SecurityQRSettings qr = oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.SecurityQRSettings;
                    if (HasSecurityQRCipheredData(qr, ref sDesignObjectData))
                    {
                        bSQRAuto = (qr.InputMode == EnumInputMode.Auto)? true: false;
                        bSQRManual = !bSQRAuto;
                    }
                } 

                // Only the two Delivery modes count as MaxiCode modes 2 and 3, and only they get
                // the service class, country code and post code placeholders filled.
                if (oTwoDimensionCode.TwoDimensionCodeType == PrinterLibrary.EnumSymbolTypes.MaxiCode)
                {
                    var qr = oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.MAXICodeSettings;
                    bMaxiMode2or3 = (qr.Mode == EnumMAXICodeMode.Delivery_Numeric ||
                        qr.Mode == EnumMAXICodeMode.Delivery_AlphaNumeric);
                } 

                // These flags go to GetCommand with the type and subkey when the template is
                // fetched.
                var oReplaceAnyCommandParam = new ReplaceAnyCommandParam()
                {
                    SQRCipherManual = bSQRManual,
                    SQRCipherAuto = bSQRAuto,
                    MaxiMode2or3 = bMaxiMode2or3
                };

                // A fresh GeneratedCommand is set for this object before the template is fetched.
                // objSbpl is created only when previous-command diversion is on, and otherwise
                // stays null for the calls that take it by reference.
                m_oPregeneratedCommand = new DesignData.GeneratedCommand();
                SBPLCacheData objSbpl = (IsPreviousCommandDiversion) ? new SBPLCacheData() { Name = oTwoDimensionCode.Name } : null;
                //コマンドを取得
                string sCommand = GetCommand(oTwoDimensionCode.TwoDimensionCodeType.ToString(), sKeyData, oReplaceAnyCommandParam, ref objSbpl);

                //以下共通パラメータ置き換え
                ReplaceLocateCommand(oTwoDimensionCode.Rotation, oTwoDimensionCode.X, oTwoDimensionCode.Y, oDesignSettings, ref sCommand, ref objSbpl);

                //以下個別パラメータ置き換え
                int iAutoNullCount = 0;
                // The separator is set only in the Security QR case and is read later to split the
                // cipher part from the plain part.
                string sSQRSeparatorSymbol = string.Empty;
                switch (oTwoDimensionCode.TwoDimensionCodeType)
                {
                    // The PDF417 auto flags are passed along with their values, so
                    // ReplaceBodyParam receives both the flag and the number for the data codeword
                    // and line count placeholders.
                    case PrinterLibrary.EnumSymbolTypes.Pdf417:
                        DesignData.PDF417Settings pdf417 = oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.PDF417Settings;
                        ReplaceBodyParam("[ModuleWidth]", ref sCommand, new object[] { pdf417.MinModuleWidth }, null);
                        ReplaceBodyParam("[ModuleHeight]", ref sCommand, new object[] { pdf417.MinModulePitch }, null);
                        ReplaceBodyParam("[SecurityLevel]", ref sCommand, new object[] { pdf417.SecurityLevel }, null);
                        ReplaceBodyParam("[DataCodeword]", ref sCommand, new object[] { pdf417.IsAutoDataCodeWord, pdf417.DataCodeWord }, null);
                        ReplaceBodyParam("[SymbolLines]", ref sCommand, new object[] { pdf417.IsAutoSymbolLineCount, pdf417.SymbolLineCount }, null);
                        ReplaceBodyParam("[Truncate]", ref sCommand, new object[] { pdf417.IsTruncationPrint }, null);
                        break;

                    case PrinterLibrary.EnumSymbolTypes.MicroPdf:
                        DesignData.MicroPDFSettings mpdf = oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.MicroPDFSettings;
                        ReplaceBodyParam("[ModuleWidth]", ref sCommand, new object[] { mpdf.MinModuleWidth }, null);
                        ReplaceBodyParam("[ModuleHeight]", ref sCommand, new object[] { mpdf.MinModulePitch }, null);
                        ReplaceBodyParam("[MicroPdfDataCodeword]", ref sCommand, new object[] { mpdf.DataCodeWord }, null);
                        // MicroPDF always passes false as the auto flag, so only the stored line
                        // count is offered.
                        ReplaceBodyParam("[SymbolLines]", ref sCommand, new object[] { false, mpdf.SymbolLineCount }, null);
                        break;

                    case PrinterLibrary.EnumSymbolTypes.DataMatrix:
                        DesignData.DataMatrixECC200Settings dmatrix = oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.DataMatrixECC200Settings;
                        ReplaceBodyParam("[CellSizeX]", ref sCommand, new object[] { dmatrix.CellSizeH }, null);
                        ReplaceBodyParam("[CellSizeY]", ref sCommand, new object[] { dmatrix.CellSizeV }, null);
                        ReplaceBodyParam("[CellNumber]", ref sCommand, new object[] { dmatrix.CellParLine }, null);
                        ReplaceBodyParam("[CellLines]", ref sCommand, new object[] { dmatrix.LineCount }, null);
                        // Only the DataMatrix types set AutoNullCount, which drives the zero
                        // padding of the data bytes further down; every other type keeps zero, and
                        // no padding is added.
                        iAutoNullCount = dmatrix.AutoNullCount;
                        break;

                    case PrinterLibrary.EnumSymbolTypes.Gs1_DataMatrix:
                        var gs1dmatrix = oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.GS1DataMatrixSettings;
                        ReplaceBodyParam("[CellSizeX]", ref sCommand, new object[] { gs1dmatrix.CellSizeH }, null);
                        ReplaceBodyParam("[CellSizeY]", ref sCommand, new object[] { gs1dmatrix.CellSizeV }, null);
                        ReplaceBodyParam("[CellNumber]", ref sCommand, new object[] { gs1dmatrix.CellParLine }, null);
                        ReplaceBodyParam("[CellLines]", ref sCommand, new object[] { gs1dmatrix.LineCount }, null);
                        iAutoNullCount = gs1dmatrix.AutoNullCount;
                        break;

                    case PrinterLibrary.EnumSymbolTypes.QrCode_Model1:
                        DesignData.QRModelOneSettings qr1 = oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.QRModelOneSettings;
                        ReplaceBodyParam("[ErrorCollectionLevel]", ref sCommand, new object[] { qr1.ErrorCorrectionLevel }, null);
                        ReplaceBodyParam("[CellSize]", ref sCommand, new object[] { qr1.CellSize }, null);
                        ReplaceBodyParam("[DataMode]", ref sCommand, new object[] { qr1.InputMode }, null);
                        ReplaceBodyParam("[Version]", ref sCommand, new object[] { qr1.Version }, null);
                        break;

                    case PrinterLibrary.EnumSymbolTypes.QrCode_Model2:
                        DesignData.QRModelTwoSettings qr2 = oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.QRModelTwoSettings;
                        ReplaceBodyParam("[ErrorCollectionLevel]", ref sCommand, new object[] { qr2.ErrorCorrectionLevel }, null);
                        ReplaceBodyParam("[CellSize]", ref sCommand, new object[] { qr2.CellSize }, null);
                        ReplaceBodyParam("[DataMode]", ref sCommand, new object[] { qr2.InputMode }, null);
                        ReplaceBodyParam("[Version]", ref sCommand, new object[] { qr2.Version }, null);
                        break;

                    case PrinterLibrary.EnumSymbolTypes.SecurityQr:
                        DesignData.SecurityQRSettings sqr = oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.SecurityQRSettings;
                        sSQRSeparatorSymbol = sqr.SeparatorSymbol;
                        ReplaceBodyParam("[ErrorCollectionLevel]", ref sCommand, new object[] { sqr.ErrorCorrectionLevel }, null);
                        ReplaceBodyParam("[CellSize]", ref sCommand, new object[] { sqr.CellSize }, null);
                        ReplaceBodyParam("[CipherKey]", ref sCommand, new object[] { sqr.EncryptionKey }, null);
                        // The input mode fills both the cipher data mode and the data mode
                        // placeholders.
                        ReplaceBodyParam("[CipherDataMode]", ref sCommand, new object[] { sqr.InputMode }, null);
                        ReplaceBodyParam("[DataMode]", ref sCommand, new object[] { sqr.InputMode }, null);
                        break;

                    case PrinterLibrary.EnumSymbolTypes.MicroQr:
                        DesignData.MicroQRSettings uqr = oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.MicroQRSettings;
                        ReplaceBodyParam("[MicroQRErrorCollectionLevel]", ref sCommand, new object[] { uqr.ErrorCorrectionLevel }, null);
                        ReplaceBodyParam("[CellSize]", ref sCommand, new object[] { uqr.CellSize }, null);
                        ReplaceBodyParam("[DataMode]", ref sCommand, new object[] { uqr.InputMode }, null);
                        ReplaceBodyParam("[Version]", ref sCommand, new object[] { uqr.Version }, null);
                        break;

                    case PrinterLibrary.EnumSymbolTypes.MaxiCode:
                        DesignData.MAXICodeSettings mqr = oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.MAXICodeSettings;
                        //MAXICODE MODE:2,3 
                        ReplaceBodyParam("[Mode]", ref sCommand, new object[] { mqr.Mode }, null);
                        if (bMaxiMode2or3)
                        {
                            ReplaceBodyParam("[ServiceClass]", ref sCommand, new object[] { mqr.ServiceClass }, null);
                            ReplaceBodyParam("[CountryCode]", ref sCommand, new object[] { mqr.CountryCode }, null);
                            // The post code placeholder receives the mode together with the post
                            // code.
                            ReplaceBodyParam("[PostCode]", ref sCommand, new object[] { mqr.Mode, mqr.PostCode }, null);
                        }
                        break;

                    case PrinterLibrary.EnumSymbolTypes.Gs1_QrCode:
                        DesignData.GS1QRSettings gqr = oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.GS1QRSettings;
                        ReplaceBodyParam("[ErrorCollectionLevel]", ref sCommand, new object[] { gqr.ErrorCorrectionLevel }, null);
                        ReplaceBodyParam("[CellSize]", ref sCommand, new object[] { gqr.CellSize }, null);
                        ReplaceBodyParam("[Version]", ref sCommand, new object[] { gqr.Version }, null);
                        break;

                    case PrinterLibrary.EnumSymbolTypes.RmQr:
                        DesignData.RMQRSettings rmqr = oTwoDimensionCode.TwoDimensionCodeSettings as DesignData.RMQRSettings;
                        ReplaceBodyParam("[RMQRErrorCollectionLevel]", ref sCommand, new object[] { rmqr.ErrorCorrectionLevel }, null);
                        ReplaceBodyParam("[CellSize]", ref sCommand, new object[] { rmqr.CellSize }, null);
                        // The rMQR version is passed as its integer value, whereas the other QR
                        // types pass the enum itself.
                        ReplaceBodyParam("[Version]", ref sCommand, new object[] { (int)rmqr.Version }, null);
                        ReplaceBodyParam("[RowFixed]", ref sCommand, new object[] { rmqr.RowFixed }, null);
                        break;
                }

                #region " Build Data to Command "

                // For ciphered Security QR, the data is split at the first separator: text before
                // it is the cipher part, and text after the following single character is the
                // plain part. Example: with separator '|', the data 'AB|xyz' gives index 2, cipher
                // 'AB' and plain 'xyz'. The data '|xyz' gives an empty cipher part, and 'AB|'
                // gives an empty plain part.
                string sCipherData = string.Empty;
                string sPlainData = string.Empty;
                if (bSQRManual || bSQRAuto)
                {
                    if (!string.IsNullOrEmpty(sDesignObjectData) && sDesignObjectData.Contains(sSQRSeparatorSymbol))
                    {
                        //暗号化データとデータがある場合

                        int iCipherIndex = sDesignObjectData.IndexOf(sSQRSeparatorSymbol);
                        if (iCipherIndex > 0)
                        {
                            sCipherData = sDesignObjectData.Substring(0, iCipherIndex);
                        }
                        if (iCipherIndex < 0)
                        {
                            sPlainData = sDesignObjectData;
                        }
                        else
                        {
                            if (iCipherIndex + 1 < sDesignObjectData.Length)
                            {
                                sPlainData = sDesignObjectData.Substring(iCipherIndex + 1);
                            }
                        }
                    }
                    else
                    {
                        // Without a separator, the whole value is treated as plain data and the
                        // cipher part stays empty.
                        sPlainData = sDesignObjectData;
                    }
                    // The cipher length is counted with the helper that matches encData, falling
                    // back to GetDataLength; an empty cipher part is always written as 0.
                    var cipherDataLength = GetDataLength(sCipherData);
                    if (encData == Encoding.UTF8)
                    {
                        cipherDataLength = GetDataLengthUTF8(sCipherData);
                    }
                    else if (encData == Encoding.GetEncoding("shift_jis"))
                    {
                        cipherDataLength = GetDataLengthShiftJIS(sCipherData);
                    }
                    else if (encData == Encoding.GetEncoding("IBM00858"))
                    {
                        cipherDataLength = GetDataLengthIBM00858(sCipherData);
                    }
                    ReplaceBodyParam("[CipherLength]", ref sCommand, new object[] { string.IsNullOrEmpty(sCipherData) ? 0 : cipherDataLength }, null);
                    // Only the plain part fills the length placeholders here, so the cipher part
                    // is counted only through [CipherLength].
                    ReplaceBodyParam("[DataLength]", ref sCommand, new object[] { sPlainData }, encData);

                    ReplaceBodyParam("[DataLengthDataMatrix]", ref sCommand, new object[] { sPlainData, iAutoNullCount }, null);
                    ReplaceBodyParam("[DataLengthGS1DataMatrix]", ref sCommand, new object[] { sPlainData, iAutoNullCount }, null);

                }
                else
                {
                    // Without ciphering, the complete design data fills the length placeholders;
                    // the DataMatrix variants also receive the auto-null count.
                    ReplaceBodyParam("[DataLength]", ref sCommand, new object[] { sDesignObjectData }, encData);

                    ReplaceBodyParam("[DataLengthDataMatrix]", ref sCommand, new object[] { sDesignObjectData, iAutoNullCount }, null);
                    ReplaceBodyParam("[DataLengthGS1DataMatrix]", ref sCommand, new object[] { sDesignObjectData, iAutoNullCount }, null);
                }

                // The command is encoded before [Data] and [Cipher] are spliced in, so the data
                // bytes never pass through the command encoding. Each placeholder's character
                // index in sCommand serves as the byte offset into arData; these match only while
                // every character in front of the placeholder encodes to one byte.
                byte[] arData = m_oAscIIEncoding.Encoding.GetBytes(sCommand);
                int iStartIndex = sCommand.IndexOf("[Data]");
                if (iStartIndex >= 0)
                {
                    byte[] arData2;
                    // Data bytes come from the helper matching encData, with GetByteData for any
                    // other encoding; ciphered Security QR inserts only the plain part here.
                    if (bSQRManual || bSQRAuto)
                    {
                        if (encData == Encoding.UTF8)
                        {
                            arData2 = GetByteDataUTF8(sPlainData);
                        }
                        else if (encData == Encoding.GetEncoding("shift_jis"))
                        {
                            arData2 = GetByteDataShiftJIS(sPlainData);
                        }
                        else if (encData == Encoding.GetEncoding("IBM00858"))
                        {
                            arData2 = GetByteDataIBM00858(sPlainData);
                        }
                        else
                        {
                            arData2 = GetByteData(sPlainData);
                        }
                    }
                    else
                    {
                        if (encData == Encoding.UTF8)
                        {
                            arData2 = GetByteDataUTF8(sDesignObjectData);
                        }
                        else if (encData == Encoding.GetEncoding("shift_jis"))
                        {
                            arData2 = GetByteDataShiftJIS(sDesignObjectData);
                        }
                        else if (encData == Encoding.GetEncoding("IBM00858"))
                        {
                            arData2 = GetByteDataIBM00858(sDesignObjectData);
                        }
                        else
                        {
                            arData2 = GetByteData(sDesignObjectData);
                        }
                    }
                    // A null result leaves the [Data] placeholder bytes as they are.
                    if (arData2 != null)
                    {
                        // When AutoNullCount exceeds the data length, zero bytes are appended up
                        // to that count, with GS1 DataMatrix counting two extra bytes first.
                        // Example: a count of 10 with 6 data bytes adds 4 zeros for DataMatrix,
                        // but only 2 for GS1 DataMatrix, whose length counts as 8.
                        long lLength = arData2.Length;
                        if (oTwoDimensionCode.TwoDimensionCodeType == PrinterLibrary.EnumSymbolTypes.Gs1_DataMatrix)
                        {
                            lLength += 2;
                        }
                        if (iAutoNullCount > lLength)
                        {
                            byte[] arData3 = new byte[iAutoNullCount - lLength];
                            for (long lIndex = 0; lIndex < arData3.Length; lIndex++)
                            {
                                arData3[lIndex] = 0;
                            }
                            arData2 = arData2.Concat(arData3).ToArray();
                        }
                        // The placeholder's bytes are swapped for the data bytes at the same
                        // position, so later content shifts by the difference in length.
                        arData = ReplaceByteData(arData, iStartIndex, "[Data]".Length, arData2);
                    }
                }

                // The cipher part is inserted only for ciphered Security QR, with the same
                // encoding choice as the data.
                if (bSQRManual || bSQRAuto)
                {
                    // The position is searched in the original sCommand string, not in the byte
                    // array already changed by the [Data] insertion.
                    iStartIndex = sCommand.IndexOf("[Cipher]");
                    if (iStartIndex >= 0)
                    {
                        byte[] arByteCipher;
                        if (encData == Encoding.UTF8)
                        {
                            arByteCipher = GetByteDataUTF8(sCipherData);
                        }
                        else if (encData == Encoding.GetEncoding("shift_jis"))
                        {
                            arByteCipher = GetByteDataShiftJIS(sCipherData);
                        }
                        else if (encData == Encoding.GetEncoding("IBM00858"))
                        {
                            arByteCipher = GetByteDataIBM00858(sCipherData);
                        }
                        else
                        {
                            arByteCipher = GetByteData(sCipherData);
                        }
                        if (arByteCipher != null)
                        {
                            arData = ReplaceByteData(arData, iStartIndex, "[Cipher]".Length, arByteCipher);
                        }
                    }
                }

                #endregion

                // RegistCommand takes the finished bytes for this object along with objSbpl, which
                // is null when diversion is off.
                RegistCommand(oTwoDimensionCode, arData, oDesignSettings, objSbpl);
            }
            #endregion

            //コマンドをキャッシュ保存
            if (!string.IsNullOrEmpty(sDesignObjectData))
            {
                // Caching runs after both the reuse path and the template path, with the same key
                // choice as the lookup at the start.
                AddPreviousSBPLCommand_object(oTwoDimensionCode, sDesignObjectData);
            }
            else
            {
                AddPreviousSBPLCommand_string(oTwoDimensionCode, sDesignValue);
            }
        }

        /// <summary>
        /// 複合シンボルのオブジェクトを元に出力コマンドを生成します。
        /// </summary>
        /// <param name="oCompositeSymbol">複合シンボル</param>
        private void BuildCompositeSymbolObjectCommand
            (DesignData.CompositeSymbol oCompositeSymbol, string sDesignObjectData, DesignData.DesignSettings oDesignSettings)
        {
            //プリンタが対応しているか
            if (!m_oPrinter.PrinterInfo.SupportSymbols.Any(
                oElement => oElement.Type == oCompositeSymbol.CompositeType)
                )
            {
                // This uses the same support check as the two-dimensional path, applied to the
                // composite type.
                throw new BodyCommandBuilderException("E_NotSupportCommand");
            }

            //以下の順にどれで処理するかを決める
            //  1.タイプとパラメータをキーに”前回のSBPLを利用（変数・カウンタ）” 
            //　2.タイプのみをキーに”前回のSBPLを利用（文字列）”
            //  3.SBPLコマンド

            //オブジェクトの設計時の文字列データ
            string sDesignValue = oCompositeSymbol.Name;

            bool bRet = false;

            #region " Build by previous SBPL command "
            //最初にオブジェクトの設計時の値を持つ 複合シンボルの前回SBPLコマンドを利用をチャレンジ
            if (!string.IsNullOrEmpty(sDesignObjectData))
            {
                // As for two-dimensional symbols, non-empty data keys the reuse lookup, and
                // otherwise the object name does.
                bRet = BuildCommadWithPreviousSBPLCommand_object(oCompositeSymbol, sDesignObjectData, oDesignSettings);
            }
            else
            {
                bRet = BuildCommadWithPreviousSBPLCommand_string(oCompositeSymbol, sDesignValue, oDesignSettings);
            }
            #endregion

            #region " Build by SBPL command "
            if (!bRet)
            {
                // A composite template is chosen by type alone, because every other subkey part is
                // null.
                string sKeyData = GetSumbolSubKey(
                    oCompositeSymbol.CompositeType.ToString(),
                    null,
                    null,
                    null,
                    null,
                    null,
                    null
                    );

                // A counter is added only for variable data whose reference resolves to sequence
                // printer info; fixed data, or a lookup that returns null, leaves bCounterAdd
                // false.
                SequencePrinterInfo oCounterInfo = null;
                if (oCompositeSymbol.DataType == EnumDataType.Variable)
                {
                    oCounterInfo =
                        GetSequencePrinterInfo(oCompositeSymbol.VariableReference1, oCompositeSymbol.VariableNumber1);
                }
                bool bCounterAdd = false;
                if (oCounterInfo != null)
                {
                    bCounterAdd = true;
                }
                // The counter flag is passed to GetCommand and also gates ReplaceCounterCommand
                // below, so the template and the replacement agree.
                var oReplaceAnyCommandParam = new ReplaceAnyCommandParam()
                {
                    Counter = bCounterAdd
                };

                m_oPregeneratedCommand = new DesignData.GeneratedCommand();
                SBPLCacheData objSbpl = (IsPreviousCommandDiversion) ? new SBPLCacheData() { Name = oCompositeSymbol.Name } : null;
                //コマンドを取得
                string sCommand = GetCommand(oCompositeSymbol.CompositeType.ToString(), sKeyData, oReplaceAnyCommandParam, ref objSbpl);

                //以下共通パラメータ置き換え
                ReplaceLocateCommand
                    (oCompositeSymbol.Rotation, oCompositeSymbol.X, oCompositeSymbol.Y, oDesignSettings, ref sCommand, ref objSbpl);

                if (bCounterAdd)
                {
                    ReplaceCounterCommand(oCounterInfo, ref sCommand);
                }
                ReplaceBodyParam("[BarExpand]", ref sCommand, new object[] { oCompositeSymbol.Magnification }, null);
                ReplaceBodyParam("[BarHeight]", ref sCommand, new object[] { oCompositeSymbol.CompositeHeight }, null);
                ReplaceBodyParam("[Segment]", ref sCommand, new object[] { oCompositeSymbol.Segment }, null);
                // The command is encoded first and the data bytes are spliced in at the [Data]
                // position; composite data always uses GetByteData, with no selectable encoding.
                byte[] arData = m_oAscIIEncoding.Encoding.GetBytes(sCommand);
                int iStartIndex = sCommand.IndexOf("[Data]");
                if (iStartIndex >= 0)
                {
                    byte[] arData2 = GetByteData(sDesignObjectData);
                    if (arData2 != null)
                    {
                        // Non-expanded GS1 DataBar variable data that starts with the tested
                        // prefix loses its first two bytes and the byte at index 15 before
                        // insertion; bytes 2 to 14 and 16 onward are kept.
                        if (Library.IsGs1DataBarNotExpanded(oCompositeSymbol.CompositeType) &&
                            sDesignObjectData.StartsWith("\u000701") &&
                            oCompositeSymbol.DataType == EnumDataType.Variable)
                        {
                            // Trimming needs at least 17 bytes, and shorter data is inserted
                            // unchanged. Example: 20 bytes become 17, with bytes 2 to 14 at
                            // positions 0 to 12 and bytes 16 to 19 at positions 13 to 16.
                            if (arData2.Length - 3 > 0 && arData2.Length - 16 > 0)
                            {
                                byte[] arData3 = new byte[arData2.Length - 3];
                                Array.Copy(arData2, 2, arData3, 0, 13);
                                Array.Copy(arData2, 16, arData3, 13, arData2.Length - 16);
                                arData2 = arData3;
                            }
                        }

                        arData = ReplaceByteData(arData, iStartIndex, "[Data]".Length, arData2);
                    }
                }

                // Registration happens only on the template path, since a reused command has
                // already been produced by the previous-command builder.
                RegistCommand(oCompositeSymbol, arData, oDesignSettings, objSbpl);
            }
            #endregion

            //コマンドをキャッシュ保存
            if (!string.IsNullOrEmpty(sDesignObjectData))
            {
                // The composite command is cached under the data when present, otherwise under the
                // object name, matching the lookup key.
                AddPreviousSBPLCommand_object(oCompositeSymbol, sDesignObjectData);
            }
            else
            {
                AddPreviousSBPLCommand_string(oCompositeSymbol, sDesignValue);
            }
        }
    }
}
