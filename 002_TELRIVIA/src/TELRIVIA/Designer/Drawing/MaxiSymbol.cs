/*
 * Renders a MaxiCode symbol through the native MAXI_Encode function and paints it onto a caller's
 * Graphics. Mode, postal code, service class, country code and data are set at construction and
 * copied into a MAXI struct for each native call, with both buffers pinned. The engine draws into
 * a device context and reports the symbol size. The private Draw renders twice, first into a 1×1
 * bitmap to learn the size and then into a bitmap of that size, and keeps the result in
 * mSymbolBitmap. No size parameter exists here, so once a render has been cached, later
 * GetDrawingSize and Draw calls reuse it.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace Telrivia.Designer.Drawing
{
    /// <summary>
    /// MaxiCode 2次元シンボル
    /// </summary>
    public partial class MaxiSymbol
    {
        /// <summary>
        /// モードタイプ
        /// </summary>
        public enum ModeTypes : int
        {
            /// <summary>
            /// 配送数字
            /// </summary>
            DeliveryNumeric = 2,
            /// <summary>
            /// 配送英数字
            /// </summary>
            DeliveryAlphaNumeric = 3,
            /// <summary>
            /// スタンダード
            /// </summary>
            Standard = 4,
            /// <summary>
            /// リーダ（読み取り機）
            /// </summary>
            Reader = 6
        }

        /// <summary>
        /// モード
        /// </summary>
        private ModeTypes mMode;
        /// <summary>
        /// 郵便コード
        /// </summary>
        private byte[] mPostCode;
        /// <summary>
        /// サービスクラス
        /// </summary>
        private int mServiceClass;
        /// <summary>
        /// 国コード
        /// </summary>
        private int mCountryCode;
        /// <summary>
        /// データ
        /// </summary>
        private byte[] mData;

        /// <summary>
        /// シンボルビットマップ
        /// </summary>
        private Bitmap mSymbolBitmap;

        /// <summary>
        /// MAXI構造体
        /// </summary>
        public struct MAXI
        {
            /// <summary>
            /// シンボルナンバー
            /// </summary>
            public short Symnum;
            /// <summary>
            /// 合計シンボル数
            /// </summary>
            public short Numsym;
            /// <summary>
            /// モード
            /// </summary>
            public short Md;
            /// <summary>
            /// 郵便コードポインター
            /// </summary>
            public unsafe byte* Pcode;
            /// <summary>
            /// サービスクラス
            /// </summary>
            public short Class;
            /// <summary>
            /// 国コード
            /// </summary>
            public short Ccode;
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
        /// MAXI導出メソッド
        /// </summary>
        /// <param name="HDC">デバイスコンテキスト</param>
        /// <param name="maxi">MAXI構造体</param>
        /// <param name="rs">サイズ情報構造体</param>
        /// <returns>処理結果</returns>
        [DllImport("BCD32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern short MAXI_Encode(IntPtr HDC, MAXI* maxi, RSIZE* rs);

        /// <summary>
        /// MaxiSymbolクラスの新しいインスタンスを初期化します
        /// </summary>
        /// <param name="mode">モード</param>
        /// <param name="postCode">郵便コード</param>
        /// <param name="serviceClass">サービスクラス</param>
        /// <param name="countryCode">国コード</param>
        /// <param name="data">データ</param>
        public MaxiSymbol(ModeTypes mode, byte[] postCode, int serviceClass, int countryCode, byte[] data)
        {
            mMode = mode;
            mPostCode = postCode;

            // A null postal code becomes an empty array. The native step then sends a single zero
            // byte in its place, since MAXI carries no length for the postal code.
            if (mPostCode == null)
            {
                mPostCode = new byte[0];
            }

            mServiceClass = serviceClass;
            mCountryCode = countryCode;
            // The array is stored by reference. Once a render has been cached, later changes the
            // caller makes to it do not show in drawings.
            mData = data;

            // A null argument becomes an empty array, so the native step can read Length without a
            // null check.
            if (mData == null)
            {
                mData = new byte[0];
            }
        }

        /// <summary>
        /// モードタイプを取得します
        /// </summary>
        public ModeTypes Mode
        {
            get
            {
                return mMode;
            }
        }
        /// <summary>
        /// 郵便コードを取得します
        /// </summary>
        public byte[] PostCode
        {
            get
            {
                return mPostCode;
            }
        }
        /// <summary>
        /// サービスクラスを取得します
        /// </summary>
        public int ServiceClass
        {
            get
            {
                return mServiceClass;
            }
        }
        /// <summary>
        /// 国コードを取得します
        /// </summary>
        public int CountryCode
        {
            get
            {
                return mCountryCode;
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
        /// 2次元シンボルを描画した場合のサイズを取得します
        /// </summary>
        /// <returns>2次元シンボルのサイズ</returns>
        public Size GetDrawingSize()
        {
            // With a null Graphics, the bitmap is built or reused and only its pixel size is
            // returned. Size.Empty signals that encoding failed.
            return Draw(Size.Empty, null, Color.Black);
        }

        /// <summary>
        /// 指定したグラフィックスから2次元シンボルを描画します
        /// </summary>
        /// <param name="g">グラフィックス</param>
        /// <param name="foreColor">前景色</param>
        /// <returns>成功の場合は true</returns>
        public bool Draw(Graphics g, Color foreColor)
        {
            // Returns true when a symbol bitmap exists, either cached or newly built, and has been
            // painted in foreColor.
            return !Draw(Size.Empty, g, foreColor).IsEmpty;
        }

        /// <summary>
        /// 2次元シンボルを指定したサイズに描画するように指定したグラフィックスから2次元シンボルを描画します
        /// </summary>
        /// <param name="size">2次元シンボルを描画するサイズ</param>
        /// <param name="g">グラフィックス</param>
        /// <param name="foreColor">前景色</param>
        /// <returns>2次元シンボルのサイズ 描画に失敗した場合は Drawing.Size.Empty</returns>
        private Size Draw(Size size, Graphics g, Color foreColor)
        {
            // The bitmap is built only while the cache is empty. Nothing in this method rebuilds
            // it once it exists.
            if (mSymbolBitmap == null)
            {
                Size localSize;
                // The engine reports the size only as a result of drawing, hence a throwaway 1×1
                // measuring render before the sized bitmap is allocated and drawn again.
                using (var b = new Bitmap(1, 1, PixelFormat.Format24bppRgb))
                {
                    using (var g2 = Graphics.FromImage(b))
                    {
                        localSize = this.Draw(g2);
                    }
                }
                // A failed encode returns Size.Empty and leaves the cache empty, so the next call
                // retries.
                if (localSize.IsEmpty)
                {
                    return Size.Empty;
                }

                mSymbolBitmap = new Bitmap(localSize.Width, localSize.Height, PixelFormat.Format24bppRgb);
                using (var g2 = Graphics.FromImage(mSymbolBitmap))
                {
                    localSize = this.Draw(g2);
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
                // Pixels of other colors pass unchanged.
                var map1 = new ColorMap { OldColor = Color.White, NewColor = Color.Transparent };
                var map2 = new ColorMap { OldColor = Color.Black, NewColor = foreColor };
                var colorMap = new ColorMap[] { map1, map2 };
                imageAttributes.SetRemapTable(colorMap, ColorAdjustType.Bitmap);
                // Source and destination have the same size, so the image is drawn unscaled at the
                // origin of g.
                var dstRectangle = new Rectangle(0, 0, mSymbolBitmap.Width, mSymbolBitmap.Height);
                g.DrawImage(mSymbolBitmap,
                            dstRectangle,
                            0, 0, mSymbolBitmap.Width, mSymbolBitmap.Height,
                            GraphicsUnit.Pixel,
                            imageAttributes);
                // ImageAttributes wraps a native GDI+ object, so it is disposed after each draw.
                imageAttributes.Dispose();
            }

            return mSymbolBitmap.Size;
        }

        /// <summary>
        /// 2次元シンボルを導出して DC に描画し、描画サイズを返します
        /// </summary>
        /// <param name="g">グラフィックス</param>
        /// <returns>2次元シンボルのサイズ 描画に失敗した場合は Drawing.Size.Empty</returns>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        unsafe private Size Draw(Graphics g)        /* DC and Size       */
        {
            // Builds MAXI from the stored fields, pins the postal code and data buffers, and calls
            // MAXI_Encode with g's device context. The encoder draws there and writes the size
            // into rs.
            MAXI maxi;
            maxi.Symnum = 1;                                     /* シンボルナンバー */
            maxi.Numsym = 1;                                     /* 合計シンボル数   */
            // Mode values (2, 3, 4, 6) are passed as their numbers. Service class and country code
            // are narrowed to short, so only values up to 32767 pass unchanged.
            maxi.Md = (short)mMode;                              /* モード           */
            maxi.Class = (short)mServiceClass;                    /* サービスクラス   */
            maxi.Ccode = (short)mCountryCode;                     /* 国コード         */

            Size size = new Size();
            // While the HDC is held, g must not be used for GDI+ drawing. The finally block
            // releases it on every path.
            var hDC = g.GetHdc();

            try
            {
                var pcode = this.mPostCode;
                // Pinning an empty array gives a null pointer, so an empty postal code is sent as
                // one zero byte.
                if (pcode.Length <= 0)
                {
                    pcode = new byte[1];
                    pcode[0] = 0;
                }

                var dtp = this.mData;
                // Empty data is handled the same way, as a one-byte zero buffer, but its declared
                // length stays 0 because len is taken from mData below.
                if (dtp.Length <= 0)
                {
                    dtp = new byte[1];
                    dtp[0] = 0;
                }

                // Both buffers stay pinned only for the native call, so the GC cannot move them
                // while the engine reads through the pointers.
                fixed (byte* fixed_pCode = pcode, fixed_dtp = dtp)
                {
                    maxi.Pcode = fixed_pCode;                    /* 郵便コードポインター */
                    maxi.dtp = fixed_dtp;                        /* データポインター */
                    // The length comes from mData, not from dtp, so the one-byte buffer for empty
                    // data is passed with length 0. Only lengths up to 32767 survive the cast.
                    maxi.len = (short)this.mData.Length;          /* データ長         */

                    int ret;
                    RSIZE rs = new RSIZE();

                    if (fixed_dtp == null)
                    {
                        ret = (-1);
                    }
                    else
                    {
                        // Any exception from the native call becomes -1. Under .NET Framework the
                        // attribute on this method lets the catch also receive corrupted-state
                        // exceptions.
                        try
                        {
                            ret = MAXI_Encode(hDC, &maxi, &rs);           /* Call Engine      */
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
