/*
 * Writes tab-separated log lines for SAS HTTP traffic and exceptions into a rotating set of
 * numbered files that several processes share. Each write rereads MLComponentSettings.xml beside
 * the assembly to decide whether logging is on and where the folder is. It then takes a named
 * global mutex, reads the current and maximum file numbers from an ini file in that folder,
 * appends the line, and first moves to the next number when the file would reach 10 MiB. All state
 * is static (writer, file numbers, settings, last request and response data), so every instance
 * and thread shares it. The constructor, Dispose and finalizer also close the writer under the
 * mutex.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TELRIVIA.MLV5.Common.Component;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;
using System.Threading;
using System.Security.AccessControl;

namespace TELRIVIA.MLV5.Common.Transfer
{
    /// <summary>
    /// SATO連携ログ.
    /// </summary>
    public class SasLog : IDisposable
    {
        #region Const

        /// <summary>
        /// 定数定義.
        /// </summary>
        private class Const
        {
            /// <summary>
            /// ファイルの最大サイズ.
            /// </summary>
            public const int MaxFileSize = 1024 * 1024 * 10;

            /// <summary>
            /// ログの出力先ディレクトリ.
            /// </summary>
            public const string LogFileDirectory = "Log";

            /// <summary>
            /// ファイル名.
            /// </summary>
            public const string FileNameFormat = "MLComponent_SAS_{0}.log";

            /// <summary>
            /// Iniファイル名.
            /// </summary>
            public const string LogFileIni = "MLComponentSASLog.ini";

            /// <summary>
            /// MLComponentログ出力スイッチファイル名.
            /// </summary>
            public const string MLComponentLogSwitchFile = "Switch.SasLog.MLComponent";

            /// <summary>
            /// 時刻書式.
            /// </summary>
            public const string DateTimeFormat = "yyyy/MM/dd HH:mm:ss.fffffff";

            /// <summary>
            /// Iniセクション名.
            /// </summary>
            public const string IniSection = "Log";

            /// <summary>
            /// MAX_FILENO識別子.
            /// </summary>
            public const string IniKeyMaxFileNo = "MaxFileNo";

            /// <summary>
            /// CURRENT_FILENO識別子.
            /// </summary>
            public const string IniKeyCurrentFileNo = "CurrentFileNo";
        }

        #endregion

        /// <summary>
        /// Json Format.
        /// </summary>
        private const Formatting m_eJsonFormat = Formatting.None;

        #region フィールド

        /// <summary>
        /// Upper bound of the file-number cycle; 5 until ReadLogIniFile loads the ini value. A
        /// value of 0 or less stops all writing in OutPut.
        /// </summary>
        private static int m_nMaxFileNo = 5;                // ファイル数.
        /// <summary>
        /// Number of the file being appended to, kept in step with the ini CurrentFileNo; 0 or less
        /// also stops writing.
        /// </summary>
        private static int m_nCurrentFileNo = 1;            // 現在のファイル.
        /// <summary>
        /// Shared writer; it is non-null only between DoOpenFile and DoCloseFile inside a locked
        /// write.
        /// </summary>
        private static StreamWriter m_oWriter = null;        // ストリームオブジェクト.
        /// <summary>
        /// One fixed name in the global namespace, so every process and session (a service and its
        /// clients) that writes the log and its ini file waits on the same mutex.
        /// </summary>
        private static string m_sMutexName = @"Global\SASLog_" + Const.LogFileIni;
        /// <summary>
        /// Guards the one-time opening or creation of the named mutex inside this process.
        /// </summary>
        private static readonly object m_oMutexGate = new object();
        /// <summary>
        /// Named mutex shared across processes; null until InitMutex succeeds, then kept for the
        /// life of the process.
        /// </summary>
        private static Mutex m_oMutexObject;
        /// <summary>
        /// Set by GetOutMessage only when a line is actually written, so it keeps its default value
        /// while logging is off.
        /// </summary>
        private static DateTime m_dtLastRequestTime;
        /// <summary>
        /// Set the same way as the request time, from lines whose third argument contains response.
        /// </summary>
        private static DateTime m_dtLastResponseTime;
        /// <summary>
        /// Holds the second argument of the last line that had more than two arguments, which the
        /// HTTP output methods fill with the type name.
        /// </summary>
        private static string m_sLastRequestApi = string.Empty;
        /// <summary>
        /// Last settings parsed from MLComponentSettings.xml; a later call that finds no file keeps
        /// this value.
        /// </summary>
        private static MLComponentSettings m_oComponentSettings = null;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// デフォルトコンストラクタ.
        /// </summary>
        public SasLog()
        {
            // Creating any instance closes the shared writer for all users of the class, under the
            // mutex, so a line being written by another thread is not cut off.
            string sError;
            this.Dispose(out sError);
        }

        /// <summary>
        /// デフォルトデストラクタ.
        /// </summary>
        ~SasLog()
        {
            // Closes only when a writer is open, so in the usual case the finalizer does not wait
            // on the mutex.
            if (m_oWriter != null)
            {
                string sError;
                this.Dispose(out sError);
            }
        }

        #endregion

        #region 外部参照領域

        /// <summary>
        /// 最終リクエスト時刻取得
        /// </summary>
        public static DateTime LastRequestTime
        {
            get
            {
                // Plain static read with no lock.
                return m_dtLastRequestTime;
            }
        }

        /// <summary>
        /// 最終レスポンス時刻取得
        /// </summary>
        public static DateTime LastResponseTime
        {
            get
            {
                return m_dtLastResponseTime;
            }
        }

        /// <summary>
        /// 最終実行API取得
        /// </summary>
        public static string LastRequestApi
        {
            get
            {
                return m_sLastRequestApi;
            }
        }

        /// <summary>
        /// Opens or creates the global mutex once per process and reports whether it can be used.
        /// The first null check avoids the lock on later calls; the second, inside the lock, stops
        /// two threads from both creating it.
        /// </summary>
        public static bool InitMutex()
        {
            if (m_oMutexObject != null)
            {
                return true; // 既に使用できている
            }

            lock (m_oMutexGate)
            {
                if (m_oMutexObject != null)
                {
                    return true;
                }

                try
                {
                    // まずは既存のミューテックスを開く
                    m_oMutexObject = Mutex.OpenExisting(m_sMutexName, MutexRights.Modify | MutexRights.Synchronize);
                    // Asking only for Modify and Synchronize matches what
                    // BuildMutexSecurityForServiceAndClients grants authenticated users, so a
                    // non-admin process can join a mutex that a service created.
                    return true;
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    // 新規作成へ.....
                }
                catch (UnauthorizedAccessException)
                {
                    // 存在するが ACL が厳しすぎる可能性
                    return false;
                }
                catch
                {
                    // Any other failure on open also gives up instead of trying to create.
                    return false;
                }

                // 見つからない場合は作成
                var security = BuildMutexSecurityForServiceAndClients();

                // 作成を試みる（失敗時はリトライ）
                for (int attempt = 1; attempt <= 3; attempt++)
                {
                    try
                    {
                        bool createdNew;
                        // Created unowned with the ACL built above; createdNew is not consulted,
                        // since a mutex of the same name that already exists works just as well.
                        m_oMutexObject = new Mutex(
                            initiallyOwned: false,
                            name: m_sMutexName,
                            createdNew: out createdNew,
                            mutexSecurity: security
                        );
                        return true;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // 既存があるけど ACL が不足で開けない/作れない
                        Thread.Sleep(200 * attempt);

                        // After waiting 200, 400 and then 600 ms over the three attempts, opening
                        // is tried again, since another process may have created the mutex between
                        // the failed open and the create.
                        try
                        {
                            m_oMutexObject = Mutex.OpenExisting(m_sMutexName, MutexRights.Modify | MutexRights.Synchronize);
                            return true;
                        }
                        catch
                        {
                            // 次のリトライへ
                        }
                    }
                    catch
                    {
                        // 非常に短い時間で何度もプロセスを終了/起動すると失敗するケースがあるのでリトライ
                        Thread.Sleep(150);
                    }
                }

                // All three attempts failed; OutPut then skips the line and Dispose leaves the
                // writer as it is.
                return false;
            }
        }

        /// <summary>
        /// Grants SYSTEM and Administrators full control and authenticated users only Modify and
        /// Synchronize, enough to wait on and release the mutex. The ACL takes effect only when
        /// this process is the one that creates the mutex.
        /// </summary>
        private static MutexSecurity BuildMutexSecurityForServiceAndClients()
        {
            var security = new MutexSecurity();

            // SYSTEM (LocalSystem)
            var systemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            // Administrators
            var adminsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            // AuthenticatedUsers (別セッションのユーザー過程も含む)
            var authUsersSid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);

            // フルコントロール（作る側）
            security.AddAccessRule(new MutexAccessRule(systemSid, MutexRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new MutexAccessRule(adminsSid, MutexRights.FullControl, AccessControlType.Allow));

            // クライアント側（開く側）: 同期取得(Synchronize) + 変更(ReleaseMutex等) の権限
            security.AddAccessRule(new MutexAccessRule(authUsersSid, MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow));

            return security;
        }

        #endregion

        #region プライベート領域

        #region 出力領域

        /// <summary>
        /// 外部出力するメソッド
        /// </summary>
        /// <param name="logLevel">ログレベル</param>
        /// <param name="args">文字列</param>
        private static void OutPut(SASLogLevel logLevel, params string[] args)
        {
            // ログ出力設定ファイルの有無によりログ出力のON・OFFを行う
            try
            {
                // 設定ファイルはアセンブリと同じ場所にある.
                string settingsXmlFile = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).LocalPath), "MLComponentSettings.xml");

                // The file is reread on every call, so changing IsLog or LogFolder takes effect on
                // the next line without a restart.
                if (System.IO.File.Exists(settingsXmlFile))
                {
                    using (Stream stream = new FileStream(settingsXmlFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(MLComponentSettings));
                        // The shared field is replaced only after Deserialize returns, so a parse
                        // that throws leaves the previous settings in place.
                        m_oComponentSettings = (MLComponentSettings)serializer.Deserialize(stream);
                    }
                }
            }
            catch (Exception)
            {
                // A read or parse failure turns logging off for this call. The shared settings stay
                // as they are, since another thread may be writing with them.
                return;
            }

            // ログ出力設定ファイルが存在しない場合は、ログを出力しない
            if (m_oComponentSettings == null || !m_oComponentSettings.IsLog || !Directory.Exists(LogFolder))
            {
                // No settings, IsLog false, or a log folder that does not exist each skip the line
                // before the mutex is touched, so the folder must already exist for anything to be
                // written.
                return;
            }

            try
            {
                // ミューテックス取得.
                if (InitMutex() == false)
                {
                    // Returning here still runs finally, which closes any writer; the mutex is
                    // released only when it is non-null.
                    return; // ミューテックス確保失敗
                }
                // If another process ended while holding the mutex, WaitOne throws
                // AbandonedMutexException with ownership granted; the empty catch drops that line
                // and finally releases the mutex.
                m_oMutexObject.WaitOne();

                // ログフォルダを作成する.
                CreateLogFolder();

                // 現在書き込むログファイルのNoをiniファイルから読み込む.
                ReadLogIniFile();

                // ログの設定が1以上かつ、カレントログファイルの設定が1以上だった場合.
                if (m_nMaxFileNo > 0 && m_nCurrentFileNo > 0)
                {
                    // 出力文字列
                    string outputValue = GetOutMessage(logLevel, args);

                    // The file is opened for append, so BaseStream.Position below equals the
                    // current file length.
                    DoOpenFile();

                    // Example: a file at 10,485,700 bytes and a 100-byte message give 10,485,800,
                    // which reaches MaxFileSize (10,485,760), so the file switches before writing.
                    // The next number is (current mod max) + 1: with MaxFileNo 5, file 2 is
                    // followed by 3 and file 5 wraps to 1. An empty file never switches, so one
                    // oversized line still goes into it.
                    long currentPosition = m_oWriter.BaseStream.Position;
                    //現在ファイルにある情報量とメッセージのバイト数をバイナリサイズ調べたものをたしたものをファイルのバイナリサイズ（予測）として作成する.
                    int predictionFileSize = Encoding.UTF8.GetByteCount(outputValue);

                    // 作成した予測サイズとファイルの絶対パス位置を足しMAXの値を超えている場合かつ現在位置が0出ない場合にファイルを切り替え作成する.
                    if ((currentPosition + predictionFileSize) >= Const.MaxFileSize && currentPosition > 0)
                    {
                        // ファイル切り替え
                        DoChangeFile(((m_nCurrentFileNo - 1 + 1) % m_nMaxFileNo) + 1);
                    }

                    // ストリームにファイルを書き出す.
                    m_oWriter.WriteLine(outputValue);
                    // Flushed before finally closes the writer and releases the mutex, so the line
                    // is on disk before another process can append.
                    m_oWriter.Flush();
                }
            }
            catch
            {
            }
            finally
            {
                // Closing on every path means no file stays open between calls, so any process
                // holding the mutex can append next.
                DoCloseFile();
                if (m_oMutexObject != null)
                {
                    m_oMutexObject.ReleaseMutex();
                }
            }
        }

        private static string LogFolder
        {
            get
            {
                // Empty when no settings were ever read, which turns LogIniFile into a bare file
                // name relative to the current directory.
                if (m_oComponentSettings == null)
                {
                    return string.Empty;
                }
                return m_oComponentSettings.LogFolder;
            }
        }

        private static string LogIniFile
        {
            get
            {
                return Path.Combine(LogFolder, Const.LogFileIni);
            }
        }

        private static string MLComponentLogSwitch
        {
            get
            {
                // Resolves under the current user's ApplicationData folder, so each Windows
                // account gets its own path.
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"TELRIVIA\MLComponent",
                    Const.MLComponentLogSwitchFile);
            }
        }

        #endregion

        /// <summary>
        /// フォルダ作成.
        /// </summary>
        private static void CreateLogFolder()
        {
            // OutPut has already required the folder to exist, so this creates it only if it
            // disappeared in between.
            if (!Directory.Exists(LogFolder))
            {
                Directory.CreateDirectory(LogFolder);
            }
        }

        /// <summary>
        /// 出力文字列の作成.
        /// </summary>
        /// <param name="args">ログメッセージ.</param>
        /// <returns>出力文字列.</returns>
        private static string GetOutMessage(SASLogLevel logLevel, params string[] args)
        {
            StringBuilder builder = new StringBuilder();

            // ログ日付
            DateTime nowTime = DateTime.Now;
            string strNowTime = nowTime.ToString(Const.DateTimeFormat);

            // Only lines with at least three arguments, the HTTP request and response lines,
            // update the last-activity fields; OutputException passes one and leaves them
            // unchanged.
            if (args.Length > 2)
            {
                // request is tested first; response lines read response: Success or response:
                // Error and contain no request, so they reach the second branch.
                if (args[2].IndexOf("request", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    // 直近のリクエスト情報を保持
                    m_dtLastRequestTime = nowTime;
                }
                else if (args[2].IndexOf("response", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    // 直近のレスポンス情報を保持
                    m_dtLastResponseTime = nowTime;
                }

                // 直近のリクエストAPI名を保持
                m_sLastRequestApi = args[1];
            }
            // ログレベル
            string leveStr = string.Empty;

            // A level outside these four leaves the text empty, giving an empty [] column.
            switch (logLevel)
            {
                case SASLogLevel.Error:
                    leveStr = "E";
                    break;
                case SASLogLevel.Info:
                    leveStr = "I";
                    break;
                case SASLogLevel.Warn:
                    leveStr = "W";
                    break;
                case SASLogLevel.Trace:
                    leveStr = "T";
                    break;
            }

            // ログ出力プロセス名
            string processName;
            try
            {
                // GetEntryAssembly can return null, for example when called from unmanaged code;
                // the resulting exception is caught and the column is left empty.
                processName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            }
            catch (Exception)
            {
                processName = string.Empty;
            }
            // Time, level and process name come first in brackets, then every argument, all
            // separated by tabs; an argument containing line breaks, such as an exception text,
            // spans several lines.
            builder.Append("[" + strNowTime + "]" + "\t[" + leveStr + "]" + "\t[" + processName + "]" + "\t" + string.Join("\t", args));

            return builder.ToString();
        }

        /// <summary>
        /// ログ出力用のJSON文字列を作成する（機密情報はマスクする）.
        /// </summary>
        /// <param name="value">対象オブジェクト.</param>
        /// <returns>JSON文字列.</returns>
        private static string SerializeForLog(object value)
        {
            if (value == null)
            {
                // A null value yields the JSON text null.
                return JsonConvert.SerializeObject(value, m_eJsonFormat) ?? string.Empty;
            }

            try
            {
                JToken token = JToken.FromObject(value);
                JContainer container = token as JContainer;
                if (container != null)
                {
                    // Every property at any depth is checked. ToList takes a snapshot first
                    // because assigning property.Value while walking DescendantsAndSelf would
                    // change the sequence being enumerated.
                    foreach (JProperty property in container.DescendantsAndSelf().OfType<JProperty>().ToList())
                    {
                        string name = property.Name.ToLowerInvariant();
                        // Case-insensitive substring match: AccessToken, access_token and Password
                        // all become ***. A top-level string or number is not a container, so it
                        // is written unmasked.
                        if (name.Contains("password") || name.Contains("token") || name.Contains("authorization") || name.Contains("secret"))
                        {
                            property.Value = "***";
                        }
                    }
                }

                return token.ToString(m_eJsonFormat) ?? string.Empty;
            }
            catch
            {
                // Any conversion failure logs an empty string instead of throwing into the HTTP
                // code that called it.
                return string.Empty;
            }
        }

        /// <summary>
        /// HTTPリクエスト情報の出力.
        /// </summary>
        /// <param name="httpWebRequest"><see cref="HttpWebRequest"/></param>
        /// <param name="header">ヘッダー.</param>
        /// <param name="body">ボディ.</param>
        public static void OutputHttpRequest(HttpWebRequest httpWebRequest, object header, object body, string threadId, Type type = null)
        {
            // Argument order matters to GetOutMessage: index 1, the type name, becomes
            // LastRequestApi, and index 2, request, sets LastRequestTime.
            OutPut(SASLogLevel.Info,
                new string[] {
                        "ThreadId:\"" + threadId + "\"",
                        type?.Name ?? string.Empty,
                        "request",
                        $"[Method: {httpWebRequest.Method}, RequestUri: {httpWebRequest.RequestUri}]",
                        "Headers: ",
                        SerializeForLog(header),
                        "Body: ",
                        SerializeForLog(body) });
        }

        /// <summary>
        /// HTTPレスポンス情報(正常)の出力.
        /// </summary>
        /// <param name="httpWebResponse"><see cref="HttpWebResponse"/></param>
        /// <param name="header">ヘッダー.</param>
        /// <param name="body">ボディ.</param>
        public static void OutputSuccessfulHttpResponse(HttpWebResponse httpWebResponse, object header, object body, string threadId, Type type = null)
        {
            // Success and error lines differ only in level and in the Success or Error suffix on
            // the third argument.
            LogResponse(SASLogLevel.Info, httpWebResponse, header, body, true, threadId, type);
        }

        /// <summary>
        /// HTTPレスポンス情報(エラー)の出力.
        /// </summary>
        /// <param name="httpWebResponse"><see cref="HttpWebResponse"/></param>
        /// <param name="header">ヘッダー.</param>
        /// <param name="body">ボディ.</param>
        public static void OutputErrorHttpResponse(HttpWebResponse httpWebResponse, object header, object body, string threadId, Type type = null)
        {
            LogResponse(SASLogLevel.Error, httpWebResponse, header, body, false, threadId, type);
        }

        /// <summary>
        /// Exception情報の出力.
        /// </summary>
        /// <param name="e">Exception情報.</param>
        public static void OutputException(Exception e)
        {
            // Passes a single argument, so the last-activity fields keep their values.
            OutPut(SASLogLevel.Error,
                    new string[] { e.ToString() });
        }

        /// <summary>
        /// The third argument begins with response, which GetOutMessage uses to set
        /// LastResponseTime.
        /// </summary>
        private static void LogResponse(SASLogLevel logLevel, HttpWebResponse httpWebResponse, object header, object body, bool success, string threadId, Type type = null)
        {
            OutPut(logLevel,
                new string[] {
                        "ThreadId:\"" + threadId + "\"",
                        type?.Name ?? string.Empty,
                        "response: " + (success ? "Success" : "Error"),
                        $"[Method: {httpWebResponse.Method}, ResponseUri: {httpWebResponse.ResponseUri}, StatusCode: {httpWebResponse.StatusCode}]",
                        "Headers: ",
                        SerializeForLog(header),
                        "Body: ",
                        SerializeForLog(body) });
        }

        #region ログファイルの更新処理
        /// <summary>
        /// ファイルパス取得.
        /// </summary>
        /// <param name="sFolder">フォルダ名.</param>
        /// <param name="nFileNo">ファイルNo.</param>
        /// <returns>ファイルパス.</returns>
        private static string DoGetLogFilePath(string sFolder, int nFileNo)
        {
            // ファイル名作成.
            StringBuilder builder = new StringBuilder();
            // Example: file number 3 gives MLComponent_SAS_3.log in the given folder.
            builder.AppendFormat(Const.FileNameFormat, nFileNo);

            // ファイルパス作成.
            return Path.Combine(sFolder, builder.ToString());
        }

        /// <summary>
        /// ファイルオープン.
        /// </summary>
        private static void DoOpenFile()
        {
            if (m_oWriter == null)
            {
                // AppendText creates the file when it is absent and otherwise appends to its end.
                m_oWriter = System.IO.File.AppendText(DoGetLogFilePath(LogFolder, m_nCurrentFileNo));
            }
        }

        /// <summary>
        /// ファイルクローズ.
        /// </summary>
        private static void DoCloseFile()
        {
            if (m_oWriter != null)
            {
                m_oWriter.Close();
            }

            // Cleared even when nothing was open, so the next DoOpenFile always opens a fresh
            // writer.
            m_oWriter = null;
        }

        /// <summary>
        /// ファイル切り替え.
        /// </summary>
        /// <param name="nNextFileNo">次のファイルNo.</param>
        private static void DoChangeFile(int nNextFileNo)
        {
            // 切り替え先のログファイルの情報を取得する.
            FileInfo file = new FileInfo(DoGetLogFilePath(LogFolder, nNextFileNo));

            // The old file is closed before it is deleted (with MaxFileNo 1 the next file is the
            // open one) and before the number changes, so DoOpenFile below opens the new path.
            DoCloseFile();

            // 切り替え先のログファイルが存在する場合削除する
            file.Delete();

            // The ini is updated before the field, so another process reading it under the mutex
            // moves to the new file on its next write.
            WriteIniCurrentFileNo(nNextFileNo);

            // Because the target file is deleted first, once all MaxFileNo files exist each switch
            // discards the content of the file it moves to, keeping at most MaxFileNo files.
            m_nCurrentFileNo = nNextFileNo;

            DoOpenFile();
        }

        /// <summary>
        /// ログ設定取得.
        /// </summary>
        private static void ReadLogIniFile()
        {
            if (System.IO.File.Exists(LogIniFile))
            {
                // The current field values serve as defaults for missing keys, so an ini without
                // MaxFileNo keeps 5 in a fresh process.
                m_nMaxFileNo = LibIniFile.GetPrivateProfileInt(Const.IniSection, Const.IniKeyMaxFileNo, m_nMaxFileNo, LogIniFile);
                m_nCurrentFileNo = LibIniFile.GetPrivateProfileInt(Const.IniSection, Const.IniKeyCurrentFileNo, m_nCurrentFileNo, LogIniFile);
            }
            else
            {
                // INIファイルが存在しない場合は、作成する
                WriteIniMaxFileNo(m_nMaxFileNo);
                // Writes the values currently in memory (5 and 1 in a fresh process), so the next
                // read finds the file.
                WriteIniCurrentFileNo(m_nCurrentFileNo);
            }
        }

        /// <summary>
        /// ログ設定（MAXファイル数）反映.
        /// </summary>
        /// <param name="maxNo">ファイル数.</param>
        private static void WriteIniMaxFileNo(int maxNo)
        {
            // Stores MaxFileNo in the Log section of the ini beside the log files.
            LibIniFile.WritePrivateProfileString(Const.IniSection, Const.IniKeyMaxFileNo, maxNo.ToString(), LogIniFile);
        }

        /// <summary>
        /// ログ設定（現在ファイル）反映.
        /// </summary>
        /// <param name="fileNo">ファイルNo.</param>
        private static void WriteIniCurrentFileNo(int fileNo)
        {
            // Stores the current file number that every process reads at the start of each write.
            LibIniFile.WritePrivateProfileString(Const.IniSection, Const.IniKeyCurrentFileNo, fileNo.ToString(), LogIniFile);
        }
        #endregion

        #endregion

        /// <summary>
        /// リソースを破棄する
        /// </summary>
        public void Dispose()
        {
            try
            {
                string sError;
                // The inner overload already catches its own errors; this wrapper also swallows
                // anything else so Dispose never throws.
                this.Dispose(out sError);
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// リソースを破棄する
        /// </summary>
        /// <param name="sError">エラーメッセージ</param>
        public void Dispose(out string sError)
        {
            // bSuccess is still true when the catch runs, so sError always receives the thrown
            // exception's message.
            bool bSuccess = true;

            sError = string.Empty;

            try
            {
                // This closes the shared static writer, not one belonging only to this instance,
                // so it waits for the mutex as OutPut does.
                if (InitMutex())
                {
                    try
                    {
                        // An abandoned mutex is owned when the wait throws, so finally releases it.
                        m_oMutexObject.WaitOne();
                        // Closes the writer shared by every instance; a thread in the middle of a
                        // write holds the mutex, so this waits for it to finish.
                        DoCloseFile();
                    }
                    finally
                    {
                        // Released whether the close succeeded or threw; when InitMutex fails, the
                        // writer is left untouched.
                        m_oMutexObject.ReleaseMutex();
                    }
                }
            }
            catch (Exception e)
            {
                if (bSuccess)
                {
                    sError = e.Message;
                    bSuccess = false;
                }
            }
        }


    }
}
