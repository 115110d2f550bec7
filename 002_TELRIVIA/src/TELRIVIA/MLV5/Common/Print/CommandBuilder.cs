/*
 * Base class that turns design objects into printer command bytes. Templates come from the printer
 * definition by key and subkey, with control-code placeholders expanded. ReplaceLocateCommand and
 * ReplaceBodyParam fill the templates using the printer's parameter formats. RegistCommand appends
 * the finished bytes to one buffer, which TakeCommand drains. A cache keyed by object name and
 * data lets an identical object be sent again unchanged: RegistCommand records the bytes,
 * AddPrevious* stores them under the key, and BuildCommadWithPrevious* replays them while
 * IsPreviousCommandDiversion is true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using TELRIVIA.MLV5.Common.Design;
using TELRIVIA.MLV5.Common.Design.Data;
using TELRIVIA.MLV5.Common.Design.Data.Base;
using TELRIVIA.MLV5.Common.Printer;
using TELRIVIA.MLV5.Common.Variable.Data;

namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// プリンタコマンド生成の基本クラス。プリンタ定義のテンプレートからコマンドを作り、
    /// 作成したコマンドを登録順にためます（前回のコマンドの再利用を含む）。
    /// </summary>
    public abstract class CommandBuilder
    {
        /// <summary>プリンタ情報</summary>
        protected Printer.Printer m_oPrinter;

        /// <summary>テンプレートをバイト列にする文字コード（1文字1バイト）</summary>
        protected MLEncoding m_oAscIIEncoding = new MLEncoding("us-ascii");

        /// <summary>作成中のオブジェクトのコマンド</summary>
        protected GeneratedCommand m_oPregeneratedCommand;

        /// <summary>登録したコマンド</summary>
        private MemoryStream m_oCommand = new MemoryStream();

        /// <summary>前回のコマンド（キーはオブジェクト名とデータ）</summary>
        private Dictionary<string, byte[]> m_oPreviousCommands = new Dictionary<string, byte[]>();

        /// <summary>最後に登録したコマンドのキャッシュ情報</summary>
        private SBPLCacheData m_oLastCacheData;

        protected CommandBuilder(Printer.Printer oPrinter)
        {
            m_oPrinter = oPrinter;
        }

        /// <summary>前回のコマンドを再利用するか</summary>
        public bool IsPreviousCommandDiversion { get; set; }

        /// <summary>
        /// 登録したコマンドを返して、登録を空にします。
        /// </summary>
        public byte[] TakeCommand()
        {
            // ToArray copies the bytes, and SetLength(0) also moves the position back to 0, so the
            // next RegistCommand starts a fresh buffer. The previous-command cache is not cleared
            // here.
            byte[] baCommand = m_oCommand.ToArray();
            m_oCommand.SetLength(0);
            return baCommand;
        }

        #region テンプレート
        /// <summary>
        /// キー（シンボル種別名など）とサブキーのテンプレートを、制御コードを展開して返します。
        /// 指定（ReplaceAnyCommandParam）の立っている別形があればそれを、なければサブキーの形を、
        /// それもなければ標準形（サブキーなし）を使います。
        /// </summary>
        protected string GetCommand(string sKey, string sSubKey, ReplaceAnyCommandParam oReplaceAnyCommandParam, ref SBPLCacheData oCacheData)
        {
            string sCommand = null;
            if (oReplaceAnyCommandParam != null)
            {
                // Only one flag is tried, in this priority: SQRCipherManual, SQRCipherAuto,
                // MaxiMode2or3, Counter. For example, with SQRCipherAuto and Counter both true,
                // the key "SQRCipherAuto" is used and Counter is ignored.
                string sFlag = oReplaceAnyCommandParam.SQRCipherManual ? "SQRCipherManual"
                    : oReplaceAnyCommandParam.SQRCipherAuto ? "SQRCipherAuto"
                    : oReplaceAnyCommandParam.MaxiMode2or3 ? "MaxiMode2or3"
                    : oReplaceAnyCommandParam.Counter ? "Counter" : null;
                if (sFlag != null)
                {
                    sCommand = GetTemplate(m_oPrinter, sKey, sFlag);
                }
            }
            // When the flag's template is missing, the method falls through to the subkey template
            // and then to the plain one, so a printer definition without variants still works.
            if (sCommand == null && !string.IsNullOrEmpty(sSubKey))
            {
                sCommand = GetTemplate(m_oPrinter, sKey, sSubKey);
            }
            if (sCommand == null)
            {
                sCommand = GetTemplate(m_oPrinter, sKey, string.Empty);
            }
            if (sCommand == null)
            {
                // Reached only when even the empty-subkey template is missing for sKey.
                throw new BodyCommandBuilderException("E_NotSupportCommand");
            }
            return sCommand;
        }

        /// <summary>
        /// プリンタ定義のテンプレート（キーとサブキー）を、制御コードを展開して返します。ないときは null です。
        /// </summary>
        public static string GetTemplate(Printer.Printer oPrinter, string sKey, string sSubKey)
        {
            // Find returns the first matching entry, so a duplicate key/subkey pair later in the
            // definition is never used. A null SubKey matches an empty sSubKey.
            CommandTemplate oTemplate = oPrinter.PrinterInfo.SymbolCommand.Commands.Find(
                oItem => oItem.Key == sKey && (oItem.SubKey ?? string.Empty) == sSubKey);
            if (oTemplate == null)
            {
                return null;
            }
            // The placeholders become ESC (0x1B), STX (0x02) and ETX (0x03). For example,
            // "<STX>A<ETX>" becomes those three characters.
            return oTemplate.Text.Trim().Replace("<ESC>", "\u001B").Replace("<STX>", "\u0002").Replace("<ETX>", "\u0003");
        }

        /// <summary>
        /// シンボル種別と設定からテンプレートのサブキーを作成します。型番を付けるときは "Version"
        /// （rMQR の自動は "AutoVersion"）、MicroPDF はモード名を含みます（カンマ区切り）。
        /// </summary>
        protected string GetSumbolSubKey(string sType, string sSubType1, string sSubType2, EnumMicroPDFMode? eMicroPDFMode,
            EnumInputMode? eInputMode, bool? bQrVersionAdd, bool? bRMQRAutoVersion)
        {
            List<string> aParts = new List<string>();
            if (!string.IsNullOrEmpty(sSubType1))
            {
                aParts.Add(sSubType1);
            }
            if (!string.IsNullOrEmpty(sSubType2))
            {
                aParts.Add(sSubType2);
            }
            if (eMicroPDFMode.HasValue)
            {
                aParts.Add(eMicroPDFMode.Value.ToString());
            }
            // Null counts as false for both flags, and bRMQRAutoVersion only matters when
            // bQrVersionAdd is true.
            if (bQrVersionAdd == true)
            {
                aParts.Add((bRMQRAutoVersion == true) ? "AutoVersion" : "Version");
            }
            // Empty parts are skipped. For example, subtype "A", no second subtype, a null
            // MicroPDF mode and bQrVersionAdd true give "A,Version". With nothing set the result
            // is "", which GetCommand treats as having no subkey.
            return string.Join(",", aParts);
        }

        /// <summary>
        /// 位置と回転のコマンド（Locate）をテンプレートの前に付けます。座標はドットです。
        /// </summary>
        protected void ReplaceLocateCommand(int nRotation, int nX, int nY, DesignSettings oDesignSettings, ref string sCommand, ref SBPLCacheData oCacheData)
        {
            // A printer definition without a Locate template adds nothing in front of the command.
            string sLocate = GetTemplate(m_oPrinter, "Locate", string.Empty) ?? string.Empty;
            // Degrees become a quarter-turn index: 0→0, 90→1, 270→3, 450→1. A value of 45 becomes
            // 0 through integer division.
            sLocate = sLocate.Replace("[Rotation]", FormatParam(m_oPrinter, "[Rotation]", (nRotation / 90) % 4));
            sLocate = sLocate.Replace("[X]", FormatParam(m_oPrinter, "[X]", nX));
            sLocate = sLocate.Replace("[Y]", FormatParam(m_oPrinter, "[Y]", nY));
            // The Locate text goes first, so the position is set before the symbol command.
            sCommand = sLocate + sCommand;
        }

        /// <summary>
        /// テンプレートのパラメータ（"[CellSize]" など）を、プリンタ定義の書式で置き換えます。
        /// 値が (自動か, 値) のときは自動なら 0 です。[DataLength...] は本文の [Data] と同じ文字コード
        /// （oEncoding、null は既定。UTF-8、Shift_JIS、IBM00858 以外はプリンタの文字コード）でのバイト数で、
        /// DataMatrix は NULL 埋めの後の数です。
        /// </summary>
        protected void ReplaceBodyParam(string sKey, ref string sCommand, object[] aValues, Encoding oEncoding)
        {
            // Keys that are absent from the template are ignored, so a parameter the printer's
            // template lacks costs nothing.
            if (sCommand.IndexOf(sKey) < 0)
            {
                return;
            }
            // By default the value is the last element; the two special forms below override it.
            object oValue = aValues[aValues.Length - 1];
            if (sKey.StartsWith("[DataLength"))
            {
                // A null oEncoding is first replaced by Encoding.Default. The result is kept only
                // if it equals UTF-8, Shift_JIS or IBM00858; otherwise the printer encoding counts
                // the bytes.
                Encoding oDataEncoding = oEncoding ?? Encoding.Default;
                if (!oDataEncoding.Equals(Encoding.UTF8) && !oDataEncoding.Equals(Encoding.GetEncoding("shift_jis"))
                    && !oDataEncoding.Equals(Encoding.GetEncoding("IBM00858")))
                {
                    oDataEncoding = m_oPrinter.BasicInfo.PrinterEncoding;
                }
                // A null data string counts as 0 bytes.
                int nLength = oDataEncoding.GetByteCount((string)aValues[0] ?? string.Empty);
                if (aValues.Length > 1)
                {
                    // aValues[1] is a padded length. The count grows up to it, less 2 for the GS1
                    // DataMatrix key, and never shrinks. For example, 3 data bytes with 10 give
                    // 10, or 8 for [DataLengthGS1DataMatrix], while 12 data bytes with 10 stay 12.
                    int nNullCount = (int)aValues[1];
                    nLength += Math.Max(0, nNullCount - nLength - ((sKey == "[DataLengthGS1DataMatrix]") ? 2 : 0));
                }
                oValue = nLength;
            }
            else if (aValues.Length > 1 && aValues[0] is bool)
            {
                // This is an (auto, value) pair: true sends 0 and false sends the value, so {true,
                // 5} gives 0 and {false, 5} gives 5. A pair whose first item is not a bool keeps
                // the last element.
                oValue = (bool)aValues[0] ? (object)0 : aValues[1];
            }
            // Every occurrence of sKey in the command is replaced with the same text.
            sCommand = sCommand.Replace(sKey, FormatParam(m_oPrinter, sKey, oValue));
        }

        /// <summary>
        /// 値をプリンタ定義のパラメータの書式で文字列にします。Values は列挙値の宣言順・真偽値・
        /// 整数で選び、Format は数値の書式です。どちらもなければ値の文字列です。
        /// </summary>
        public static string FormatParam(Printer.Printer oPrinter, string sKey, object oValue)
        {
            // The first parameter named sKey wins. Without a definition, the value is written
            // through the last return below.
            CommandParam oParam = oPrinter.PrinterInfo.SymbolCommand.Params.Find(oItem => oItem.Name == sKey);
            if (oParam != null && !string.IsNullOrEmpty(oParam.Values))
            {
                // Values is a comma list chosen by index: false→0, true→1, and an enum by its
                // position in Enum.GetValues, which is ascending value order
                // (EnumMLFileFormat.MLV6 → 1). Anything else goes through Convert.ToInt32. For
                // example, Values "N,Y" with true gives "Y". An index past the end of the list
                // throws IndexOutOfRangeException.
                int nIndex = (oValue is bool) ? ((bool)oValue ? 1 : 0)
                    : (oValue is Enum) ? Array.IndexOf(Enum.GetValues(oValue.GetType()), oValue)
                    : Convert.ToInt32(oValue);
                return oParam.Values.Split(',')[nIndex];
            }
            if (oParam != null && !string.IsNullOrEmpty(oParam.Format) && !(oValue is string))
            {
                // Format is a .NET numeric format applied to an Int64 in the invariant culture, so
                // "0000" turns 12 into "0012". String values skip it.
                return Convert.ToInt64(oValue).ToString(oParam.Format, CultureInfo.InvariantCulture);
            }
            // The invariant culture keeps digits and decimal points independent of the machine's
            // locale.
            return Convert.ToString(oValue, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// カウンタ（通番）のコマンドを置き換えます。通番の変数はまだないため、何もしません。
        /// </summary>
        protected void ReplaceCounterCommand(SequencePrinterInfo oSequencePrinterInfo, ref string sCommand)
        {
        }

        /// <summary>
        /// 変数のプリンタ通番の情報を返します。通番の変数はまだないため、常に null です。
        /// </summary>
        protected SequencePrinterInfo GetSequencePrinterInfo(EnumVariableReference eVariableReference, int nVariableNumber)
        {
            return null;
        }

        /// <summary>
        /// セキュリティQRのデータが暗号化部（区切り記号の前）を持つか。
        /// </summary>
        protected bool HasSecurityQRCipheredData(SecurityQRSettings oSettings, ref string sData)
        {
            // sData is passed by ref but not changed here. The separator test is ordinal and needs
            // one occurrence anywhere in the data.
            return oSettings != null && !string.IsNullOrEmpty(oSettings.SeparatorSymbol)
                && !string.IsNullOrEmpty(sData) && sData.Contains(oSettings.SeparatorSymbol);
        }
        #endregion

        #region データ
        /// <summary>データをプリンタの文字コードでバイト列にします。</summary>
        protected byte[] GetByteData(string sData)
        {
            // Uses the static overload with the printer's encoding, so null data gives null bytes.
            return GetByteData(sData, m_oPrinter.BasicInfo.PrinterEncoding, false);
        }

        /// <summary>データを指定の文字コードでバイト列にします（null は null）。</summary>
        public static byte[] GetByteData(string sData, Encoding oEncoding, bool bIsPreview)
        {
            // A null string returns null instead of throwing, so callers get a null array back.
            return (sData == null) ? null : oEncoding.GetBytes(sData);
        }

        protected byte[] GetByteDataUTF8(string sData)
        {
            return GetByteData(sData, Encoding.UTF8, false);
        }

        protected byte[] GetByteDataShiftJIS(string sData)
        {
            return GetByteData(sData, Encoding.GetEncoding("shift_jis"), false);
        }

        protected byte[] GetByteDataIBM00858(string sData)
        {
            return GetByteData(sData, Encoding.GetEncoding("IBM00858"), false);
        }

        /// <summary>プリンタの文字コードでのバイト数</summary>
        protected int GetDataLength(string sData)
        {
            // The length helpers count bytes, not characters, and treat null as 0. For example,
            // "あい" is 6 bytes in UTF-8 but 4 in Shift_JIS.
            return (sData == null) ? 0 : m_oPrinter.BasicInfo.PrinterEncoding.GetByteCount(sData);
        }

        protected int GetDataLengthUTF8(string sData)
        {
            return (sData == null) ? 0 : Encoding.UTF8.GetByteCount(sData);
        }

        protected int GetDataLengthShiftJIS(string sData)
        {
            return (sData == null) ? 0 : Encoding.GetEncoding("shift_jis").GetByteCount(sData);
        }

        protected int GetDataLengthIBM00858(string sData)
        {
            return (sData == null) ? 0 : Encoding.GetEncoding("IBM00858").GetByteCount(sData);
        }

        /// <summary>
        /// baSource の nIndex から nLength バイトを baInsert に置き換えたバイト列を返します。
        /// </summary>
        protected byte[] ReplaceByteData(byte[] baSource, int nIndex, int nLength, byte[] baInsert)
        {
            // Example: source A B C D E, index 1, length 2 and insert X give A X D E, which is 5 −
            // 2 + 1 = 4 bytes. nIndex + nLength must not pass the end of the source, or Array.Copy
            // throws.
            byte[] baResult = new byte[baSource.Length - nLength + baInsert.Length];
            Array.Copy(baSource, 0, baResult, 0, nIndex);
            Array.Copy(baInsert, 0, baResult, nIndex, baInsert.Length);
            Array.Copy(baSource, nIndex + nLength, baResult, nIndex + baInsert.Length, baSource.Length - nIndex - nLength);
            return baResult;
        }
        #endregion

        #region 登録と前回のコマンド
        /// <summary>
        /// オブジェクトのコマンドを登録します。キャッシュ情報があれば、前回のコマンドとして残せるようにします。
        /// </summary>
        protected void RegistCommand(DesignObjectBase oDesignObject, byte[] baCommand, DesignSettings oDesignSettings, SBPLCacheData oCacheData)
        {
            // Bytes are appended at the stream's current position, which stays at the end between
            // calls.
            m_oCommand.Write(baCommand, 0, baCommand.Length);
            if (oCacheData != null)
            {
                // The cache entry now holds the exact bytes written, which AddPreviousCommand may
                // store later.
                oCacheData.Command = baCommand;
            }
            // Always overwritten. A replay passes null cache data and clears it, so an
            // AddPrevious* call that follows a replay stores nothing.
            m_oLastCacheData = oCacheData;
        }

        protected bool BuildCommadWithPreviousSBPLCommand_object(DesignObjectBase oDesignObject, string sData, DesignSettings oDesignSettings)
        {
            // The key is a prefix, the name, a NUL and the data. The NUL keeps name "A" with data
            // "BC" apart from name "AB" with data "C", and the O:/S: prefix keeps object data
            // apart from string values.
            return BuildCommandWithPreviousCommand("O:" + oDesignObject.Name + "\0" + sData, oDesignObject, oDesignSettings);
        }

        protected bool BuildCommadWithPreviousSBPLCommand_string(DesignObjectBase oDesignObject, string sDesignValue, DesignSettings oDesignSettings)
        {
            return BuildCommandWithPreviousCommand("S:" + oDesignObject.Name + "\0" + sDesignValue, oDesignObject, oDesignSettings);
        }

        protected void AddPreviousSBPLCommand_object(DesignObjectBase oDesignObject, string sData)
        {
            AddPreviousCommand("O:" + oDesignObject.Name + "\0" + sData, oDesignObject);
        }

        protected void AddPreviousSBPLCommand_string(DesignObjectBase oDesignObject, string sDesignValue)
        {
            AddPreviousCommand("S:" + oDesignObject.Name + "\0" + sDesignValue, oDesignObject);
        }

        private bool BuildCommandWithPreviousCommand(string sKey, DesignObjectBase oDesignObject, DesignSettings oDesignSettings)
        {
            byte[] baCommand;
            // With reuse turned off this always returns false, so the caller builds the command
            // normally.
            if (!IsPreviousCommandDiversion || !m_oPreviousCommands.TryGetValue(sKey, out baCommand))
            {
                return false;
            }
            // Replayed bytes are registered without cache data.
            RegistCommand(oDesignObject, baCommand, oDesignSettings, null);
            return true;
        }

        private void AddPreviousCommand(string sKey, DesignObjectBase oDesignObject)
        {
            // The bytes are stored only when the most recent RegistCommand came from an object
            // with the same name, so AddPrevious* must follow that object's RegistCommand
            // directly. An existing key is overwritten.
            if (IsPreviousCommandDiversion && m_oLastCacheData != null && m_oLastCacheData.Name == oDesignObject.Name)
            {
                m_oPreviousCommands[sKey] = m_oLastCacheData.Command;
            }
        }
        #endregion
    }

    /// <summary>
    /// テンプレートの別形を選ぶ指定
    /// </summary>
    public class ReplaceAnyCommandParam
    {
        /// <summary>セキュリティQR、暗号化部あり（手動）</summary>
        public bool SQRCipherManual { get; set; }

        /// <summary>セキュリティQR、暗号化部あり（自動）</summary>
        public bool SQRCipherAuto { get; set; }

        /// <summary>マキシコードのモード2・3（配送）</summary>
        public bool MaxiMode2or3 { get; set; }

        /// <summary>カウンタ（通番）付き</summary>
        public bool Counter { get; set; }
    }

    /// <summary>
    /// 前回のコマンドのキャッシュ1件
    /// </summary>
    public class SBPLCacheData
    {
        /// <summary>オブジェクト名</summary>
        public string Name { get; set; }

        /// <summary>作成したコマンド</summary>
        public byte[] Command { get; set; }
    }

    /// <summary>
    /// 変数のプリンタ通番（カウンタ）の情報
    /// </summary>
    public class SequencePrinterInfo
    {
    }

    /// <summary>
    /// 本文コマンドを作れないときの例外（メッセージはエラーのキー）
    /// </summary>
    public class BodyCommandBuilderException : Exception
    {
        public BodyCommandBuilderException(string sMessage) : base(sMessage)
        {
        }
    }
}
