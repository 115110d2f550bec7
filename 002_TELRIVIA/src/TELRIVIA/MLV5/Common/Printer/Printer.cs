using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using TELRIVIA.MLV5.Common.Printer.Data;

namespace TELRIVIA.MLV5.Common.Printer
{
    /// <summary>
    /// プリンタ機種の定義（埋め込みリソース PrinterDefinitions.xml の1機種分）
    /// </summary>
    public class Printer
    {
        /// <summary>機種名（レイアウトの DesignSettings.PrinterModel）</summary>
        public string Name { get; set; }

        /// <summary>基本情報</summary>
        public BasicInfo BasicInfo { get; set; }

        /// <summary>印刷・コマンド情報</summary>
        public PrinterInfo PrinterInfo { get; set; }
    }

    /// <summary>
    /// 基本情報
    /// </summary>
    public class BasicInfo
    {
        /// <summary>コードページ名（"shift_jis" など）</summary>
        public string Codepage { get; set; }

        /// <summary>プリンタドライバ名</summary>
        public string DriverName { get; set; }

        /// <summary>コードページの文字コード</summary>
        [XmlIgnore]
        public Encoding PrinterEncoding
        {
            get { return Encoding.GetEncoding(Codepage); }
        }
    }

    /// <summary>
    /// 印刷・コマンド情報
    /// </summary>
    public class PrinterInfo
    {
        /// <summary>印刷機能</summary>
        public PrintInfo Print { get; set; }

        /// <summary>コンポーネント用の情報</summary>
        public MLComponentInfo MLComponent { get; set; }

        /// <summary>対応シンボル</summary>
        public List<Symbol> Symbols { get; set; }

        /// <summary>対応シンボルの種別</summary>
        [XmlIgnore]
        public IEnumerable<SymbolBasic> SupportSymbols
        {
            get { return Symbols.Select(oSymbol => oSymbol.SymbolBasic); }
        }

        /// <summary>コマンドテンプレート</summary>
        public SymbolCommand SymbolCommand { get; set; }
    }

    /// <summary>
    /// 印刷機能
    /// </summary>
    public class PrintInfo
    {
        /// <summary>ソートマークを貼れるか</summary>
        public bool SortMark { get; set; }
    }

    /// <summary>
    /// コンポーネント用の情報
    /// </summary>
    public class MLComponentInfo
    {
        /// <summary>カット（フィード）コマンド。^ は ESC、{ は STX、} は ETX</summary>
        public string CutCommand { get; set; }

        /// <summary>USB 製品ID（16進4桁）</summary>
        public string USBProductID { get; set; }
    }

    /// <summary>
    /// コマンドテンプレート。テンプレートの制御コードは &lt;ESC&gt;、&lt;STX&gt;、&lt;ETX&gt; と書き、
    /// [X] などの置換パラメータを含みます。パラメータの書式は Params にあります。
    /// </summary>
    public class SymbolCommand
    {
        /// <summary>QRコードの型番指定に対応しているか</summary>
        public bool QRCodeVersionSupport { get; set; }

        /// <summary>テンプレート（キーは JobStart、JobEnd、Quantity、Locate とシンボル種別名）</summary>
        [XmlArrayItem("Command")]
        public List<CommandTemplate> Commands { get; set; }

        /// <summary>置換パラメータの書式</summary>
        [XmlArrayItem("Param")]
        public List<CommandParam> Params { get; set; }
    }

    /// <summary>
    /// コマンドテンプレート1件
    /// </summary>
    public class CommandTemplate
    {
        /// <summary>キー</summary>
        [XmlAttribute]
        public string Key { get; set; }

        /// <summary>サブキー（入力モードなどによる別形。空は標準形）</summary>
        [XmlAttribute]
        public string SubKey { get; set; } = string.Empty;

        /// <summary>テンプレート</summary>
        [XmlText]
        public string Text { get; set; }
    }

    /// <summary>
    /// 置換パラメータの書式。Format は数値の書式、Values は列挙値・真偽値の順に並べた置換文字列です。
    /// </summary>
    public class CommandParam
    {
        /// <summary>パラメータ名（"[CellSize]" など）</summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>数値の書式（"0000" など）</summary>
        [XmlAttribute]
        public string Format { get; set; }

        /// <summary>値ごとの置換文字列（カンマ区切り）</summary>
        [XmlAttribute]
        public string Values { get; set; }
    }
}
