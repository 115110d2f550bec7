/*
 * Gives pixel-level read and write access to a 1-bit indexed Bitmap, and converts 24-bit RGB
 * images to 1 bit in three ways. A Bitmap2 locks the whole bitmap when it is constructed and
 * copies the bits into a managed byte array. GetPixel, SetPixel and Fill all work on that copy,
 * and the bitmap sees the changes only when Dispose copies the array back and unlocks it, so
 * callers must dispose before using the bitmap elsewhere. The static converters read a source's
 * 24bpp bytes, choose black or white for each pixel, and write the result through a Bitmap2
 * wrapped around a new 1bpp destination. Every helper addresses rows the same way for positive and
 * negative strides.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Telrivia.Designer.Drawing
{
    /// <summary>
    /// クラス
    /// </summary>
    public class Bitmap2 : IDisposable
    {
        /// <summary>
        /// 二値化メソッド列挙型
        /// </summary>
        public enum BinarizationMethodTypes
        {
            Inquire = 0,    //  明度
            Threshold = 1,    //  閾値
            ErrorDiffusion = 2,     //  誤差拡散法
        }

        /// <summary>
        /// Set by the first Dispose call, so the copy-back and unlock run at most once.
        /// </summary>
        private bool mDisposed;
        private Bitmap mBitmap;
        /// <summary>
        /// 一時データ
        /// </summary>
        private BitmapData mBitmapData;
        /// <summary>
        /// Managed copy of the locked bits: Height times |Stride| bytes, row padding included, in
        /// memory order starting from the lowest address.
        /// </summary>
        private byte[] mBytesData;
        /// <summary>
        /// True when palette entry 0 is not black; then a clear bit reads as white and a set bit as
        /// black, the reverse of the default mapping.
        /// </summary>
        private bool mReverseBit;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Bitmap2(Bitmap bitmap)
        {
            mDisposed = false;

            mBitmap = bitmap;
            Rectangle bitmapRectangle = new Rectangle(0, 0, mBitmap.Width, mBitmap.Height);
            // The lock is held for the object's whole lifetime and released only in Dispose(true);
            // the bitmap cannot be locked again until then.
            mBitmapData = mBitmap.LockBits(bitmapRectangle, ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);

            // Copying starts at the lowest-addressed row, so the buffer layout matches memory
            // whatever the sign of the stride.
            IntPtr scan0 = GetScanHead(mBitmapData);
            mBytesData = new byte[mBitmapData.Height * Math.Abs(mBitmapData.Stride)];
            Marshal.Copy(scan0, mBytesData, 0, mBytesData.Length);
            // Compares ARGB values so that a palette black with a different name still counts as
            // black.
            mReverseBit = !(mBitmap.Palette.Entries[0].ToArgb() == Color.Black.ToArgb());
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~Bitmap2()
        {
            // The finalizer writes nothing back: the Bitmap may already be finalized, so changes are
            // kept only by an explicit Dispose.
            this.Dispose(false);
        }

        #region IDisposable メンバ

        /// <summary>
        /// Explicit interface implementation, so Dispose can be reached only through an IDisposable
        /// reference or a using statement.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region Dispose
        protected virtual void Dispose(bool disposing)
        {
            // The copy-back runs only once, and only from Dispose; later calls do nothing because
            // mDisposed is set.
            if (disposing && !mDisposed && mBitmapData != null)
            {
                IntPtr scan0 = GetScanHead(mBitmapData);
                // The copy-back must come before UnlockBits, because the locked pointer is not
                // valid after unlocking.
                Marshal.Copy(mBytesData, 0, scan0, mBytesData.Length);

                // Exceptions from UnlockBits are discarded, and mDisposed is still set below.
                try
                {
                    mBitmap.UnlockBits(mBitmapData);
                }
                catch
                {
                }
            }

            mDisposed = true;
        }
        #endregion

        #region 画像操作
        public void Fill(Color color)
        {
            byte bitOn, bitOff;     //  ビットオン(真っ黒)、ビットオフ(真っ白)
            // One byte holds eight pixels, so a whole byte is the colour for all eight: when
            // reversed, black is all bits set (255); otherwise all bits clear (0).
            if (this.mReverseBit)
            {
                bitOn = 255;
                bitOff = 0;
            }
            else
            {
                bitOn = 0;
                bitOff = 255;
            }

            byte bit;
            int lightness = GetLightness(color);
            // Uses the same cut as SetPixel: lightness below 128 counts as black.
            if (lightness < 128)
            {
                bit = bitOn;
            }
            else
            {
                bit = bitOff;
            }

            // Every byte is written, including the padding at the end of each row.
            for (int i = 0, n = mBytesData.Length; i < n; i++)
            {
                mBytesData[i] = bit;
            }
        }

        /// <summary>
        /// Returns only Color.Black or Color.White, read from the managed copy; coordinates are not
        /// range-checked, and an index past the array throws IndexOutOfRangeException.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            int bitmapByteIndex;
            Color color;

            var stride = mBitmapData.Stride;
            if (stride < 0)
            {
                // With a negative stride the buffer begins at the bottom row, so image row y is
                // buffer row Height - y - 1; for example, Height 10 and y 0 gives buffer row 9.
                bitmapByteIndex = (mBitmapData.Height - y - 1) * Math.Abs(stride);
            }
            else
            {
                bitmapByteIndex = y * stride;
            }
            bitmapByteIndex += x / 8;

            byte bit = mBytesData[bitmapByteIndex];
            byte pos = 0x01;
            // Pixels are packed most significant bit first: x 0 gives mask 0x80, and x 9 gives
            // byte 1 with mask 0x40.
            pos <<= 7 - (x % 8);

            if ((bit & pos) == 0)
            {
                if (mReverseBit)
                {
                    color = Color.White;
                }
                else
                {
                    color = Color.Black;
                }
            }
            else
            {
                if (mReverseBit)
                {
                    color = Color.Black;
                }
                else
                {
                    color = Color.White;
                }
            }

            return color;
        }

        /// <summary>
        /// Writes black when the colour's lightness is below 128, otherwise white, and returns the
        /// quantization error as a fraction of 255. The error is 0 to 127/255 for pixels forced to
        /// black and zero or negative for white; for example, lightness 200 becomes white with diff
        /// -55, about -0.216.
        /// </summary>
        public float SetPixel(int x, int y, Color color)
        {
            int bitmapByteIndex;
            int diff;

            var stride = mBitmapData.Stride;
            if (stride < 0)
            {
                bitmapByteIndex = (mBitmapData.Height - y - 1) * Math.Abs(stride);
            }
            else
            {
                bitmapByteIndex = y * stride;
            }
            bitmapByteIndex += x / 8;

            byte bit = mBytesData[bitmapByteIndex];
            byte pos = 0x01;
            pos <<= 7 - (x % 8);

            int lightness = GetLightness(color);
            if (lightness < 128)
            {
                if (mReverseBit)
                {
                    bit |= pos; //  pos のビットがオン
                }
                else
                {
                    bit &= (byte)~pos;  //  pos のビットがオフ
                }
                diff = lightness;
            }
            else
            {
                if (mReverseBit)
                {
                    bit &= (byte)~pos;  //  pos のビットがオフ
                }
                else
                {
                    bit |= pos; //  pos のビットがオン
                }
                diff = lightness - 255;
            }

            // A read-modify-write of the whole byte keeps the other seven pixels it holds.
            mBytesData[bitmapByteIndex] = bit;

            return diff / (float)255;
        }

        /// <summary>
        /// 色の輝度を取得する
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        /// <comment>
        /// 平均明度 (max(v1...v2) + min(v1...v2)) / 2
        /// </comment>
        public static int GetLightness(Color color)
        {
            // max starts at 0 and min at 255, so the first comparison always takes a channel
            // value. The average is halved with integer division: pure red (255,0,0) gives 127 and
            // counts as dark under the <128 tests.
            int max = 0;
            max = Math.Max(max, color.B);
            max = Math.Max(max, color.G);
            max = Math.Max(max, color.R);

            int min = 255;
            min = Math.Min(min, color.B);
            min = Math.Min(min, color.G);
            min = Math.Min(min, color.R);

            return (min + max) / 2;
        }

        /// <summary>
        /// 色の輝度をIntで取得する(0 ～ 255 * 1000)
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private static int GetBrightnessInt(Color color)
        {
            // The weights sum to 1000, so the result runs from 0 for black to 255000 for white,
            // which keeps the thresholds integer.
            return (299 * color.R + 587 * color.G + 114 * color.B);
        }
        #endregion
        #region DLL Import
        #endregion

        /// <summary>
        /// 自動認識方式で変換(1bppIndexedに変換する)
        /// </summary>
        /// <param name="bitmap"></param>
        private static Bitmap TransformFormatByAutomatic(Bitmap bitmap)
        {
            // By Automatic...
            Bitmap dstBitmap = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format1bppIndexed);

            Rectangle srcRectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // Locks the source as 24bpp read-only; LockBits converts other pixel formats into this
            // layout for the locked view.
            BitmapData srcBitmapData = bitmap.LockBits(srcRectangle, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                IntPtr scan0 = GetScanHead(srcBitmapData);
                byte[] bytesData = new byte[(srcBitmapData.Height) * Math.Abs(srcBitmapData.Stride)];
                Marshal.Copy(scan0, bytesData, 0, bytesData.Length);

                // Collects the absolute error of every pixel, at most 127/255 each.
                float diffSum = 0;
                // The using block ends before the cancellation check below, so the bits are
                // already copied into dstBitmap before it may be disposed.
                using (Bitmap2 dstBitmap2 = new Bitmap2(dstBitmap))
                {
                    for (int bmpX = 0; bmpX < bitmap.Width; bmpX++)
                    {
                        for (int bmpY = 0; bmpY < bitmap.Height; bmpY++)
                        {
                            Color color = GetPixelFrom24BppBitmapData(srcBitmapData, bytesData, bmpX, bmpY);

                            float diffLightness = dstBitmap2.SetPixel(bmpX, bmpY, color);
                            diffSum += Math.Abs(diffLightness);
                        }
                    }
                }

                // 白か黒かどちらか極端に少ない場合は変換をキャンセルする
                if (diffSum >= bitmap.Width * bitmap.Height * 0.05)
                {
                    // Cancels when the mean absolute error reaches 0.05. For a 100x100 image the
                    // limit is 500: pure black and pure white pixels add nothing, while an image
                    // entirely at lightness 128 adds about 4980. The method then returns null.
                    dstBitmap.Dispose();
                    dstBitmap = null;
                }
            }
            finally
            {
                // Unlocking in finally releases the source even when the conversion throws.
                bitmap.UnlockBits(srcBitmapData);
            }

            return dstBitmap;
        }

        /// <summary>
        /// 閾値方式で、元画像(24bppRGB)を(1bppIndexed)に変換する。
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        private static Bitmap TransformFormatByThreshold(Bitmap bitmap)
        {
            // By Threshold...
            Bitmap dstBitmap = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format1bppIndexed);

            Rectangle srcRectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData srcBitmapData = bitmap.LockBits(srcRectangle, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                IntPtr scan0 = GetScanHead(srcBitmapData);
                byte[] bytesData = new byte[(srcBitmapData.Height) * Math.Abs(srcBitmapData.Stride)];
                Marshal.Copy(scan0, bytesData, 0, bytesData.Length);

                // Half of GetBrightnessInt's 255000 maximum. For example, pure red scores 299 ×
                // 255 = 76245 and becomes black.
                int threshold = 127500;
                using (Bitmap2 dstBitmap2 = new Bitmap2(dstBitmap))
                {
                    for (int bmpX = 0; bmpX < bitmap.Width; bmpX++)
                    {
                        for (int bmpY = 0; bmpY < bitmap.Height; bmpY++)
                        {
                            Color srcColor = GetPixelFrom24BppBitmapData(srcBitmapData, bytesData, bmpX, bmpY);

                            Color dstColor;
                            int brightness = GetBrightnessInt(srcColor);
                            if (brightness < threshold)
                            {
                                dstColor = Color.Black;
                            }
                            else
                            {
                                dstColor = Color.White;
                            }

                            // The colour passed is pure black or pure white, so SetPixel's own
                            // lightness test agrees with this decision; its returned error is not
                            // needed.
                            dstBitmap2.SetPixel(bmpX, bmpY, dstColor);
                        }
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(srcBitmapData);
            }

            return dstBitmap;
        }



        /// <summary>
        /// 誤差拡散法で、元画像(24bppRGB)を(1bppIndexed)に変換する。
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        private static Bitmap TransformFormatByErrorDiffusion(Bitmap bitmap)
        {
            Bitmap dstBitmap = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format1bppIndexed);

            Rectangle srcRectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData srcBitmapData = bitmap.LockBits(srcRectangle, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                int srcWidth = srcBitmapData.Width;
                int srcHeight = srcBitmapData.Height;

                IntPtr scan0 = GetScanHead(srcBitmapData);
                byte[] bytesData = new byte[(srcHeight) * Math.Abs(srcBitmapData.Stride)];
                Marshal.Copy(scan0, bytesData, 0, bytesData.Length);

                // Brightness buffer laid out row-major as x + y * width.
                int[] bmpBuf = new int[srcHeight * srcWidth];
                // First pass: stores the scaled brightness of each pixel. Values in the second
                // pass may leave the 0–255000 range as error builds up.
                for (int bmpX = 0; bmpX < srcWidth; bmpX++)
                {
                    for (int bmpY = 0; bmpY < srcHeight; bmpY++)
                    {
                        Color color = GetPixelFrom24BppBitmapData(srcBitmapData, bytesData, bmpX, bmpY);
                        bmpBuf[bmpX + bmpY * srcWidth] = GetBrightnessInt(color);
                    }
                }

                using (Bitmap2 dstBitmap2 = new Bitmap2(dstBitmap))
                {
                    float threshold = 127500;
                    // Works column by column and top to bottom within a column, so the next pixel
                    // is the one below, and the column to the right takes the rest of the error.
                    for (int bmpX = 0; bmpX < srcWidth; bmpX++)
                    {
                        for (int bmpY = 0; bmpY < srcHeight; bmpY++)
                        {

                            Color dstColor;
                            int depth;

                            int bufBrightness = bmpBuf[bmpX + bmpY * srcWidth];
                            if (bufBrightness < threshold)
                            {
                                dstColor = Color.Black;
                                // depth is the quantization error on the 0–255000 scale. Black
                                // keeps the brightness, so 100000 gives depth 100000; white
                                // subtracts 255000, so 200000 gives -55000.
                                depth = bufBrightness;
                            }
                            else
                            {
                                dstColor = Color.White;
                                depth = bufBrightness - 255 * 1000;
                            }

                            //  誤差拡散法(8x8)実行
                            if (bmpY % 2 == 1 && bmpX % 2 == 1)
                            {
                                //  境界部分の孤立ドットを塗りつぶし
                                if (85 * 1000 < bufBrightness && bufBrightness < 170 * 1000)
                                {
                                    // Reached only at odd x and odd y, which keeps x-1 and y-1 in
                                    // range, and only for mid tones strictly between 85000 and
                                    // 170000.
                                    Color tmpColor = dstBitmap2.GetPixel(bmpX, bmpY - 1); //  ひとつ上の画素
                                    if (dstColor != tmpColor)
                                    {
                                        Color tmpLeftTopColor = dstBitmap2.GetPixel(bmpX - 1, bmpY - 1); //  左上の画素
                                        Color tmpLeftColor = dstBitmap2.GetPixel(bmpX - 1, bmpY); //  左の画素
                                        // Suppose the top-left pixel matches the one above it and
                                        // the left pixel matches the current decision. The 2x2
                                        // block then has one colour on top and the other below,
                                        // and the swap that follows turns it into a diagonal
                                        // pattern.
                                        if (tmpLeftTopColor == tmpColor && tmpLeftColor == dstColor)
                                        {
                                            dstBitmap2.SetPixel(bmpX, bmpY - 1, dstColor); //  孤立ドットを塗る
                                            dstColor = tmpColor; //  色を上にあわせる
                                        }
                                    }
                                }
                            }

                            // depth was computed before any swap, so the diffused error reflects
                            // the original black-or-white decision.
                            dstBitmap2.SetPixel(bmpX, bmpY, dstColor);
                            if (bmpY + 1 < srcHeight)
                            {
                                // 7/16 goes to the pixel below in the same column; depth 100000
                                // adds 43750. Integer division truncates toward zero, so depth
                                // -55000 adds -24062.
                                bmpBuf[bmpX + (bmpY + 1) * srcWidth] += depth * 7 / 16;
                            }
                            if (bmpX + 1 < srcWidth)
                            {
                                // The right column has not been processed yet: 3/16 goes to its
                                // pixel one row up, 5/16 to the same row and 1/16 to one row down.
                                // Truncation drops remainders, so slightly less than the full
                                // error is passed on.
                                if (bmpY - 1 >= 0)
                                {
                                    bmpBuf[bmpX + 1 + (bmpY - 1) * srcWidth] += depth * 3 / 16;
                                }
                                bmpBuf[bmpX + 1 + bmpY * srcWidth] += depth * 5 / 16;
                                if (bmpY + 1 < srcHeight)
                                {
                                    bmpBuf[bmpX + 1 + (bmpY + 1) * srcWidth] += depth / 16;
                                }
                            }
                        }

                    }

                }
            }
            finally
            {
                // Releases the source lock whether or not the conversion succeeded.
                bitmap.UnlockBits(srcBitmapData);
            }

            return dstBitmap;
        }

        /// <summary>
        /// Returns the lowest address of the locked rows. With a negative stride, Scan0 is the top
        /// row and rows descend in memory; for example, Height 4 and stride -12 gives Scan0 - 36.
        /// </summary>
        private static IntPtr GetScanHead(BitmapData bitmapData)
        {
            IntPtr scan0;
            int stride = bitmapData.Stride;
            if (stride < 0)
            {
                scan0 = new IntPtr(bitmapData.Scan0.ToInt64() - ((bitmapData.Height - 1) * Math.Abs(stride)));
            }
            else
            {
                scan0 = bitmapData.Scan0;
            }
            return scan0;
        }

        /// <summary>
        /// bytesData must have been copied from GetScanHead's address for this row arithmetic to
        /// hold. A 24bpp pixel is three bytes stored blue, green, red, hence x * 3 and the reversed
        /// reads below.
        /// </summary>
        private static Color GetPixelFrom24BppBitmapData(BitmapData bitmapData, byte[] bytesData, int x, int y)
        {
            int bitmapByteIndex;

            var stride = bitmapData.Stride;
            if (stride < 0)
            {
                bitmapByteIndex = (bitmapData.Height - y - 1) * Math.Abs(stride);
            }
            else
            {
                bitmapByteIndex = y * stride;
            }
            bitmapByteIndex += x * 3;

            return Color.FromArgb(
                bytesData[bitmapByteIndex + 2],     //  R
                bytesData[bitmapByteIndex + 1],     //  G
                bytesData[bitmapByteIndex]);        //  B
        }
    }
}
