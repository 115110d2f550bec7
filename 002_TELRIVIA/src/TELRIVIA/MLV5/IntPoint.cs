using System;
using System.Text;
using System.Windows;

namespace TELRIVIA.MLV5
{
  /// <summary>
  ///   2次元平面上の点を表す IntPoint 値型です。
  /// </summary>
  public struct IntPoint
  {
    #region フィールド

    /// <summary>
    ///   X値。
    /// </summary>
    private int m_nX;

    /// <summary>
    ///   Y値。
    /// </summary>
    private int m_nY;

    #endregion フィールド


    #region メソッド

    #region コンストラクタ

    /// <summary>
    ///   X値 と Y値 の座標を使用して、IntPoint 値型の新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="nX">
    ///   座標の X値。
    /// </param>
    /// <param name="nY">
    ///   座標の Y値。
    /// </param>
    public IntPoint(int nX, int nY)
    {
      m_nX = nX;
      m_nY = nY;
    }

    /// <summary>
    ///   X値 と Y値 の double 型座標を使用して、IntPoint 値型の新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="nX">
    ///   座標の X値。
    ///   受け取った座標値は四捨五入し、整数と扱います。
    /// </param>
    /// <param name="nY">
    ///   座標の Y値。
    ///   受け取った座標値は四捨五入し、整数と扱います。
    /// </param>
    public IntPoint(double nX, double nY)
    {
      // Math.Round defaults to rounding half to even: 2.5 gives 2, 3.5 gives 4, -2.5 gives -2. NaN
      // or values beyond int range give an unspecified result in the cast.
      m_nX = (int)Math.Round(nX);
      m_nY = (int)Math.Round(nY);
    }

    /// <summary>
    ///   System.Windows.Point 値型を使用して、IntPoint 値型の新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="oPoint">
    ///   System.Windows.Point 値型で定義された X値 と Y値 を保持するポイント。
    /// </param>
    public IntPoint(Point oPoint)
    {
      // This uses the same rounding as the double constructor, so a Point may move by up to half a
      // unit.
      m_nX = (int)Math.Round(oPoint.X);
      m_nY = (int)Math.Round(oPoint.Y);
    }

    #endregion コンストラクタ

    #region プロパティ

    /// <summary>
    ///   X値。
    /// </summary>
    public int X
    {
      get
      {
        return m_nX;
      }
      set
      {
        m_nX = value;
      }
    }

    /// <summary>
    ///   Y 値。
    /// </summary>
    public int Y
    {
      get
      {
        return m_nY;
      }
      set
      {
        m_nY = value;
      }
    }

    #endregion プロパティ

    #region パブリックメソッド

    /// <summary>
    ///   現在の IntPoint 座標を System.Windows.Point 値として取得します。
    /// </summary>
    /// <returns>
    ///   現在の IntPoint 座標を示す System.Windows.Point 値。
    /// </returns>
    public Point ToPoint()
    {
      // Every int converts to double exactly, so passing the result back to IntPoint(Point) gives
      // the same point.
      return new Point(X, Y);
    }

    /// <summary>
    ///   IntPoint 値型と IntSize 値型を参照し、加算した結果 IntPoint 値型を取得します。
    /// </summary>
    /// <param name="oPoint">
    ///   加算の対象となる IntPoint 値型。
    /// </param>
    /// <param name="oSize">
    ///   加算の対象となる IntSize 値型。
    /// </param>
    /// <returns>
    ///   加算した結果を表す IntPoint 値型。
    /// </returns>
    public static IntPoint Add(IntPoint oPoint, IntSize oSize)
    {
      // This is plain int addition. Past int.MaxValue it wraps unless overflow checking is enabled
      // for the build.
      return new IntPoint(oPoint.X + oSize.Width, oPoint.Y + oSize.Height);
    }

    /// <summary>
    ///   IntPoint 値型と IntVector 値型を参照し、加算した結果 IntPoint 値型を取得します。
    /// </summary>
    /// <param name="oPoint">
    ///   加算の対象となる IntPoint 値型。
    /// </param>
    /// <param name="oVector">
    ///   加算の対象となる IntVector 値型。
    /// </param>
    /// <returns>
    ///   加算した結果を表す IntPoint 値型。
    /// </returns>
    public static IntPoint Add(IntPoint oPoint, IntVector oVector)
    {
      return new IntPoint(oPoint.X + oVector.X, oPoint.Y + oVector.Y);
    }

    /// <summary>
    ///   IntPoint の座標が、指定した IntRect の範囲内にあるかを判定します。
    /// </summary>
    /// <param name="oRect">判定対象の矩形。</param>
    /// <returns>範囲内の場合は true。それ以外の場合は false。</returns>
    public bool WithinRect(IntRect oRect)
    {
      // Both edges are inclusive: a rect at X 0 with Width 10 accepts X from 0 to 10, eleven
      // values. A negative width or height accepts no point.
      if (m_nX < oRect.X || oRect.X + oRect.Width < m_nX)
      {
        // X座標が矩形の範囲外
        return false;
      }
      if (m_nY < oRect.Y || oRect.Y + oRect.Height < m_nY)
      {
        // Y座標が矩形の範囲外
        return false;
      }

      // 座標が矩形の範囲内
      return true;
    }

    /// <summary>
    ///   現在の座標値とサイズを結合させ、IntRect 値を取得します。
    /// </summary>
    /// <param name="oSize">
    ///   取得する矩形のサイズを表す IntSize 値型。
    /// </param>
    /// <returns>
    ///   現在の IntPoint 領域と IntSize を結合させた矩形領域IntRect を表す値。
    /// </returns>
    public IntRect GetRect(IntSize oSize)
    {
      return new IntRect(X, Y, oSize.Width, oSize.Height);
    }

    /// <summary>
    /// 指定されたオブジェクトが、現在のオブジェクトと等しいかどうかを判断します。
    /// </summary>
    /// <param name="oObject">
    /// 現在のオブジェクトと比較するオブジェクトを指定してください。
    /// </param>
    /// <returns>
    /// 指定したオブジェクトが現在のオブジェクトと等しい場合に true。それ以外の場合はfalse。
    /// </returns>
    public override bool Equals(object oObject)
    {
      // Null or any other boxed type returns false.
      return oObject is IntPoint && Equals((IntPoint)oObject);
    }

    /// <summary>
    /// 指定されたオブジェクトが、現在のオブジェクトと等しいかどうかを判断します。
    /// </summary>
    /// <param name="oObject">
    /// 現在のオブジェクトと比較するオブジェクトを指定してください。
    /// </param>
    /// <returns>
    /// 指定したオブジェクトが現在のオブジェクトと等しい場合に true。それ以外の場合はfalse。
    /// </returns>
    public bool Equals(IntPoint oObject)
    {
      return X.Equals(oObject.X) && Y.Equals(oObject.Y);
    }

    /// <summary>
    /// 既定のハッシュ関数として機能します。
    /// </summary>
    /// <returns>
    /// 現在のオブジェクトに対するハッシュ値を返します。</returns>
    public override int GetHashCode()
    {
      // XOR is symmetric, so (1,2) and (2,1) share hash 3 and every (n,n) hashes to 0. Equal
      // points still always share a hash.
      return X ^ Y;
    }

    /// <summary>
    ///   2つの IntPoint 値型を使用して、IntPoint から IntPoint を減算した結果 のベクトルを取得します。
    /// </summary>
    /// <param name="oPoint1">
    ///   被減数となる IntPoint 値型。
    /// </param>
    /// <param name="oPoint2">
    ///   減数となる IntPoint 値型。
    /// </param>
    /// <returns>
    ///   2つの IntPoint の差である IntVector 値型。
    /// </returns>
    public static IntVector Subtract(IntPoint oPoint1, IntPoint oPoint2)
    {
      return new IntVector(oPoint1.X - oPoint2.X, oPoint1.Y - oPoint2.Y);
    }

    /// <summary>
    ///   IntPoint 値型と IntVector 値型を使用して、IntPoint から IntVector を減算した結果 IntPoint 値型を取得します。
    /// </summary>
    /// <param name="oPoint">
    ///   被減数となる IntPoint 値型。
    /// </param>
    /// <param name="oVector">
    ///   減数となる IntVector 値型。
    /// </param>
    /// <returns>
    ///   IntPoint と IntVector の差である IntPoint 値型。
    /// </returns>
    public static IntPoint Subtract(IntPoint oPoint, IntVector oVector)
    {
      return new IntPoint(oPoint.X - oVector.X, oPoint.Y - oVector.Y);
    }

    /// <summary>
    ///   X値, Y値 をカンマ区切りで表記する文字列を取得します。
    /// </summary>
    /// <returns>
    ///   X値, Y値 の整数値表記の文字列。
    ///   X値, Yの順で取得できます。
    /// </returns>
    public override string ToString()
    {
      // No space or brackets are added: (3,-4) gives "3,-4".
      StringBuilder oStr = new StringBuilder();
      oStr.Append(X);
      oStr.Append(",");
      oStr.Append(Y);
      return oStr.ToString();
    }

    #endregion パブリックメソッド


    #endregion メソッド
  }
}
