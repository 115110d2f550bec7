using System;
using System.IO;

namespace TELRIVIA.MLV5
{
    /// <summary>
    /// 共通定数クラス
    /// </summary>
    public sealed class CommonConst
    {
        /// <summary>
        /// クラスのコンストラクタ
        /// </summary>
        public CommonConst() { }

        /// <summary>
        /// ファイルパス定義クラス
        /// </summary>
        public struct FilePath
        {
            /// <summary>
            /// ローカルデータ定義クラス
            /// </summary>
            public struct LocalData
            {
                /// <summary>
                /// ローカルデータのフォルダ名
                /// </summary>
                public const string FolderName = "TELRIVIA\\MLV6";
                /// <summary>
                /// ローカルデータのTempフォルダ名
                /// </summary>
                public const string TempFolderName = "Temp";
                /// <summary>
                /// EAN.UCC128設定ファイル名 ※旧設定ファイル
                /// </summary>
                public const string EanUccSettingFileName = "EanUccSetting.xml";
                /// <summary>
                /// ユーザプロファイル設定ファイル名
                /// </summary>
                public const string UserProfileSettingsFileName = "UserProfileSettings.xml";
                /// <summary>
                /// MLV6拡張設定ファイル名
                /// </summary>
                public const string ExtendedSettingsFileName = "ExtendedSettings.xml";

                /// <summary>
                ///MLFileManager定義クラス
                /// </summary>
                public struct MLFileManager
                {
                    /// <summary>
                    /// キャッシュフォルダ名
                    /// </summary>
                    public const string CacheFolder = "Cache";
                    /// <summary>
                    /// キャッシュ未送信フォルダ名
                    /// </summary>
                    public const string CachePendingFolder = "CachePending";
                    /// <summary>
                    /// 公開レベルフォルダ名
                    /// </summary>
                    public const string PublicFolderName = "Public";
                    /// <summary>
                    /// 編集中レベルフォルダ名
                    /// </summary>
                    public const string DesignFolderName = "Design";
                    /// <summary>
                    /// 設定データフォルダ名
                    /// </summary>
                    public const string ConfigFolderName = "Config";
                    /// <summary>
                    /// 履歴(印刷履歴、連番使用履歴)データフォルダ名
                    /// </summary>
                    public const string HistoriesFolderName = "Histories";
                    /// <summary>
                    /// ゴミ箱フォルダ名
                    /// </summary>
                    public const string RecycledFolderName = "Recycled";
                    /// <summary>
                    /// レイアウトバックアップフォルダ名
                    /// </summary>
                    public const string LayoutBackupsFolderName = "LayoutBackups";
                    /// <summary>
                    /// レイアウト設定値(選択された用紙を保持しているか、等)フォルダ名
                    /// </summary>
                    public const string LayoutSettingsFolderName = "LayoutSettings";

                    /// <summary>
                    /// 公開レベルフォルダパス
                    /// </summary>
                    public const string PublicFolder = CacheFolder + "\\" + PublicFolderName;
                    /// <summary>
                    /// 編集中レベルフォルダパス
                    /// </summary>
                    public const string DesignFolder = CacheFolder + "\\" + DesignFolderName;
                    /// <summary>
                    /// 履歴(印刷履歴、連番使用履歴)データフォルダパス
                    /// </summary>
                    public const string HistoriesFolder = CacheFolder + "\\" + HistoriesFolderName;
                    /// <summary>
                    /// 設定データフォルダパス
                    /// </summary>
                    public const string ConfigFolder = CacheFolder + "\\" + ConfigFolderName;
                    /// <summary>
                    /// ゴミ箱フォルダパス
                    /// </summary>
                    public const string RecycledFolder = CacheFolder + "\\" + RecycledFolderName;
                    /// <summary>
                    /// レイアウトバックアップフォルダパス
                    /// </summary>
                    public const string LayoutBackupsFolder = CacheFolder + "\\" + ConfigFolderName + "\\" + LayoutBackupsFolderName;
                    /// <summary>
                    /// レイアウト設定値(選択された用紙を保持しているか、等)フォルダパス
                    /// </summary>
                    public const string LayoutSettingsFolder = CacheFolder + "\\" + ConfigFolderName + "\\" + LayoutSettingsFolderName;

                    /// <summary>
                    /// キャッシュフォルダパス ※通常 LocalData.FolderName + \\Cache と一致します。
                    /// </summary>
                    public static string CacheBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), LocalData.FolderName, MLFileManager.CacheFolder);

                    /// <summary>
                    /// 設定定義クラス
                    /// </summary>
                    public struct Config
                    {
                        /// <summary>
                        /// TCPIPサーバ(Daemon)用設定
                        /// </summary>
                        public const string Options = "Options";
                        /// <summary>
                        /// GUI用設定
                        /// </summary>
                        public const string Settings = "Settings";
                    }

                    /// <summary>
                    /// アプリケーション別ファイル名
                    /// </summary>
                    /// <remarks>
                    /// 履歴ファイルなど、アプリケーション別に保存が必要な設定
                    /// </remarks>
                    public const string ApplicationSettingsFileName = "MLFileManager.ApplicationSettings.xml";
                    /// <summary> インフォメーションファイル名。 </summary>
                    public const string InformationFile = "MLFileManager.Settings.xml";
                    /// <summary> オプションファイル名。 </summary>
                    public const string OptionFile = "MLFileManager.Option.xml";
                    /// <summary> サービスの同期ログファイル名。 </summary>
                    public const string ServiceSyncLogFile = "MLFileManager.Service.SyncLog.xml";
                    /// <summary> サービスの同期ロックファイル名。 </summary>
                    public const string ServiceSyncLockFile = "MLFileManager.Service.Sync.lock";
                }

                /// <summary>
                ///MLCloudPrintSpooler定義クラス
                /// </summary>
                public struct MLCloudPrintSpooler
                {
                    /// <summary>
                    /// 最後に表示していたグループのファイル名
                    /// </summary>
                    public const string LastGroupFilter = "MLCloudPrintSpooler.LastGroupFilter.xml";
                }

                /// <summary>
                ///MLConvert定義クラス
                /// </summary>
                public struct MLConvert
                {
                    /// <summary>
                    /// オプションファイル名
                    /// </summary>
                    public const string OptionFileName = "MLConvert.Option.xml";
                    /// <summary>
                    /// 入出力フォルダファイル名
                    /// </summary>
                    public const string InitialFolderFileName = "MLConvert.InitialFolder.xml";
                    /// <summary>
                    /// ダイアログ設定
                    /// </summary>
                    public const string DialogSettingsFileName = "MLConvert.DialogSettings.xml";
                }

                /// <summary>
                /// MLDesign定義クラス
                /// </summary>
                public struct MLDesign
                {
                    /// <summary>
                    /// オプションファイル名
                    /// </summary>
                    public const string OptionFileName = "MLDesign.Option.xml";
                    /// <summary>
                    /// 起動時入力チェック設定ファイル名
                    /// </summary>
                    public const string OptionInitialCheckFileName = "MLDesign.Option.InitialCheck.xml";
                    /// <summary>
                    /// 最近使用したファイルのファイル名
                    /// </summary>
                    public const string RecentFileName = "MLDesign.RecentFiles.xml";
                    /// <summary>
                    /// 入出力フォルダファイル名
                    /// </summary>
                    public const string InitialFolderFileName = "MLDesign.InitialFolder.xml";
                    /// <summary>
                    /// 起動時の初期ファイルバージョンを指定するファイル名
                    /// </summary>
                    public const string InitialFileVersionFileName = "MLDesign.InitialFileVersion.xml";
                    /// <summary>
                    /// アプリケーション別ファイル名
                    /// </summary>
                    /// <remarks>
                    /// 起動時のURLなど、アプリケーション別に保存が必要な設定
                    /// </remarks>
                    public const string ApplicationSettingsFileName = "MLDesign.AplicationSettings.xml";
                    /// <summary>
                    /// 製品管理サーバのログイン設定ファイル名
                    /// </summary>
                    public const string ServerDialogSettingsFileName = "MLDesign.AplicationSettings.ServerDialogSettings.xml";
                    /// <summary>
                    /// 編集ウィンドウのレイアウト設定
                    /// </summary>
                    public const string WindowLayout = "MLDesign.Window.Layout.xml";
                    /// <summary>
                    /// 頭尾情報連結設定ウィンドウのレイアウト設定
                    /// </summary>
                    public const string WindowHeadTail = "MLDesign.Window.HeadTail.xml";
                    /// <summary>
                    /// グローバル情報設定ウィンドウのレイアウト設定
                    /// </summary>
                    public const string WindowGlobalInfo = "MLDesign.Window.GlobalInfo.xml";
                    /// <summary>
                    /// グローバルテーブル設定ウィンドウのレイアウト設定
                    /// </summary>
                    public const string WindowGlobalTable = "MLDesign.Window.GlobalTable.xml";
                    /// <summary>
                    /// チェックテーブル設定ウィンドウのレイアウト設定
                    /// </summary>
                    public const string WindowGlobalCheckTable = "MLDesign.Window.GlobalCheckTable.xml";
                    /// <summary> V5互換オプション設定ファイル名 </summary>
                    public const string ProCompatibleSettingsFileName = "MLDesign.ProCompatibleSettings.xml";
                }

                /// <summary>
                ///MLMaintenance定義クラス
                /// </summary>
                public struct MLMaintenance
                {
                    /// <summary>
                    /// 入出力フォルダファイル名
                    /// </summary>
                    public const string InitialFolderFileName = "MLMaintenance.InitialFolder.xml";
                }

                /// <summary>
                /// MLPresetMaintenanceManager定義クラス
                /// </summary>
                public struct MLPresetMaintenanceManager
                {
                    /// <summary>
                    /// オプションファイル名
                    /// </summary>
                    public const string OptionFileName = "MLPresetMaintenance.Option.xml";
                    /// <summary>
                    /// 最近使用したファイルのファイル名
                    /// </summary>
                    public const string RecentFileName = "MLPresetMaintenance.RecentFiles.xml";
                    /// <summary>
                    /// 入出力フォルダファイル名
                    /// </summary>
                    public const string InitialFolderFileName = "MLPresetMaintenance.InitialFolder.xml";
                    /// <summary>
                    /// アプリケーション別ファイル名
                    /// </summary>
                    /// <remarks>
                    /// 起動時のURLなど、アプリケーション別に保存が必要な設定
                    /// </remarks>
                    public const string ApplicationSettingsFileName = "MLPresetMaintenance.AplicationSettings.xml";

                    /// <summary>ウンドウ設定ファイル名です。</summary>
                    public const string Window = "MLPresetMaintenance.Window.xml";
                }

                /// <summary>
                /// MLPresetPrintManager定義クラス
                /// </summary>
                public struct MLPresetPrintManager
                {
                    /// <summary>
                    /// オプションファイル名
                    /// </summary>
                    public const string OptionFileName = "MLPresetPrint.Option.xml";
                    /// <summary>
                    /// 最近使用したファイルのファイル名
                    /// </summary>
                    public const string RecentFileName = "MLPresetPrint.RecentFiles.xml";
                    /// <summary>
                    /// 入出力フォルダファイル名
                    /// </summary>
                    public const string InitialFolderFileName = "MLPresetPrint.InitialFolder.xml";
                    /// <summary>
                    /// アプリケーション別ファイル名
                    /// </summary>
                    /// <remarks>
                    /// 起動時のURLなど、アプリケーション別に保存が必要な設定
                    /// </remarks>
                    public const string ApplicationSettingsFileName = "MLPresetPrint.AplicationSettings.xml";

                    /// <summary>ウンドウ設定ファイル名です。</summary>
                    public const string Window = "MLPresetPrint.Window.xml";
                    /// <summary>ウィンドウ設定ファイル名です。</summary>
                    public const string WindowSettingsFileName = "MLPresetPrint.WindowSettings.xml";
                }

                /// <summary>
                /// MLPrintManager定義クラス
                /// </summary>
                public struct MLPrintManager
                {
                    /// <summary>
                    /// オプションファイル名
                    /// </summary>
                    public const string OptionFileName = "MLPrint.Option.xml";
                    /// <summary>
                    /// 最近使用したファイルのファイル名
                    /// </summary>
                    public const string RecentFileName = "MLPrint.RecentFiles.xml";
                    /// <summary>
                    /// 入出力フォルダファイル名
                    /// </summary>
                    public const string InitialFolderFileName = "MLPrint.InitialFolder.xml";
                    /// <summary>
                    /// アプリケーション別ファイル名
                    /// </summary>
                    /// <remarks>
                    /// 起動時のURLなど、アプリケーション別に保存が必要な設定
                    /// </remarks>
                    public const string ApplicationSettingsFileName = "MLPrint.AplicationSettings.xml";
                    /// <summary>ウィンドウレイアウト設定ファイルです。</summary>
                    public const string WindowLayout = "MLPrint.Window.Layout.xml";
                    /// <summary>ソートウィンドウ設定ファイルです。</summary>
                    public const string WindowSort = "MLPrint.Window.Sort.xml";
                    /// <summary>ウィンドウ設定ファイル名です。</summary>
                    public const string WindowSettingsFileName = "MLPrint.WindowSettings.xml";
                }

                /// <summary>
                /// MLSort定義クラス
                /// </summary>
                public struct MLSort
                {
                    /// <summary>
                    /// オプションファイル名
                    /// </summary>
                    public const string OptionFileName = "MLSort.Option.xml";
                    /// <summary>
                    /// 最近使用したファイルのファイル名
                    /// </summary>
                    public const string RecentFileName = "MLSort.RecentFiles.xml";
                    /// <summary>
                    /// 入出力フォルダファイル名
                    /// </summary>
                    public const string InitialFolderFileName = "MLSort.InitialFolder.xml";
                    /// <summary>
                    /// アプリケーション別ファイル名
                    /// </summary>
                    /// <remarks>
                    /// 起動時のURLなど、アプリケーション別に保存が必要な設定
                    /// </remarks>
                    public const string ApplicationSettingsFileName = "MLSort.AplicationSettings.xml";
                    /// <summary>ソートウィンドウ設定ファイルです。</summary>
                    public const string WindowSort = "MLSort.Window.Sort.xml";
                }

                /// <summary>
                /// PrinterConvert定義クラス
                /// </summary>
                public struct PrinterConvert
                {
                    /// <summary>
                    /// オプションファイル名
                    /// </summary>
                    public const string OptionFileName = "PrinterConvert.Option.xml";
                    /// <summary>
                    /// 入出力フォルダファイル名
                    /// </summary>
                    public const string InitialFolderFileName = "PrinterConvert.InitialFolder.xml";
                }
            }

            /// <summary>
            /// アプリケーションフォルダ
            /// </summary>
            public struct ApplicationFolder
            {
                #region CommonSettings

                /// <summary>
                /// 設定フォルダ名
                /// </summary>
                public const string CommonSettingsFolder = "CommonSettings";

                /// <summary>
                /// 設定ファイルパス
                /// </summary>
                public const string CommonSettingsFilePath = CommonSettingsFolder + "\\CommonSettings.bin";

                #endregion
            }

            /// <summary>
            /// 共通データ定義クラス
            /// </summary>
            public struct CommonData
            {
                /// <summary> 共通データのフォルダ名 </summary>
                public const string Folder = LocalData.FolderName;

                /// <summary>
                ///   一部設定が保存されているフォルダ名。
                /// </summary>
                public const string MLComponentFolder = @"TELRIVIA\MLComponent";

                /// <summary> 共通データのログフォルダ名。 </summary>
                public const string LogFolderName = "Log";

                /// <summary> メンテナンス設定のファイル名です。 </summary>
                public const string MaintenanceSettings = "MaintenanceSettings.xml";

                /// <summary>ライセンス認証について、キャッシュファイルのファイル名です。</summary>
                /// <remarks>
                /// LicenseAuthentication.dllで参照していたキャッシュファイルを、
                /// ML外部アプリケーション(gtsvirtual.exeなど)でも参照する必要があるため、
                /// ファイル名をML-SDKライブラリ内の定義に変更しました。
                /// </remarks>
                public const string LicenseActivationCache = "LicenseActivationCache.xml";

                /// <summary>
                /// BTPのリスト取得ファイル名
                /// </summary>
                public const string SASPrinterListInfo = "SASPrinterListInfo.xml";

                /// <summary>
                /// BTPのデータ情報保存ファイル名。
                /// </summary>
                public const string SASPrinterDetailInfo = "SASPrinterDetailInfo.xml";
            }

            /// <summary>
            /// 共通ドキュメント定義クラス
            /// </summary>
            public struct CommonDocuments
            {
                /// <summary>
                /// 共通ドキュメントのフォルダ名
                /// </summary>
                public const string Folder = LocalData.FolderName;

                /// <summary> テスト・体験版Fileの定義クラス </summary>
                public struct TrialFile
                {
                    /// <summary>
                    /// レイアウト
                    /// </summary>
                    public const string Layout = CommonConst.FilePath.CommonDocuments.Folder + "\\" + "Layout" + ".mllayx";
                    /// <summary>
                    /// 頭尾情報
                    /// </summary>
                    public const string HeadTail = CommonConst.FilePath.CommonDocuments.Folder + "\\" + "HeadTail" + ".mlhtlx";
                    /// <summary>
                    /// グローバル情報
                    /// </summary>
                    public const string Global = CommonConst.FilePath.CommonDocuments.Folder + "\\" + "Global" + ".mlglex";
                    /// <summary>
                    /// グローバルテーブル情報
                    /// </summary>
                    public const string GlobalTable = CommonConst.FilePath.CommonDocuments.Folder + "\\" + "Table" + ".mltblx";
                    /// <summary>
                    /// グローバルチェックテーブル情報
                    /// </summary>
                    public const string GlobalCheckTable = CommonConst.FilePath.CommonDocuments.Folder + "\\" + "Check" + ".mlchkx";
                    /// <summary>
                    /// ソート情報
                    /// </summary>
                    public const string Sort = CommonConst.FilePath.CommonDocuments.Folder + "\\" + "Sort" + ".mldenx";

                    /// <summary>
                    /// レイアウト(V4互換)
                    /// </summary>
                    public const string V4_Layout = CommonConst.FilePath.CommonDocuments.Folder + "\\" + "Layout" + ".mllay";
                    /// <summary>
                    /// グローバル情報(V4互換)
                    /// </summary>
                    public const string V4_Global = CommonConst.FilePath.CommonDocuments.Folder + "\\" + "Global" + ".mlgle";
                    /// <summary>
                    /// グローバルテーブル情報(V4互換)
                    /// </summary>
                    public const string V4_GlobalTable = CommonConst.FilePath.CommonDocuments.Folder + "\\" + "Table" + ".mltbl";
                    /// <summary>
                    /// グローバルチェックテーブル情報(V4互換)
                    /// </summary>
                    public const string V4_GlobalCheckTable = CommonConst.FilePath.CommonDocuments.Folder + "\\" + "Check" + ".mlchk";
                    /// <summary>
                    /// ソート情報(V4互換)
                    /// </summary>
                    public const string V4_Sort = CommonConst.FilePath.CommonDocuments.Folder + "\\" + "Sort" + ".mlden";
                }
            }

            /// <summary>
            /// 履歴　定義クラス
            /// </summary>
            public struct History
            {
                /// <summary>
                /// フォルダのファイルパス
                /// </summary>
                /// <remarks>ML　Design/共用/ローカル(参照可能)</remarks>
                public const string Folder = LocalData.FolderName + "\\" + "HistoryFiles";

                /// <summary>
                /// フォルダのファイル名
                /// </summary>
                /// <remarks>ML　Design/共用/ローカル(参照可能)</remarks>
                public const string FolderName = "HistoryFiles";

                /// <summary>
                /// ファイルのファイル名(レイアウト)
                /// </summary>
                /// <remarks>ML Design/共用/ローカル(参照可能)</remarks>
                public const string Layout = "LayoutHistory.txt";

                /// <summary>
                /// ファイル名のフォーマット(レイアウト)
                /// </summary>
                /// <remarks>ML Design/共用/ローカル(参照可能)</remarks>
                public const string LayoutRetentionNameFormat = @"LayoutHistory_{0:yyyyMMdd}.txt";

                /// <summary>
                /// ファイル名の正規表現
                /// </summary>
                /// <remarks>ML Design/共用/ローカル(参照可能)</remarks>
                public const string LayoutRetentionNamePattern = @"LayoutHistory_????????.txt";

                /// <summary>
                /// ファイルのファイル名(ソート)
                /// </summary>
                /// <remarks>ML Design/共用/ローカル(参照可能)</remarks>
                public const string Sort = "SortHistory.txt";

                /// <summary>
                /// ファイル名のフォーマット(ソート)
                /// </summary>
                /// <remarks>ML Design/共用/ローカル(参照可能)</remarks>
                public const string SortRetentionNameFormat = @"SortHistory_{0:yyyyMMdd}.txt";

                /// <summary>
                /// ファイル名の正規表現
                /// </summary>
                /// <remarks>ML Design/共用/ローカル(参照可能)</remarks>
                public const string SortRetentionNamePattern = @"SortHistory_????????.txt";

                /// <summary>
                /// ファイルのファイル名(連番)
                /// </summary>
                /// <remarks>ML Design/共用/ローカル(参照可能)</remarks>
                public const string Sequence = "SequenceHistory.txt";

                /// <summary>
                /// ファイル名のフォーマット(連番)
                /// </summary>
                /// <remarks>ML Design/共用/ローカル(参照可能)</remarks>
                public const string SequenceRetentionNameFormat = @"SequenceHistory_{0:yyyyMMdd}.txt";

                /// <summary>
                /// ファイル名の正規表現
                /// </summary>
                /// <remarks>ML Design/共用/ローカル(参照可能)</remarks>
                public const string SequenceRetentionNamePattern = @"SequenceHistory_????????.txt";
            }

            /// <summary>
            /// ML　ウォッチ　定義クラス
            /// </summary>
            public struct MLWatch
            {
                /// <summary>
                /// MLWatch設定ファイル
                /// </summary>
                /// <remarks>(ML Design, ML Print util からは create / delete できない)</remarks>
                public const string MLWatchSettings = "MLWatchSettings.xml";

                /// <summary>
                /// MLWatchコンフィグファイル
                /// </summary>
                /// <remarks>(ML Design, ML Print util からは create / delete できない)</remarks>
                public const string MLWatchConfig = "MLWatchConfig.xml";
            }

            /// <summary>
            /// 共有プログラムファイル定義クラス
            /// </summary>
            public struct ProgramFiles
            {
                /// <summary>
                /// 共有プログラムファイルのフォルダ名
                /// </summary>
                public const string Folder = LocalData.FolderName;
            }

            /// <summary>サポート情報定義クラス</summary>
            public struct SupportInformation
            {
                /// <summary>
                /// サポート時のリモート操作用ツールのファイルです。
                /// </summary>
                public const string TeamViewerFilePath = "TeamViewerQS.exe";
            }
        }

        /// <summary>CUIの実行時エラーコード（バッチファイル連携用）</summary>
        public struct MLConvertResult
        {
            /// <summary>正常終了。</summary>
            public const int Success = 0;

            /// <summary>警告終了。</summary>
            public const int Warning = 1;

            /// <summary>変換エラー。</summary>
            public const int ConvertError = 2;

            /// <summary>中断。</summary>
            public const int UserCancel = 3;

            /// <summary>ファイル読み込みエラー。</summary>
            public const int ErrorLoadFile = 10;

            /// <summary>ファイル形式エラー。</summary>
            public const int ErrorFileType = 11;

            /// <summary>起動エラー。</summary>
            public const int ErrorStartup = 12;

            /// <summary>オプションファイルエラー。</summary>
            public const int OptionError = 13;

            /// <summary>税率エラー。</summary>
            public const int UserTaxRateError = 14;

            /// <summary>印刷に失敗しました。</summary>
            public const int Fail = -1;
        }
    }
}
