using System;

namespace TELRIVIA.MLV5
{

    /// <summary>
    ///   DateTimeEdit 関連で発生する例外の基本クラスです。
    /// </summary>
    public class DateTimeEditException : Exception
    {

        /// <summary>
        ///   エラーコード定数をプロパティとして保持する DateTimeEditException クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DateTimeEditException() :
          this(nameof(DateTimeEditException))
        {
            // The parameterless form uses the class name as the message.
            return;
        }

        /// <summary>
        ///   エラーコード定数をプロパティとして保持する DateTimeEditException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="oInnerException">
        ///   現在の例外の原因である例外。内部例外が存在しない場合は参照 null ､を指定します。
        /// </param>
        public DateTimeEditException(Exception oInnerException) :
          this(nameof(DateTimeEditException), oInnerException)
        {
            // The class name is also the message when only an inner exception is given.
            return;
        }

        /// <summary>
        ///   メッセージ文字列をプロパティとして保持する DateTimeEditException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="sMessage">
        ///   エラーを説明するメッセージ。
        /// </param>
        public DateTimeEditException(string sMessage) :
          base(sMessage)
        {
            // The other exception types in this file derive from this class, so catching
            // DateTimeEditException covers them all.
            return;
        }

        /// <summary>
        ///   メッセージ文字列をプロパティとして保持する DateTimeEditException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="sMessage">
        ///   エラーを説明するメッセージ。
        /// </param>
        /// <param name="oInnerException">
        ///   現在の例外の原因である例外。内部例外が存在しない場合は参照 null ､を指定します。
        /// </param>
        public DateTimeEditException(string sMessage, Exception oInnerException) :
          base(sMessage, oInnerException)
        {
            return;
        }
    }

    /// <summary>
    ///   DateTimeEdit 関連で定義されている、列挙値が期待する範囲内ではない場合の例外です。
    /// </summary>
    public class DateTimeEditOutOfRangeException : DateTimeEditException
    {

        /// <summary>
        ///   エラーコード定数をプロパティとして保持する DateTimeEditOutOfRangeException クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DateTimeEditOutOfRangeException() :
          this(nameof(DateTimeEditOutOfRangeException))
        {
            // This chains through the string constructor, so the message is this subclass's name,
            // not the base class name.
            return;
        }

        /// <summary>
        ///   エラーコード定数をプロパティとして保持する DateTimeEditOutOfRangeException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="oInnerException">
        ///   現在の例外の原因である例外。内部例外が存在しない場合は参照 null ､を指定します。
        /// </param>
        public DateTimeEditOutOfRangeException(Exception oInnerException) :
          this(nameof(DateTimeEditOutOfRangeException), oInnerException)
        {
            // The message is this subclass's name, and the inner exception is kept.
            return;
        }

        /// <summary>
        ///   メッセージ文字列をプロパティとして保持する DateTimeEditOutOfRangeException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="sMessage">
        ///   エラーを説明するメッセージ。
        /// </param>
        public DateTimeEditOutOfRangeException(string sMessage) :
          base(sMessage)
        {
            return;
        }

        /// <summary>
        ///   メッセージ文字列をプロパティとして保持する DateTimeEditOutOfRangeException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="sMessage">
        ///   エラーを説明するメッセージ。
        /// </param>
        /// <param name="oInnerException">
        ///   現在の例外の原因である例外。内部例外が存在しない場合は参照 null ､を指定します。
        /// </param>
        public DateTimeEditOutOfRangeException(string sMessage, Exception oInnerException) :
          base(sMessage, oInnerException)
        {
            return;
        }
    }

    /// <summary>
    ///   DateTimeEdit 関連で定義される InputValue の内容が不正な場合の例外です。
    /// </summary>
    public class DateTimeEditInputValueException : DateTimeEditException
    {

        /// <summary>
        ///   エラーコード定数をプロパティとして保持する DateTimeEditInputValueException クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DateTimeEditInputValueException() :
          this(nameof(DateTimeEditInputValueException))
        {
            // The message is this subclass's name.
            return;
        }

        /// <summary>
        ///   エラーコード定数をプロパティとして保持する DateTimeEditInputValueException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="oInnerException">
        ///   現在の例外の原因である例外。内部例外が存在しない場合は参照 null ､を指定します。
        /// </param>
        public DateTimeEditInputValueException(Exception oInnerException) :
          this(nameof(DateTimeEditInputValueException), oInnerException)
        {
            return;
        }

        /// <summary>
        ///   メッセージ文字列をプロパティとして保持する DateTimeEditInputValueException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="sMessage">
        ///   エラーを説明するメッセージ。
        /// </param>
        public DateTimeEditInputValueException(string sMessage) :
          base(sMessage)
        {
            return;
        }

        /// <summary>
        ///   メッセージ文字列をプロパティとして保持する DateTimeEditInputValueException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="sMessage">
        ///   エラーを説明するメッセージ。
        /// </param>
        /// <param name="oInnerException">
        ///   現在の例外の原因である例外。内部例外が存在しない場合は参照 null ､を指定します。
        /// </param>
        public DateTimeEditInputValueException(string sMessage, Exception oInnerException) :
          base(sMessage, oInnerException)
        {
            return;
        }
    }

    /// <summary>
    ///   DateTimeEdit 関連で定義されている変数が不正な値の場合の例外です。
    /// </summary>
    public class DateTimeEditVariableSettingsException : DateTimeEditException
    {

        /// <summary>
        ///   エラーコード定数をプロパティとして保持する DateTimeEditVariableSettingsException クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DateTimeEditVariableSettingsException() :
          this(nameof(DateTimeEditVariableSettingsException))
        {
            // The message is this subclass's name.
            return;
        }

        /// <summary>
        ///  エラーコード定数をプロパティとして保持する DateTimeEditVariableSettingsException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="oInnerException">
        ///   現在の例外の原因である例外。内部例外が存在しない場合は参照 null ､を指定します。
        /// </param>
        public DateTimeEditVariableSettingsException(Exception oInnerException) :
          this(nameof(DateTimeEditVariableSettingsException), oInnerException)
        {
            return;
        }

        /// <summary>
        ///   メッセージ文字列をプロパティとして保持する DateTimeEditVariableSettingsException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="sMessage">
        ///   エラーを説明するメッセージ。
        /// </param>
        public DateTimeEditVariableSettingsException(string sMessage) :
          base(sMessage)
        {
            return;
        }

        /// <summary>
        ///   メッセージ文字列をプロパティとして保持する DateTimeEditVariableSettingsException クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="sMessage">
        ///   エラーを説明するメッセージ。
        /// </param>
        /// <param name="oInnerException">
        ///   現在の例外の原因である例外。内部例外が存在しない場合は参照 null ､を指定します。
        /// </param>
        public DateTimeEditVariableSettingsException(string sMessage, Exception oInnerException) :
          base(sMessage, oInnerException)
        {
            return;
        }
    }
}
