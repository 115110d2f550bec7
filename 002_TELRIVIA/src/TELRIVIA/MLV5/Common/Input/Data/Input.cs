/*
 * Defines the input part of a layout as stored in the XML: a list of input items, plus print
 * operation settings. Each item carries position, size, checks, font and initial value. The nested
 * settings objects and the CanDisplay/CanInput flags get values up front, so when XmlSerializer
 * finds no element for them they stay non-null and true rather than null and false. ArrayOfInput
 * adds a lookup for the print-count item.
 */
using System.Collections.Generic;
using System.Linq;
using TELRIVIA.MLV5.Common.Print;

namespace TELRIVIA.MLV5.Common.Input.Data
{
    /// <summary>
    /// 入力設定
    /// </summary>
    public class InputSettings
    {
        /// <summary>入力項目</summary>
        public ArrayOfInput InputObjects { get; set; } = new ArrayOfInput();

        /// <summary>印刷操作設定</summary>
        public PrintOperationSettings PrintOperationSettings { get; set; } = new PrintOperationSettings();
    }

    /// <summary>
    /// 入力項目の一覧
    /// </summary>
    public class ArrayOfInput : List<Input>
    {
        /// <summary>
        /// 印字枚数の入力項目（なければ null）
        /// </summary>
        public Input GetPrintNumberObject()
        {
            // When several PrintNumber items exist, FirstOrDefault returns the earliest in list
            // order; when there are none, it returns null.
            return this.FirstOrDefault(oInput => oInput.InputObjectType == EnumInputObjectType.PrintNumber);
        }
    }

    /// <summary>
    /// 入力項目。印字データの列は InputOrder 順に並びます。
    /// </summary>
    public class Input
    {
        /// <summary>入力項目ID（GUID/英数字）</summary>
        public string ObjectID { get; set; }

        /// <summary>入力項目名</summary>
        public string Name { get; set; }

        /// <summary>入力項目種別</summary>
        public EnumInputObjectType InputObjectType { get; set; }

        /// <summary>入力順</summary>
        public int InputOrder { get; set; }

        /// <summary>行（明細）の項目か（false はヘッダーの項目）</summary>
        public bool IsRow { get; set; }

        /// <summary>入力値を渡す変数の番号</summary>
        public int VariableNumber { get; set; }

        /// <summary>
        /// X, Y, Width and Height are serialized as plain integer elements and read as 0 when
        /// absent.
        /// </summary>
        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>行項目の入力欄の幅</summary>
        public int InputWidth { get; set; }

        /// <summary>行項目の入力欄の高さ</summary>
        public int InputHeight { get; set; }

        /// <summary>入力可能文字数</summary>
        public int InputLength { get; set; }

        /// <summary>表示するか</summary>
        public bool CanDisplay { get; set; } = true;

        /// <summary>入力できるか</summary>
        public bool CanInput { get; set; } = true;

        /// <summary>印刷後にクリアするか</summary>
        public bool IsClearAfterPrint { get; set; }

        /// <summary>IME を起動するか</summary>
        public bool IsIMEStart { get; set; }

        /// <summary>切分け（ソート／カット・ヘッダー／テール）のキー項目か</summary>
        public bool IsSortingCutHeaderTailKey { get; set; }

        /// <summary>入力チェック設定</summary>
        public InputCheckSettings InputCheckSettings { get; set; } = new InputCheckSettings();

        /// <summary>入力欄のフォント設定</summary>
        public InputFontSettings InputFontSettings { get; set; } = new InputFontSettings();

        /// <summary>初期値設定</summary>
        public InitialValueSettings InitialValueSettings { get; set; } = new InitialValueSettings();
    }

    /// <summary>
    /// 入力チェック設定
    /// </summary>
    public class InputCheckSettings
    {
        /// <summary>入力チェックするか</summary>
        public bool IsInputCheck { get; set; }

        /// <summary>文字種チェック</summary>
        public EnumInputTypeCheck InputTypeCheck { get; set; }

        /// <summary>その他のチェック</summary>
        public EnumOtherCheckType OtherCheckType { get; set; }
    }

    /// <summary>
    /// 入力欄のフォント設定
    /// </summary>
    public class InputFontSettings
    {
        /// <summary>フォントサイズ（ポイント）</summary>
        public double FontSize { get; set; }

        /// <summary>フォント名</summary>
        public string Win32FamilyName { get; set; }
    }

    /// <summary>
    /// 初期値設定
    /// </summary>
    public class InitialValueSettings
    {
        /// <summary>初期値</summary>
        public string InitialValue { get; set; }
    }

    /// <summary>
    /// 入力項目種別
    /// </summary>
    public enum EnumInputObjectType
    {
        /// <summary>
        /// Input.Library.CreateInputDataFieldInfos keeps both kinds as data columns, so a
        /// print-count item takes a column just like an ordinary input.
        /// </summary>
        Input,
        /// <summary>
        /// GetPrintNumberObject looks up items of this kind.
        /// </summary>
        PrintNumber
    }

    /// <summary>
    /// 文字種チェック
    /// </summary>
    public enum EnumInputTypeCheck
    {
        /// <summary>
        /// XmlSerializer writes enum members by name, so renaming a member stops existing layout
        /// files from loading. Numeric is value 0, so InputCheckSettings gets it whenever the XML
        /// omits InputTypeCheck, even when IsInputCheck is false.
        /// </summary>
        Numeric,
        Alpha,
        AlphaNumeric,
        SingleByte,
        MultiByte,
        Date,
        Hex,
        CODE39,
        CODEBER_NW7
    }

    /// <summary>
    /// その他のチェック
    /// </summary>
    public enum EnumOtherCheckType
    {
        /// <summary>
        /// None is value 0 and therefore the default when the XML has no OtherCheckType element.
        /// </summary>
        None,
        CheckDigit,
        CheckTable,
        PriceRound,
        DateRange,
        Special,
        Condition
    }
}
