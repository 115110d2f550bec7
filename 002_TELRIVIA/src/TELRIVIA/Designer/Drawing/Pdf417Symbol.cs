/*
 * Renders a PDF417 or MicroPDF417 symbol through the native PDF_Encode function and paints it onto
 * a caller's Graphics. Public calls go through the private five-argument Draw, which keeps one
 * rendered bitmap in mSymbolBitmap for the current module width and pitch. The three-argument Draw
 * fills a PDFS struct from the stored settings and data, pins the data and lets the engine draw
 * into a device context and report the size. Zero width and pitch, as sent by OptimizeSize, select
 * fit mode: the symbol is measured at 1 and 1, and the width and pitch that fit the target are
 * stored for later calls. Painting maps white to transparent and black to the requested color.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace Telrivia.Designer.Drawing
{
    /// <summary>
    /// PDF417 2次元シンボル
    /// </summary>
    public partial class Pdf417Symbol
    {
        /// <summary>
        /// 記号種別
        /// </summary>
        public enum SymbolTypes : int
        {
            /// <summary>
            /// Pdf417
            /// </summary>
            Pdf417,
            /// <summary>
            /// マイクロPDF417
            /// </summary>
            MicroPdf417
        }

        /// <summary>
        /// シンボル種別
        /// </summary>
        private SymbolTypes mSymbolType;
        /// <summary>
        /// 誤り訂正レベル
        /// </summary>
        private int mSecurityLevel;
        /// <summary>
        /// データコードワード数
        /// </summary>
        private int mDataCodeWord;
        /// <summary>
        /// シンボル行数
        /// </summary>
        private int mSymbolLineCount;
        /// <summary>
        /// 短辺切捨て
        /// </summary>
        private bool mReduced;
        /// <summary>
        /// バイナリーモード
        /// </summary>
        private bool mBinaryMode;
        /// <summary>
        /// データ
        /// </summary>
        private byte[] mData;

        /// <summary>
        /// 最小モジュール(短辺) 幅
        /// </summary>
        private int mMinModuleWidth;
        /// <summary>
        /// 最小モジュール(短辺) ピッチ
        /// </summary>
        private int mMinModulePitch;

        /// <summary>
        /// シンボルビットマップ
        /// </summary>
        private Bitmap mSymbolBitmap;

        /// <summary>
        /// PDF417構造体
        /// </summary>
        private struct PDFS
        {
            /// <summary>
            /// 短辺最小寸法
            /// </summary>
            public short Minm;
            /// <summary>
            /// 長辺最小寸法
            /// </summary>
            public short Minp;
            /// <summary>
            /// 誤り訂正レベル
            /// </summary>
            public short Ecc;
            /// <summary>
            /// データコードワード数
            /// </summary>
            public short Dcw;
            /// <summary>
            /// シンボル行数
            /// </summary>
            public short Smw;
            /// <summary>
            /// 短縮
            /// </summary>
            public short Cds;
            /// <summary>
            /// データポインター
            /// </summary>
            public unsafe byte* dtp;
            /// <summary>
            /// データ長
            /// </summary>
            public short len;
            /// <summary>
            /// マイクロPDF417
            /// </summary>
            /// <remarks>
            /// 0..None;<br></br>
            /// 1..MICRO_PDF
            ///</remarks>
            public short Micro;
            /// <summary>
            /// バイナリーモード
            /// </summary>
            /// <remarks>
            /// 0..None;<br></br>
            /// 1..BINARY
            ///</remarks>
            public short Binary;
        };

        /// <summary>
        /// サイズ情報構造体
        /// </summary>
        private struct RSIZE {
            /// <summary>
            /// 幅
            /// </summary>
            public short width;
            /// <summary>
            /// 高さ
            /// </summary>
            public short height;
        };

        /// <summary>
        /// PDF417導出メソッド
        /// </summary>
        /// <param name="hDC">デバイスコンテキスト</param>
        /// <param name="pdf">PDF417構造体</param>
        /// <param name="rs">サイズ情報構造体</param>
        /// <returns>処理結果</returns>
        [DllImport("BCD32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern short PDF_Encode(IntPtr hDC, PDFS* pdf, RSIZE* rs);

        /// <summary>
        /// Pdf417クラスの新しいインスタンスを初期化します
        /// </summary>
        /// <param name="symbolType">シンボル種別</param>
        /// <param name="securityLevel">誤り訂正レベル</param>
        /// <param name="dataCodeWord">データコードワード数</param>
        /// <param name="symbolLineCount">シンボル行数</param>
        /// <param name="reduced">短辺切捨て</param>
        /// <param name="binaryMode">バイナリーモード</param>
        /// <param name="data">データ</param>
        public Pdf417Symbol
            (SymbolTypes symbolType, int securityLevel, int dataCodeWord, int symbolLineCount,
             bool reduced, bool binaryMode, byte[] data)
        {
            mSymbolType = symbolType;
            mSecurityLevel = securityLevel;
            mDataCodeWord = dataCodeWord;
            mSymbolLineCount = symbolLineCount;
            mReduced = reduced;
            mBinaryMode = binaryMode;
            // The array is stored by reference. A cached bitmap is dropped only on width or pitch
            // changes, so changes to the array content show only after it is rebuilt.
            mData = data;

            // A null argument becomes an empty array, so Length reads in the native step need no
            // null check.
            if (mData == null)
            {
                mData = new byte[0];
            }
        }

        /// <summary>
        /// 記号種別を取得します
        /// </summary>
        public SymbolTypes SymbolType
        {
            get
            {
                return mSymbolType;
            }
        }
        /// <summary>
        /// 誤り訂正レベルを取得します
        /// </summary>
        public int SecurityLevel
        {
            get
            {
                return mSecurityLevel;
            }
        }
        /// <summary>
        /// データコードワード数を取得します
        /// </summary>
        public int DataCodeWord
        {
            get
            {
                return mDataCodeWord;
            }
        }
        /// <summary>
        /// シンボル行数を取得します
        /// </summary>
        public int SymbolLineCount
        {
            get
            {
                return mSymbolLineCount;
            }
        }
        /// <summary>
        /// 短縮を取得します
        /// </summary>
        /// <value>
        /// true:あり
        /// </value>
        public bool Reduced
        {
            get
            {
                return mReduced;
            }
        }
        /// <summary>
        /// バイナリーモードを取得します
        /// </summary>
        /// <value>
        /// true:あり
        /// </value>
        public bool BinaryMode
        {
            get
            {
                return mBinaryMode;
            }
        }

        /// <summary>
        /// データを取得します
        /// </summary>
        public byte[] Data
        {
            get
            {
                return mData;
            }
        }
        /// <summary>
        /// 最小モジュール(短辺) 幅を取得します
        /// </summary>
        public int MinModuleWidth
        {
            // After OptimizeSize this holds the width derived from the target width. After an
            // explicit call it holds the value given, raised to at least 1.
            get
            {
                return mMinModuleWidth;
            }
        }
        /// <summary>
        /// 最小モジュール(短辺) ピッチを取得します
        /// </summary>
        public int MinModulePitch
        {
            // Derived from the target height in fit mode; otherwise the value given, at least 1.
            get
            {
                return mMinModulePitch;
            }
        }

        /// <summary>
        /// 指定したサイズ内に 2次元シンボルのサイズが収まるようモジュールの幅とピッチを自動的に調整します
        /// </summary>
        /// <param name="size">2次元シンボルを描画する予定のサイズ</param>
        /// <returns>調整結果</returns>
        public bool OptimizeSize(Size size)
        {
            // Zero width and pitch select fit mode, and a null Graphics means nothing is painted.
            // The returned size is that of the render at width and pitch 1, so true means encoding
            // succeeded and the fitted values are stored.
            Size symbolSize = Draw(0, 0, size, null, Color.Black);
            return !symbolSize.IsEmpty;
        }
        /// <summary>
        /// 指定したモジュールの幅とピッチから、2次元シンボルを描画した場合のサイズを取得します
        /// </summary>
        /// <param name="minModuleWidth">モジュール(短辺) 幅</param>
        /// <param name="minModulePitch">モジュール(短辺) ピッチ</param>
        /// <returns>2次元シンボルのサイズ</returns>
        public Size GetDrawingSize(int minModuleWidth, int minModulePitch)
        {
            // Non-positive values are rejected because the private Draw reads them as fit mode.
            // With Size.Empty as the target, that would reset the stored width and pitch to 1.
            if (minModuleWidth <= 0 || minModulePitch <= 0)
            {
                return Size.Empty;
            }

            // With a null Graphics, the bitmap is built or reused and only its pixel size is
            // returned.
            return Draw(minModuleWidth, minModulePitch, Size.Empty, null, Color.Black);
        }

        /// <summary>
        /// 指定したモジュールの幅とピッチから、2次元シンボルを描画して
        /// 指定したグラフィックスから2次元シンボルを描画します
        /// </summary>
        /// <param name="minModuleWidth">モジュール(短辺) 幅</param>
        /// <param name="minModulePitch">モジュール(短辺) ピッチ</param>
        /// <param name="g">グラフィックス</param>
        /// <param name="foreColor">前景色</param>
        /// <returns>成功の場合は true</returns>
        public bool Draw(int minModuleWidth, int minModulePitch, Graphics g, Color foreColor)
        {
            // Same guard as GetDrawingSize, so an explicit draw never falls into fit mode.
            if (minModuleWidth <= 0 || minModulePitch <= 0)
            {
                return false;
            }

            return !Draw(minModuleWidth, minModulePitch, Size.Empty, g, foreColor).IsEmpty;
        }

        /// <summary>
        /// 2次元シンボルを指定したサイズに描画するようにモジュール(短辺) 幅とピッチを調整した後、
        /// 指定したグラフィックスから2次元シンボルを描画します
        /// </summary>
        /// <param name="minModuleWidth">モジュール(短辺) 幅</param>
        /// <param name="minModulePitch">モジュール(短辺) ピッチ</param>
        /// <param name="size">2次元シンボルを描画するサイズ</param>
        /// <param name="g">グラフィックス</param>
        /// <param name="foreColor">前景色</param>
        /// <returns>2次元シンボルのサイズ 描画に失敗した場合は Drawing.Size.Empty</returns>
        private Size Draw(int minModuleWidth, int minModulePitch, Size size, Graphics g, Color foreColor)
        {
            // In fit mode the cached bitmap is always dropped, because the measurement must be
            // taken at width and pitch 1.
            if (minModuleWidth <= 0 || minModulePitch <= 0)
            {
                mSymbolBitmap?.Dispose();
                mSymbolBitmap = null;
            }
            else if (minModuleWidth != mMinModuleWidth || minModulePitch != mMinModulePitch)
            {
                // A bitmap rendered for another width or pitch no longer matches, so it is
                // released before a new render.
                mSymbolBitmap?.Dispose();
                mSymbolBitmap = null;
            }

            // Stored values are at least 1. In fit mode this makes the measuring render use 1 and
            // 1.
            mMinModuleWidth = Math.Max(1, minModuleWidth);
            mMinModulePitch = Math.Max(1, minModulePitch);
            // The engine reports the size only as a result of drawing. So a first render into a
            // 1×1 bitmap gives the size, and a second render fills a bitmap of exactly that size.
            if (mSymbolBitmap == null)
            {
                Size localSize;
                using (var b = new Bitmap(1, 1, PixelFormat.Format24bppRgb))
                {
                    using (var g2 = Graphics.FromImage(b))
                    {
                        localSize = this.Draw(mMinModuleWidth, mMinModulePitch, g2);
                    }
                }
                // A failed encode arrives as Size.Empty. The cache stays empty and the next call
                // retries.
                if (localSize.IsEmpty)
                {
                    return Size.Empty;
                }

                mSymbolBitmap = new Bitmap(localSize.Width, localSize.Height, PixelFormat.Format24bppRgb);
                using (var g2 = Graphics.FromImage(mSymbolBitmap))
                {
                    localSize = this.Draw(mMinModuleWidth, mMinModulePitch, g2);
                }
                // If the second render fails, the bitmap is released so that an undrawn image is
                // not cached.
                if (localSize.IsEmpty)
                {
                    mSymbolBitmap?.Dispose();
                    mSymbolBitmap = null;
                    return Size.Empty;
                }
            }

            if (g != null)
            {
                var imageAttributes = new ImageAttributes();
                // Exactly white pixels become transparent and exactly black pixels take foreColor.
                // Other colors pass unchanged.
                var map1 = new ColorMap { OldColor = Color.White, NewColor = Color.Transparent };
                var map2 = new ColorMap { OldColor = Color.Black, NewColor = foreColor };
                var colorMap = new ColorMap[] { map1, map2 };
                imageAttributes.SetRemapTable(colorMap, ColorAdjustType.Bitmap);
                // Source and destination have the same size, so the bitmap is drawn unscaled at
                // the origin of g.
                var dstRectangle = new Rectangle(0, 0, mSymbolBitmap.Width, mSymbolBitmap.Height);
                g.DrawImage(mSymbolBitmap,
                            dstRectangle,
                            0, 0, mSymbolBitmap.Width, mSymbolBitmap.Height,
                            GraphicsUnit.Pixel,
                            imageAttributes);
                // ImageAttributes wraps a native GDI+ object, so it is disposed after each draw.
                imageAttributes.Dispose();
            }

            // In fit mode, the width comes from the target width and the pitch from the target
            // height, each divided by the measured size, rounded down and kept at least 1.
            // Example: a symbol measuring 100×40 with a 300×120 target gives width 3 and pitch 3;
            // a 250×70 target gives 2 and 1.
            if (minModuleWidth <= 0)
            {
                minModuleWidth = size.Width / mSymbolBitmap.Width;
                minModuleWidth = Math.Max(1, minModuleWidth);
            }
            if (minModulePitch <= 0)
            {
                minModulePitch = size.Height / mSymbolBitmap.Height;
                minModulePitch = Math.Max(1, minModulePitch);
            }

            // The size is read before the cache may be dropped. In fit mode it is the size at 1
            // and 1, not the size the new values produce.
            var result = mSymbolBitmap.Size;
            // If the derived value differs from the one just rendered, it is stored and the bitmap
            // is discarded, so the next call renders at it. With explicit values both sides are
            // equal and the bitmap stays cached.
            if (mMinModuleWidth != minModuleWidth)
            {
                mMinModuleWidth = minModuleWidth;
                mSymbolBitmap?.Dispose();
                mSymbolBitmap = null;
            }
            if (mMinModulePitch != minModulePitch)
            {
                mMinModulePitch = minModulePitch;
                mSymbolBitmap?.Dispose();
                mSymbolBitmap = null;
            }

            return result;
        }

        /// <summary>
        /// 2次元シンボルを導出して DC に描画し、描画サイズを返します
        /// </summary>
        /// <param name="minModuleWidth">モジュール(短辺) 幅</param>
        /// <param name="minModulePitch">モジュール(短辺) ピッチ</param>
        /// <param name="g">グラフィックス</param>
        /// <returns>2次元シンボルのサイズ 描画に失敗した場合は Drawing.Size.Empty</returns>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        unsafe private Size Draw(int minModuleWidth, int minModulePitch, Graphics g)
        {
            // Fills PDFS from the stored settings, pins the data and calls PDF_Encode with g's
            // device context. The encoder draws there and writes the size into rs.
            PDFS pdf;
            // Module width goes to Minm and module pitch to Minp, both narrowed to short, so only
            // values up to 32767 pass unchanged.
            pdf.Minm = (short)minModuleWidth;                    /* 短辺最小寸法     */
            pdf.Minp = (short)minModulePitch;                    /* 長辺最小寸法     */
            // Error-correction level, data codeword count and row count are passed as stored,
            // narrowed to short, with no range check in this method.
            pdf.Ecc = (short)mSecurityLevel;                     /* 誤り訂正レベル   */
            pdf.Dcw = (short)mDataCodeWord;                      /* データCW数       */
            pdf.Smw = (short)mSymbolLineCount;                   /* シンボル行数     */

            // Each boolean setting becomes a 0 or 1 short flag: reduced here, binary mode further
            // below.
            if (mReduced)
            {
                pdf.Cds = 1;                                 /* 短縮             */
            }
            else
            {
                pdf.Cds = 0;                                 /*  no short        */
            }

            // The enum is int-based, so any value cast into SymbolTypes that is not one of its
            // members reaches default. It throws before the device context is taken.
            switch (mSymbolType)
            {
                case SymbolTypes.Pdf417:
                    pdf.Micro = 0;                               /*  no micro pdf    */
                    break;
                case SymbolTypes.MicroPdf417:
                    pdf.Micro = 1;                               /*  micro pdf       */
                    break;
                default:
                    throw new InvalidOperationException();
            }

            if (mBinaryMode)
            {
                pdf.Binary = 1;                              /*  binary          */
            }
            else
            {
                pdf.Binary = 0;                              /*  no binary       */
            }

            Size size = new Size();
            // While the HDC is held, g must not be used for GDI+ drawing. The finally block
            // releases it on every path, including a throw.
            var hDC = g.GetHdc();

            try
            {
                // Data is passed as stored, with no padding or prefix. An empty array is swapped
                // for a one-byte zero buffer because pinning an empty array yields a null pointer.
                var dtp = this.mData;
                if (dtp.Length <= 0)
                {
                    dtp = new byte[1];
                    dtp[0] = 0;
                }

                // The buffer stays pinned only inside this block, so the GC cannot move it while
                // the engine reads through pdf.dtp.
                fixed (byte* fixed_dtp = dtp)
                {
                    pdf.dtp = fixed_dtp;                         /* データポインター */
                    // The length comes from mData, not from dtp, so empty data is passed with
                    // length 0 despite the one-byte buffer. Only lengths up to 32767 survive the
                    // cast.
                    pdf.len = (short)this.mData.Length;          /* データ長         */

                    int ret;
                    RSIZE rs = new RSIZE();

                    if (fixed_dtp == null)
                    {
                        ret = (-1);
                    }
                    else
                    {
                        // Any exception from the native call becomes -1, so the method returns
                        // Size.Empty instead of throwing. Under .NET Framework the attribute on
                        // this method extends this to corrupted-state exceptions.
                        try
                        {
                            ret = PDF_Encode(hDC, &pdf, &rs);          /* Call Engine      */
                        }
                        catch
                        {
                            ret = (-1);
                        }
                    }

                    // Only result 0 counts as success. Otherwise size stays (0, 0), which callers
                    // read as failure through IsEmpty.
                    if (ret == 0)
                    {
                        size.Width = rs.width;
                        size.Height = rs.height;
                    }
                }
            }
            finally
            {
                g.ReleaseHdc(hDC);
            }

            return size;
        }
    }
}
