/*
 * Renders a DataMatrix or GS1 DataMatrix symbol through the native DATA_Encode function and paints
 * it onto a caller's Graphics. Each public call goes through the private five-argument Draw, which
 * keeps one rendered bitmap in mSymbolBitmap for the current pair of cell sizes. To build that
 * bitmap, the three-argument Draw fills a DTCS struct from the stored settings and padded data,
 * pins the buffer and lets the engine draw into a device context and report the symbol size.
 * Passing zero cell sizes, as OptimizeSize does, selects fit mode: the symbol is measured at cell
 * size 1 and the cell sizes that fit the target are stored in mHorizontalCellSize and
 * mVerticalCellSize for later calls. Painting maps white pixels to transparent and black pixels to
 * the requested color.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace Telrivia.Designer.Drawing
{
    /// <summary>
    /// DataMatrix 2次元シンボル
    /// </summary>
    public partial class DataMatrixSymbol
    {
        /// <summary>
        /// 記号種別
        /// </summary>
        public enum SymbolTypes : int
        {
            /// <summary>
            /// DataMatrixECC200
            /// </summary>
            DataMatrixECC200,
            /// <summary>
            /// GS1DataMatrix
            /// </summary>
            GS1DataMatrix,
        }

        /// <summary>
        /// 記号種別
        /// </summary>
        private SymbolTypes mSymbolType;
        /// <summary>
        /// 1行当たりのセル数
        /// </summary>
        private int mCellsPerLine;
        /// <summary>
        /// セル行数
        /// </summary>
        private int mCellLineCount;
        /// <summary>
        /// データ
        /// </summary>
        private byte[] mData;

        /// <summary>
        /// 最小データ長
        /// </summary>
        private int mMinDataLength;
        /// <summary>
        /// 水平セルサイズ
        /// </summary>
        private int mHorizontalCellSize;
        /// <summary>
        /// 垂直セルサイズ
        /// </summary>
        private int mVerticalCellSize;

        /// <summary>
        /// シンボルビットマップ
        /// </summary>
        private Bitmap mSymbolBitmap;

        /// <summary>
        /// DTCS構造体
        /// </summary>
        private struct DTCS
        {
            /// <summary>
            /// 自動判定
            /// </summary>
            public short Fid;
            /// <summary>
            /// ECCコード
            /// </summary>
            public short Ecc;
            /// <summary>
            /// 水平セルサイズ
            /// </summary>
            public short Hcel;
            /// <summary>
            /// 垂直セルサイズ
            /// </summary>
            public short Pcel;
            /// <summary>
            /// 行毎セル列数指定
            /// </summary>
            public short Celc;
            /// <summary>
            /// 列数行指定
            /// </summary>
            public short Cell;
            /// <summary>
            /// 鏡像状態
            /// </summary>
            /// <remarks>
            /// 0..通常
            /// 1..左右反転
            ///</remarks>
            public short Mirr;
            /// <summary>
            /// マージン
            /// </summary>
            /// <remarks>
            /// 0..無
            /// 1..有
            /// </remarks>
            public short Gcel;
            /// <summary>
            /// GS1対応
            /// </summary>
            /// <remarks>
            /// 0..無
            /// 1..有
            /// </remarks>
            public short GS1Enable;
            /// <summary>
            /// データポインター
            /// </summary>
            public unsafe byte* dtp;
            /// <summary>
            /// データ長
            /// </summary>
            public short len;
        };

        /// <summary>
        /// サイズ情報構造体
        /// </summary>
        private struct RSIZE
        {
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
        /// 導出メソッド
        /// </summary>
        /// <param name="HDC">デバイスコンテキスト</param>
        /// <param name="dtc">DTCS構造体</param>
        /// <param name="rs">サイズ情報構造体</param>
        /// <returns>処理結果</returns>
        [DllImport("BCD32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern short DATA_Encode(IntPtr HDC, DTCS* dtc, RSIZE* rs);

        /// <summary>
        /// DataMatrixSymbolクラスの新しいインスタンスを初期化します
        /// </summary>
        /// <param name="symbolType">記号種別</param>
        /// <param name="cellsPerLine">1行当たりのセル数</param>
        /// <param name="cellLineCount">セル行数</param>
        /// <param name="data">データ</param>
        /// <param name="minDataLength">最小データ長</param>
        public DataMatrixSymbol
            (SymbolTypes symbolType, int cellsPerLine, int cellLineCount,
             byte[] data, int minDataLength)
        {
            mSymbolType = symbolType;
            mCellsPerLine = cellsPerLine;
            mCellLineCount = cellLineCount;
            // The array is stored by reference. Changes the caller makes to it later reach the
            // next native render, but not a bitmap that is already cached for the same cell sizes.
            mData = data;

            // A null argument becomes an empty array, so the length reads in the native step need
            // no null check. Empty data then ends up as zero padding, or as a single zero byte
            // when no minimum length is set.
            if (mData == null)
            {
                mData = new byte[0];
            }

            // This is the minimum byte count handed to the encoder. Shorter data is padded with
            // zero bytes up to this length; zero or a negative value means no padding.
            mMinDataLength = minDataLength;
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
        /// 1行当たりのセル数を取得します
        /// </summary>
        public int CellsPerLine
        {
            get
            {
                return mCellsPerLine;
            }
        }
        /// <summary>
        /// セル行数を取得します
        /// </summary>
        public int CellLineCount
        {
            get
            {
                return mCellLineCount;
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
        /// 最小データ長を取得します
        /// </summary>
        public int MinDataLength
        {
            get
            {
                return mMinDataLength;
            }
        }
        /// <summary>
        /// 水平セルサイズを取得します
        /// </summary>
        public int HorizontalCellSize
        {
            // After OptimizeSize this holds the fitted value derived from the target size. After
            // an explicit draw it holds the value given, raised to at least 1.
            get
            {
                return mHorizontalCellSize;
            }
        }
        /// <summary>
        /// 垂直セルサイズを取得します
        /// </summary>
        public int VerticalCellSize
        {
            get
            {
                return mVerticalCellSize;
            }
        }

        /// <summary>
        /// 指定したサイズ内に 2次元シンボルのサイズが収まるようモジュールサイズを自動的に調整します
        /// </summary>
        /// <param name="size">2次元シンボルを描画する予定のサイズ</param>
        /// <returns>調整結果</returns>
        public bool OptimizeSize(Size size)
        {
            // Zero cell sizes select fit mode, and a null Graphics means nothing is painted. The
            // size returned is that of the render at cell size 1, so true means the encoding
            // succeeded and the fitted cell sizes have been stored.
            Size symbolSize = Draw(0, 0, size, null, Color.Black);
            return !symbolSize.IsEmpty;
        }
        /// <summary>
        /// 指定したモジュールサイズから、2次元シンボルを描画した場合のサイズを取得します
        /// </summary>
        /// <param name="horizontalCellSize">水平セルサイズ</param>
        /// <param name="verticalCellSize">垂直セルサイズ</param>
        /// <returns>2次元シンボルのサイズ</returns>
        public Size GetDrawingSize(int horizontalCellSize, int verticalCellSize)
        {
            // Non-positive sizes are rejected here because the private Draw reads them as fit
            // mode. With Size.Empty as the target, fit mode would reset both stored cell sizes to
            // 1 (0 divided by the width is 0, then raised to 1).
            if (horizontalCellSize <= 0 || verticalCellSize <= 0)
            {
                return Size.Empty;
            }

            // With a null Graphics, the bitmap is only built or reused, and its pixel size is
            // returned. Size.Empty means the encoding failed.
            return Draw(horizontalCellSize, verticalCellSize, Size.Empty, null, Color.Black);
        }

        /// <summary>
        /// 指定したモジュールサイズから、2次元シンボルを描画して
        /// 指定したグラフィックスから2次元シンボルを描画します
        /// </summary>
        /// <param name="horizontalCellSize">水平セルサイズ</param>
        /// <param name="verticalCellSize">垂直セルサイズ</param>
        /// <param name="g">グラフィックス</param>
        /// <param name="foreColor">前景色</param>
        /// <returns>成功の場合は true</returns>
        public bool Draw(int horizontalCellSize, int verticalCellSize, Graphics g, Color foreColor)
        {
            // Same guard as GetDrawingSize, so an explicit draw can never fall into fit mode.
            if (horizontalCellSize <= 0 || verticalCellSize <= 0)
            {
                return false;
            }

            return !Draw(horizontalCellSize, verticalCellSize, Size.Empty, g, foreColor).IsEmpty;
        }

        /// <summary>
        /// 2次元シンボルを指定したサイズに描画するようモジュールサイズを調整した後、
        /// 指定したグラフィックスから2次元シンボルを描画します
        /// </summary>
        /// <param name="horizontalCellSize">水平セルサイズ</param>
        /// <param name="verticalCellSize">垂直セルサイズ</param>
        /// <param name="size">2次元シンボルを描画するサイズ</param>
        /// <param name="g">グラフィックス</param>
        /// <param name="foreColor">前景色</param>
        /// <returns>2次元シンボルのサイズ 描画に失敗した場合は Drawing.Size.Empty</returns>
        private Size Draw(int horizontalCellSize, int verticalCellSize, Size size, Graphics g, Color foreColor)
        {
            // In fit mode the cached bitmap is always dropped, because the measurement below has
            // to be taken at cell size 1.
            if (horizontalCellSize <= 0 || verticalCellSize <= 0)
            {
                mSymbolBitmap?.Dispose();
                mSymbolBitmap = null;
            }
            else if (horizontalCellSize != mHorizontalCellSize || verticalCellSize != mVerticalCellSize)
            {
                // A bitmap rendered for other cell sizes no longer matches, so it is released
                // before a new one is made.
                mSymbolBitmap?.Dispose();
                mSymbolBitmap = null;
            }

            // Stored cell sizes are at least 1. In fit mode this makes the measuring render run at
            // cell size 1.
            mHorizontalCellSize = Math.Max(1, horizontalCellSize);
            mVerticalCellSize = Math.Max(1, verticalCellSize);
            // The engine reports the symbol size only as a result of drawing. So a first render
            // into a throwaway 1×1 bitmap yields the size, and a second render fills a bitmap of
            // exactly that size.
            if (mSymbolBitmap == null)
            {
                Size localSize;
                using (var b = new Bitmap(1, 1, PixelFormat.Format24bppRgb))
                {
                    using (var g2 = Graphics.FromImage(b))
                    {
                        localSize = this.Draw(mHorizontalCellSize, mVerticalCellSize, g2);
                    }
                }
                // A failed encode (non-zero result or an exception in the native call) arrives as
                // Size.Empty. The cache stays empty, so the next call tries again.
                if (localSize.IsEmpty)
                {
                    return Size.Empty;
                }

                mSymbolBitmap = new Bitmap(localSize.Width, localSize.Height, PixelFormat.Format24bppRgb);
                using (var g2 = Graphics.FromImage(mSymbolBitmap))
                {
                    localSize = this.Draw(mHorizontalCellSize, mVerticalCellSize, g2);
                }
                // The second render can still fail. The bitmap is then released so that an undrawn
                // image is not kept as the cache.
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
                // Only exactly white pixels become transparent and only exactly black pixels take
                // foreColor, so the symbol can be laid over other content in any color. Pixels of
                // any other color are drawn unchanged.
                var map1 = new ColorMap { OldColor = Color.White, NewColor = Color.Transparent };
                var map2 = new ColorMap { OldColor = Color.Black, NewColor = foreColor };
                var colorMap = new ColorMap[] { map1, map2 };
                imageAttributes.SetRemapTable(colorMap, ColorAdjustType.Bitmap);
                // Source and destination have the same pixel size, so the bitmap is drawn unscaled
                // at the origin of g's current coordinate space.
                var dstRectangle = new Rectangle(0, 0, mSymbolBitmap.Width, mSymbolBitmap.Height);
                g.DrawImage(mSymbolBitmap,
                            dstRectangle,
                            0, 0, mSymbolBitmap.Width, mSymbolBitmap.Height,
                            GraphicsUnit.Pixel,
                            imageAttributes);
                // ImageAttributes wraps a native GDI+ object, so it is disposed after each draw.
                imageAttributes.Dispose();
            }

            // In fit mode, the target width divided by the width at cell size 1 gives the new cell
            // size, rounded down and kept at least 1. Example: a 24×24 symbol and a 200×100 target
            // give 200/24 = 8 horizontally and 100/24 = 4 vertically.
            if (horizontalCellSize <= 0)
            {
                horizontalCellSize = size.Width / mSymbolBitmap.Width;
                horizontalCellSize = Math.Max(1, horizontalCellSize);
            }
            if (verticalCellSize <= 0)
            {
                verticalCellSize = size.Height / mSymbolBitmap.Height;
                verticalCellSize = Math.Max(1, verticalCellSize);
            }

            // The size is read before the cache may be dropped below. In fit mode it is the size
            // at cell size 1, not the size the new cell sizes will produce.
            var result = mSymbolBitmap.Size;
            // If the derived value differs from the one just rendered, it is stored and the bitmap
            // is discarded, so the next call renders at the new size. In the example above, 1
            // becomes 8 and 4. With explicit sizes both sides are equal and the bitmap stays
            // cached, as it also does when a target smaller than twice the symbol keeps cell size
            // 1.
            if (mHorizontalCellSize != horizontalCellSize)
            {
                mHorizontalCellSize = horizontalCellSize;
                mSymbolBitmap?.Dispose();
                mSymbolBitmap = null;
            }
            if (mVerticalCellSize != verticalCellSize)
            {
                mVerticalCellSize = verticalCellSize;
                mSymbolBitmap?.Dispose();
                mSymbolBitmap = null;
            }

            return result;
        }

        /// <summary>
        /// 2次元シンボルを導出して DC に描画し、描画サイズを返します
        /// </summary>
        /// <param name="horizontalCellSize">水平セルサイズ</param>
        /// <param name="verticalCellSize">垂直セルサイズ</param>
        /// <param name="g">グラフィックス</param>
        /// <returns>2次元シンボルのサイズ 描画に失敗した場合は Drawing.Size.Empty</returns>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        unsafe private Size Draw(int horizontalCellSize, int verticalCellSize, Graphics g)
        {
            // Fills DTCS from the stored settings, builds the data buffer, pins it and calls
            // DATA_Encode with the device context of g. The encoder draws into that context and
            // writes the symbol size into rs.
            DTCS dtc;
            dtc.Fid = 1;                                /* 自動判定         */
            dtc.Ecc = 26;                               /* ECCコード        */
            // Cell sizes and counts are narrowed to short, as DTCS declares them, so only values
            // up to 32767 pass unchanged.
            dtc.Hcel = (short)horizontalCellSize;        /* 水平セルサイズ   */
            dtc.Pcel = (short)verticalCellSize;          /* 垂直セルサイズ   */
            dtc.Celc = (short)mCellsPerLine;             /* 行毎セル列数指定 */
            dtc.Cell = (short)mCellLineCount;            /* 列数行指定       */

            dtc.Mirr = 0;                               /* 鏡像状態         */
            dtc.Gcel = 1;                               /* マージン         */

            // The enum is int-based, so any value cast into SymbolTypes that is not one of its two
            // members reaches default. It throws before the device context is taken.
            switch (mSymbolType)
            {
                case SymbolTypes.DataMatrixECC200:
                    dtc.GS1Enable = 0;                      /* GS1対応          */
                    break;
                case SymbolTypes.GS1DataMatrix:
                    dtc.GS1Enable = 1;                      /* GS1対応          */
                    break;
                default:
                    throw new InvalidOperationException();
            }

            Size size = new Size();
            // While the HDC is held, g must not be used for GDI+ drawing. The finally block
            // releases it even when encoding fails or throws.
            var hDC = g.GetHdc();

            try
            {
                // The buffer length is the larger of the data length and the minimum. New arrays
                // are zero-filled, so shorter data gets trailing zero bytes. Example: 5 data bytes
                // with a minimum of 8 give 8 bytes, the last 3 of them zero.
                int alen = Math.Max(this.mData.Length, this.mMinDataLength);
                byte[] dtp;
                if (this.mSymbolType == SymbolTypes.GS1DataMatrix)
                {
                    // GS1 mode puts a two-byte prefix ahead of the data and counts it in the
                    // length. With the example above, alen becomes 10: the prefix, 5 data bytes
                    // and 3 zeros.
                    alen += 2;
                    dtp = new byte[alen];
                    dtp[0] = 0x1B;                              /* シーケンス(GS1)  */
                    dtp[1] = 0x31;
                    // The copy is skipped for empty data, so only the zero-filled buffer, or the
                    // prefix followed by zeros, is sent.
                    if (this.mData.Length > 0)
                    {
                        Array.Copy(this.mData, 0, dtp, 2, this.mData.Length);
                    }
                }
                else
                {
                    dtp = new byte[alen];
                    if (this.mData.Length > 0)
                    {
                        Array.Copy(this.mData, 0, dtp, 0, this.mData.Length);
                    }
                }

                // This case is reached only for ECC200 with empty data and a minimum of 0 or less.
                // Pinning an empty array yields a null pointer, so a one-byte zero buffer is
                // pinned instead while len stays 0.
                if (dtp.Length <= 0)
                {
                    dtp = new byte[1];
                    dtp[0] = 0;
                }

                // The buffer stays pinned only inside this block, so the GC cannot move it while
                // the native code reads through dtc.dtp. The pointer must not be used after the
                // block.
                fixed (byte* fixed_dtp = dtp)
                {
                    dtc.dtp = fixed_dtp;                         /* データポインター */
                    // The length comes from alen, not from dtp.Length, so the one-byte buffer
                    // above is passed with length 0. Only lengths up to 32767 survive the cast to
                    // short.
                    dtc.len = (short)alen;                       /* データ長         */

                    int ret;
                    RSIZE rs = new RSIZE();

                    if (fixed_dtp == null)
                    {
                        ret = (-1);
                    }
                    else
                    {
                        // Any exception from the native call is mapped to -1, so the method
                        // returns Size.Empty instead of throwing. Under .NET Framework this
                        // includes corrupted-state exceptions, which the attribute on this method
                        // lets the catch receive.
                        try
                        {
                            ret = DATA_Encode(hDC, &dtc, &rs);         /* Call Engine      */
                        }
                        catch
                        {
                            ret = (-1);
                        }
                    }

                    // Only result 0 counts as success. Otherwise size stays (0, 0), which the
                    // callers test with IsEmpty.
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
