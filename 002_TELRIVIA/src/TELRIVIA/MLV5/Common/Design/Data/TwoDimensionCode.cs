/*
 * A 2D symbol design object whose TwoDimensionCodeSettings holds one of several settings classes,
 * listed through XmlInclude so it can be XML-serialized as an object. GetSymbol picks the drawing
 * symbol from the runtime type of those settings. PDF417 and MicroPDF produce Pdf417Symbol, both
 * DataMatrix kinds produce DataMatrixSymbol, MaxiCode produces MaxiSymbol, and the six QR kinds
 * produce QRSymbol. For security QR, the data is split at the first separator into a cipher part
 * and a plain part. GetSymbolDrawingCheckByte turns text into bytes with uniform CR LF line
 * breaks.
 */
using System.Text;
using System.Xml.Serialization;
using Telrivia.Designer.Drawing;
using TELRIVIA.MLV5.Common.Design.Data.Base;
using TELRIVIA.MLV5.Common.Printer;
using TELRIVIA.MLV5.Common.Variable.Data;

namespace TELRIVIA.MLV5.Common.Design.Data
{
    /// <summary>
    /// 2次元シンボル
    /// </summary>
    [XmlInclude(typeof(QRModelOneSettings)), XmlInclude(typeof(QRModelTwoSettings)), XmlInclude(typeof(MicroQRSettings))]
    [XmlInclude(typeof(SecurityQRSettings)), XmlInclude(typeof(GS1QRSettings)), XmlInclude(typeof(RMQRSettings))]
    [XmlInclude(typeof(PDF417Settings)), XmlInclude(typeof(MicroPDFSettings))]
    [XmlInclude(typeof(DataMatrixECC200Settings)), XmlInclude(typeof(GS1DataMatrixSettings)), XmlInclude(typeof(MAXICodeSettings))]
    public class TwoDimensionCode : DesignObjectBase
    {
        /// <summary>シンボル種別</summary>
        public EnumSymbolTypes TwoDimensionCodeType { get; set; }

        /// <summary>シンボル種別ごとの設定（QRModelTwoSettings など）</summary>
        public object TwoDimensionCodeSettings { get; set; }

        /// <summary>固定データ</summary>
        public string PasteData { get; set; }

        /// <summary>参照する変数の種別</summary>
        public EnumVariableReference VariableReference { get; set; }

        /// <summary>参照する変数の番号</summary>
        public int VariableNumber { get; set; }

        /// <summary>変数データの前に付ける文字列</summary>
        public string VariablePrefix { get; set; }

        /// <summary>変数データの後に付ける文字列</summary>
        public string VariableSuffix { get; set; }

        /// <summary>
        /// 記号描画チェック用のバイト列を作成します。改行は CR LF にそろえます。
        /// </summary>
        public byte[] GetSymbolDrawingCheckByte(string sData, Encoding oEncoding, bool bIsPreview)
        {
            // The order of steps matters. "a\r\nb\rc\nd" becomes "a\nb\nc\nd" and then
            // "a\r\nb\r\nc\r\nd". Replacing "\n" with "\r\n" first would double the existing CR LF
            // pairs. sData must not be null.
            string sText = sData.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
            return oEncoding.GetBytes(sText);
        }

        /// <summary>
        /// 設定に合う描画シンボル（QRSymbol、Pdf417Symbol、DataMatrixSymbol、MaxiSymbol）を作成します。
        /// 描画シンボルのない種別は null です。
        /// </summary>
        public object GetSymbol(byte[] baData, Printer.Printer oPrinter, bool bIsBinaryMode)
        {
            // Dispatch goes by the settings' runtime type. A null or unrecognized settings object
            // falls through to the QR checks and ends in null.
            object oSettings = TwoDimensionCodeSettings;
            if (oSettings is PDF417Settings)
            {
                PDF417Settings s = (PDF417Settings)oSettings;
                // When an auto flag is set, 0 is passed in place of the data codeword count or
                // line count.
                return new Pdf417Symbol(Pdf417Symbol.SymbolTypes.Pdf417, s.SecurityLevel,
                    s.IsAutoDataCodeWord ? 0 : s.DataCodeWord, s.IsAutoSymbolLineCount ? 0 : s.SymbolLineCount,
                    s.IsTruncationPrint, bIsBinaryMode, baData);
            }
            if (oSettings is MicroPDFSettings)
            {
                MicroPDFSettings s = (MicroPDFSettings)oSettings;
                // MicroPDF always uses security level 0 and no truncation, and passes its codeword
                // and line counts even when they are 0.
                return new Pdf417Symbol(Pdf417Symbol.SymbolTypes.MicroPdf417, 0, s.DataCodeWord, s.SymbolLineCount, false, bIsBinaryMode, baData);
            }
            if (oSettings is BaseDataMatrixSettings)
            {
                BaseDataMatrixSettings s = (BaseDataMatrixSettings)oSettings;
                // The base-class test covers both DataMatrix settings classes, and only the GS1
                // subclass changes the type.
                DataMatrixSymbol.SymbolTypes eType = (oSettings is GS1DataMatrixSettings) ? DataMatrixSymbol.SymbolTypes.GS1DataMatrix : DataMatrixSymbol.SymbolTypes.DataMatrixECC200;
                return new DataMatrixSymbol(eType, s.CellParLine, s.LineCount, baData, s.AutoNullCount);
            }
            if (oSettings is MAXICodeSettings)
            {
                MAXICodeSettings s = (MAXICodeSettings)oSettings;
                // The mode is cast by numeric value. A null PostCode becomes empty ASCII bytes,
                // not null.
                return new MaxiSymbol((MaxiSymbol.ModeTypes)s.Mode, Encoding.ASCII.GetBytes(s.PostCode ?? string.Empty), s.ServiceClass, s.CountryCode, baData);
            }

            QRSymbol.SymbolTypes eQRType;
            if (oSettings is QRModelOneSettings)
            {
                eQRType = QRSymbol.SymbolTypes.QR1;
            }
            else if (oSettings is QRModelTwoSettings)
            {
                eQRType = QRSymbol.SymbolTypes.QR2;
            }
            else if (oSettings is MicroQRSettings)
            {
                eQRType = QRSymbol.SymbolTypes.MicroQR;
            }
            else if (oSettings is SecurityQRSettings)
            {
                eQRType = QRSymbol.SymbolTypes.SecurityQR;
            }
            else if (oSettings is GS1QRSettings)
            {
                eQRType = QRSymbol.SymbolTypes.GS1QR;
            }
            else if (oSettings is RMQRSettings)
            {
                eQRType = QRSymbol.SymbolTypes.RMQR;
            }
            else
            {
                // Settings that match none of the known classes, including null, produce no
                // symbol.
                return null;
            }
            // Each of the six QR settings classes derives from BaseQRSettings, so this cast
            // succeeds for every branch that reaches it.
            BaseQRSettings oQR = (BaseQRSettings)oSettings;
            // The drawing enum's levels are shifted by one from the design enum: L (0) becomes 1,
            // M (1) becomes 2 and H (3) becomes 4.
            QRSymbol.ErrorCorrectionLevelTypes eLevel = (QRSymbol.ErrorCorrectionLevelTypes)((int)oQR.ErrorCorrectionLevel + 1);
            QRSymbol.ModeTypes eMode = (QRSymbol.ModeTypes)oQR.InputMode;
            SecurityQRSettings oSQR = oSettings as SecurityQRSettings;
            // Every QR kind except security QR is built without a key or a cipher part.
            if (oSQR == null)
            {
                return new QRSymbol(eQRType, eLevel, eMode, baData, null, null);
            }

            // セキュリティQR: 区切り記号の前が暗号化部、後ろが公開部
            byte[] baKey = Encoding.ASCII.GetBytes(oSQR.EncryptionKey ?? string.Empty);
            // With a null or empty separator, the loop condition fails at once and the whole data
            // stays public.
            byte[] baSeparator = Encoding.ASCII.GetBytes(oSQR.SeparatorSymbol ?? string.Empty);
            // A simple byte search for the first occurrence. Bounding i + length by the data
            // length keeps baData[i + j] inside the array.
            for (int i = 0; baSeparator.Length > 0 && i + baSeparator.Length <= baData.Length; i++)
            {
                int j = 0;
                while (j < baSeparator.Length && baData[i + j] == baSeparator[j])
                {
                    j++;
                }
                // With data "SECRET#PUBLIC" and separator "#", a match is found at i=6. The cipher
                // part is "SECRET" and the plain part is "PUBLIC". Any later separators remain in
                // the plain part.
                if (j == baSeparator.Length)
                {
                    byte[] baCipher = new byte[i];
                    byte[] baPlain = new byte[baData.Length - i - j];
                    System.Array.Copy(baData, 0, baCipher, 0, i);
                    System.Array.Copy(baData, i + j, baPlain, 0, baPlain.Length);
                    return new QRSymbol(eQRType, eLevel, eMode, baPlain, baKey, baCipher);
                }
            }
            // When no separator is found, all the data is public and the cipher part is null, but
            // the key is still passed.
            return new QRSymbol(eQRType, eLevel, eMode, baData, baKey, null);
        }
    }
}
