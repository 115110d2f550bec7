/*
 * Defines, as int constants, the numeric result codes returned to callers and the spool pause
 * values. SUCCEED is 0 and every failure is positive, grouped by range: 1–14 communication, 21–22
 * job clearing, 31–39 authentication, 51–154 layout, data, file and setting errors, 201–222
 * unknown, library and cloud errors, 500s preview, 700s Bluetooth, the 800s, and 900–912 printer
 * queries. MLComponent reads Error through the alias ReturnCode. A code given to
 * MLComponentException yields HResult 0x80040200 plus the code, so 5 becomes 0x80040205, and its
 * Number property subtracts back to 5.
 */
namespace TELRIVIA.MLComponent
{
    /// <summary>
    /// Only nests constant structs and has no members of its own. MLComponent's private Const class
    /// derives from it to add its Event numbers, so Const.Error and Const.SpoolPauseType reach
    /// these same definitions. SpoolPauseType holds the 0 resume and 1 pause values, and
    /// CODE_PRINTER_INVALID_PAUSETYPE (905) describes a pauseType outside them. Because these are
    /// const, each use gets its value copied in at compile time. Changing a number also changes
    /// what external callers receive as a return value or exception code.
    /// </summary>
    internal class ConstBase
    {
        #region ステータス定義

        //
        // ステータス定義
        //

        //
        // エラー
        //

        public struct Error
        {
            /// <summary>正常終了</summary>
            public const int SUCCEED = 0;

            #region 通信系エラー

            /// <summary>通信設定を読み込めません</summary>
            public const int COMMUNICATION_SETTING = 1;
            /// <summary>指定したデバイスは存在しません</summary>
            public const int COMMUNICATION_DONOTDEVICE = 2;
            /// <summary>既に通信ポートはオープンしています</summary>
            public const int COMMUNICATION_OPENED = 3;
            /// <summary>通信ポートのオープンに失敗しました</summary>
            public const int COMMUNICATION_OPEN = 4;
            /// <summary>通信ポートがオープンされていません</summary>
            public const int COMMUNICATION_UNOPEN = 5;
            /// <summary>通信ポートのクローズに失敗しました</summary>
            public const int COMMUNICATION_CLOSE = 6;
            /// <summary>送信に失敗しました</summary>
            public const int COMMUNICATION_SEND = 7;
            /// <summary>指定されたタイムアウト時間内に送信できませんでした</summary>
            public const int COMMUNICATION_SENDTIMEOUT = 8;
            /// <summary>受信に失敗しました</summary>
            public const int COMMUNICATION_RECV = 9;
            /// <summary>指定されたタイムアウト時間内に受信できませんでした</summary>
            public const int COMMUNICATION_RECVTIMEOUT = 10;
            /// <summary>NAKを受信しました</summary>
            public const int COMMUNICATION_NAK_RECV = 11;
            /// <summary>通信プロトコルが不正です</summary>
            public const int COMMUNICATION_PROTOCOL = 12;
            /// <summary>クラウド認証の接続設定を読み込めません</summary>
            public const int COMMUNICATION_CLOUDAUTHSETTING = 13;
            /// <summary>クラウド認証のプロキシ認証に失敗しました</summary>
            public const int COMMUNICATION_CLOUDAUTHPROXY = 14;

            #endregion

            #region スプール系エラー

            /// <summary>PrinterDriver＋PrinterNameの存在チェックし失敗しました</summary>
            public const int CLEARPRINTJOB_FAILED_PRINTER_NAME = 21;
            /// <summary>Printer#ClearPrintJobで失敗しました</summary>
            public const int CLEARPRINTJOB_FAILED_ClEAR_JOB = 22;

            #endregion

            #region 認証系エラー

            /// <summary>認証が実行されていない ※認証機能無し端末向け「認証なし状態」</summary>
            public const int AUTHENTICATE_UNEXECUTED = 31;
            /// <summary>認証ファイルが存在しない</summary>
            public const int AUTHENTICATE_NOTEXISTFILE = 32;
            /// <summary>認証ファイルを読み込みに失敗した</summary>
            public const int AUTHENTICATE_IOERROR = 33;
            /// <summary>認証ファイルのフォーマットが不正である</summary>
            public const int AUTHENTICATE_INVALIDFORMAT = 34;
            /// <summary>認証ファイルが改ざんされた</summary>
            public const int AUTHENTICATE_FALSIFICATED = 35;
            /// <summary>認証ファイルの日付期限を超えている</summary>
            public const int AUTHENTICATE_EXPIRED = 36;
            /// <summary>認証ファイルの会社名が一致しない ※「認証キーの不一致」</summary>
            public const int AUTHENTICATE_MISMATCHEDKEY = 37;
            /// <summary>認証ファイルのアプリケーション名が一致しない</summary>
            public const int AUTHENTICATE_MISMATCHEDAPLICATION = 38;
            /// <summary>許可されていないカラーモデルが設定された ※認証機能無し端末向け</summary>
            public const int AUTHENTICATE_NOTALLOWCOLORLAYOUT = 39;

            #endregion

            /// <summary>レイアウトがロードされていない</summary>
            public const int CODE_LOAD_LAYOUT = 51;
            /// <summary>指定されたレイアウトにプリンタが含まれていない</summary>
            public const int CODE_LOAD_PRINTER = 52;
            /// <summary>ヘッダ・テールのレイアウトにプリンタが含まれていない</summary>
            public const int CODE_LOAD_GLOBAL = 100;
            /// <summary>指定されたレイアウトにヘッダが含まれていない</summary>
            public const int CODE_LOAD_HEAD = 101;
            /// <summary>指定されたレイアウトにテールが含まれていない</summary>
            public const int CODE_LOAD_TAIL = 102;
            /// <summary>カットコマンドが見つからない</summary>
            public const int CODE_FIND_CUT_COMMAND = 53;
            /// <summary>実行コマンドが空</summary>
            public const int CODE_COMMAND_EMPTY = 54;
            /// <summary>印字文字がサポートされていない</summary>
            public const int CODE_DONOT_SUPORT = 55;
            /// <summary>残量データが空</summary>
            public const int CODE_INVALID_ARRAY = 56;
            /// <summary>不正な印字データ</summary>
            public const int CODE_INVALID_PRNDATA = 57;
            /// <summary>無効なファイルバージョン</summary>
            public const int CODE_INVALID_FILEVER = 61;
            /// <summary>フィールド名が不正な文字列</summary>
            public const int CODE_INVALID_FIELD_NAME = 67;
            /// <summary>証明書が存在しない</summary>
            public const int CODE_CERTIFICATES_NOT_EXIST = 80;
            /// <summary>複数の証明書が存在する</summary>
            public const int CODE_CERTIFICATES_MULTI_EXIST = 81;
            /// <summary>レイアウトファイル保存シーケンスエラー</summary>
            public const int CODE_SAVE_LAYOUT_SEQUENCE_ERROR = 120;            /// <summary>レイアウトファイル保存シーケンスエラー</summary>
            /// <summary>
            /// Pairs with CODE_SAVE_LAYOUT_SEQUENCE_ERROR at 120 as its GLOBAL variant, one value
            /// higher, so the two saving-sequence failures stay distinguishable by number.
            /// </summary>
            public const int CODE_SAVE_GLOBAL_SEQUENCE_ERROR = 121;
            /// <summary>指定されたビットマップがカラー</summary>
            public const int CODE_BAD_BITMAP = 130;
            /// <summary>不明なエラー</summary>
            public const int CODE_UNKNOWN_ERROR1 = 201;
            /// <summary>不明なエラー</summary>
            public const int CODE_UNKNOWN_ERROR2 = 202;
            /// <summary>印字描画させる印字データが存在しない</summary>
            public const int CODE_PREVIEW_NOT_EXIST_DATA = 500;
            /// <summary>ラベルをプレビューさせる対象のフォームが空</summary>
            public const int CODE_PREVIEW_NOT_EXIST_WINDOW = 501;
            /// <summary>印字データから印字画像の変換失敗</summary>
            public const int CODE_PREVIEW_LOAD_IMAGE = 502;
            /// <summary>ビットマップのファイル（xx.bmp 等）名不備</summary>
            public const int CODE_PREVIEW_INVALID_BMP_NAME = 503;
            /// <summary>印字画像ファイル（BMPファイル）を保存するフォルダーファイルを生成失敗</summary>
            public const int CODE_PREVIEW_CREATE_DIR = 504;
            /// <summary>印字画像ファイルの作成に失敗（印字データのページ数分行う）</summary>
            public const int CODE_PREVIEW_CREATE_BMP_FILE = 505;
            /// <summary>印字画像ファイルを作成で失敗</summary>
            public const int CODE_PREVIEW_WRITER_FILE = 506;
            /// <summary>Bluetooth 認証対象発見</summary>
            public const int CODE_BLUETOOTH_AUTH_SEARCH = 700;
            /// <summary>アドレスフォーマット不正</summary>
            public const int CODE_BLUETOOTH_INVALID_ADDRESS = 701;
            /// <summary>PINフォーマット不正</summary>
            public const int CODE_BLUETOOTH_INVALID_PIN = 702;
            /// <summary>Bluetooth認証エラー全般</summary>
            public const int CODE_BLUETOOTH_AUTH_ERROR = 703;
            /// <summary>
            /// Begins the 800 block, which runs 800–804 without gaps and resumes at 820; the values
            /// 805–819 are not used anywhere in Error. Together with the 900 block these are the
            /// highest codes. The largest, 912, gives HResult 0x80040590, well inside the int
            /// range, so adding the 0x80040200 offset cannot overflow for any value defined here.
            /// </summary>
            public const int CODE_COUNTER_NOTSUPPORT = 800;
            /// <summary>
            /// Takes 801, directly after CODE_COUNTER_NOTSUPPORT; passed to MLComponentException it
            /// surfaces as HResult 0x80040200 + 0x321 = 0x80040521.
            /// </summary>
            public const int CODE_MULTISHEET_QTY = 801;
            /// <summary>
            /// Value 802, the third code of the contiguous 800–804 run; its HResult form is
            /// 0x80040522.
            /// </summary>
            public const int CODE_PRINTQTY_EMPTY = 802;
            /// <summary>
            /// Value 803, the last code without a summary before CODE_INVALID_PRNDATAARRAY closes
            /// the run at 804.
            /// </summary>
            public const int CODE_FORMOVERLAY_TYPE = 803;
            /// <summary>印字データが一枚もない</summary>
            public const int CODE_INVALID_PRNDATAARRAY = 804;
            /// <summary>
            /// Opens the second part of the 800 block at 820 rather than 805. It pairs with
            /// CODE_EMPTY_TAIL at 821 in head-then-tail order, the same way CODE_LOAD_HEAD 101 and
            /// CODE_LOAD_TAIL 102 are ordered.
            /// </summary>
            public const int CODE_EMPTY_HEAD = 820;
            /// <summary>
            /// Value 821, one above CODE_EMPTY_HEAD; its HResult form is 0x80040200 + 0x335 =
            /// 0x80040535.
            /// </summary>
            public const int CODE_EMPTY_TAIL = 821;
            /// <summary>カラー関数指定範囲エラー</summary>
            public const int CODE_INVALID_COLLOR_FUNCTION = 55;
            /// <summary>BDC2_x機能利用できない　ラベル定義されている</summary>
            public const int CODE_CANNOT_USE_BDC32 = 150;
            /// <summary>Layout・PrnData不整合</summary>
            public const int CODE_MISMATCH_SETTINGS_LAYOUT = 151;
            /// <summary>ヘッダレイアウト・ヘッダ印字データ不整合</summary>
            public const int CODE_MISMATCH_SETTINGS_HEADER = 152;
            /// <summary>テールレイアウト・テール印字データ不整合</summary>
            public const int CODE_MISMATCH_SETTINGS_TAIL = 153;
            /// <summary>iNFORM_LAYOUT.colファイル解析エラー</summary>
            public const int CODE_INVALID_COLOR_FILE = 154;
            /// <summary>assembly missing エラー</summary>
            public const int CODE_CANNOT_USE_JSON_LIBRARY = 210;
            /// <summary>クラウド認証 例外エラー</summary>
            public const int CODE_SAS_EXCEPTION = 219;
            /// <summary>クラウド認証 リモート側エラー</summary>
            public const int CODE_SAS_ERROR = 220;
            /// <summary>クラウド認証 タイムアウト</summary>
            public const int CODE_SAS_TIMEOUT = 221;
            /// <summary>クラウド認証 アカウント編集エラー</summary>
            public const int SAS_ACCOUNT_EDITION_ERROR = 222;

            #region 情報取得系エラー
            /// <summary>driverTypeに指定した数値が範囲外</summary>
            public const int CODE_PRINTER_INVALID_DRIVERTYPE = 900;
            /// <summary>driverNameがnullまたは空文字列</summary>
            public const int CODE_PRINTER_UNSPECIFIED_DRIVERNAME = 901;
            /// <summary>driverNameに指定したプリンタが非サポート</summary>
            public const int CODE_PRINTER_INVALID_DRIVERNAME = 902;
            /// <summary>driverNameに指定したプリンタのドライバが非サポート</summary>
            public const int CODE_PRINTER_NOTFOUND_DRIVERNAME = 903;
            /// <summary>driverNameに指定したプリンタが取得対象のプリンタでなかった場合</summary>
            public const int CODE_PRINTER_SPECIFIEDDRIVERNAME_NOT_SATOPRINTER = 904;
            /// <summary>pauseTypeに指定した数値が範囲外</summary>
            public const int CODE_PRINTER_INVALID_PAUSETYPE = 905;
            /// <summary>プリンタの一時停止に失敗した場合</summary>
            public const int CODE_PRINTER_PAUSE_FAILED = 906;
            /// <summary>プリンタの再開に失敗した場合</summary>
            public const int CODE_PRINTER_RESUME_FAILED = 907;
            /// <summary>プリンタの指定ジョブ削除に失敗した場合</summary>
            public const int CODE_PRINTER_SPECIFIED_JOB_CLEAR_FAILED = 908;
            /// <summary>プリンタのジョブ削除の一部削除ができなかった場合</summary>
            public const int CODE_PRINTER_JOB_CLEAR_PARTIALLY_FAILED = 909;
            /// <summary>ジョブ削除対象のdocumentNameが存在しない場合</summary>
            public const int CODE_PRINTER_DOCUMENTNAME_NOT_FOUND = 910;
            /// <summary>ドライバ名一覧の取得に失敗した場合</summary>
            public const int CODE_INVALID_GETDRVNAMELIST = 911;
            /// <summary>プリンタへのアクセスに失敗した場合</summary>
            public const int CODE_PRINTER_ACCESS_FAILED = 912;
            #endregion
        }

        /// <summary>
        /// 印字中断種別（GetPrinterSpoolStatus の PauseStatus と同じ値）
        /// </summary>
        public struct SpoolPauseType
        {
            /// <summary>再開</summary>
            public const int Resume = 0;
            /// <summary>一時停止</summary>
            public const int Pause = 1;
        }

        #endregion
    }
}
