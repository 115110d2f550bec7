#region Using Directives

using System;

using TELRIVIA.MLComponent;
using TELRIVIA.MLV5.Common.App;
using TELRIVIA.MLV5.Common.Design;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Printer;

using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Markup;
using System.Reflection.Emit;
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using TELRIVIA.MLV5.Common.Print;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.IO.MemoryMappedFiles;
using System.Windows.Interop;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.IO.Packaging;
using System.Drawing.Printing;
using TELRIVIA.MLV5.Common.Component;
using Newtonsoft.Json;
using EventLog = TELRIVIA.MLComponent.EventLog;

#endregion
namespace TELRIVIA.MLV5.Common.Component
{
    internal partial class ComponentController : ComponentControllerBase
    {
        #region Protected Methods

        #region Settingup

        #region CloudSettings

        /// <summary>
        ///  SodaクラウドAPIのサインイン時に指定する企業ID、ログインID、パスワードの各情報か分析します。
        /// </summary>
        /// <param name="m_sCloudAuthSettings">企業ID、ログインID、パスワードの各情報を格納した文字列のアドレス。</param>
        /// <returns>true:サインイン時に指定する企業ID、ログインID、パスワードの各情報の分析に成功しました。/ false:サインイン時に指定する企業ID、ログインID、パスワードの各情報の分析に失敗しました。</returns>
        private bool AnalyzeCloudAuthSettings(string m_sCloudAuthSettings)
        {
            // Expects "SAS", a colon, then comma-separated company ID, login ID and password,
            // optionally followed by a software name and version, e.g. "SAS : c01,user1,pw" or
            // "SAS:c01,user1,pw,App,1.0". Null or empty input returns false without touching any
            // field.
            string s = m_sCloudAuthSettings;
            if (string.IsNullOrEmpty(s)) { return false; }		// 未定義

            // 文字列後方の不要文字列を除去
            s = s.TrimEnd();

            // The prefix test is case-sensitive, and only trailing whitespace has been trimmed so
            // far, so " SAS:..." or "sas:..." falls to the else branch and fails.
            if (s.Length >= 3 && s.Substring(0, 3) == "SAS")
            {
                s = s.Substring(3);

                // 文字列前方の不要文字列を除去
                s = s.TrimStart();
                // Spaces may come between the prefix and the colon ("SAS :"), but the colon itself
                // is required.
                if (string.IsNullOrEmpty(s) || s[0] != ':') { return false; }
                s = s.Substring(1);

                // 文字列前方の不要文字列を除去
                s = s.TrimStart();
                string ss = s;

                // Only the whole remainder is trimmed, and each comma field keeps its own
                // surrounding spaces, so "c01, user1" stores " user1" as the login ID.
                ss = ss.Trim();
                if (string.IsNullOrEmpty(ss))
                {
                    return false;
                }
                string[] ssSplit = ss.Split(',');
                // Up to five fields are accepted and six or more fail. A single field passes this
                // check but fails the blank check below, because login ID and password stay empty.
                if (ssSplit.Length < 1 || ssSplit.Length > 5)  // 企業ID、ログインID、パスワードの他に、ソフトウェア名、バージョンの項目の指定も受け付け
                {
                    return false;
                }

                string companyId = string.Empty;  // 企業ID
                string loginId = string.Empty;   // ログインID
                string passwd = string.Empty;    // パスワード
                // With one or two fields, indexing past the end throws IndexOutOfRangeException.
                // It is swallowed, the variable keeps string.Empty, and the whitespace check
                // further down rejects the input.
                try
                {
                    companyId = ssSplit[0];
                }
                catch (Exception) { }
                try
                {
                    loginId = ssSplit[1];  // ログインID
                }
                catch (Exception) { }
                try
                {
                    passwd = ssSplit[2];    // パスワード
                }
                catch (Exception) { }

                string m_sUserSoftwareName = string.Empty; // ユーザーソフトウェア名
                string m_sUserSoftwareVersion = string.Empty; // ユーザーソフトウェアバージョン
                // Name and version are optional. A missing or whitespace-only entry leaves them
                // empty instead of storing the spaces.
                if (ssSplit.Length > 3)
                {
                    if (!string.IsNullOrWhiteSpace(ssSplit[3]))
                    {
                        m_sUserSoftwareName = ssSplit[3];  // ユーザーソフトウェア名
                    }
                }
                if (ssSplit.Length > 4)
                {
                    if (!string.IsNullOrWhiteSpace(ssSplit[4]))
                    {
                        m_sUserSoftwareVersion = ssSplit[4];  // ユーザーソフトウェアバージョン
                    }
                }


                // Whitespace-only values count as missing, so "SAS: ,user1,pw" fails.
                if (string.IsNullOrWhiteSpace(companyId) || string.IsNullOrWhiteSpace(loginId) || string.IsNullOrWhiteSpace(passwd))
                {
                    return false;
                }

                // The fields are written only after every check has passed, so a failed parse
                // leaves the earlier cloud credentials in place. A successful parse without name
                // or version clears those two fields to empty.
                m_sCloudCompanyId = companyId;
                m_sCloudLoginId = loginId;
                m_sCloudPassword = passwd;
                m_sCloudUserSoftwareName = m_sUserSoftwareName;
                m_sCloudUserSoftwareVersion = m_sUserSoftwareVersion;

            }
            else
            {
                // 個別指定されておらず、直接文字列が渡された場合
                return false;
            }
            // True only after all five cloud fields have been stored.
            return true;
        }

        /// <summary>
        ///  SodaクラウドAPIのプリンター指定方法を分析
        /// </summary>
        /// <param name="sCloudPrinterDriverName">(入力)プリンター指定方法を格納した文字列のアドレス</param>
        /// <param name="sClpPrinterName">(出力)プリンター名</param>
        /// <param name="sClpGroupName">(出力)プリンターグループ名</param>
        /// <param name="nDeviceId">(出力)プリンターデバイスID</param>
        /// <returns>true:プリンター情報の分析に成功しました。/ false:プリンター情報の分析に失敗しました。</returns>
        private bool AnalyzeCloudPrinterDriverName(string sCloudPrinterDriverName, out string sClpPrinterName, out string sClpGroupName, out int nDeviceId)
        {
            // The out values are reset first, so every false return leaves printer name and group
            // empty and the device ID at -1.
            sClpPrinterName = string.Empty;
            sClpGroupName = string.Empty;
            nDeviceId = -1;

            // プリンター指定方法解析
            string s = sCloudPrinterDriverName;

            // 文字列前後の不要文字列を除去
            s = s.Trim();

            // Input that is only whitespace is rejected here.
            if (string.IsNullOrEmpty(s))
            { //未定義
                return false;
            }

            // ドライバー名, プロトコルタイプ で指定されているかチェック
            string[] ssSplit = s.Split(',');
            // At most two comma fields are allowed, and only the first is read by this method, so
            // "NAME=P1,xyz" parses the same as "NAME=P1".
            if (ssSplit.Length < 1 || ssSplit.Length > 2)
            {
                return false;
            }

            // ドライバー名で指定した場合
            if (ssSplit[0].StartsWith("NAME"))
            {
                // "NAME" must be followed directly by "=". "NAMEX=..." and "NAME =..." fail here,
                // and the key is case-sensitive.
                string strKeyName = "NAME" + "=";
                if (!ssSplit[0].StartsWith(strKeyName))
                {
                    return false;
                }
                // The value is whatever remains once the "NAME=" text is removed. A blank
                // remainder fails.
                string strValue = ssSplit[0].Replace(strKeyName, string.Empty);
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    return false;
                }

                // グループ名/プリンター名で指定した場合
                if (strValue.Contains("/"))
                {
                    // The text after the last slash is the printer name and everything before it
                    // is the group path. Example: "NAME=/grp/sub/P1" gives printer "P1". Remove
                    // then cuts off "P1" and its slash to leave "/grp/sub", and the leading slash
                    // is dropped to give group "grp/sub".
                    string[] strNameSplit = strValue.Split('/');

                    // プリンター名
                    sClpPrinterName = strNameSplit[strNameSplit.Length - 1];

                    // グループ名
                    sClpGroupName = strValue.Remove(strValue.Length - sClpPrinterName.Length - 1);
                    if (!string.IsNullOrEmpty(sClpGroupName) && sClpGroupName[0] == '/')
                    {
                        sClpGroupName = sClpGroupName.Substring(1);
                    }
                }
                else
                {
                    // Without a slash, the whole value is the printer name and the group stays
                    // empty.
                    sClpPrinterName = strValue;
                }
            }
            // デバイスIDで指定した場合
            else if (ssSplit[0].StartsWith("DEVICEID"))
            {
                // The same key-and-equals rule applies as for the name form, e.g. "DEVICEID=12"
                // sets nDeviceId to 12.
                string strKeyName = "DEVICEID" + "=";
                if (!ssSplit[0].StartsWith(strKeyName))
                {
                    return false;
                }
                string strValue = ssSplit[0].Replace(strKeyName, string.Empty);
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    return false;
                }

                int nDid;
                // A value int.TryParse rejects, such as "DEVICEID=abc", fails and nDeviceId stays
                // -1.
                if (!int.TryParse(strValue, out nDid))
                {
                    return false;
                }
                nDeviceId = nDid;
            }
            else
            {
                // Any other first field, including lowercase keys, is rejected.
                return false;
            }
            // On success exactly one form was used. The name form leaves nDeviceId at -1, and the
            // ID form leaves both names empty.
            return true;
        }

        /// <summary>
        /// SodaクラウドAPIのInitialize時に指定するプロキシ設定の情報を分析します。
        /// </summary>
        /// <param name="sCloudAuthProxySettings">プロキシ設定の分析対象文字列</param>
        /// <param name="nProxyType">分析結果 プロキシ設定の種類</param>
        /// <param name="sAddress">分析結果 プロキシサーバーのアドレス</param>
        /// <param name="nPort">分析結果 プロキシサーバーのポート番号</param>
        /// <param name="sUserName">分析結果 プロキシサーバーのユーザー名</param>
        /// <param name="sPassword">分析結果 プロキシサーバーのパスワード</param>
        /// <returns>分析した結果の成功、失敗</returns>
        private bool AnalyzeCloudAuthProxySettings(string sCloudAuthProxySettings, out int nProxyType, out string sAddress, out int nPort, out string sUserName, out string sPassword)
        {
            // Failure defaults are set first. The TryParse calls further down overwrite nProxyType
            // or nPort even when they fail, which leaves 0 rather than -1 in that out value.
            nProxyType = -1;
            sAddress = string.Empty;
            nPort = -1;
            sUserName = string.Empty;
            sPassword = string.Empty;

            string s = sCloudAuthProxySettings;
            // An absent proxy string is not an error: it yields type 0 and success, so callers can
            // pass an empty setting.
            if (string.IsNullOrEmpty(s))
            {
                // 未定義
                nProxyType = 0;
                return true;		
            }

            // 文字列後方の不要文字列を除去
            s = s.TrimEnd();

            // Format is "PROXY", optional spaces, a colon, then comma fields: the type and, for
            // the manual type only, address, port, user name and password, e.g.
            // "PROXY:<type>,host,8080,user,pw". The prefix is case-sensitive.
            if (s.Length >= 5 && s.Substring(0, 5) == "PROXY")
            {
                s = s.Substring(5);

                // 文字列前方の不要文字列を除去
                s = s.TrimStart();
                // The colon is required after the prefix.
                if (string.IsNullOrEmpty(s) || s[0] != ':') { return false; }
                s = s.Substring(1);

                // 文字列前方の不要文字列を除去
                s = s.TrimStart();
                string ss = s;

                ss = ss.Trim();
                if (string.IsNullOrEmpty(ss))
                {
                    return false;
                }

                string[] ssSplit = ss.Split(',');
                if (ssSplit.Length == 0)
                {
                    return false;
                }
                // プロキシタイプを取得
                if( !int.TryParse(ssSplit[0], out nProxyType))
                {
                    // 数値が取得できなかった
                    return false;
                }
                // 不明なプロキシタイプだったら失敗
                if(nProxyType != (int)EnumMLClpAuthProxyType.None && nProxyType != (int)EnumMLClpAuthProxyType.System && nProxyType != (int)EnumMLClpAuthProxyType.Manual)
                {
                    // 不正な値
                    return false;
                }
                // Types None and System need no further fields. Manual needs
                // address, port, user and password.
                if (nProxyType == (int)EnumMLClpAuthProxyType.None || nProxyType == (int)EnumMLClpAuthProxyType.System)
                {
                    // For these types any fields after the type are ignored, and address, port,
                    // user and password keep their defaults (empty and -1).
                    return true;    // パラメーターはもういらない
                }
                // The manual type needs at least five fields. Extra fields beyond the fifth are
                // accepted and ignored.
                if (ssSplit.Length < 5)
                {
                    // 項目が足りない
                    return false;
                }
                // The address is stored exactly as given, without trimming or validation.
                sAddress = ssSplit[1];
                // ポート番号が数値でなければ失敗
                if (!int.TryParse(ssSplit[2], out nPort))
                {
                    // A non-integer port fails. Any integer value is accepted.
                    return false;
                }
                // User name and password may be empty, so "<type>,host,8080,," succeeds with empty
                // credentials.
                sUserName = ssSplit[3];
                sPassword = ssSplit[4];
            }
            else
            {
                // 個別指定されていない場合
                return false;
            }
            // Reached only for the manual type after all five fields were read.
            return true;
        }

        // 必要な情報に変換
        /// <summary>
        /// 伝送プロトコルを他のレイヤーが理解できる値に変換しています。
        /// </summary>
        /// <param name="eProtocol">変換前の値</param>
        /// <returns>変換後の値</returns>
        private Communication.Protocols ConvertProtocols(TELRIVIA.MLComponent.Protocols eProtocol)
        {
            // Only Status3 and Status4 map one-to-one. Any other value becomes Status3.
            switch (eProtocol)
            {
                case TELRIVIA.MLComponent.Protocols.Status3:
                    return Communication.Protocols.Status3;

                case TELRIVIA.MLComponent.Protocols.Status4:
                    return Communication.Protocols.Status4;
                default:
                    return Communication.Protocols.Status3;
            }
        }

        #endregion

        #endregion

        #region Work

        // プリンタへ転送するものを集める
        /// <summary>
        /// 印刷のため、パラメーターをまとめます。
        /// </summary>
        /// <returns>パラメーター一式</returns>
        private OutputParam CreateOutputParam()
        {
            // Takes a snapshot of the controller's current print settings, so later changes to the
            // controller's fields do not change the scalar and string values already in this
            // object. LayoutPath and LayoutFile both come from m_sLayoutFile, and
            // DoworkPrintThread rejects the parameters if that path is missing or LayoutFile is
            // null. A null m_oPrnDataArray gives a null PrnDataArray, which printing treats like
            // an empty one.
            return new OutputParam()
            {
                StatusID = this.m_nStatusID,
                JobName = this.ConvertNullString(this.m_sJobName),
                LayoutPath = GetLayoutFullPath(this.m_sLayoutFile),
                LayoutFile = GetLayoutFile(),
                PrnDataType = this.m_ePrnDataType,
                PrnData = this.ConvertNullString(this.m_sPrnData),
                PrnDataArray = (this.m_oPrnDataArray == null) ? null : this.m_oPrnDataArray.ToArray(),
                Darkness = this.m_sDarkness,
                Speed = this.ConvertNullString(this.m_sSpeed),
                Offset = this.ConvertNullString(this.Offset),
                OffsetX = this.m_nOffsetX,
                OffsetY = this.m_nOffsetY,
                MultiCut = this.m_nMultiCut,
                SortMark = this.m_bSortMark,
                EjectCut = this.m_bEjectCut,
                HeaderTailSetting = this.m_bHeaderTailSetting,
                HeaderFile = this.ConvertNullString(this.HeaderFile),
                TailFile = this.ConvertNullString(this.TailFile),
                Formoverlay = this.m_eFormoverlay,
                LayoutNameCaption = this.ConvertNullString(this.m_sLayoutNameCaption),
                TotalQtyCaption = this.m_nTotalQtyCaption,
                TaxRate = GetPrintTaxRate(this.m_oMLComponentSettings),
                OutCutType = this.m_eOutCut,
                GlobalHeadTailFileInfos = this.m_oGlobalHeadTailFileInfos,
                GlobalTableFileInfos = this.m_oGlobalTableFileInfos,
                GlobalCheckTableFileInfos = this.m_oGlobalCheckTableFileInfos,
                MLWatchDividePrintJob = this.m_eMLWatchDividePrintJob,
                PrnDataList = this.m_lstPrnDataList
            };
        }

        // \t区切りの文字列を分割する
        /// <summary>
        /// 文字列を読み込み単位で分割する
        /// </summary>
        /// <param name="sPrnData">印刷データ文字列</param>
        /// <param name="ePrnDataType">印刷データ文字列の種別</param>
        /// <returns>単位ごとに分割された値</returns>
        private string[] StringToArray(string sPrnData, PrnDataTypes ePrnDataType)
        {
            // Only the empty string returns null.
            if (sPrnData == string.Empty) { return null; }

            // The split rule is picked from the PrnDataType property: a tab for Tsv, a single
            // space for Prn, and AnalyzeDelimitedText for every other type. Split keeps empty
            // entries, so "a\t\tb" gives three items and the middle one is empty.
            if (this.PrnDataType == TELRIVIA.MLComponent.PrnDataTypes.Tsv)
            {
                return sPrnData.Split('\t');
            }
            else if (this.PrnDataType == TELRIVIA.MLComponent.PrnDataTypes.Prn)
            {
                return sPrnData.Split(' ');
            }
            else
            {
                string[] ss;
                // For other data types the delimited-text parser fills ss, and its items are
                // returned as a new array.
                this.AnalyzeDelimitedText(sPrnData, out ss);
                return ss.ToArray();
            }
        }

        // 印刷スレッド
        /// <summary>
        /// 印刷スレッドの処理メイン
        /// </summary>
        /// <param name="parameter">印刷スレッドで必要となる情報</param>
        private void DoworkPrintThread(object parameter)
        {
            // スレッド文化オブジェクトを設定
            Thread.CurrentThread.CurrentCulture = LibCulture.GetMLDefaultCulture();

            // 引数チェック
            if(!(parameter is PrintThreadArgArgument))
            {
                // A wrong argument type throws here, outside the try below. It is not turned into
                // a result code, and no result is stored.
                throw new ArgumentException();
            }

            // A ParameterizedThreadStart passes an object, so the argument is unpacked here. The
            // outcome is written back into the same PrintThreadArgArgument so the caller can read
            // it after this method ends.
            var oArg = (parameter as PrintThreadArgArgument);
            var eOutputType = oArg.OutputType;
            var oOutputParam = oArg.OutputParam;

            // メイン処理
            try
            {
                // Codes from the inner method, including 0 for success, are stored unchanged.
                oArg.Result = this.DoworkPrintThread(eOutputType, oOutputParam);
            }
            catch (Exception oEx)
            {
                // Any exception from the inner method is logged and becomes CODE_UNKNOWN_ERROR1
                // instead of escaping the thread.
                this.LastError = oEx;
                EventLog.TryWriteEntry(this.LastError, EventLogEntryType.Warning);
                oArg.Result = Const.Error.CODE_UNKNOWN_ERROR1;			// プリンタ転送に失敗 内部エラー
            }
        }

        // 印刷スレッド
        /// <summary>
        /// DoworkPrintThreadメソッドの処理の内部メインです。
        /// </summary>
        /// <param name="eOutputType">処理を行うレイアウトセットの種別。</param>
        /// <param name="oOutputParam">処理を行うレイアウトセットの情報。</param>
        private int DoworkPrintThread(OutputTypes eOutputType, OutputParam oOutputParam)
        {
            // 印刷
            if (this.m_oCommunication == null)
            {
                // The checks run in a fixed order: communication, layout file, version, symbol
                // object, device-type pairing, header and tail files, then the overlay and
                // data-array rules. All of them run before any printer lookup or memory-mapped
                // file, so an early rejection creates nothing that needs disposing.
                return Const.Error.COMMUNICATION_UNOPEN;
            }
            // Both the layout file on disk and the loaded LayoutFile object must be present.
            if (!System.IO.File.Exists(oOutputParam.LayoutPath) || oOutputParam.LayoutFile == null)
            {
                return Const.Error.CODE_LOAD_LAYOUT;			// レイアウトファイルが不正
            }

            // ML*文書作成アプリケーションとメジャーバージョンが同じだったらMLFileの最大値を使用する
            EnumMLFileFormat eMLFileFormat;
            // If CreatorProductName does not parse, TryParse leaves eMLFileFormat at the enum's
            // default value, and the general ApplicationFileVersion and FileVersion pair is
            // compared.
            Enum.TryParse<EnumMLFileFormat>(oOutputParam.LayoutFile.CreatorProductName, out eMLFileFormat);
            int nMLFileVersion = MLFile.ApplicationFileVersion;
            int nFileVersion = oOutputParam.LayoutFile.FileVersion;
            // For MLV6 layouts the comparison switches to the MLV6 limit and the file's
            // MLFileVersion field.
            if(eMLFileFormat == EnumMLFileFormat.MLV6)
            {
                nMLFileVersion = MLFile.ApplicationFileVersionMLV6;
                nFileVersion = oOutputParam.LayoutFile.MLFileVersion;
            }

            // A layout newer than the application's limit fails only when
            // IsFileForwardCompatibleError is on. Example: limit 5, file version 6 and the setting
            // on gives CODE_INVALID_FILEVER, while the setting off lets printing continue.
            if (nMLFileVersion < nFileVersion && this.m_oMLComponentSettings.IsFileForwardCompatibleError)
            {
                return Const.Error.CODE_INVALID_FILEVER;
            }

            // Document communication requires CheckCreateSymbolObject to succeed. Other
            // communication types skip this check.
            if (!MLV5.Common.Design.Library.CheckCreateSymbolObject() && this.m_oCommunication is CommunicationDocument)
            {
                return Const.Error.CODE_CANNOT_USE_BDC32;			// オブジェクト作成に失敗
            }

            // Only two pairings pass: document communication with a color-printer layout, and
            // non-document communication with a label-printer layout. Every other pairing is
            // rejected with a mismatch code chosen by the output type.
            if (this.m_oCommunication is CommunicationDocument && oOutputParam.LayoutFile.DesignSettings.DeviceType == EnumDeviceType.ColorPrinter)
            {
                // カラープリンタはドキュメント印刷で転送する
            }
            else if (!(this.m_oCommunication is CommunicationDocument) && oOutputParam.LayoutFile.DesignSettings.DeviceType == EnumDeviceType.LabelPrinter)
            {
                // ラベルプリンタはコマンド通信で転送する
            }
            else
            {
                if (eOutputType == OutputTypes.Layout)
                {
                    return Const.Error.CODE_MISMATCH_SETTINGS_LAYOUT;			// 印刷データ種別がレイアウト以外
                }
                else if (eOutputType == OutputTypes.Header)
                {
                    return Const.Error.CODE_MISMATCH_SETTINGS_HEADER;			// 印刷データ種別がヘッダー以外
                }
                else if (eOutputType == OutputTypes.Tail)
                {
                    return Const.Error.CODE_MISMATCH_SETTINGS_TAIL;			// 印刷データ種別がテール以外
                }
                else
                {
                    try
                    {
                        // The exception is thrown and caught at once so that LastError and the
                        // event log receive an exception object carrying this message. The caller
                        // gets CODE_UNKNOWN_ERROR1.
                        throw new InvalidOperationException("The printer type of ML file can not be printed in current communication type, like 151, 152 or 153. But this MLFile type is not Layout, Header, nor Tail.");
                    }
                    catch (Exception oEx)
                    {
                        this.LastError = oEx;
                        EventLog.TryWriteEntry(this.LastError, EventLogEntryType.Warning);
                    }
                    return Const.Error.CODE_UNKNOWN_ERROR1;
                }
            }

            // Header
            if (eOutputType == OutputTypes.Header)
            {
                // Header output fails with CODE_EMPTY_HEAD when the layout disables header output
                // or names no header file.
                bool bResult = oOutputParam.LayoutFile.InputSettings.PrintOperationSettings.HeaderTailSettings.HasHeaderOutput;
                if (!bResult)
                {
                    return Const.Error.CODE_EMPTY_HEAD;
                }

                string headerName = oOutputParam.LayoutFile.InputSettings.PrintOperationSettings.HeaderTailSettings.HeaderFileName;
                if (string.IsNullOrEmpty(headerName))
                {
                    return Const.Error.CODE_EMPTY_HEAD;
                }

                // RootedPathに変換
                if (!Path.IsPathRooted(headerName))
                {
                    // A relative header name is combined with the layout path by
                    // GetRootedPathFromBasePath before the existence check.
                    headerName = LibString.GetRootedPathFromBasePath(oOutputParam.LayoutPath, headerName);
                }
                // The header file is only checked for existence here and is not opened.
                if (!System.IO.File.Exists(headerName))
                {
                    return Const.Error.CODE_LOAD_HEAD;			// 挿入Header指定ファイルが見つからない				
                }
            }        

            // Tail
            if (eOutputType == OutputTypes.Tail)
            {
                // The tail follows the same rules as the header, with its own empty and load error
                // codes.
                bool bResult = oOutputParam.LayoutFile.InputSettings.PrintOperationSettings.HeaderTailSettings.HasTailOutput;
                if (!bResult)
                {
                    return Const.Error.CODE_EMPTY_TAIL;
                }

                string tailName = oOutputParam.LayoutFile.InputSettings.PrintOperationSettings.HeaderTailSettings.TailFileName;
                if (string.IsNullOrEmpty(tailName))
                {
                    return Const.Error.CODE_EMPTY_TAIL;
                }

                // RootedPathに変換
                if (!Path.IsPathRooted(tailName))
                {
                    tailName = LibString.GetRootedPathFromBasePath(oOutputParam.LayoutPath, tailName);
                }
                if (!System.IO.File.Exists(tailName))
                {
                    return Const.Error.CODE_LOAD_TAIL;			// 挿入Tail指定ファイルが見つからない					
                }
            }

            if (eOutputType == OutputTypes.Layout)
            {
                // Saving or loading a form overlay is refused for double-sided layouts and for
                // multiple layouts.
                if (oOutputParam.Formoverlay == TELRIVIA.MLComponent.FormoverlayTypes.Save || oOutputParam.Formoverlay == TELRIVIA.MLComponent.FormoverlayTypes.Load)
                {
                    if (oOutputParam.LayoutFile.DesignSettings.PrinterBothSide)
                    {
                        return Const.Error.CODE_FORMOVERLAY_TYPE;		// 制約事項に違反
                    }
                    else if (oOutputParam.LayoutFile.DesignSettings.MultipleSettings.IsMultiple)
                    {
                        return Const.Error.CODE_FORMOVERLAY_TYPE;		// 制約事項に違反
                    }
                }

                // For communication other than driver, document and file, a non-empty PrnDataArray
                // is allowed only with a multiple layout. A null or empty array always passes.
                if (!(this.m_oCommunication is CommunicationDriver) && !(this.m_oCommunication is CommunicationDocument) && !(this.m_oCommunication is CommunicationFile))
                {
                    if (oOutputParam.PrnDataArray != null)
                    {
                        if (oOutputParam.PrnDataArray.Length > 0)
                        {
                            if (!oOutputParam.LayoutFile.DesignSettings.MultipleSettings.IsMultiple)
                            {
                                return Const.Error.CODE_INVALID_PRNDATAARRAY;		// 制約事項に違反
                            }
                        }
                    }
                }
            }

            // 印刷なので、全ての例外をキャッチし処理を継続できるようにする
            try
            {
                // The outer try/finally makes sure the STA cleanup at the end runs even when a
                // later step returns early or throws.
                TELRIVIA.MLV5.Common.Printer.Printer oPrinter = null;
                try
                {
                    // The printer-driver mode is set on each call before the lookup: on for
                    // color-printer layouts and off otherwise.
                    this.m_oPrinterManager.EnablePrinterDriver = (oOutputParam.LayoutFile.DesignSettings.DeviceType == EnumDeviceType.ColorPrinter);
                    if (oOutputParam.LayoutFile.DesignSettings.DeviceType == EnumDeviceType.ColorPrinter)
                    {
                        // プリンタ指定印刷 のカラープリンタ転送時、プリンタ名がレイアウトファイルと異なっていても転送できるよう修正した
                        oOutputParam.LayoutFile.DesignSettings.PrinterModel = this.m_sDrivername;
                    }
                    // For color printers, PrinterModel has just been overwritten with
                    // m_sDrivername, which changes the LayoutFile object held by oOutputParam, and
                    // the lookup uses that name. Any exception during the lookup counts as a
                    // missing printer.
                    oPrinter = this.m_oPrinterManager.Printers[oOutputParam.LayoutFile.DesignSettings.PrinterModel];
                }
                catch
                {
                    oPrinter = null;
                }
                if (oPrinter == null)
                {
                    // A printer that cannot be found yields CODE_LOAD_PRINTER.
                    return Const.Error.CODE_LOAD_PRINTER;			// プリンタ情報の取得に失敗
                }

                // PrintDocument()を利用する項目とコマンド生成の共用項目は外部から情報を付加する
                MemoryMappedFile memFile = null;
                try
                {
                    // Print data is built into a memory-mapped file with a random name and a
                    // capacity of 1,024,000 bytes. It is passed by ref, so CreatePrintFile may
                    // replace it, and the finally below disposes whichever instance memFile refers
                    // to last.
                    memFile = MemoryMappedFile.CreateNew(Path.GetRandomFileName(), 1024000L);
                    int nTotalQty;
                    bool isSheetCountErrorEnable = false;

                    // ラベル発行枚数エラー チェックボックスの場合はtrue
                    if (eOutputType == OutputTypes.Layout && this.m_oMLComponentSettings != null && this.m_oMLComponentSettings.IsSheetCountError)
                    {
                        // The sheet-count error check is requested only for Layout output, and
                        // only when settings exist and IsSheetCountError is on. Header and tail
                        // output never use it.
                        isSheetCountErrorEnable = true;
                    }

                    // プリント文字列を作る
                    if (oOutputParam.PrnDataList != null && oOutputParam.PrnDataList.Count > 0)
                    {
                        // 印刷文字列が複数設定されたとき
                        var nResult = this.CreatePrintFile(ref memFile, oOutputParam.LayoutFile, oOutputParam.PrnDataList.ToArray(), (PrnDataTypesBase)oOutputParam.PrnDataType, isSheetCountErrorEnable, eOutputType, out nTotalQty);
                        // Any nonzero code from CreatePrintFile is returned unchanged. A non-empty
                        // PrnDataList wins even when PrnDataArray is also set. Each overload also
                        // sets nTotalQty, which is used below.
                        if (nResult != 0)
                        {
                            return nResult;
                        }
                    }
                    else if (oOutputParam.PrnDataArray == null || oOutputParam.PrnDataArray.Length == 0)
                    {
                        // OutputParam.PrnDataArray == null に変更されていたため、印刷文字列が１つの旧来環境で印刷できなくなっていた。
                        // 今回動作確認が取れているのは値が入っている場合であり問題ないと思われるけども、
                        // 旧来印刷文字列が１つの環境では、複数印刷ファイルを未だ利用していないと思われるので、
                        // 旧来通りの実装へ差し戻します。
                        // 影響するのは、RFIDの個別指定R/Wと書込み＆重複印刷、Winfont印刷、MLFile重複印刷となります。
                        var nResult = this.CreatePrintFile(ref memFile, oOutputParam.LayoutFile, oOutputParam.PrnData, (PrnDataTypesBase)oOutputParam.PrnDataType, isSheetCountErrorEnable, out nTotalQty);
                        // The single-string overload is the only one called without eOutputType.
                        if (nResult != 0)
                        {
                            return nResult;
                        }
                    }
                    else
                    {
                        // Reached only when PrnDataList is null or empty and PrnDataArray has at
                        // least one element.
                        var nResult = this.CreatePrintFile(ref memFile, oOutputParam.LayoutFile, oOutputParam.PrnDataArray, (PrnDataTypesBase)oOutputParam.PrnDataType, isSheetCountErrorEnable, eOutputType, out nTotalQty);
                        if (nResult != 0)
                        {
                            return nResult;
                        }
                    }

                    try
                    {
                        // The time is read once and stored as both base and system time, so the
                        // two values given to CreatePrinterCommandProc are identical.
                        DateTime now = DateTime.Now;
                        LastPrintedBaseDateTime = now;
                        LastPrintedSystemDateTime = now;

                        // Builds the command generator with fixed values for component printing:
                        // local printer destination, no PDF, no device IDs, and the memory-mapped
                        // print data. The controller's handlers and divide-print-job quantities
                        // are attached through the object initializer.
                        var oCreatePrinterCommandProc = new CreatePrinterCommandProc(
                            layoutPath: oOutputParam.LayoutPath,
                            layoutFile: oOutputParam.LayoutFile,
                            layoutName: string.Empty,
                            deviceIds: null,
                            printData: memFile,
                            baseDateTime: LastPrintedBaseDateTime.Value,
                            systemDateTime: LastPrintedSystemDateTime.Value,
                            selectedPrinterDriver: this.m_sDrivername,			// プリンタを指定して印刷による、指定されたプリンタモデル名
                            printerManager: this.m_oPrinterManager,
                            printer: oPrinter,
                            isMonochromeEnable: false,							//カラープリンタ転送処理 と以外は白黒を強制できなくもないので、ベーシックとする意味合いで、これにアクセスする
                            layoutSettingFolderPath: string.Empty,				//PrintDocument利用時常にnull
                            isMidPrintState: false,								//PrintDocument利用時常にfalse
                            onlinePrintOptions: null,							//PrintDocument利用時常にnull
                            isIgnoreEmptyEdit: true,							//PrintDocument利用時常にtrue
                            isComponentPrint: true,
                            isRemoteUsbPrint: false,
                            printContinuityOptions: null,
                            isFirstPage: false,
                            isFinalPage: false,
                            isMLDesignTemp: true,
                            dividePrintJob: -1,
                            dividePrintJobMax: -1,                            
                            printSettingsInfo: null,
                            barcodeResult: null,
                            creatorProductName: String.Empty,
                            clpJobName: String.Empty,
                            printJobInfoId: -1,
                            printDestination: EnumPrintDestination.LocalPrinter,
                            pdfFilePath: string.Empty,
                            pdfFileName: string.Empty,
                            encryptPdfPassword: string.Empty,
                            isCreatePdf: false,
                            isSelectPrinterError: false,
                            isUseExtAPI: false
                        )
                        {
                            // MLComponentPrintInfo receives integer codes mapped from the enums.
                            // prcType is 0 for Layout, 1 for Header and 2 otherwise.
                            // formoverlayType is 0 for None, 1 for Save, 2 for Load and 3
                            // otherwise. outCut is 0 for Off, 1 for On and 2 otherwise. A
                            // TotalQtyCaption of 0 means nTotalQty is used, e.g. caption 0 with 12
                            // counted gives 12. headerTailCommands is false unless communication
                            // is driver or document.
                            PrintHistoryHandler = this.PrintHistoryHandler,
                            TraceLogHandler = this.m_oTraceLogHandler,
                            WinFontLogHandler = this.m_oWinFontLogHandler,
                            WinFontLogDrawingNumOfTimes = this.m_nWinFontLogDrawingNumOfTimes,
                            ListDividePrintJobPrintQtys = this.ListDividePrintJobPrintQtys,
                            MLComponentPrintInfo = new MLComponentPrintInfo(
                                prcType: ((eOutputType == OutputTypes.Header) ? 1 : ((eOutputType == OutputTypes.Layout) ? 0 : 2)),
                                statusID: oOutputParam.StatusID,
                                jobName: oOutputParam.JobName,
                                darkness: oOutputParam.Darkness,
                                speed: oOutputParam.Speed,
                                offsetX: oOutputParam.OffsetX,
                                offsetY: oOutputParam.OffsetY,
                                multiCut: oOutputParam.MultiCut,
                                sortMark: oOutputParam.SortMark,
                                ejectCut: oOutputParam.EjectCut,
                                headerTailCommands: (this.m_oCommunication is CommunicationDriver || this.m_oCommunication is CommunicationDocument) ? oOutputParam.HeaderTailSetting : false,
                                formoverlayType: (oOutputParam.Formoverlay == TELRIVIA.MLComponent.FormoverlayTypes.None) ? 0 : (oOutputParam.Formoverlay == TELRIVIA.MLComponent.FormoverlayTypes.Save) ? 1 : (oOutputParam.Formoverlay == TELRIVIA.MLComponent.FormoverlayTypes.Load) ? 2 : 3,
                                layoutNameCaption: oOutputParam.LayoutNameCaption,
                                totalQtyCaption: (oOutputParam.TotalQtyCaption == 0) ? nTotalQty : oOutputParam.TotalQtyCaption,
                                taxRate: oOutputParam.TaxRate,
                                outCut: (oOutputParam.OutCutType == OutCutTypes.Off) ? 0 : (oOutputParam.OutCutType == TELRIVIA.MLComponent.OutCutTypes.On) ? 1 : 2,
                                commonSettings: ComponentController.CommonSettings,
                                portType: this.m_sPortType,
                                alternativeFont: this.m_oMLComponentSettings.AlternativeFont,
                                isFileForwardCompatibleError: this.m_oMLComponentSettings.IsFileForwardCompatibleError,
                                isGraphicCommandConvert: this.m_oMLComponentSettings.IsGraphicCommandConvert,
                                globalHeadTailFileInfos: oOutputParam.GlobalHeadTailFileInfos,
                                globalTableFileInfos: oOutputParam.GlobalTableFileInfos,
                                globalCheckTableFileInfos: oOutputParam.GlobalCheckTableFileInfos,
                                mlWatchDividePrintJob: oOutputParam.MLWatchDividePrintJob
                            )
                        };
                        // The divide-print-job payload is copied from the processor right after
                        // Run, whatever the result, so it is also updated on failure.
                        var eResult = oCreatePrinterCommandProc.Run();
                        // MLコンポーネント分割印刷連携 印刷キューペイロード取得
                        ListDividePrintJobFilePrintData = oCreatePrinterCommandProc.ListDividePrintJobFilePrintData;
                        switch (eResult)
                        {
                            // Every result other than OK lands here, even though this label comes
                            // first in the switch. The last PrintErrorCorection entry is taken as
                            // the cause and converted to a component error code.
                            default:
                                if (oCreatePrinterCommandProc.PrintErrorCorection != null && oCreatePrinterCommandProc.PrintErrorCorection.Count > 0)
                                {
                                    var sLastPrintErrorCorection = oCreatePrinterCommandProc.PrintErrorCorection[oCreatePrinterCommandProc.PrintErrorCorection.Count - 1];
                                    int nErrorCode = MLComponentErrorConverter.ConvertPrintError(sLastPrintErrorCorection);
                                    // An entry that converts to one of the unknown codes is still
                                    // returned, and it is also logged with its key so the unmapped
                                    // value can be traced.
                                    if (nErrorCode == Const.Error.CODE_UNKNOWN_ERROR1 || nErrorCode == Const.Error.CODE_UNKNOWN_ERROR2)
                                    {
                                        try
                                        {
                                            throw new InvalidOperationException(string.Format("The CreatePrinterCommandProc.Run method is failed, but the error code is not defined. The key value is \"{0}\".", sLastPrintErrorCorection));
                                        }
                                        catch (Exception oEx)
                                        {
                                            this.LastError = oEx;
                                            EventLog.TryWriteEntry(this.LastError, EventLogEntryType.Warning);
                                        }  
                                    }
                                    return nErrorCode;
                                }
                                else
                                {
                                    try
                                    {
                                        // When no cause was recorded, the failure is logged and
                                        // reported as CODE_UNKNOWN_ERROR2.
                                        throw new InvalidOperationException("The CreatePrinterCommandProc.Run method is failed, but the causes are not detected.");
                                    }
                                    catch (Exception oEx)
                                    {
                                        this.LastError = oEx;
                                        EventLog.TryWriteEntry(this.LastError, EventLogEntryType.Warning);
                                    }    
                                    return Const.Error.CODE_UNKNOWN_ERROR2;
                                }

                            case EnumResult.OK:
                                // Command transfer happens only for non-document communication.
                                // For CommunicationDocument, Run has already produced the output,
                                // so an OK result simply falls through and returns 0.
                                if (!(this.m_oCommunication is CommunicationDocument))
                                {
                                    // USBドライバー利用の場合ACKチェックを強制的にオフにする             /// PrintDocument印刷時のドライバー部分と同じ処理
                                    if (this.m_oCommunication is CommunicationUsb)
                                    {
                                        // USB and TCP/IP with Status4 turn the ACK check off.
                                        // Every other communication type turns it on before each
                                        // transfer, because an earlier call may have left it off.
                                        this.m_oCommunication.OutputAckCheck = false;
                                    }
                                    // Status4の場合もACKチェックをオフにします
                                    else if (this.m_oCommunication is CommunicationTcpIp &&
                                        this.m_oCommunication.Protocol == Communication.Protocols.Status4)
                                    {
                                        this.m_oCommunication.OutputAckCheck = false;
                                    }
                                    else
                                    {
                                        // 送信前には毎回オンにしておかないといけない場合がある
                                        this.m_oCommunication.OutputAckCheck = true;
                                    }

                                    // Cloud(API)通信の場合は例外、ACKに関わらずOut処理が出来たら論理的成功とする
                                    if (this.m_oCommunication is CommunicationCloudPrinter)
                                    {
                                        // This runs after the if-chain and overrides whatever
                                        // value that chain set, so cloud output counts as
                                        // successful once Output completes.
                                        this.m_oCommunication.OutputAckCheck = false;
                                    }

                                    try
                                    {
                                        // Holds the ACK count of a double-sided front command
                                        // until its back side is sent.
                                        int nFrontAckCount = 0;
                                        // プリンタへ転送
                                        this.m_oCommunication.StartDoc();
                                        foreach (var oInfo in oCreatePrinterCommandProc.MLComponentPrintInfo.CommandInfos)
                                        {
                                            if (oInfo.FormoverlayClear)
                                            {
                                                // When an overlay clear is requested, this fixed
                                                // command is sent first with an ACK count of 1, and
                                                // the loop waits 200 ms before the next command.
                                                byte[] abyCommandClear = new byte[] { 0x02, 0x1B, 0x41, 0x1B, 0x2A, 0x26, 0x1B, 0x5A, 0x03 };
                                                int nRet = this.m_oCommunication.Output(abyCommandClear, 1);
                                                if (nRet != 0)
                                                {
                                                    // A failed send stops the loop at once. The finally
                                                    // below still runs EndDoc and SetCloudAPIResult.
                                                    return ConvertCommunicationError(nRet);	// プリンタ転送に失敗
                                                }
                                                System.Threading.Thread.Sleep(200); // ファームデータ削除完了まで他のコマンドは受け付けない。少し待つ
                                            }

                                            if (oInfo.IsBothSide)
                                            {
                                                if (!oInfo.IsBackCommand)
                                                {
                                                    // For double-sided output, the front command is sent
                                                    // with an ACK count of 0 and its header plus footer
                                                    // count is carried over; the back command then waits
                                                    // for both. Example: front 1+1 and back 1+1 give the
                                                    // back side a count of 4, after which the carry
                                                    // resets to 0.
                                                    nFrontAckCount = oInfo.HeaderAckCount + oInfo.FooterAckCount;
                                                    int nRet = this.m_oCommunication.Output(oInfo.GetBytes(), 0);
                                                    if (nRet != 0)
                                                    {
                                                        return ConvertCommunicationError(nRet);	// プリンタ転送に失敗
                                                    }
                                                }
                                                else
                                                {
                                                    int nRet = this.m_oCommunication.Output(oInfo.GetBytes(), oInfo.HeaderAckCount + oInfo.FooterAckCount + nFrontAckCount);
                                                    if (nRet != 0)
                                                    {
                                                        return ConvertCommunicationError(nRet);	// プリンタ転送に失敗
                                                    }
                                                    nFrontAckCount = 0;
                                                }
                                            }
                                            else
                                            {
                                                // Single-sided commands wait for their own header
                                                // and footer ACK counts.
                                                int nRet = this.m_oCommunication.Output(oInfo.GetBytes(), oInfo.HeaderAckCount + oInfo.FooterAckCount);
                                                if (nRet != 0)
                                                {
                                                    return ConvertCommunicationError(nRet);	// プリンタ転送に失敗
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // EndDoc and SetCloudAPIResult run on every exit from the
                                        // transfer, including error returns and exceptions.
                                        this.m_oCommunication.EndDoc();
                                        SetCloudAPIResult();
                                    }
                                }
                                break;
                        }
                    }
                    catch (Exception oEx)
                    {
                        // Any exception from building or sending commands is logged and reported
                        // as CODE_UNKNOWN_ERROR2. The memory-mapped file is still disposed by the
                        // finally below.
                        this.LastError = oEx;
                        EventLog.TryWriteEntry(this.LastError, EventLogEntryType.Warning);
                        return Const.Error.CODE_UNKNOWN_ERROR2;			// 印刷処理が正しく動作してない。内部エラー
                    }
                }
                finally
                {
                    if (memFile != null)
                    {
                        memFile.Dispose();
                    }
                }
            }
            finally
            {
                // Background STA resources are released only when this runs on the thread created
                // by CreatePrintThread. On the caller's thread, used for non-document
                // communication, this step is skipped.
                if (Thread.CurrentThread == this.m_oPrintThread)
                {
                    LibSystemResource.ReleaseUIElementOnBackgroundSTA();
                    LibSystemResource.NotifyEndOfBackgroundSTA();
                }
            }
            // Reached after an OK result, whether commands were streamed here or document
            // communication already produced the output.
            return 0;
        }

        /// <summary>
        /// 印刷スレッドを作成し、印刷スレッドの処理、DoworkPrintThreadメソッドを実行します。
        /// </summary>
        /// <param name="oArgs">印刷スレッドの処理が必要とする情報。</param>
        private void CreatePrintThread(object oArgs)
        {
            // Document communication runs on a new background STA thread, and Join blocks the
            // caller until it ends, so the call stays synchronous and the argument's Result is set
            // on return. Other communication types run directly on the calling thread.
            if (this.m_oCommunication is CommunicationDocument)
            {
                // m_oPrintThread is replaced on every document print. DoworkPrintThread compares
                // the current thread against it to decide whether to do STA cleanup.
                this.m_oPrintThread = new Thread(new ParameterizedThreadStart(this.DoworkPrintThread))
                {
                    IsBackground = true,
                };
                this.m_oPrintThread.SetApartmentState(ApartmentState.STA);
                this.m_oPrintThread.Start(oArgs);
                this.m_oPrintThread.Join();
            }
            else
            {
                this.DoworkPrintThread(oArgs);
            }
        }

        // 印刷
        /// <summary>
        /// 印刷処理
        /// </summary>
        /// <param name="eOutputType">処理を行うレイアウトセットの種別。</param>
        /// <param name="oOutputParam">処理を行うレイアウトセットの情報。</param>
        /// <returns>処理した結果</returns>
        private int OutputPrc(OutputTypes eOutputType, OutputParam oOutputParam)
        {
            // 印刷
            try
            {
                // Packs the request for the thread entry method, which fills Result.
                var oArg = new PrintThreadArgArgument()
                {
                    OutputType = eOutputType,
                    OutputParam = oOutputParam,
                };
                this.CreatePrintThread(oArg);
                // Result is read after CreatePrintThread returns, which is after Join for the STA
                // case. An exception thrown on the print thread is caught there and gives 201.
                return oArg.Result;
            }
            catch (Exception oEx)
            {
                // Exceptions raised on the calling thread end up here as CODE_UNKNOWN_ERROR1.
                // Examples are a failure to create or start the thread, or, for non-document
                // communication, an exception that escapes DoworkPrintThread's own handling.
                this.LastError = oEx;
                EventLog.TryWriteEntry(this.LastError, EventLogEntryType.Warning);
                return Const.Error.CODE_UNKNOWN_ERROR1;			// プリンタ転送に失敗 内部エラー
            }
        }

        // 拡張出力系
        /// <summary>
        /// Outputに似た出力機能。コマンドをそのままプリンターへ転送します。
        /// </summary>
        /// <param name="Command">出力対象</param>
        /// <returns>出力結果</returns>
        private int ExOutputPrc(object Command)
        {
            // Sends a command exactly as given, without any layout processing.
            if (this.m_oCommunication == null)
            {
                return Const.Error.COMMUNICATION_UNOPEN;   // コマンド転送に失敗
            }
            // Document communication has no command channel, so raw output is refused.
            if (this.m_oCommunication is CommunicationDocument)
            {
                return Const.Error.CODE_DONOT_SUPORT;  // 制約事項
            }

            // A byte[] is sent unchanged and a string is encoded with m_oMLEncoding. Any other
            // type, null, or an empty result gives CODE_COMMAND_EMPTY.
            byte[] buffer = null;
            if (Command is byte[])
            {
                buffer = (byte[])Command;
            }
            else if (Command is string)
            {
                buffer = this.m_oMLEncoding.Encoding.GetBytes(Command as string);
            }
            if (buffer == null || buffer.Length == 0)
            {
                return Const.Error.CODE_COMMAND_EMPTY;  // Commandの指定が不正
            }

            if (this.m_oCommunication is CommunicationUsb)
            {
                this.m_oCommunication.OutputAckCheck = false;
            }
            // Status4の場合もACKチェックをオフにします
            else if (this.m_oCommunication is CommunicationTcpIp &&
                this.m_oCommunication.Protocol == Communication.Protocols.Status4)
            {
                this.m_oCommunication.OutputAckCheck = false;
            }
            else
            {
                // Apart from USB and Status4 TCP/IP, the ACK check follows m_bExOutputAckCheck
                // here instead of being forced on as in printing.
                this.m_oCommunication.OutputAckCheck = this.m_bExOutputAckCheck;
            }
            try
            {
                this.m_oCommunication.StartDoc();
                // The command is sent with an ACK count of 1. EndDoc and SetCloudAPIResult run
                // even when Output fails.
                int nRet = this.m_oCommunication.Output(buffer, 1);
                if (nRet != 0)
                {
                    return ConvertCommunicationError(nRet); // コマンド転送に失敗
                }
            }
            finally
            {
                this.m_oCommunication.EndDoc();
                SetCloudAPIResult();
            }
            return 0;
        }

        /// <summary>
        /// コマンドをプリンターへ転送し、プリンターからの応答を受信します。
        /// </summary>
        /// <param name="Command">出力対象</param>
        /// <param name="Length">出力サイズ</param>
        /// <param name="EndChar">出力終端文字列</param>
        /// <param name="InputData">出力バイト列</param>
        /// <returns>出力結果</returns>
        private int SendDataPrc(object Command, int Length, string EndChar, out byte[] InputData)
        {
            // InputData starts as an empty array, so every failure return leaves a non-null, empty
            // result.
            InputData = new byte[0];

            // 判定
            if (this.m_oCommunication == null)
            {
                return Const.Error.COMMUNICATION_UNOPEN;
            }
            if (this.m_oCommunication is CommunicationDocument)
            {
                return Const.Error.CODE_DONOT_SUPORT;
            }

            byte[] buffer = null;
            if (Command is byte[])
            {
                buffer = (byte[])Command;
            }
            else if (Command is string)
            {
                buffer = this.m_oMLEncoding.Encoding.GetBytes(Command as string);
            }
            if (buffer == null || buffer.Length == 0)
            {
                return Const.Error.CODE_COMMAND_EMPTY;
            }

            // returnで抜ける時にタイムアウト値を戻してくれる如意棒
            long nTimeOut = this.m_oCommunication.TimeOut;
            try
            {
                // プリンタ送信
                int nStartTick = Environment.TickCount;

                // The ACK check is always off here because the reply is read by polling, and the
                // flag stays off after this method returns.
                this.m_oCommunication.OutputAckCheck = false;
                try
                {
                    this.m_oCommunication.StartDoc();
                    int nRet = this.m_oCommunication.Output(buffer, 1);
                    if (nRet != 0)
                    {
                        return ConvertCommunicationError(nRet);
                    }
                }
                finally
                {
                    this.m_oCommunication.EndDoc();
                    SetCloudAPIResult();
                }

                // プリンタ受信
                var inputData = new byte[0];
                // The reply is read only when a byte count or an end string is given; otherwise
                // the method returns 0 with an empty InputData right after sending. Driver and
                // file communication cannot receive, so for them the send result is the whole
                // outcome.
                if (Length > 0 || !string.IsNullOrEmpty(EndChar))
                {
                    // ドライバ或いはファイルでは受信はできない
                    if (!(this.m_oCommunication is CommunicationDriver || this.m_oCommunication is CommunicationFile))
                    {
                        byte[] endChar = null;
                        if (!string.IsNullOrEmpty(EndChar))
                        {
                            endChar = this.m_oMLEncoding.Encoding.GetBytes(EndChar);
                        }

                        // デバイスから受信データ取得をポーリングで行うため、待ち時間はポーリング側に委ねる
                        this.m_oCommunication.TimeOut = 0;
                        // m_nTimeout is scaled by 1000 for comparison with millisecond ticks, e.g.
                        // 5 gives 5000. The clock started before sending, so the limit also covers
                        // send time.
                        long checkMaxMilliseconds = (this.m_nTimeout * 1000);

                        // 既定のタイムアウト値を確認するためだけに利用する
                        while (true)
                        {
                            // プリンタからの受信はポーリング
                            byte[] tmpData;
                            if (this.m_oCommunication is CommunicationUsb)
                            {
                                // 応答コマンドが来る場合にCommunicationUsb.SendDataPrcはACKチェックをオフにする書き込みのためUSBは状態はポストコンディションで処理軽減とする
                                tmpData = this.m_oCommunication.GetInputData(0);
                            }
                            else
                            {
                                tmpData = this.m_oCommunication.GetInputData(1);
                            }

                            // Each non-empty chunk is appended to inputData, growing it by the
                            // chunk's length.
                            if (tmpData != null && tmpData.Length != 0)
                            {
                                int oldLength = inputData.Length;
                                Array.Resize(ref inputData, inputData.Length + tmpData.Length);
                                tmpData.CopyTo(inputData, oldLength);

                                // The loop stops once at least Length bytes have arrived, and the
                                // result may be longer than Length. Example: Length 4 and two
                                // chunks of 3 bytes return 6 bytes.
                                if (Length > 0 && Length <= inputData.Length)
                                {
                                    // 受け取りたいだけ受け取ったので終了
                                    break;
                                }

                                // Each received byte is checked against every byte of the encoded
                                // EndChar, not against the sequence as a whole, so a two-byte
                                // EndChar ends the loop on either byte.
                                bool isEndChar = false;
                                if (endChar != null)
                                {
                                    foreach (var b in tmpData)
                                    {
                                        // 受け取ってほしい文字が来たので終了
                                        if (endChar.Contains(b))
                                        {
                                            isEndChar = true;
                                            break;
                                        }
                                    }
                                }
                                // If data arrived but no stop condition holds, the loop polls
                                // again at once, without sleeping or checking the timeout.
                                if (!isEndChar)
                                {
                                    // 受信中
                                    continue;
                                }

                                // 受け取ってほしい文字の場合も終了
                                break;
                            }
                            if (Length == 0 && endChar == null)
                            {
                                // 1回受信したら終了
                                break;
                            }

                            // Elapsed time comes from Environment.TickCount, which wraps from
                            // int.MaxValue to int.MinValue. Example for the wrapped branch: start
                            // int.MaxValue - 10 and end int.MinValue + 5 give 10 + 5 = 15 ms.
                            int endTick = Environment.TickCount;
                            long checkMilliseconds;
                            if (nStartTick <= endTick)
                            {
                                checkMilliseconds = (long)endTick - nStartTick;
                            }
                            else
                            {
                                // 32ビット符号付き整数が1周したときを考慮
                                checkMilliseconds = (long)int.MaxValue - nStartTick + ((long)endTick - int.MinValue);
                            }
                            // When elapsed time passes the limit, the call fails with
                            // COMMUNICATION_RECVTIMEOUT. Bytes already received are dropped, since
                            // InputData still holds the empty array.
                            if (checkMaxMilliseconds < checkMilliseconds)
                            {
                                // タイムアウト
                                return Const.Error.COMMUNICATION_RECVTIMEOUT;
                            }

                            // データがまだ到着していないのでスレッドのスケジュールに余裕を与えて受信を待つ
                            // 消費する負荷と機能のバランスから30ミリ秒に設定している。
                            Thread.Sleep(30);
                        }
                    }
                }

                // Only a completed receive, or a call that needed no receive, reaches this point.
                InputData = inputData;
                return 0;
            }
            finally
            {
                this.m_oCommunication.TimeOut = nTimeOut;
            }
        }

        /// <summary>
        /// プリンターのステータスを取得します。
        /// </summary>
        /// <param name="sStatus">ステータス結果</param>
        /// <returns>実行した結果</returns>
        private int GetStatusPrc(out string sStatus)
        {
            sStatus = string.Empty;

            if (this.m_oCommunication == null)
            {
                return 4;	// プリンタ通信を実行していない
            }
            // Status reading needs a channel that can answer, so driver, document and file
            // communication return CODE_DONOT_SUPORT.
            if (this.m_oCommunication is CommunicationDriver || this.m_oCommunication is CommunicationDocument || this.m_oCommunication is CommunicationFile)
            {
                return Const.Error.CODE_DONOT_SUPORT;	// 制約事項
            }

            byte[] abyStatus;
            // Communication errors are converted by ConvertCommunicationError. A null status
            // buffer still returns success with an empty sStatus.
            int nRet = this.m_oCommunication.GetStatus(out abyStatus);
            if (nRet != 0)
            {
                return ConvertCommunicationError(nRet);
            }

            if (abyStatus != null)
            {
                string s = m_oMLEncoding.Encoding.GetString(abyStatus);
                // Status4・USB の場合[STX]ステータス[ETX]という形で返ってくるため、
                // それをおとなしく見せるために前後[STX]、[ETX]を削除する
                if (!string.IsNullOrEmpty(s) && s.Substring(0, 1) == "\u0002")
                {
                    s = s.Substring(1);
                }
                if (!string.IsNullOrEmpty(s) && s.Substring(s.Length - 1, 1) == "\u0003")
                {
                    s = s.Substring(0, s.Length - 1);
                }
                sStatus = s;
            }
            return 0;
        }

        // カット

        /// <summary>
        /// プリンター情報に登録されたプリンター固有のカッター送りコマンドを発行します。
        /// </summary>
        /// <param name="oOutputParam">出力パラメーター</param>
        /// <returns>実行した結果</returns>
        private int CutPrc(ComponentController.OutputParam oOutputParam)
        {
            // Sends the cut command stored in the printer information for the layout's printer
            // model.
            if (this.m_oCommunication == null)
            {
                return Const.Error.COMMUNICATION_UNOPEN;   //	カットコマンド転送に失敗
            }
            if (this.m_oCommunication is CommunicationDocument)
            {
                return Const.Error.CODE_DONOT_SUPORT;	// 制約事項
            }

            TELRIVIA.MLV5.Common.Printer.Printer oPrinter = null;
            string sCutCommand;
            byte[] command;
            try
            {
                // ML*文書作成アプリケーションとメジャーバージョンが同じだったらMLFileの最大値を使用する
                EnumMLFileFormat eMLFileFormat;
                // The same layout version rule applies as in printing.
                Enum.TryParse<EnumMLFileFormat>(oOutputParam.LayoutFile.CreatorProductName, out eMLFileFormat);
                int nMLFileVersion = MLFile.ApplicationFileVersion;
                int nFileVersion = oOutputParam.LayoutFile.FileVersion;
                if (eMLFileFormat == EnumMLFileFormat.MLV6)
                {
                    nMLFileVersion = MLFile.ApplicationFileVersionMLV6;
                    nFileVersion = oOutputParam.LayoutFile.MLFileVersion;
                }

                if (nMLFileVersion < nFileVersion && this.m_oMLComponentSettings.IsFileForwardCompatibleError)
                {
                    return Const.Error.CODE_INVALID_FILEVER;
                }

                // Color-printer layouts are refused for cutting.
                if (oOutputParam.LayoutFile.DesignSettings.DeviceType == EnumDeviceType.ColorPrinter)
                {
                    return Const.Error.CODE_DONOT_SUPORT;
                }

                // The driver mode is always off for this lookup. Any exception in this block, such
                // as one from a missing LayoutFile, becomes a null printer and
                // CODE_FIND_CUT_COMMAND.
                this.m_oPrinterManager.EnablePrinterDriver = false;
                // カッタ送りコマンド
                oPrinter = this.m_oPrinterManager.Printers[oOutputParam.LayoutFile.DesignSettings.PrinterModel];
            }
            catch
            {
                oPrinter = null;
            }
            if (oPrinter == null)
            {
                // プリンタ情報の取得に失敗
                return Const.Error.CODE_FIND_CUT_COMMAND;
            }
            sCutCommand = oPrinter.PrinterInfo.MLComponent.CutCommand;
            if (string.IsNullOrEmpty(sCutCommand))
            {
                return Const.Error.CODE_FIND_CUT_COMMAND;  // プリンタ情報の取得に失敗
            }

            // The stored command uses placeholders: "^" becomes the character with code 27, "{"
            // the one with code 2 and "}" the one with code 3. Example: "{^X}" becomes 2, 27, 'X',
            // 3 before it is encoded with m_oMLEncoding.
            sCutCommand = sCutCommand.Replace("^", Encoding.ASCII.GetString(new byte[] { 27 }));
            sCutCommand = sCutCommand.Replace("{", Encoding.ASCII.GetString(new byte[] { 2 }));
            sCutCommand = sCutCommand.Replace("}", Encoding.ASCII.GetString(new byte[] { 3 }));
            command = this.m_oMLEncoding.Encoding.GetBytes(sCutCommand);

            // プリンタへ転送
            try
            {
                // The ACK check is set as in printing: off for USB and Status4 TCP/IP, on
                // otherwise.
                if (this.m_oCommunication is CommunicationUsb)
                {
                    this.m_oCommunication.OutputAckCheck = false;
                }
                // Status4の場合もACKチェックをオフにします
                else if (this.m_oCommunication is CommunicationTcpIp &&
                    this.m_oCommunication.Protocol == Communication.Protocols.Status4)
                {
                    this.m_oCommunication.OutputAckCheck = false;
                }
                else
                {
                    this.m_oCommunication.OutputAckCheck = true;
                }

                try
                {
                    this.m_oCommunication.StartDoc();
                    int nRet = this.m_oCommunication.Output(command, 1);
                    if (nRet != 0)
                    {
                        return ConvertCommunicationError(nRet);
                    }
                }
                finally
                {
                    this.m_oCommunication.EndDoc();
                    SetCloudAPIResult();
                }
            }
            finally
            {
                // After the cut, the ACK flag is set to m_bExOutputAckCheck whatever it was
                // before, even when Output failed.
                this.m_oCommunication.OutputAckCheck = this.m_bExOutputAckCheck;
            }
            return 0;
        }

        // 印刷キャンセル
        /// <summary>
        /// プリンターに印刷キャンセルの制御コードを転送します。
        /// </summary>
        /// <returns>処理した戻り値</returns>
        private int SendCancelPrc()
        {
            // プリンタへ転送
            if (this.m_oCommunication == null)
            {
                return Const.Error.COMMUNICATION_UNOPEN;   // コマンド転送に失敗
            }
            // Document and file communication are refused, while driver communication is allowed.
            if (this.m_oCommunication is CommunicationDocument || this.m_oCommunication is CommunicationFile)
            {
                return Const.Error.CODE_DONOT_SUPORT;  // 制約事項
            }

            // A single-byte control code is sent with an ACK count of 1.
            byte[] command = new byte[] { 0x18 };

            // プリンタへ転送
            // Status4の場合もACKチェックをオフにします
            if (this.m_oCommunication is CommunicationTcpIp &&
                this.m_oCommunication.Protocol == Communication.Protocols.Status4)
            {
                // Only TCP/IP with Status4 turns the ACK check off. USB is not handled separately
                // here, so it gets the check on.
                this.m_oCommunication.OutputAckCheck = false;
            }
            else
            {
                this.m_oCommunication.OutputAckCheck = true;
            }
            try
            {
                this.m_oCommunication.StartDoc();
                int nRet = this.m_oCommunication.Output(command, 1);
                if (nRet != 0)
                {
                    return ConvertCommunicationError(nRet);
                }
            }
            finally
            {
                this.m_oCommunication.EndDoc();
                SetCloudAPIResult();
            }
            return 0;
        }
        #endregion
        #endregion
    }
}
