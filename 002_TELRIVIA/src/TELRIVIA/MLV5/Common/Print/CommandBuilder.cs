using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TELRIVIA.MLV5.Common.Design;
using TELRIVIA.MLV5.Common.Design.Data;
using TELRIVIA.MLV5.Common.Design.Data.Base;
using TELRIVIA.MLV5.Common.Variable.Data;

namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// SBPLコマンド生成の基本クラス。プリンタ定義のテンプレートからコマンドを作り、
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
            byte[] baCommand = m_oCommand.ToArray();
            m_oCommand.SetLength(0);
            return baCommand;
        }

        #region テンプレート
        /// <summary>
        /// キー（シンボル種別名など）とサブキーのテンプレートを、制御コードを展開して返します。
        /// </summary>
        protected string GetCommand(string sKey, string sSubKey, ReplaceAnyCommandParam oReplaceAnyCommandParam, ref SBPLCacheData oCacheData)
        {
            // TODO(issue 7): pick the template of m_oPrinter.PrinterInfo.SymbolCommand.Commands by Key and
            // SubKey (the SubKey naming the ReplaceAnyCommandParam flag that is set, else the plain form),
            // and expand <ESC>, <STX>, <ETX> into the control characters.
            return string.Empty;
        }

        /// <summary>
        /// シンボル種別と設定からテンプレートのサブキーを作成します。
        /// </summary>
        protected string GetSumbolSubKey(string sType, string sSubType1, string sSubType2, EnumMicroPDFMode? eMicroPDFMode,
            EnumInputMode? eInputMode, bool? bQrVersionAdd, bool? bRMQRAutoVersion)
        {
            // TODO(issue 7): return the sub key that selects the template form in the printer definitions.
            return string.Empty;
        }

        /// <summary>
        /// 位置と回転のコマンド（Locate）をテンプレートの前に付けます。
        /// </summary>
        protected void ReplaceLocateCommand(int nRotation, int nX, int nY, DesignSettings oDesignSettings, ref string sCommand, ref SBPLCacheData oCacheData)
        {
            // TODO(issue 7): prefix sCommand with the expanded Locate template, [Rotation] = nRotation / 90,
            // [X] and [Y] formatted by their Params entries.
        }

        /// <summary>
        /// テンプレートのパラメータ（"[CellSize]" など）を、プリンタ定義の書式で置き換えます。
        /// </summary>
        protected void ReplaceBodyParam(string sKey, ref string sCommand, object[] aValues, Encoding oEncoding)
        {
            // TODO(issue 7): replace sKey in sCommand by the value formatted through its Params entry
            // (Format for numbers, Values for enums and bools; auto flags give 0; the [DataLength...]
            // keys take the byte count of the data in oEncoding, or the padded count for DataMatrix).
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
            return oSettings != null && !string.IsNullOrEmpty(oSettings.SeparatorSymbol)
                && !string.IsNullOrEmpty(sData) && sData.Contains(oSettings.SeparatorSymbol);
        }
        #endregion

        #region データ
        /// <summary>データをプリンタの文字コードでバイト列にします。</summary>
        protected byte[] GetByteData(string sData)
        {
            return GetByteData(sData, m_oPrinter.BasicInfo.PrinterEncoding, false);
        }

        /// <summary>データを指定の文字コードでバイト列にします（null は null）。</summary>
        public static byte[] GetByteData(string sData, Encoding oEncoding, bool bIsPreview)
        {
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
            m_oCommand.Write(baCommand, 0, baCommand.Length);
            if (oCacheData != null)
            {
                oCacheData.Command = baCommand;
            }
            m_oLastCacheData = oCacheData;
        }

        protected bool BuildCommadWithPreviousSBPLCommand_object(DesignObjectBase oDesignObject, string sData, DesignSettings oDesignSettings)
        {
            return BuildCommadWithPreviousSBPLCommand("O:" + oDesignObject.Name + "\0" + sData, oDesignObject, oDesignSettings);
        }

        protected bool BuildCommadWithPreviousSBPLCommand_string(DesignObjectBase oDesignObject, string sDesignValue, DesignSettings oDesignSettings)
        {
            return BuildCommadWithPreviousSBPLCommand("S:" + oDesignObject.Name + "\0" + sDesignValue, oDesignObject, oDesignSettings);
        }

        protected void AddPreviousSBPLCommand_object(DesignObjectBase oDesignObject, string sData)
        {
            AddPreviousSBPLCommand("O:" + oDesignObject.Name + "\0" + sData, oDesignObject);
        }

        protected void AddPreviousSBPLCommand_string(DesignObjectBase oDesignObject, string sDesignValue)
        {
            AddPreviousSBPLCommand("S:" + oDesignObject.Name + "\0" + sDesignValue, oDesignObject);
        }

        private bool BuildCommadWithPreviousSBPLCommand(string sKey, DesignObjectBase oDesignObject, DesignSettings oDesignSettings)
        {
            byte[] baCommand;
            if (!IsPreviousCommandDiversion || !m_oPreviousCommands.TryGetValue(sKey, out baCommand))
            {
                return false;
            }
            RegistCommand(oDesignObject, baCommand, oDesignSettings, null);
            return true;
        }

        private void AddPreviousSBPLCommand(string sKey, DesignObjectBase oDesignObject)
        {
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
