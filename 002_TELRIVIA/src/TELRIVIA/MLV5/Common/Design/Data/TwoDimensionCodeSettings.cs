using TELRIVIA.MLV5.Common.Design.Data.Base;

namespace TELRIVIA.MLV5.Common.Design.Data
{
    /// <summary>QRコード（モデル1）の設定</summary>
    public class QRModelOneSettings : BaseQRSettings
    {
        /// <summary>型番（0 は自動）</summary>
        public int Version { get; set; }
    }

    /// <summary>QRコード（モデル2）の設定</summary>
    public class QRModelTwoSettings : BaseQRSettings
    {
        /// <summary>型番（0 は自動）</summary>
        public int Version { get; set; }
    }

    /// <summary>マイクロQRの設定</summary>
    public class MicroQRSettings : BaseQRSettings
    {
        /// <summary>型番（0 は自動）</summary>
        public int Version { get; set; }
    }

    /// <summary>セキュリティQRの設定</summary>
    public class SecurityQRSettings : BaseQRSettings
    {
        /// <summary>型番（0 は自動）</summary>
        public int Version { get; set; }

        /// <summary>暗号鍵</summary>
        public string EncryptionKey { get; set; }

        /// <summary>データ中の暗号化部と公開部の区切り記号</summary>
        public string SeparatorSymbol { get; set; }
    }

    /// <summary>GS1 QRコードの設定</summary>
    public class GS1QRSettings : BaseQRSettings
    {
        /// <summary>型番（0 は自動）</summary>
        public int Version { get; set; }
    }

    /// <summary>rMQR の設定</summary>
    public class RMQRSettings : BaseQRSettings
    {
        /// <summary>型番</summary>
        public EnumRMQRVersion Version { get; set; }

        /// <summary>行数を固定するか</summary>
        public bool RowFixed { get; set; }
    }

    /// <summary>PDF417 の設定</summary>
    public class PDF417Settings
    {
        /// <summary>最小モジュール幅（ドット）</summary>
        public int MinModuleWidth { get; set; } = 2;

        /// <summary>最小モジュールピッチ（ドット）</summary>
        public int MinModulePitch { get; set; } = 6;

        /// <summary>セキュリティレベル（0～8）</summary>
        public int SecurityLevel { get; set; }

        /// <summary>データコードワード数を自動にするか</summary>
        public bool IsAutoDataCodeWord { get; set; } = true;

        /// <summary>データコードワード数</summary>
        public int DataCodeWord { get; set; }

        /// <summary>シンボル行数を自動にするか</summary>
        public bool IsAutoSymbolLineCount { get; set; } = true;

        /// <summary>シンボル行数</summary>
        public int SymbolLineCount { get; set; }

        /// <summary>短縮（トランケート）印字</summary>
        public bool IsTruncationPrint { get; set; }
    }

    /// <summary>マイクロPDF の設定</summary>
    public class MicroPDFSettings
    {
        /// <summary>最小モジュール幅（ドット）</summary>
        public int MinModuleWidth { get; set; } = 2;

        /// <summary>最小モジュールピッチ（ドット）</summary>
        public int MinModulePitch { get; set; } = 6;

        /// <summary>データコードワード数</summary>
        public int DataCodeWord { get; set; }

        /// <summary>シンボル行数</summary>
        public int SymbolLineCount { get; set; }

        /// <summary>モード</summary>
        public EnumMicroPDFMode Mode { get; set; }
    }

    /// <summary>データマトリックス（ECC200）の設定</summary>
    public class DataMatrixECC200Settings : BaseDataMatrixSettings
    {
    }

    /// <summary>GS1 データマトリックスの設定</summary>
    public class GS1DataMatrixSettings : BaseDataMatrixSettings
    {
    }

    /// <summary>MaxiCode の設定</summary>
    public class MAXICodeSettings
    {
        /// <summary>モード</summary>
        public EnumMAXICodeMode Mode { get; set; } = EnumMAXICodeMode.Standard;

        /// <summary>サービスクラス（配送モードのみ）</summary>
        public int ServiceClass { get; set; }

        /// <summary>国コード（配送モードのみ）</summary>
        public int CountryCode { get; set; }

        /// <summary>郵便番号（配送モードのみ）</summary>
        public string PostCode { get; set; }
    }

    /// <summary>
    /// オブジェクトごとに生成したコマンド
    /// </summary>
    public class GeneratedCommand
    {
    }
}
