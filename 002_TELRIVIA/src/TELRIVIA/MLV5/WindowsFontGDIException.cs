using System;

namespace TELRIVIA.MLV5
{
  /// <summary>
  ///   UnitTextBoxWithFontGDI 関連で定義されているフォント情報の取得において、
  ///   取得できない場合に発生する例外です。
  /// </summary>
  public class WindowsFontGDIException : System.Exception
  {
    /// <summary>
    ///   エラーコード定数をプロパティとして保持する WindowsFontGDIException クラスの新しいインスタンスを初期化します。
    /// </summary>
    public WindowsFontGDIException() :
      this(nameof(WindowsFontGDIException))
    {
      // The parameterless form uses the class name as the message.
      return;
    }

    /// <summary>
    ///   エラーコード定数をプロパティとして保持する WindowsFontGDIException クラスの新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="oInnerException">
    ///   現在の例外の原因である例外。内部例外が存在しない場合は参照 null ､を指定します。
    /// </param>
    public WindowsFontGDIException(Exception oInnerException) :
      this(nameof(WindowsFontGDIException), oInnerException)
    {
      // The class name is also the message when only an inner exception is given.
      return;
    }

    /// <summary>
    ///   メッセージ文字列をプロパティとして保持する WindowsFontGDIException クラスの新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="sMessage">
    ///   エラーを説明するメッセージ。
    /// </param>
    public WindowsFontGDIException(string sMessage) :
      base(sMessage)
    {
      return;
    }

    /// <summary>
    ///   メッセージ文字列をプロパティとして保持する WindowsFontGDIException クラスの新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="sMessage">
    ///   エラーを説明するメッセージ。
    /// </param>
    /// <param name="oInnerException">
    ///   現在の例外の原因である例外。内部例外が存在しない場合は参照 null ､を指定します。
    /// </param>
    public WindowsFontGDIException(string sMessage, Exception oInnerException) :
      base(sMessage, oInnerException)
    {
      return;
    }
  }
}
