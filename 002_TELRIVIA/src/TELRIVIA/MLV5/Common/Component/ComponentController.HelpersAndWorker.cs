/*
 * Formats input-field definitions and controller settings into log text, writes tab-separated log
 * lines, and translates communication, authentication and result codes into MLComponent results.
 * It also locates the licence file and print queues, and runs cloud printer SAS authentication.
 * DoWork is the hub. Each pass drains the cancel queue first, then takes one queued job and
 * dispatches it to OutputPrc, ExOutputPrc, SendDataPrc, GetStatusPrc or CutPrc. It logs through
 * WriteLogfile when enabled and reports each result via ReportProgress. Shared state includes
 * m_oCanQueue and m_oOutQueue, locked on every access, the m_bAsyncRun and m_bStop flags, and the
 * cloud authentication flags that SetSasClpManager reads and writes.
 */
using TELRIVIA.MLV5.Common.Component;
using TELRIVIA.MLV5.Common.Input;
using TELRIVIA.MLV5.Common.Transfer.Sas;
using TELRIVIA.MLV5.Common.App.Authenticate;
using TELRIVIA.MLV5.Common.Input.Data;
using TELRIVIA.MLV5.Common.Print;
using TELRIVIA.MLV5.Common.Transfer;
using TELRIVIA.MLV5.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using TELRIVIA.MLV5.Common.App;
using TELRIVIA.MLV5.Common.CloudPrinter;
using System.Printing;
using TELRIVIA.MLV5.Common.App.Data;
using System.Net.NetworkInformation;
using System.Net.Http.Headers;
using System.ComponentModel.Design;

namespace TELRIVIA.MLV5.Common.Component
{
    /// <summary>
    /// 入出力管理クラスです。
    /// </summary>
    internal partial class ComponentController : ComponentControllerBase
    {
        #region 入力管理情報変更
        #region ログ
        /// <summary>
        /// 入力項目の情報を取得します。
        /// </summary>
        /// <param name="oInput">入力情報</param>
        /// <returns>入力項目の情報</returns>
        private string GetInputFieldInfo(TELRIVIA.MLV5.Common.Input.Data.Input oInput)
        {
            // Builds twelve fields in a fixed order: name, header/row flag, rectangle, length,
            // enable state, clear-after-print, IME, sorting cut, input check type, font, other
            // check type and initial value. The joined text carries no field names, so each value
            // is identified only by its position; inserting or reordering an entry shifts every
            // later column.
            List<string> infoList = new List<string>(12)
            {
                GetInputFieldNameInfo(oInput),
                GetInputFieldHeaderOrRowInfo(oInput),
                GetInputFieldRectInfo(oInput),
                GetInputFieldLengthInfo(oInput),
                GetInputFieldEnableInfo(oInput),
                GetInputFieldClearInfo(oInput),
                GetInputFieldImeInfo(oInput),
                GetInputFieldSortCutInfo(oInput),
                GetInputFieldCheckTypeInfo(oInput),
                GetInputFieldFontInfo(oInput),
                GetInputFieldOtherCheckTypeInfo(oInput),
                GetInputFieldInitialValueInfo(oInput)
            };

            // The list is joined with a comma as separator, and a double quote is passed as the
            // quoting character to LibString.MakeSeparatorText.
            return LibString.MakeSeparatorText(infoList, ',', '"', false, false);
        }

        /// <summary>
        /// 入力項目値ログ値から入力項目の情報を取得します。
        /// </summary>
        /// <param name="oInput">入力情報</param>
        /// <returns>入力項目の情報</returns>
        private string GetInputFieldNameInfo(TELRIVIA.MLV5.Common.Input.Data.Input oInput)
        {
            // Returned as is, so a null Name becomes a null entry in the list that
            // GetInputFieldInfo builds.
            return oInput.Name;
        }

        /// <summary>
        /// 入力項目値ログ値から入力項目ヘッダー/行区分を取得します。
        /// </summary>
        /// <param name="oInput">入力情報</param>
        /// <returns>入力項目ヘッダー/行区分の情報</returns>
        private string GetInputFieldHeaderOrRowInfo(TELRIVIA.MLV5.Common.Input.Data.Input oInput)
        {
            // Row items log "1" and header items "0"; GetInputFieldRectInfo branches on the same
            // IsRow flag to pick which size properties it reads.
            return (oInput.IsRow) ? "1" : "0";
        }

        /// <summary>
        /// 入力項目値ログ値から入力項目配置位置及びサイズを取得します。
        /// </summary>
        /// <param name="oInput">入力情報</param>
        /// <returns>入力項目配置位置及びサイズの情報</returns>
        private string GetInputFieldRectInfo(TELRIVIA.MLV5.Common.Input.Data.Input oInput)
        {
            // All four parts start empty, and each branch below assigns every one of them, so the
            // format call never receives an unset part.
            string X = string.Empty;
            string Y = string.Empty;
            string Width = string.Empty;
            string Height = string.Empty;

            // Row items ignore X and Y and are logged at origin 0,0 with InputWidth and
            // InputHeight; header items use X, Y, Width and Height.
            if (oInput.IsRow)
            {
                X = "0";
                Y = "0";
                Width = oInput.InputWidth.ToString();
                Height = oInput.InputHeight.ToString();
            }
            else
            {
                X = oInput.X.ToString();
                Y = oInput.Y.ToString();
                Width = oInput.Width.ToString();
                Height = oInput.Height.ToString();
            }

            // The output order is Y, X, H, W, not the order the variables are declared in. For
            // example, a header item with X 10, Y 20, Width 100 and Height 30 yields
            // "Y20X10H30W100". A row item with InputWidth 80 and InputHeight 24 yields
            // "Y0X0H24W80".
            return string.Format("Y{0}X{1}H{2}W{3}", Y, X, Height, Width);
        }

        /// <summary>
        /// 入力項目値ログ値から入力項目入力可能文字数を取得します。
        /// </summary>
        /// <param name="oInput">入力情報</param>
        /// <returns>入力項目入力可能文字数の情報</returns>
        private string GetInputFieldLengthInfo(TELRIVIA.MLV5.Common.Input.Data.Input oInput)
        {
            return oInput.InputLength.ToString();
        }

        /// <summary>
        /// 入力項目値ログ値から入力項目入力可否を取得します。
        /// </summary>
        /// <param name="oInput">入力情報</param>
        /// <returns>入力項目入力可否の情報</returns>
        private string GetInputFieldEnableInfo(TELRIVIA.MLV5.Common.Input.Data.Input oInput)
        {
            // Display takes priority over input. A hidden item logs "2" whatever CanInput says, so
            // "0" (inputtable) and "1" (not inputtable) occur only for displayed items.
            if (!oInput.CanDisplay)
            {
                return "2"; // 無し
            }

            return oInput.CanInput ? "0" : "1";
        }

        /// <summary>
        /// 入力項目値ログ値から入力項目任意クリアを取得します。
        /// </summary>
        /// <param name="oInput">入力情報</param>
        /// <returns>入力項目任意クリアの情報（0：Off、1：On）</returns>
        private string GetInputFieldClearInfo(TELRIVIA.MLV5.Common.Input.Data.Input oInput)
        {
            return (oInput.IsClearAfterPrint) ? "1" : "0";
        }

        /// <summary>
        /// 入力項目値ログ値から入力項目IME起動オプションを取得します。
        /// </summary>
        /// <param name="oInput">入力情報</param>
        /// <returns>入力項目IME起動オプションの情報（0：Off、1：On）</returns>
        private string GetInputFieldImeInfo(TELRIVIA.MLV5.Common.Input.Data.Input oInput)
        {
            return (oInput.IsIMEStart) ? "1" : "0";
        }

        /// <summary>
        /// 入力項目値ログ値から入力項目切分けクリアを取得します。
        /// </summary>
        /// <param name="oInput">入力情報</param>
        /// <returns>入力項目切分けクリアの情報（0：Off、1：On）</returns>
        private string GetInputFieldSortCutInfo(TELRIVIA.MLV5.Common.Input.Data.Input oInput)
        {
            return (oInput.IsSortingCutHeaderTailKey) ? "1" : "0";
        }

        /// <summary>
        /// 入力項目値ログ値から入力項目入力チェック区分を取得します。
        /// </summary>
        /// <param name="oInput">入力情報</param>
        /// <returns>入力項目入力チェック区分の情報</returns>
        private string GetInputFieldCheckTypeInfo(TELRIVIA.MLV5.Common.Input.Data.Input oInput)
        {
            // When input checking is off, the type is logged as "0" without looking at
            // InputTypeCheck. This is the same code returned for an enum value that has no case
            // below.
            if (!oInput.InputCheckSettings.IsInputCheck)
            {
                return "0";
            }

            // Codes 1 to 5 cover the character-class checks, and 10 to 13 cover date, hex, CODE39
            // and NW7. Values 6 to 9 are never produced by this switch.
            switch (oInput.InputCheckSettings.InputTypeCheck)
            {
                case EnumInputTypeCheck.Numeric:
                    return "1";

                case EnumInputTypeCheck.Alpha:
                    return "2";

                case EnumInputTypeCheck.AlphaNumeric:
                    return "3";

                case EnumInputTypeCheck.SingleByte:
                    return "4";

                case EnumInputTypeCheck.MultiByte:
                    return "5";

                case EnumInputTypeCheck.Date:
                    return "10";

                case EnumInputTypeCheck.Hex:
                    return "11";

                case EnumInputTypeCheck.CODE39:
                    return "12";

                case EnumInputTypeCheck.CODEBER_NW7:
                    return "13";
            }
            return "0";
        }

        /// <summary>
        /// 入力項目値ログ値から入力項目フォントを取得します。
        /// </summary>
        /// <param name="oInput">入力情報</param>
        /// <returns>入力項目フォントの情報</returns>
        private string GetInputFieldFontInfo(TELRIVIA.MLV5.Common.Input.Data.Input oInput)
        {
            String fontSize = oInput.InputFontSettings.FontSize.ToString();
            String fontName = oInput.InputFontSettings.Win32FamilyName;

            // Produces "P", the size, "N" and the Win32 family name with no delimiter between
            // them. For example, a size of 12 gives "P12N" followed directly by the family name.
            return string.Format("P{0}N{1}", fontSize, fontName);
        }

        /// <summary>
        /// 入力項目値ログ値から入力項目チェック区分を取得します。
        /// </summary>
        /// <param name="oInput">入力情報</param>
        /// <returns>入力項目チェック区分の情報</returns>
        private string GetInputFieldOtherCheckTypeInfo(TELRIVIA.MLV5.Common.Input.Data.Input oInput)
        {
            // As in GetInputFieldCheckTypeInfo, a disabled input check yields "0" before
            // OtherCheckType is examined, so both check columns read "0" whenever checking is off.
            if (!oInput.InputCheckSettings.IsInputCheck)
            {
                return "0";
            }

            // Maps the six other-check kinds to "1" through "6"; any value without a case falls
            // through to "0".
            switch (oInput.InputCheckSettings.OtherCheckType)
            {
                case EnumOtherCheckType.CheckDigit:
                    return "1";

                case EnumOtherCheckType.CheckTable:
                    return "2";

                case EnumOtherCheckType.PriceRound:
                    return "3";

                case EnumOtherCheckType.DateRange:
                    return "4";

                case EnumOtherCheckType.Special:
                    return "5";

                case EnumOtherCheckType.Condition:
                    return "6";
            }
            return "0";
        }

        /// <summary>
        /// 入力項目値ログ値から入力項目テキストを取得します。
        /// </summary>
        /// <param name="oInput">入力情報</param>
        /// <returns>入力項目テキストの情報</returns>
        private string GetInputFieldInitialValueInfo(TELRIVIA.MLV5.Common.Input.Data.Input oInput)
        {
            // Returns InitialValue unchanged. The text goes verbatim into the list
            // GetInputFieldInfo joins, so any separator characters it contains reach
            // LibString.MakeSeparatorText as is.
            return oInput.InitialValueSettings.InitialValue;
        }
        #endregion ログ
        #endregion 入力管理情報変更

        /// <summary>
        /// 日付時間のフォーマット変換
        /// </summary>
        /// <returns>現在の日付時間(フォーマット後)</returns>
        private string GetNowtimeString()
        {
            // Uses local time, not UTC, with millisecond precision so that entries written within
            // the same second stay distinguishable.
            DateTime oNowTime = DateTime.Now;
            // In a .NET custom format, '/' and ':' are replaced by the current culture's date and
            // time separators, so the logged separators follow the thread culture. DoWork sets
            // that culture through LibCulture.GetMLDefaultCulture before it writes any log line.
            return oNowTime.ToString("yyyy/MM/dd HH:mm:ss.fff");
        }

        /// <summary>
        /// 通信プロトコルを取得する
        /// </summary>
        /// <param name="eProtocol">通信プロトコル情報</param>
        /// <returns>通信プロトコル名称</returns>
        private string GetProtocolString(MLComponent.Protocols eProtocol)
        {
            // Only Status4 has its own text; Status3 and any other value, including an undefined
            // cast integer, are logged as "Status3".
            switch (eProtocol)
            {
                case MLComponent.Protocols.Status4:
                    return "Status4";
                case MLComponent.Protocols.Status3:
                default:
                    return "Status3";
            }
        }

        /// <summary>
        /// 受信データの内容を取得する
        /// </summary>
        /// <param name="ePrnDataType">受信データの内容</param>
        /// <returns>受信データの内容ログ値</returns>
        private string GetPrnDataTypeString(MLComponent.PrnDataTypes ePrnDataType)
        {
            // Csv and Prn have their own text. Tsv and every unrecognised value log as "Tsv", so
            // the log cannot tell an unexpected value from Tsv.
            switch (ePrnDataType)
            {
                case MLComponent.PrnDataTypes.Csv:
                    return "Csv";
                case MLComponent.PrnDataTypes.Prn:
                    return "Prn";
                case MLComponent.PrnDataTypes.Tsv:
                default:
                    return "Tsv";
            }
        }

        /// <summary>
        /// フォームオーバーレイ機能使用有無を取得する
        /// </summary>
        /// <param name="eFormoverlay">フォームオーバーレイ機能使用有無</param>
        /// <returns>フォームオーバーレイ機能使用有無のログ値</returns>
        private string GetFormoverlayString(MLComponent.FormoverlayTypes eFormoverlay)
        {
            // Save, Load and Auto are logged by name; None and any value without a case fall back
            // to "None".
            switch (eFormoverlay)
            {
                case MLComponent.FormoverlayTypes.Save:
                    return "Save";
                case MLComponent.FormoverlayTypes.Load:
                    return "Load";
                case MLComponent.FormoverlayTypes.Auto:
                    return "Auto";
                case MLComponent.FormoverlayTypes.None:
                default:
                    return "None";
            }
        }

        /// <summary>
        /// カット処理のログ文字列を返す
        /// </summary>
        /// <param name="eOutCutType">カット処理区分</param>
        /// <returns>カット処理のログ文字列</returns>
        private string OutCutTypeString(MLComponent.OutCutTypes eOutCutType)
        {
            // On and None are logged by name, while Off and any unrecognised value log as "Off".
            // Here None is a distinct value, not the fallback.
            switch (eOutCutType)
            {
                case MLComponent.OutCutTypes.On:
                    return "On";
                case MLComponent.OutCutTypes.None:
                    return "None";
                case MLComponent.OutCutTypes.Off:
                default:
                    return "Off";
            }
        }

        /// <summary>
        /// ログファイル書き出し
        /// </summary>
        /// <param name="sLogFile">ファイルパス</param>
        /// <param name="sLogItems">項目</param>
        private void WriteLogfile(string sLogFile, string[] sLogItems)
        {
            // The whole body is wrapped so that a logging failure never escapes to DoWork, whose
            // loop therefore keeps processing jobs after a failed write.
            try
            {
                // The finally block closes the writer on every call, so a new writer is opened
                // here each time. File.AppendText creates the file when it does not exist and
                // appends to its end.
                if (m_oLogWriter == null)
                {
                    // StreamWriterが開かれていない場合追加モードで再度ファイルオープン
                    try
                    {
                        m_oLogWriter = System.IO.File.AppendText(sLogFile);
                    }
                    catch
                    {
                        // If the file cannot be opened, for example because the folder is missing
                        // or the file is locked, this entry is dropped without any report.
                        m_oLogWriter = null;
                    }
                }

                if (m_oLogWriter != null)
                {
                    // Items are joined with tabs, with no leading or trailing tab. For example, {
                    // "t", "Cut", "0" } becomes "t\tCut\t0".
                    StringBuilder oBuf = new StringBuilder();

                    foreach (string item in sLogItems)
                    {
                        if (oBuf.Length > 0)
                        {
                            oBuf.Append("\t");
                        }
                        oBuf.Append(item);
                    }

                    try
                    {
                        // Write failures are ignored so that control still reaches the finally
                        // block, which closes the writer.
                        m_oLogWriter.WriteLine(oBuf.ToString());
                        m_oLogWriter.Flush();
                    }
                    catch
                    {
                        //  何もしない
                    }
                }
            }
            catch
            {
                // 何もしない
            }
            finally
            {
                // Closing after each entry releases the file handle between calls. Resetting
                // m_oLogWriter to null makes the next call reopen the file in append mode.
                if (m_oLogWriter != null)
                {
                    // ファイル書き出しのため一旦StreamWriterをクローズ
                    m_oLogWriter.Close();
                    m_oLogWriter = null;
                }
            }
        }

        /// <summary>
        /// Windowsフォント出力ログハンドラを生成する
        /// </summary>
        private void CreateWindowsFontLogHandler()
        {
            // Any previous handler is dropped first, so calling this again after
            // m_bIsWindowsFontLog or m_sWindowsFontLogFolder changes replaces it. When the flag is
            // off, the field stays null.
            DisposeWindowsFontLogHandler();
            if (m_bIsWindowsFontLog)
            {
                m_oWinFontLogHandler = new WinFontLogHandler(m_sWindowsFontLogFolder);
            }
        }

        /// <summary>
        /// Windowsフォント出力ログハンドラのリソースを解放する
        /// </summary>
        private void DisposeWindowsFontLogHandler()
        {
            // Only clears the reference; no close or dispose call is made on the handler here.
            m_oWinFontLogHandler = null;
        }

        /// <summary>
        /// プリントトレースログハンドラを生成する
        /// </summary>
        private void CreateTraceLogHandler()
        {
            // Same pattern as the font log handler: drop the old m_oTraceLogHandler, then create
            // one on m_sPrintTraceLogFolderPath only when m_bIsEnablePrintTraceLog is set, leaving
            // null otherwise.
            DisposeTraceLogHandler();
            if (m_bIsEnablePrintTraceLog)
            {
                m_oTraceLogHandler = new TraceLogHandler(m_sPrintTraceLogFolderPath);
            }
        }

        /// <summary>
        /// プリントトレースログハンドラのリソースを解放する
        /// </summary>
        private void DisposeTraceLogHandler()
        {
            // Clears the reference only; no close or dispose call is made on the handler.
            m_oTraceLogHandler = null;
        }

        /// <summary>
        /// 通信エラーをMLComponentの結果値に変換します。
        /// </summary>
        /// <param name="nCommunicationError">通信エラー値</param>
        /// <returns>MLComponent結果値</returns>
        public int ConvertCommunicationError(int nCommunicationError)
        {
            // Translates a Communication error constant into the Const.Error value reported to
            // callers. A zero-length receive and a receive timeout collapse into one result, so
            // the caller cannot tell them apart.
            switch (nCommunicationError)
            {
                // The not-supported result returned here is the one
                // ConvertMLComponentExceptionMessage renders as "Not Support.".
                case Communication.Communication_unsupported:
                    return Const.Error.CODE_DONOT_SUPORT;
                case Communication.Communication_ErrorOpen:
                    return Const.Error.COMMUNICATION_OPEN;
                case Communication.Communication_ErrorSend:
                    return Const.Error.COMMUNICATION_SEND;
                case Communication.Communication_ErrorSendTimeOut:
                    return Const.Error.COMMUNICATION_SENDTIMEOUT;
                case Communication.Communication_ErrorReceived:
                    return Const.Error.COMMUNICATION_RECV;
                case Communication.Communication_ErrorReceiveZero: // MLComponentではタイムアウトと同じ
                case Communication.Communication_ErrorReceiveTimeOut:
                    return Const.Error.COMMUNICATION_RECVTIMEOUT;
                case Communication.Communication_ErrorReceivedNak:
                    return Const.Error.COMMUNICATION_NAK_RECV;
                // The four Bluetooth failures each keep a distinct result: device search, invalid
                // address, incorrect PIN and authentication.
                case Communication.Communication_ErrorBTDeviceSearch:
                    return Const.Error.CODE_BLUETOOTH_AUTH_SEARCH;
                case Communication.Communication_ErrorBTIgnoreAddress:
                    return Const.Error.CODE_BLUETOOTH_INVALID_ADDRESS;
                case Communication.Communication_ErrorBTIncorrectPIN:
                    return Const.Error.CODE_BLUETOOTH_INVALID_PIN;
                case Communication.Communication_ErrorBTAuthenticate:
                    return Const.Error.CODE_BLUETOOTH_AUTH_ERROR;
                // SAS connection, timeout and exception failures map to separate SAS results. A
                // cloud printer that is not found maps to the same driver-name error GetPrintQueue
                // returns when it cannot open a found queue.
                case Communication.Communication_ErrorSASConnected:
                    return Const.Error.CODE_SAS_ERROR;
                case Communication.Communication_ErrorSASTimeout:
                    return Const.Error.CODE_SAS_TIMEOUT;
                case Communication.Communication_ErrorClpNotFound:
                    return Const.Error.CODE_PRINTER_NOTFOUND_DRIVERNAME;
                case Communication.Communication_ErrorSASException:
                    return Const.Error.CODE_SAS_EXCEPTION;
                default:
                    // An unrecognised code is thrown and immediately caught so the exception
                    // carries a stack trace. It is stored in LastError and written to the event
                    // log as a warning. The method then returns CODE_UNKNOWN_ERROR1 instead of
                    // propagating the exception.
                    try
                    {
                        throw new InvalidOperationException(string.Format("The communication error is happend, but this error number \"{0}\" is not defined.", nCommunicationError));
                    }
                    catch (Exception oExpt)
                    {
                        this.LastError = oExpt;
                        MLComponent.EventLog.TryWriteEntry(this.LastError, EventLogEntryType.Warning);
                    }
                    return Const.Error.CODE_UNKNOWN_ERROR1;
            }
        }

        /// <summary>
        /// MLComponentExceptionのエラーメッセージに変換
        /// </summary>
        /// <param name="nResult">結果値</param>
        /// <returns>エラーメッセージ</returns>
        public static String ConvertMLComponentExceptionMessage(int nResult)
        {
            // Only the eight result codes listed below have a message; every other code yields an
            // empty string, which therefore means no specific message exists for that code.
            switch (nResult)
            {
                case Const.Error.COMMUNICATION_UNOPEN:
                    return "Port is not open.";
                case Const.Error.COMMUNICATION_SEND:
                    return "An error occurred while sending command.";
                case Const.Error.COMMUNICATION_SENDTIMEOUT:
                    return "An timeout occurred while sending command.";
                case Const.Error.COMMUNICATION_RECV:
                    return "An error occurred while receiving response.";
                case Const.Error.COMMUNICATION_RECVTIMEOUT:
                    return "An timeout occurred while receiving response.";
                case Const.Error.CODE_COMMAND_EMPTY:
                    return "Command is empty.";
                case Const.Error.CODE_DONOT_SUPORT:
                    return "Not Support.";
                // CODE_INVALID_ARRAY is the code DoWork substitutes for CODE_COMMAND_EMPTY on
                // byte-array commands. As a result, empty byte and empty string commands end up
                // with different messages.
                case Const.Error.CODE_INVALID_ARRAY:
                    return "Command is invalid array.";
            }

            return string.Empty;
        }

        /// <summary>
        /// 認証エラーのenum変換
        /// </summary>
        /// <param name="eAuthResult">認証エラー</param>
        /// <returns>認証エラーのenum値</returns>
        private int ConvertAuthenticateResult(EnumAuthenticateResult eAuthResult)
        {
            // Starts from SUCCEED, so any EnumAuthenticateResult value without a case below is
            // reported as success.
            int nRs = (int)Const.Error.SUCCEED;

            switch (eAuthResult)
            {
                case EnumAuthenticateResult.NotExistFile:
                    nRs = (int)Const.Error.AUTHENTICATE_NOTEXISTFILE;
                    break;

                case EnumAuthenticateResult.IoError:
                    nRs = (int)Const.Error.AUTHENTICATE_IOERROR;
                    break;

                case EnumAuthenticateResult.InvalidFormat:
                    nRs = (int)Const.Error.AUTHENTICATE_INVALIDFORMAT;
                    break;

                case EnumAuthenticateResult.Falsificated:
                    nRs = (int)Const.Error.AUTHENTICATE_FALSIFICATED;
                    break;

                case EnumAuthenticateResult.Expired:
                    nRs = (int)Const.Error.AUTHENTICATE_EXPIRED;
                    break;

                case EnumAuthenticateResult.MismatchedKey:
                    nRs = (int)Const.Error.AUTHENTICATE_MISMATCHEDKEY;
                    break;

                case EnumAuthenticateResult.MismatchedApplication:
                    nRs = (int)Const.Error.AUTHENTICATE_MISMATCHEDAPLICATION;
                    break;

                case EnumAuthenticateResult.NotAllowColorLayout:
                    nRs = (int)Const.Error.AUTHENTICATE_NOTALLOWCOLORLAYOUT;
                    break;
            }

            return nRs;
        }

        /// <summary>
        /// 認証ファイルのパスを取得する
        /// </summary>
        /// <param name="LocalPath">指定された認証ファイルのパス</param>
        /// <returns>認証ファイルのパス</returns>
        private string GetAuthenticateFilePath(string LocalPath)
        {
            // An explicit path wins unconditionally and is not checked for existence here.
            if (!string.IsNullOrEmpty(LocalPath))
            {
                return LocalPath;
            }

            // Without an explicit path, the licence file is looked for next to the executing
            // assembly. EscapedCodeBase is a URI, and Uri.LocalPath turns escaped characters such
            // as %20 back into a normal file-system path before GetDirectoryName strips the file
            // name.
            string sCmpFolder = Path.GetDirectoryName(new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase).LocalPath);

            string sFileName;
            // The file name depends on ComponentType, and MLComponent and MLWebComponent each have
            // their own licence file. For example, an MLWebComponent assembly in folder Bin
            // resolves to Bin\MLWebComponent.lic.
            switch (ComponentType)
            {
                case MLComponent.EnumComponentType.MLComponent:
                    sFileName = "MLComponent.lic";
                    break;

                case MLComponent.EnumComponentType.MLWebComponent:
                    sFileName = "MLWebComponent.lic";
                    break;

                // MLPreviewComponent and any unknown type throw NotSupportedException, so this
                // path lookup must not run for the preview component.
                case MLComponent.EnumComponentType.MLPreviewComponent:
                default:
                    throw new NotSupportedException();
            }

            return Path.Combine(sCmpFolder, sFileName);
        }

        /// <summary>
        /// 認証アプリ名称を取得
        /// </summary>
        /// <returns>認証アプリ名称</returns>
        private string GetAuthenticateAppName()
        {
            // Uses the same switch as GetAuthenticateFilePath, so the application name and licence
            // file name match for each ComponentType. The preview component and unknown types
            // throw NotSupportedException here too.
            switch (ComponentType)
            {
                case MLComponent.EnumComponentType.MLComponent:
                    return "MLComponent";
                case MLComponent.EnumComponentType.MLWebComponent:
                    return "MLWebComponent"; 
                case MLComponent.EnumComponentType.MLPreviewComponent:
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// プリントキューの取得
        /// </summary>
        /// <param name="PrinterDriverName">プリンタ名</param>
        /// <param name="nResult">結果値</param>
        /// <returns>プリントキュー</returns>
        private PrintQueue GetPrintQueue(string PrinterDriverName, out int nResult)
        {
            // nResult starts as SUCCEED and changes only when opening a found queue fails. If no
            // queue has the requested name, the method returns null with SUCCEED, so callers must
            // test the returned queue as well as nResult.
            nResult = Const.Error.SUCCEED;
            LocalPrintServer oLocalPrinterServer = null;
            oLocalPrinterServer = new LocalPrintServer();

            using PrintQueueCollection printQueues = oLocalPrinterServer.GetPrintQueues();
            // string.Equals compares ordinally and case-sensitively, so the printer name must
            // match exactly. The matched object only establishes that the queue exists and is
            // replaced below.
            PrintQueue ret = printQueues?.FirstOrDefault(p => string.Equals(p.Name, PrinterDriverName));
            if (ret != null)
            {
                try
                {
                    // The queue is reopened by name with AdministratePrinter access. This can
                    // throw even though the lookup above found the queue.
                    ret = new PrintQueue(oLocalPrinterServer, PrinterDriverName, PrintSystemDesiredAccess.AdministratePrinter);
                }
                catch (PrintQueueException ePr)
                {
                    ret = null;

                    // HResult 0x80070005 is treated as an access-rights failure, and any other
                    // PrintQueueException as a missing driver name. In both cases null is returned
                    // with the error in nResult.
                    if ((uint)ePr.HResult == 0x80070005)
                    {
                        // アクセス権限エラー
                        nResult = Const.Error.CODE_PRINTER_ACCESS_FAILED;
                    }
                    else
                    {
                        // ドライバ名取得失敗
                        nResult = Const.Error.CODE_PRINTER_NOTFOUND_DRIVERNAME;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// クラウドプリンタで利用する SAS 情報を設定する
        /// </summary>
        /// <returns>結果値</returns>
        private int SetSasClpManager()
        {
            #region クラウド認証設定情報変換
            // The three checks below return before m_bIsClpAuthentication is set, so a settings
            // parse failure or a missing JSON library never leaves the in-progress flag on.
            if (!AnalyzeCloudAuthSettings(m_sCloudAuthSettings))
            {
                return (int)Const.Error.COMMUNICATION_CLOUDAUTHSETTING;
            }
            #endregion

            #region クラウド認証プロキシ設定情報変換
            int nProxyType;
            string sAddress;
            int nPortNumber;
            string sUserId;
            string sPassword;
            // AnalyzeCloudAuthProxySettings yields the proxy type, address, port and credentials
            // through out parameters. A parse failure ends the method with the proxy-setting
            // error.
            if (!AnalyzeCloudAuthProxySettings(m_sCloudAuthProxy, out nProxyType, out sAddress, out nPortNumber, out sUserId, out sPassword))
            {
                return (int)Const.Error.COMMUNICATION_CLOUDAUTHPROXY;
            }
            #endregion

            #region Jsonライブラリが存在するか
            // When ExistsJsonDll reports the JSON library missing, the method returns 210 without
            // attempting authentication.
            if (!TELRIVIA.MLV5.Common.Transfer.Library.ExistsJsonDll())
            {
                return 210;
            }
            #endregion

            // ここから設定
            // 認証済みの場合は成功を返す
            if (m_bCloudAuthSuccess)
            {
                // A previous successful authentication is reused. While m_bCloudAuthSuccess stays
                // true, no further SAS call is made here.
                return (int)Const.Error.SUCCEED;
            }
            // 認証処理が通信中の場合は終了を待つ
            while (m_bIsClpAuthentication)
            {
                // Another caller is authenticating, so this polls every 100 ms until that call
                // clears m_bIsClpAuthentication in its finally block.
                Thread.Sleep(100);
            }

            // 認証中フラグをオン
            m_bIsClpAuthentication = true;

            // Connection settings come from the controller's cloud fields: SAS address, login ID,
            // password, company ID and device ID.
            SASConnectionSettings oSasSettings = new SASConnectionSettings
            {
                Address = m_sClpSasAddress,
                LoginId = m_sCloudLoginId,
                Password = m_sCloudPassword,
                SasCompanyId = m_sCloudCompanyId,
                DeviceId = m_sClpDeviceId
            };

            // The SAS controller comes from SasClpController.GetInstance and is kept in
            // m_oSasClpManager. The transfer settings, software info and timeout below are applied
            // to it before Autenticate runs.
            m_oSasClpManager = SasClpController.GetInstance;

            // プロキシ情報を生成
            ProxyTypes eProxyType;
            // The numeric proxy type parsed from the settings string maps onto ProxyTypes, and an
            // unrecognised number falls back to None.
            switch (nProxyType)
            {
                case (int)MLComponent.EnumMLClpAuthProxyType.None:
                    eProxyType = ProxyTypes.None;
                    break;

                case (int)MLComponent.EnumMLClpAuthProxyType.System:
                    eProxyType = ProxyTypes.System;
                    break;

                case (int)MLComponent.EnumMLClpAuthProxyType.Manual:
                    eProxyType = ProxyTypes.Manual;
                    break;

                default:
                    eProxyType = ProxyTypes.None;
                    break;
            }
            // For None and System, the parsed address, port and credentials are discarded and
            // proxy authentication is disabled. Only Manual passes them through, with
            // ProxyAuthenticationEnabled set to true.
            bool bIsNoSet = (
                (eProxyType == ProxyTypes.None) ||
                (eProxyType == ProxyTypes.System)
                );
            ProxyInfoSettings oProxyInfo = new ProxyInfoSettings
            {
                ProxyType = eProxyType,
                ProxyAddress = (bIsNoSet) ? string.Empty : sAddress,
                ProxyPortNumber = (bIsNoSet) ? 0 : nPortNumber,
                ProxyAuthenticationEnabled = (bIsNoSet) ? false : true,
                ProxyUser = (bIsNoSet) ? string.Empty : sUserId,
                ProxyPassword = (bIsNoSet) ? string.Empty : sPassword
            };

            m_oSasClpManager.SetTransferSettings(oSasSettings, oProxyInfo);

            // The thread ID from the manager is used twice, for SetSoftwareInfo below and as the
            // argument to Autenticate, so both calls receive the same value.
            m_sThreadId = m_oSasClpManager.GetSasThreadIdRandomCharacter();
            // ソフトウェア名(主にスレッド一覧に表示される文字列)
            string sSoftwareName = string.Format("MLCMP_{0}", GetSasClpUniqueRandomCharacter());
            // The name is "MLCMP_" plus eight random letters or digits, optionally followed by "_"
            // and the user software name. For example, it becomes "MLCMP_aB3dE9fG_Tool" when
            // m_sCloudUserSoftwareName is "Tool".
            if (!string.IsNullOrEmpty(this.m_sCloudUserSoftwareName))
            {
                sSoftwareName = sSoftwareName + "_" + m_sCloudUserSoftwareName;
            }
            // ソフトウェアバージョン
            string sSoftwareVersion = string.Format("MLCMP{0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            // The version is "MLCMP" followed directly by the four-part assembly version. Any user
            // version is appended as is with no separator, so a user version "-A" ends the string
            // with "-A".
            if (!string.IsNullOrEmpty(this.m_sCloudUserSoftwareVersion))
            {
                sSoftwareVersion = sSoftwareVersion + this.m_sCloudUserSoftwareVersion;
            }
            this.m_oSasClpManager.SetSoftwareInfo(m_sThreadId, sSoftwareName, sSoftwareVersion);
            // Timeout is multiplied by 1000 before assignment; for example, a Timeout of 30 is
            // passed to the manager as 30000.
            this.m_oSasClpManager.Timeout = Timeout * 1000;

            const int SAS_ERROR = (int)MLComponent.EnumCloudAuthError.SasError;
            const int TIMEOUT_ERROR = (int)MLComponent.EnumCloudAuthError.TimeoutError;
            const int WEB_ERROR = (int)MLComponent.EnumCloudAuthError.WebError;

            int nAuthenticateResult;
            string sAPIResponseCode = string.Empty;
            string sAPIResponseMessage = string.Empty;
            bool bIsWebException = false;
            try
            {
                // A null response means no result entity came back. Because nothing was thrown to
                // this method, the manager's stored exception is inspected instead.
                AuthenticateResponse oRes = m_oSasClpManager.Autenticate(m_sThreadId, false);
                if (oRes == null)
                {
                    // Sas応答エンティティが取得できなかった場合
                    // オブジェクトが生成されていない = 認証が実行されていないので、認証成功済みフラグをオフにする
                    m_bCloudAuthSuccess = false;

                    // 例外オブジェクトがあるか
                    Exception oException = m_oSasClpManager.GetSasAccessException;
                    bool bIsSasError = false;
                    // A SasException supplies its error response status as the code and its
                    // DetailMessage as the message. A WebException only sets bIsWebException and
                    // records an empty code and message. With no stored exception, or one of
                    // another type, the result is WEB_ERROR and bIsWebException stays false.
                    if (oException != null)
                    {
                        if (oException is SasException)
                        {
                            // SAS例外発生
                            var oSasException = (SasException)oException;
                            var oResponse = oSasException.ErrorResponse;
                            sAPIResponseCode = oResponse.Status.ToString();
                            sAPIResponseMessage = oSasException.DetailMessage;
                            bIsSasError = true;
                        }
                        else if (oException is WebException)
                        {
                            // Web例外発生
                            var oWebException = (WebException)oException;
                            if (oWebException.Response is HttpWebResponse)
                            {
                                sAPIResponseCode = string.Empty;
                            } 
                            sAPIResponseMessage = string.Empty;
                            bIsWebException = true;
                        }
                    }

                    nAuthenticateResult = (bIsSasError) ? SAS_ERROR : WEB_ERROR;
                }
                else
                {
                    sAPIResponseCode = oRes.Status.ToString();

                    // Authentication counts as successful only when the returned edition is
                    // ProPlus. Any other edition yields PlanNotPossesedError, with the response
                    // status still recorded as the API code.
                    if (oRes.edition != (int)MLComponent.EnumMLClpAuthAccServiceEditionCode.ProPlus)
                    {
                        // プランが要件を満たさない場合
                        // 認証済みフラグをオフにしておく
                        m_bCloudAuthSuccess = false;

                        // プラン未加入エラーを設定
                        nAuthenticateResult = (int)MLComponent.EnumCloudAuthError.PlanNotPossesedError;
                    }
                    else
                    {
                        // 認証処理が成功した場合のみ、認証済みフラグをオンにする
                        m_bCloudAuthSuccess = true;

                        nAuthenticateResult = (int)MLComponent.EnumCloudAuthError.Success;
                    }
                }
            }
            catch (TimeoutException)
            {
                // SAS通信タイムアウト時はなにも値を取らずに、タイムアウトを返す
                sAPIResponseMessage = string.Empty;
                // A timeout records no response code or message and returns TIMEOUT_ERROR. No
                // catch branch changes m_bCloudAuthSuccess.
                nAuthenticateResult = TIMEOUT_ERROR;
            }
            catch (SasException oEx)
            {
                // A thrown SasException is handled like one stored by the manager: response status
                // as code, DetailMessage as message.
                var oResponse = oEx.ErrorResponse;
                sAPIResponseCode = oResponse.Status.ToString();
                sAPIResponseMessage = oEx.DetailMessage;
                nAuthenticateResult = SAS_ERROR;
            }
            catch (WebException oEx)
            {
                if (oEx.Response is HttpWebResponse)
                {
                    sAPIResponseCode = string.Empty;
                } 
                // A thrown WebException records an empty code and message but sets
                // bIsWebException, which SetCloudAPIResult stores in the new CloudAPIResult.
                sAPIResponseMessage = string.Empty;
                bIsWebException = true;
                nAuthenticateResult = WEB_ERROR;
            }
            catch (Exception)
            {
                // タイムアウト・Web例外・SAS例外以外が発生した場合は認証を確立出来ない
                nAuthenticateResult = 201;
            }
            finally
            {
                //ここから認証処理後の必須処理を記述する
                m_bIsClpAuthentication = false;
                // This runs on every path after the in-progress flag was set, so that flag is
                // always cleared. m_oCloudAPIResult is replaced even on success, when the message
                // is empty.
                this.SetCloudAPIResult(sAPIResponseCode, sAPIResponseMessage, bIsWebException);
            }
            return nAuthenticateResult;
        }

        /// <summary>
        /// API認証結果を設定
        /// </summary>
        /// <param name="sCode">応答コード</param>
        /// <param name="sMessage">応答メッセージ</param>
        /// <param name="isWebException">Web例外の有無</param>
        private void SetCloudAPIResult(string sCode, string sMessage, bool isWebException)
        {
            // Each call replaces m_oCloudAPIResult with a new CloudAPIResult, so the latest
            // authentication attempt overwrites any earlier result.
            this.m_oCloudAPIResult = new MLComponent.CloudAPIResult(sCode, sMessage, isWebException);
        }

        /// <summary>
        /// PrivateProfileのAPIレスポンスをClassにセット
        /// </summary>
        private void SetCloudAPIResult()
        {
            // Only a CommunicationCloudPrinter is read here. For any other communication type, or
            // when m_oCommunication is null, m_oCloudAPIResult is left unchanged.
            if (this.m_oCommunication is CommunicationCloudPrinter oCommunication)
            {
                // 応答コードとメッセージがある場合
                if (!string.IsNullOrWhiteSpace(oCommunication.CloudAPIResult.Code)
                    && !string.IsNullOrWhiteSpace(oCommunication.CloudAPIResult.Message))
                {
                    // The communication object's result is adopted only when both code and message
                    // are non-blank. A result with just one of them is ignored unless it is
                    // flagged as a web exception.
                    this.m_oCloudAPIResult = oCommunication.CloudAPIResult;
                }
                // WebException発生
                else if (oCommunication.CloudAPIResult.IsWebException)
                {
                    // For a web exception without both code and message, a default CloudAPIResult
                    // replaces the stored one.
                    this.m_oCloudAPIResult = new MLComponent.CloudAPIResult();
                }
            }
        }

        /// <summary>
        /// SAS ソフトウェア名で利用する8文字の固有ランダム文字列を生成する。
        /// </summary>
        /// <returns>8文字の固有ランダム文字列。</returns>
        private string GetSasClpUniqueRandomCharacter()
        {
            //使用する文字を用意
            string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            // Eight characters are drawn uniformly from the 62 letters and digits, giving 62^8
            // possible strings, and a new Random is created on every call.
            char[] charsAr = new char[8];
            Random rnd = new Random();
            for (int i = 0; i < charsAr.Length; i++)
            {
                charsAr[i] = chars[rnd.Next(chars.Length)];
            }
            return new string(charsAr);
        }

        /// <summary>
        /// スレッドコントローラー
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント引数</param>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker thread's culture is set first. Formatting done on this thread, including
            // log timestamps and ToString calls on parameters, then uses the culture from
            // LibCulture.GetMLDefaultCulture.
            Thread.CurrentThread.CurrentCulture = LibCulture.GetMLDefaultCulture();
            // Every result in the loop goes out through ReportProgress, with a Const.Event id in
            // the progress-percentage argument. ReportProgress throws InvalidOperationException
            // unless the worker has WorkerReportsProgress enabled.
            BackgroundWorker oWorker = sender as BackgroundWorker;

            // Each pass handles at most one cancel request and at most one queued job, checking
            // cancel requests first so a cancel is acted on before the next job.
            for (;;)
            {
                /***********************
                 * 取消コマンド有無確認
                 ***********************/
                CanParam oCanParam = null;
                OutParam oOutParam = null;

                // Both queues are shared with the threads that enqueue work, so every Count,
                // Dequeue and Clear happens inside a lock on the queue itself.
                lock (m_oCanQueue)
                {
                    if (m_oCanQueue.Count > 0)
                    {
                        oCanParam = m_oCanQueue.Dequeue();
                    }
                }

                // 取消コマンドが有った場合
                if (oCanParam != null)
                {
                    // 取消コマンドが有った場合入出力バッファをクリアしたいのでクリア
                    lock (m_oOutQueue)
                    {
                        // Jobs still waiting in m_oOutQueue are discarded on cancel and never run,
                        // so no progress report is raised for them.
                        if (m_oOutQueue.Count > 0)
                        {
                            m_oOutQueue.Clear();
                        }
                    }

                    // The result of SendCancelPrc is logged as a SendCancel entry when logging is
                    // on and is returned with the CancelStatus event id.
                    int nResult = 0;

                    // ここで取り消し処理を実行
                    nResult = SendCancelPrc();

                    //ログファイルを書き出す
                    if (m_bIsLog)
                    {
                        // Each log entry starts with timestamp, operation name and result code,
                        // which WriteLogfile joins with tabs.
                        string[] sLogItems = { GetNowtimeString(), "SendCancel", nResult.ToString() };
                        WriteLogfile(m_sLogFile, sLogItems);
                    }

                    // 実行結果を戻す
                    oWorker.ReportProgress(Const.Event.CancelStatus, nResult);
                }

                /*******************************
                 * コマンドキューにデータも無いか
                 *******************************/
                lock (m_oOutQueue)
                {
                    // m_bAsyncRun is set in the same locked section as the dequeue. Code that
                    // checks under this lock therefore sees either the job still queued or the
                    // flag set, until the job finishes.
                    if (m_oOutQueue.Count > 0)
                    {
                        m_bAsyncRun = true;     // ここから非同期通信が開始
                        oOutParam = m_oOutQueue.Dequeue();
                    }
                }

                // Dispatches on MethodType. A MethodType with no branch below is dequeued and
                // dropped without a report.
                if (oOutParam != null)
                {
                    // レイアウトファイルの出力処理を行う場合
                    if (oOutParam.MethodType == MethodTypes.Output)
                    {
                        // レイアウトファイルの出力処理を実行
                        int nRs = this.OutputPrc(OutputTypes.Layout, oOutParam.OutputParam);

                        // ログ出力
                        if (m_bIsLog)
                        {
                            // When PrnData is non-empty, the log takes the controller field
                            // m_sPrnData, not the parameter's own string. Otherwise each array
                            // entry is prefixed with "|", so { "a", "b" } becomes "|a|b".
                            string sPrintData = "";
                            if (!string.IsNullOrEmpty(oOutParam.OutputParam.PrnData))
                            {
                                sPrintData = this.m_sPrnData;
                            }
                            else if (oOutParam.OutputParam.PrnDataArray != null)
                            {
                                foreach (var data in oOutParam.OutputParam.PrnDataArray)
                                {
                                    sPrintData = sPrintData + "|" + data;
                                }
                            }
                            // Layout output columns are time, "Output", result, layout path,
                            // darkness, speed, offset, multi-cut, sort mark, header/tail setting,
                            // form overlay, tax rate, data type and print data.
                            string[] sLogItems = {GetNowtimeString(), "Output", nRs.ToString(), oOutParam.OutputParam.LayoutPath,
                                                  oOutParam.OutputParam.Darkness, oOutParam.OutputParam.Speed, oOutParam.OutputParam.Offset,
                                                  oOutParam.OutputParam.MultiCut.ToString(), oOutParam.OutputParam.SortMark.ToString(),
                                                  oOutParam.OutputParam.HeaderTailSetting.ToString(),
                                                  GetFormoverlayString(oOutParam.OutputParam.Formoverlay), oOutParam.OutputParam.TaxRate,
                                                  GetPrnDataTypeString(oOutParam.OutputParam.PrnDataType), sPrintData };
                            WriteLogfile(m_sLogFile, sLogItems);
                        }

                        // コールバック処理を実行
                        oWorker.ReportProgress(Const.Event.OutputStatus, new OutputStatusParam { StatusID = oOutParam.OutputParam.StatusID, JobName = oOutParam.OutputParam.JobName, Result = nRs });
                    }
                    // ヘッダーファイルの出力処理を行う場合
                    else if (oOutParam.MethodType == MethodTypes.OutputHeader)
                    {
                        // ヘッダーファイルの出力処理を実行
                        int nRs = this.OutputPrc(OutputTypes.Header, oOutParam.OutputParam);

                        // ログ出力
                        if (m_bIsLog)
                        {
                            string sPrintData = "";
                            if (!string.IsNullOrEmpty(oOutParam.OutputParam.PrnData))
                            {
                                sPrintData = this.m_sPrnData;
                            }
                            else if (oOutParam.OutputParam.PrnDataArray != null)
                            {
                                foreach (var data in oOutParam.OutputParam.PrnDataArray)
                                {
                                    sPrintData = sPrintData + "|" + data;
                                }
                            }
                            // Header entries drop the header/tail setting and form overlay columns
                            // and add HeaderFile after the tax rate, so their column layout
                            // differs from layout entries.
                            string[] sLogItems = {GetNowtimeString(), "OutputHeader", nRs.ToString(), oOutParam.OutputParam.LayoutPath,
                                                      oOutParam.OutputParam.Darkness, oOutParam.OutputParam.Speed, oOutParam.OutputParam.Offset,
                                                      oOutParam.OutputParam.MultiCut.ToString(), oOutParam.OutputParam.SortMark.ToString(),
                                                      oOutParam.OutputParam.TaxRate, oOutParam.OutputParam.HeaderFile,
                                                      GetPrnDataTypeString(oOutParam.OutputParam.PrnDataType), sPrintData };
                            WriteLogfile(m_sLogFile, sLogItems);
                        }

                        // コールバック処理実行
                        oWorker.ReportProgress(Const.Event.OutputStatus, new OutputStatusParam { StatusID = oOutParam.OutputParam.StatusID, JobName = oOutParam.OutputParam.JobName, Result = nRs });
                    }
                    // テールファイルの出力処理を行う場合
                    else if (oOutParam.MethodType == MethodTypes.OutputTail)
                    {
                        // テールファイルの出力処理を実行
                        int nRs = this.OutputPrc(OutputTypes.Tail, oOutParam.OutputParam);

                        // ログ出力
                        if (m_bIsLog)
                        {
                            string sPrintData = "";
                            if (!string.IsNullOrEmpty(oOutParam.OutputParam.PrnData))
                            {
                                sPrintData = this.m_sPrnData;
                            }
                            else if (oOutParam.OutputParam.PrnDataArray != null)
                            {
                                foreach (var data in oOutParam.OutputParam.PrnDataArray)
                                {
                                    sPrintData = sPrintData + "|" + data;
                                }
                            }
                            // Tail entries follow the header layout, with TailFile in place of
                            // HeaderFile.
                            string[] sLogItems = {GetNowtimeString(), "OutputTail", nRs.ToString(), oOutParam.OutputParam.LayoutPath,
                                                      oOutParam.OutputParam.Darkness, oOutParam.OutputParam.Speed, oOutParam.OutputParam.Offset,
                                                      oOutParam.OutputParam.MultiCut.ToString(), oOutParam.OutputParam.SortMark.ToString(),
                                                      oOutParam.OutputParam.TaxRate, oOutParam.OutputParam.TailFile,
                                                      GetPrnDataTypeString(oOutParam.OutputParam.PrnDataType), sPrintData };
                            WriteLogfile(m_sLogFile, sLogItems);
                        }

                        // コールバック処理実行
                        oWorker.ReportProgress(Const.Event.OutputStatus, new OutputStatusParam { StatusID = oOutParam.OutputParam.StatusID,
                                               JobName = oOutParam.OutputParam.JobName, Result = nRs });
                    }
                    //拡張コマンド送信処理を実行
                    else if (oOutParam.MethodType == MethodTypes.ExOutput)
                    {
                        // ExOutput sends the string command and reports only the result code under
                        // ExOutputStatus; the command text is not logged.
                        int nRs = this.ExOutputPrc(oOutParam.StringCommand);
                        //ログファイルを書き出す
                        if (m_bIsLog)
                        {
                            string[] sLogItems = { GetNowtimeString(), "ExOutput", nRs.ToString() };
                            WriteLogfile(m_sLogFile, sLogItems);
                        }

                        // 実行結果を戻す
                        oWorker.ReportProgress(Const.Event.ExOutputStatus, nRs);
                    }
                    //拡張コマンド送信処理を実行
                    else if (oOutParam.MethodType == MethodTypes.ExOutputB)
                    {
                        // For byte-array commands, CODE_COMMAND_EMPTY is replaced by
                        // CODE_INVALID_ARRAY before logging and reporting.
                        // ConvertMLComponentExceptionMessage renders that code as "Command is
                        // invalid array.".
                        int nRs = this.ExOutputPrc(oOutParam.ByteCommand);
                        //エラー(NoneCommand)のリターンコードをInvalidCommandByteに置き換え
                        if (nRs == Const.Error.CODE_COMMAND_EMPTY)
                        {
                            nRs = Const.Error.CODE_INVALID_ARRAY;
                        }

                        //ログファイルを書き出す
                        if (m_bIsLog)
                        {
                            string[] sLogItems = { GetNowtimeString(), "ExOutputB", nRs.ToString() };
                            WriteLogfile(m_sLogFile, sLogItems);
                        }

                        // 実行結果を戻す
                        oWorker.ReportProgress(Const.Event.ExOutputStatus, nRs);
                    }
                    // データ送信処理が有った場合
                    else if (oOutParam.MethodType == MethodTypes.SendStringData)
                    {
                        // データ送信
                        byte[] bSendData;
                        // SendDataPrc returns a byte array through bSendData. It is passed back in
                        // the SendDataStatusParam together with the result and the job's
                        // InputDataType.
                        int nRs = this.SendDataPrc(oOutParam.StringCommand, oOutParam.Length, oOutParam.EndChar, out bSendData);

                        //ログファイルを書き出す
                        if (m_bIsLog)
                        {
                            string[] sLogItems = { GetNowtimeString(), "SendStringData", nRs.ToString() };
                            WriteLogfile(m_sLogFile, sLogItems);
                        }

                        // 実行結果を戻す
                        oWorker.ReportProgress(Const.Event.SendDataStatus, new SendDataStatusParam { Result = nRs, InputDataType = oOutParam.InputDataType, InputData = bSendData });
                    }
                    // データ送信処理が有った場合
                    else if (oOutParam.MethodType == MethodTypes.SendRawData)
                    {
                        // データ送信
                        byte[] bSendData;
                        // Raw byte sends get the same empty-command remapping as ExOutputB, which
                        // SendStringData does not apply.
                        int nRs = this.SendDataPrc(oOutParam.ByteCommand, oOutParam.Length, oOutParam.EndChar, out bSendData);
                        //エラー(NoneCommand)のリターンコードをInvalidCommandByteに置き換え
                        if (nRs == Const.Error.CODE_COMMAND_EMPTY)
                        {
                            nRs = Const.Error.CODE_INVALID_ARRAY;
                        }

                        //ログファイルを書き出す
                        if (m_bIsLog)
                        {
                            string[] sLogItems = { GetNowtimeString(), "SendRawData", nRs.ToString() };
                            WriteLogfile(m_sLogFile, sLogItems);
                        }

                        // 実行結果を戻す
                        oWorker.ReportProgress(Const.Event.SendDataStatus, new SendDataStatusParam { Result = nRs, InputDataType = oOutParam.InputDataType, InputData = bSendData });
                    }
                    // ステータス取得が有った場合
                    else if (oOutParam.MethodType == MethodTypes.GetStatus)
                    {
                        // ステータス取得
                        string sStatus;

                        // GetStatusPrc yields the status text through sStatus. Both the text and
                        // the result code are logged and reported under RecvStatus.
                        int nRs = this.GetStatusPrc(out sStatus);


                        //ログファイルを書き出す
                        if (m_bIsLog)
                        {
                            string[] sLogItems = { GetNowtimeString(), "GetStatus", nRs.ToString(), sStatus };
                            WriteLogfile(m_sLogFile, sLogItems);
                        }

                        // 実行結果を戻す
                        oWorker.ReportProgress(Const.Event.RecvStatus, new RecvStatusParam { Status = sStatus, Result = nRs });
                    }
                    // カット処理が有った場合
                    else if (oOutParam.MethodType == MethodTypes.Cut)
                    {
                        // Cut passes the job's OutputParam to CutPrc and reports the result under
                        // CutStatus.
                        int nRs = CutPrc(oOutParam.OutputParam);

                        //ログファイルを書き出す
                        if (m_bIsLog)
                        {
                            string[] sLogItems = { GetNowtimeString(), "Cut", nRs.ToString() };
                            WriteLogfile(m_sLogFile, sLogItems);
                        }

                        // 実行結果を戻す
                        oWorker.ReportProgress(Const.Event.CutStatus, nRs);
                    }
                }

                // The flag is cleared on every pass, including passes where no job was taken,
                // under the same queue lock used when it was set.
                lock (m_oOutQueue)
                {
                    m_bAsyncRun = false;    // ここで非同期通信が終了
                }

                // CancellationPending is checked only on a pass that found both queues empty, so
                // queued jobs are drained before a cancellation stops the loop. Idle passes sleep
                // 100 ms, which bounds how quickly a new job or cancel request is noticed.
                if (oCanParam == null && oOutParam == null)
                {
                    // キャンセル要求があったら抜ける
                    if (oWorker.CancellationPending == true)
                    {
                        break;
                    }
                    // ここで待機
                    Thread.Sleep(100);
                }
            }
            // m_bStop is set only after the loop exits, once no further queue items will be
            // processed.
            m_bStop = true;
        }
    }
}
