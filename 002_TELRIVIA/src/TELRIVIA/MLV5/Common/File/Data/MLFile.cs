/*
 * Describes the layout file as XmlSerializer reads and writes it: a file type, the name of the
 * creating application, two version counters, and the design, input, variable and design-object
 * sections. Each section starts pre-created, so a document with no element for it still gives a
 * non-null part. The creator name decides which version counter applies. An empty or unparseable
 * name counts as MLV5 and uses FileVersion, while MLV6 uses MLFileVersion.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TELRIVIA.MLV5.Common.Design.Data;
using TELRIVIA.MLV5.Common.Design.Data.Base;
using TELRIVIA.MLV5.Common.Input.Data;
using TELRIVIA.MLV5.Common.Variable.Data;

namespace TELRIVIA.MLV5.Common.File.Data
{
    /// <summary>
    /// レイアウトファイル（.mllayx）。UTF-8 の XML で、このクラスの XmlSerializer 形式です。
    /// </summary>
    public class MLFile
    {
        /// <summary>
        /// このアプリケーションが読めるファイルバージョン（MLV5 形式の FileVersion）
        /// </summary>
        public static readonly int ApplicationFileVersion = 9;

        /// <summary>
        /// このアプリケーションが読めるファイルバージョン（MLV6 形式の MLFileVersion）。
        /// 記号描画チェックなどのエラー設定はバージョン 9 から
        /// </summary>
        public static readonly int ApplicationFileVersionMLV6 = 9;

        /// <summary>ファイル種別</summary>
        public EnumMLPFileType FileType { get; set; }

        /// <summary>作成したアプリケーション（"MLV5"、"MLV6"。空なら MLV5）</summary>
        public string CreatorProductName { get; set; }

        /// <summary>ファイルバージョン（MLV5 形式）</summary>
        public int FileVersion { get; set; }

        /// <summary>ファイルバージョン（MLV6 形式）</summary>
        public int MLFileVersion { get; set; }

        /// <summary>デザイン設定</summary>
        public DesignSettings DesignSettings { get; set; } = new DesignSettings();

        /// <summary>入力設定</summary>
        public InputSettings InputSettings { get; set; } = new InputSettings();

        /// <summary>変数</summary>
        public List<VariableItem> Variables { get; set; } = new List<VariableItem>();

        /// <summary>デザインオブジェクト（ラベル上の2次元シンボルと複合シンボル）</summary>
        [XmlArrayItem(typeof(TwoDimensionCode)), XmlArrayItem(typeof(CompositeSymbol))]
        public List<DesignObjectBase> DesignObjects { get; set; } = new List<DesignObjectBase>();

        /// <summary>
        /// MLV5 で作成されたレイアウトかどうか（作成アプリケーション名が空または MLV5）
        /// </summary>
        public bool IsMLV5Layout()
        {
            // Enum.TryParse is case-sensitive here, so "mlv5" fails to parse and gives false,
            // while a null or empty name gives true; "MLV6" gives false.
            EnumMLFileFormat eFormat;
            return string.IsNullOrEmpty(CreatorProductName)
                || (Enum.TryParse(CreatorProductName, out eFormat) && eFormat == EnumMLFileFormat.MLV5);
        }

        /// <summary>
        /// ファイルバージョンが指定値以上かどうか。ファイル形式が eFormat と同じならその形式の
        /// バージョンを比べ、eFormat より新しい形式なら bIncludeNewerFormat を返します。
        /// </summary>
        public bool IsFileVersionAtLeast(int nVersion, EnumMLFileFormat eFormat, bool bIncludeNewerFormat)
        {
            EnumMLFileFormat eFileFormat;
            // The parse result is ignored. On failure, including a null name, eFileFormat stays at
            // the default 0, which is MLV5, so an unknown creator compares as an MLV5 file.
            Enum.TryParse(CreatorProductName, out eFileFormat);
            // Example: an MLV6 file checked with eFormat MLV5 returns bIncludeNewerFormat without
            // looking at any version number. An MLV5 file checked against MLV6 returns false at
            // the next test.
            if (eFileFormat > eFormat)
            {
                return bIncludeNewerFormat;
            }
            if (eFileFormat < eFormat)
            {
                return false;
            }
            // Same format: MLV6 files compare MLFileVersion and all others compare FileVersion.
            // For example, FileVersion 8 against nVersion 9 gives false.
            return ((eFileFormat == EnumMLFileFormat.MLV6) ? MLFileVersion : FileVersion) >= nVersion;
        }
    }

    /// <summary>
    /// ファイル形式（作成アプリケーション）。解析できない名前は既定値 MLV5 になります。
    /// </summary>
    public enum EnumMLFileFormat
    {
        /// <summary>
        /// The numeric order matters, because IsFileVersionAtLeast compares formats with &lt; and
        /// &gt;. A newer format must therefore get a larger value.
        /// </summary>
        MLV5 = 0,
        MLV6
    }

    /// <summary>
    /// ファイル種別
    /// </summary>
    public enum EnumMLPFileType
    {
        Layout
    }

    /// <summary>
    /// 機器種別
    /// </summary>
    public enum EnumDeviceType
    {
        LabelPrinter,
        ColorPrinter
    }

    /// <summary>
    /// 参照するグローバルファイル（ヘッド／テール、テーブル、チェックテーブル）の情報
    /// </summary>
    public class MLFileInfo
    {
    }

    /// <summary>
    /// 参照するグローバルファイルの一覧
    /// </summary>
    public class ArrayOfMLFileInfo : List<MLFileInfo>
    {
    }
}
