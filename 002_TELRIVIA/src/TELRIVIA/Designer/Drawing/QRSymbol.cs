/*
 * Renders QR-family barcode symbols with the native QR_Encode function from BCD32.dll and draws
 * them onto a Graphics in a chosen colour. The constructor stores the symbol type,
 * error-correction level, input mode and data. OptimizeSize, GetDrawingSize and the public Draw
 * all route into one private Draw, which keeps a cached 24bpp bitmap of the symbol at mCellSize.
 * That bitmap is built with two native calls: the first, on a 1x1 scratch bitmap, only learns the
 * size, and the second draws into a bitmap of that size. The cached image is drawn with white made
 * transparent and black replaced by the requested colour; any native failure surfaces as
 * Size.Empty.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Security;

namespace Telrivia.Designer.Drawing
{
    public partial class QRSymbol
    {
        #region コード定数
        /// <summary>
        /// Security QR requires a key of exactly this many bytes; it is also the length of the
        /// fixed key buffer in QRS.
        /// </summary>
        private const int SQRC_KEY_BUF_SIZE = 16;
        #endregion

        #region Enum
        /// <summary>
        /// The native Draw maps these values to Modle 1 to 5; SecurityQR is sent as Modle 2 with
        /// SQRMode 1.
        /// </summary>
        public enum SymbolTypes
        {
            QR1 = 0,
            QR2 = 1,
            SecurityQR = 2,
            MicroQR = 3,
            GS1QR = 4,
            RMQR = 5,
        }

        public enum ErrorCorrectionLevelTypes
        {
            /// <summary>
            /// Values are offset by one: the encoder's Ecc field takes them less one (0:L7 to 3:H30).
            /// </summary>
            L7 = 1 + 0,
            M15 = 1 + 1,
            Q25 = 1 + 2,
            H30 = 1 + 3,
        }

        /// <summary>
        /// Auto is sent as Md 0; every other mode is sent as Md 1 with InputMode equal to its enum
        /// value.
        /// </summary>
        public enum ModeTypes
        {
            Auto = 0,           //  自動
            Numeric = 1,        //  数値
            AlphaNumeric = 2,   //  英数字
            Multibyte = 3,      //  バイナリ 
        }
        #endregion

        #region Struct
        /// <summary>
        /// Passed to QR_Encode by pointer, so the field order, types and fixed key length must
        /// match what the native function reads. dtp and Encryption_dtp are valid only inside the
        /// fixed block that sets them.
        /// </summary>
        [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
        private unsafe struct QRS
        {
            /// <summary>
            /// 誤り訂正レベル(0:L7, 1:M15, 2:Q25, 3:H30 /(2006/02/01)Ver9)
            /// </summary>
            public short Ecc;

            /// <summary>
            /// 残データ処理(0:しない、1:する /(2006/08/31)Ver10.1)
            /// </summary>
            public short Rmd;

            /// <summary>
            /// セルサイズ(ドット)(1～100)
            /// </summary>
            public short Cel;

            /// <summary>
            /// Did(SQR:「0」固定, QR:「0～16」/(2006/02/01)Ver9,2006/03/15(Ver10)QR対応/(2006/10/19) 最大20まで拡張)
            /// </summary>
            public short Did;

            /// <summary>
            /// 並べる数(SQR:「1」固定, QR:「1～16」/(2006/02/01)Ver9,2006/03/15(Ver10)QR対応/(2006/10/19) 最大20まで拡張)
            /// </summary>
            public short Didt;

            /// <summary>
            /// パリティ(0:偶数、1:奇数/(2006/10/10)Ver10.1)
            /// </summary>
            public short Parity;

            /// <summary>
            /// 入力モード
            /// </summary>
            public short Md;

            /// <summary>
            /// 使用制限[0:Auto, 1:Numeric, 2:AlphaNumeric, 3:Multibyte](2006/02/20)Ver10初回リリース時にはなかった
            /// </summary>
            public short InputMode;

            /// <summary>
            /// SymbolType[1:QR1, 2:QR2/(2006/04/03)Ver10]
            /// </summary>
            public short Modle;

            /// <summary>
            /// バーコード符号化対象データへの参照
            /// </summary>
            public byte* dtp;

            /// <summary>
            /// バーコード符号化対象データバイト数(199) //SQR:[199], QR:MAX - [2,951・モード8 bit]
            /// </summary>
            public short len;

            /// <summary>
            /// SQRモード設定(0:通常のQRコード、1:Security QRコード/(2008/09/19)Ver12)
            /// </summary>
            public short SQRMode;

            /// <summary>
            /// 暗号化キー(2008/09/19)Ver12
            /// </summary>
            public fixed byte EncryptionKey[SQRC_KEY_BUF_SIZE];

            /// <summary>
            /// 暗号化用Security QRコードデータへの参照(2008/09/19)Ver12
            /// </summary>
            public byte* Encryption_dtp;

            /// <summary>
            /// 暗号化用Security QRコードデータバイト数//(199) with Security, QR: MAX - [2,951・モード8 bit > 暗号化文字列bytes] で利用する場合は注意
            /// </summary>
            public short Encryption_dt_len;
        }

        /// <summary>
        /// Filled by QR_Encode with the pixel width and height of the drawn symbol.
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 0, CharSet = CharSet.Ansi )]
        private struct RSIZE
        {
            public short width;
            public short height;
        }
        #endregion

        private SymbolTypes mSymbolType;
        private ErrorCorrectionLevelTypes mErrorCorrectionLevel;
        private ModeTypes mMode;

        /// <summary>
        /// These three arrays are never null after construction; they are stored as given, without
        /// copying, and the properties return the same arrays.
        /// </summary>
        private byte[] mData;
        private byte[] mEncryptionKey;
        private byte[] mEncryptionData;

        /// <summary>
        /// The cell size the cached bitmap was rendered at; after a fitting call it holds the
        /// fitted cell size and the cache is cleared.
        /// </summary>
        private int mCellSize;

        /// <summary>
        /// Black-on-white rendering reused across draws; null until the first draw and after any
        /// change of cell size.
        /// </summary>
        private Bitmap mSymbolBitmap;

        public QRSymbol(SymbolTypes symbolType, ErrorCorrectionLevelTypes errorCorrectionLevel, ModeTypes mode, byte[] data, byte[] encryptionKey, byte[] encryptionData)
        {
            mSymbolType = symbolType;
            mErrorCorrectionLevel = errorCorrectionLevel;
            mMode = mode;
            mData = data;
            // Null inputs become empty arrays so that Draw can read Length without checking for
            // null.
            if (mData == null)
            {
                mData = new byte[0];
            }
            mEncryptionKey = encryptionKey;
            if (mEncryptionKey == null)
            {
                mEncryptionKey = new byte[0];
            }
            mEncryptionData = encryptionData;
            if (mEncryptionData == null)
            {
                mEncryptionData = new byte[0];
            }
        }

        #region プロパティ
        public SymbolTypes SymbolType
        {
            get
            {
                return mSymbolType;
            }
        }

        public ErrorCorrectionLevelTypes ErrorCorrectionLevel
        {
            get
            {
                return mErrorCorrectionLevel;
            }
        }

        public ModeTypes Mode
        {
            get
            {
                return mMode;
            }
        }

        public byte[] Data
        {
            get
            {
                return mData;
            }
        }

        public byte[] EncryptionKey
        {
            get
            {
                return mEncryptionKey;
            }
        }

        public byte[] EncryptionData
        {
            get
            {
                return mEncryptionData;
            }
        }

        /// <summary>
        /// 0 until the first draw; after OptimizeSize it holds the largest cell size that fits.
        /// </summary>
        public int CellSize
        {
            get
            {
                return mCellSize;
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Passing cell size 0 renders at cell size 1, then stores in CellSize the largest whole
        /// cell size that fits size; returns true when the symbol could be encoded.
        /// </summary>
        public bool OptimizeSize(Size size)
        {
            return !Draw(0, size, null, Color.Black).IsEmpty;
        }

        /// <summary>
        /// Reports the pixel size at the given cell size and draws nothing visible; Size.Empty for
        /// a non-positive cell size or an encoding failure.
        /// </summary>
        public Size GetDrawingSize(int cellSize)
        {
            if (cellSize <= 0)
            {
                return Size.Empty;
            }

            return Draw(cellSize, Size.Empty, null, Color.Black);
        }

        public bool Draw(int cellSize, Graphics g, Color foreColor)
        {
            if (cellSize <= 0)
            {
                return false;
            }

            // Draws at the origin of g, at the native pixel size for cellSize; returns false when
            // encoding fails.
            return !Draw(cellSize, Size.Empty, g, foreColor).IsEmpty;
        }

        private Size Draw(int cellSize, Size size, Graphics g, Color foreColor)
        {
            if (cellSize <= 0)
            {
                // A non-positive cell size always discards the cache, because fitting must be
                // based on the symbol's size at cell size 1.
                this.mSymbolBitmap?.Dispose();
                this.mSymbolBitmap = null;
            }
            else if (cellSize != this.mCellSize)
            {
                this.mSymbolBitmap?.Dispose();
                this.mSymbolBitmap = null;
            }

            // Turns 0 into 1 for the fitting render.
            this.mCellSize = Math.Max(1, cellSize);
            
            if (this.mSymbolBitmap == null)
            {
                Size drawingSize;
                // The scratch bitmap only supplies an HDC for the sizing call; whatever is drawn
                // on it is thrown away.
                using (Bitmap bitmap = new Bitmap(1, 1, PixelFormat.Format24bppRgb))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        drawingSize = Draw(this.mCellSize, graphics);
                    }
                }
                if (drawingSize.IsEmpty)
                {
                    return Size.Empty;
                }

                // The second native call draws into a bitmap exactly the reported size.
                this.mSymbolBitmap = new Bitmap(drawingSize.Width, drawingSize.Height, PixelFormat.Format24bppRgb);
                using (Graphics graphics = Graphics.FromImage(this.mSymbolBitmap))
                {
                    drawingSize = Draw(this.mCellSize, graphics);
                }

                if (drawingSize.IsEmpty)
                {
                    // A failure on the second call leaves no partial cache behind.
                    this.mSymbolBitmap?.Dispose();
                    this.mSymbolBitmap = null;
                    return Size.Empty;
                }
            }

            if (g != null)
            {
                //  パターン白を透明、パターン黒を foreColor で置き換えて描画
                ImageAttributes imageAttributes = new ImageAttributes();
                ColorMap colorMapWhite = new ColorMap();
                colorMapWhite.OldColor = Color.White;
                colorMapWhite.NewColor = Color.Transparent;
                ColorMap colorMapBlack = new ColorMap();
                colorMapBlack.OldColor = Color.Black;
                colorMapBlack.NewColor = foreColor;
                ColorMap[] colorMaps = new ColorMap[] { colorMapWhite, colorMapBlack };
                imageAttributes.SetRemapTable(colorMaps, ColorAdjustType.Bitmap);

                // Drawn at the origin and at the cached size, with no scaling.
                Rectangle destRect = new Rectangle(0, 0, this.mSymbolBitmap.Width, this.mSymbolBitmap.Height);
                g.DrawImage(
                    this.mSymbolBitmap, destRect,
                    0, 0, this.mSymbolBitmap.Width, this.mSymbolBitmap.Height,
                    GraphicsUnit.Pixel, imageAttributes);
                imageAttributes.Dispose();
            }

            if (cellSize <= 0)
            {
                // Example: a 25x25 symbol at cell size 1 with target size 100x80 gives min(4, 3) =
                // 3. A target smaller than the symbol gives 0, which is raised to 1.
                cellSize = Math.Min(
                    size.Width / this.mSymbolBitmap.Width,
                    size.Height / this.mSymbolBitmap.Height);
                cellSize = Math.Max(1, cellSize);
            }

            // Taken before the cache may be dropped, so OptimizeSize still receives the size at
            // cell size 1.
            Size result = this.mSymbolBitmap.Size;
            // When cellSize was positive, mCellSize already equals it and the cache stays. After
            // fitting, the cache is dropped so the next draw re-renders at the fitted size.
            if (this.mCellSize != cellSize)
            {
                this.mCellSize = cellSize;
                this.mSymbolBitmap?.Dispose();
                this.mSymbolBitmap = null;
            }

            return result;
        }

        /// <summary>
        /// Lets the catch around QR_Encode also handle corrupted-state exceptions, such as access
        /// violations raised in native code, under .NET Framework.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private unsafe Size Draw(int cellSize, Graphics g)
        {
            //  QR シンボルを BCD32.dll で描画する
            QRS qr = new QRS();
            // Turns the enum's offset values into 0 (L7) through 3 (H30).
            qr.Ecc = (short)(this.mErrorCorrectionLevel - ErrorCorrectionLevelTypes.L7);
            // Rmd, Did, Didt and Parity are always sent as zero.
            qr.Rmd = 0;
            qr.Cel = (short)cellSize;
            qr.Did = 0;
            qr.Didt = 0;
            qr.Parity = 0;
            switch (this.mMode)
            {
                case ModeTypes.Auto:
                default:
                    qr.Md = 0;
                    qr.InputMode = 0;
                    break;
                case ModeTypes.Numeric:
                    qr.Md = 1;
                    qr.InputMode = 1;
                    break;
                case ModeTypes.AlphaNumeric:
                    qr.Md = 1;
                    qr.InputMode = 2;
                    break;
                case ModeTypes.Multibyte:
                    qr.Md = 1;
                    qr.InputMode = 3;
                    break;
            }
            switch (this.mSymbolType)
            {
                case SymbolTypes.QR1:
                    qr.Modle = 1;
                    qr.SQRMode = 0;
                    break;
                case SymbolTypes.QR2:
                    qr.Modle = 2;
                    qr.SQRMode = 0;
                    break;
                case SymbolTypes.SecurityQR:
                    qr.Modle = 2;
                    qr.SQRMode = 1;
                    break;
                case SymbolTypes.MicroQR:
                    qr.Modle = 3;
                    qr.SQRMode = 0;
                    break;
                case SymbolTypes.GS1QR:
                    qr.Modle = 4;
                    qr.SQRMode = 0;
                    break;
                case SymbolTypes.RMQR:
                    qr.Modle = 5;
                    qr.SQRMode = 0;
                    break;
                default:
                    // Any symbol type outside the six mapped ones stops the encode here.
                    throw new InvalidOperationException();
            }
            if (qr.SQRMode == 1)
            {
                // Security QR without a 16-byte key throws InvalidOperationException; every other
                // type sends an all-zero key buffer.
                if (this.mEncryptionKey.Length == SQRC_KEY_BUF_SIZE)
                {
                    for (int index = 0; index < SQRC_KEY_BUF_SIZE; index++)
                    {
                        qr.EncryptionKey[index] = this.mEncryptionKey[index];
                    }
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
            else
            {
                for (int index = 0; index < SQRC_KEY_BUF_SIZE; index++)
                {
                    qr.EncryptionKey[index] = 0;
                }
            }

            Size drawingSize = new Size();
            // While the HDC is held, g must not be used for GDI+ drawing; it is released in
            // finally even if encoding throws.
            IntPtr hdc = g.GetHdc();
            try
            {
                byte[] dt = this.mData;
                // The substituted byte only gives the pointer a target; len below still sends the
                // real length, 0.
                if (dt.Length <= 0)
                {
                    dt = new byte[1];
                    dt[0] = 0;
                }
                byte[] dt_enc = this.mEncryptionData;
                if (dt_enc.Length <= 0)
                {
                    dt_enc = new byte[1];
                    dt_enc[0] = 0;
                }

                unsafe
                {
                    //WARNING: By pin data, qr.dtp becomes not null.
                    fixed (byte* buf = dt, buf_enc = dt_enc)
                    {
                        qr.dtp = buf;
                        // Both lengths come from the stored arrays, not from the substitutes.
                        qr.len = (short)this.mData.Length;
                        if (qr.SQRMode == 1)
                        {
                            // Encryption data is passed only for Security QR; other types send a
                            // null pointer and length 0.
                            qr.Encryption_dtp = buf_enc;
                            qr.Encryption_dt_len = (short)this.mEncryptionData.Length;
                        }
                        else
                        {
                            qr.Encryption_dtp = null;
                            qr.Encryption_dt_len = 0;
                        }

                        int result;
                        RSIZE rsize = new RSIZE();
                        if (buf == null)
                        {
                            result = -1;
                        }
                        else
                        {
                            try
                            {
                                // qr and rsize are locals on the stack, so their addresses can be
                                // passed without pinning.
                                result = QR_Encode(hdc, &qr, &rsize);
                            }
                            catch
                            {
                                // Any exception from the native call counts as failure.
                                result = -1;
                            }
                        }
                        // Only a result of 0 counts as success; otherwise width and height stay 0
                        // and the method returns Size.Empty.
                        if (result == 0)
                        {
                            drawingSize.Width = rsize.width;
                            drawingSize.Height = rsize.height;
                        }
                    }
                }
            }
            finally
            {
                g.ReleaseHdc(hdc);
            }

            return drawingSize;
        }
        #endregion

        #region DLL Import
        #region QR

        /// <summary>
        /// A cdecl export returning short; Draw widens the result to int before comparing it with
        /// 0.
        /// </summary>
        [System.Runtime.InteropServices.DllImport( "BCD32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "QR_Encode", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
        private extern static unsafe short QR_Encode( [System.Runtime.InteropServices.InAttribute()] System.IntPtr hDC, [System.Runtime.InteropServices.InAttribute()] QRS* qr, [System.Runtime.InteropServices.InAttribute(), System.Runtime.InteropServices.OutAttribute()] RSIZE* rs );
        #endregion
        #endregion
    }
}
