/*
 * Turns a barcode's bit patterns into a one-bit-per-pixel bitmap and paints it, with optional
 * guard-bar rows and human-readable text, onto a Graphics in a chosen colour. OptimizeSize,
 * GetDrawingSize and the public Draw all call the private Draw. That method builds
 * BarcodeDrawingData on first use, caches the bitmap in mSymbolBitmap for the current mBarWidth
 * and mBarHeight, and works out pixel margins for the text. It then draws the text and the bitmap
 * and returns the bitmap size plus those margins. When it gets zero bar sizes, it derives them
 * from a target Size and stores them in mBarWidth and mBarHeight, dropping the cached bitmap. A
 * caller can therefore call OptimizeSize, read BarWidth and BarHeight, and then call Draw with
 * them.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Text;

namespace Telrivia.Designer.Drawing
{
    public sealed partial class BarcodeSymbol
    {
        #region const

        private const int ANNOTATION_GAP = 5;
        /// <summary>
        /// Pixel distance the per-character text reaches up into the bitmap from its bottom edge;
        /// GUARD_BAR_LAP + 6 = 21 is also the smallest bar height when the guard strip counts
        /// toward it.
        /// </summary>
        private const int GUARD_BAR_LAP = 15;
        /// <summary>
        /// Vertical pixels between the GS1-128 text line and the bitmap, whether the text sits
        /// above or below it.
        /// </summary>
        private const int UCC128_ANNOTATION_GAP = 10;
        /// <summary>
        /// Extra pixels between neighbouring GS1-128 characters; 5 characters at font width 8 take
        /// 5 * 8 + 4 * 2 = 48 pixels.
        /// </summary>
        private const int UCC128_ANNOTATION_CHARACTER_PITCH = 2;

        #endregion


        #region struct

        /// <summary>
        /// Module widths for narrow and wide spaces and bars. For the three preset types the
        /// getters return fixed values whatever the fields hold, so the stored widths only show
        /// when BarRatioType is some other value, such as AnyRatio.
        /// </summary>
        public struct BarRatioSettings
        {
            #region fields

            private BarRatioTypes mBarRatioType;
            private int mNarrowSpace;
            private int mNarrowBar;
            private int mWideSpace;
            private int mWideBar;

            #endregion


            #region constructor

            /// <summary>
            /// Any type other than the three presets, including AnyRatio, falls back to the 1/1/2/2
            /// widths here.
            /// </summary>
            public BarRatioSettings(BarRatioTypes barRatioType)
            {
                mBarRatioType = barRatioType;
                switch (barRatioType)
                {
                    case BarRatioTypes.Narrow1Wide2:
                        mNarrowSpace = 1;
                        mNarrowBar = 1;
                        mWideSpace = 2;
                        mWideBar = 2;
                        break;
                    case BarRatioTypes.Narrow1Wide3:
                        mNarrowSpace = 1;
                        mNarrowBar = 1;
                        mWideSpace = 3;
                        mWideBar = 3;
                        break;
                    case BarRatioTypes.Narrow2Wide5:
                        mNarrowSpace = 2;
                        mNarrowBar = 2;
                        mWideSpace = 5;
                        mWideBar = 5;
                        break;
                    default:
                        mNarrowSpace = 1;
                        mNarrowBar = 1;
                        mWideSpace = 2;
                        mWideBar = 2;
                        break;
                }
            }

            /// <summary>
            /// Marks the settings as AnyRatio, so the getters return exactly these four widths.
            /// </summary>
            public BarRatioSettings(int narrowSpace, int narrowBar, int wideSpace, int wideBar)
            {
                mBarRatioType = BarRatioTypes.AnyRatio;
                mNarrowSpace = narrowSpace;
                mNarrowBar = narrowBar;
                mWideSpace = wideSpace;
                mWideBar = wideBar;
            }

            /// <summary>
            /// A preset type ignores the passed widths; any other type keeps them, so the given
            /// numbers only matter for AnyRatio or values outside the enum.
            /// </summary>
            public BarRatioSettings(BarRatioTypes barRatioType, int narrowSpace, int narrowBar, int wideSpace, int wideBar)
            {
                mBarRatioType = barRatioType;
                switch (barRatioType)
                {
                    case BarRatioTypes.Narrow1Wide2:
                        mNarrowSpace = 1;
                        mNarrowBar = 1;
                        mWideSpace = 2;
                        mWideBar = 2;
                        break;
                    case BarRatioTypes.Narrow1Wide3:
                        mNarrowSpace = 1;
                        mNarrowBar = 1;
                        mWideSpace = 3;
                        mWideBar = 3;
                        break;
                    case BarRatioTypes.Narrow2Wide5:
                        mNarrowSpace = 2;
                        mNarrowBar = 2;
                        mWideSpace = 5;
                        mWideBar = 5;
                        break;
                    default:
                        mNarrowSpace = narrowSpace;
                        mNarrowBar = narrowBar;
                        mWideSpace = wideSpace;
                        mWideBar = wideBar;
                        break;
                }
            }

            #endregion


            #region property

            /// <summary>
            /// Changing the type leaves the four width fields untouched; it only switches the
            /// getters between preset values and the stored fields.
            /// </summary>
            public BarRatioTypes BarRatioType
            {
                get
                {
                    return this.mBarRatioType;
                }
                set
                {
                    this.mBarRatioType = value;
                }
            }

            /// <summary>
            /// The preset checked here wins over the field, so a value set while a preset is active
            /// only shows after switching to a non-preset type.
            /// </summary>
            public int NarrowSpace
            {
                get
                {
                    switch (this.mBarRatioType)
                    {
                        case BarRatioTypes.Narrow1Wide2:
                        case BarRatioTypes.Narrow1Wide3:
                            return 1;
                        case BarRatioTypes.Narrow2Wide5:
                            return 2;
                        default:
                            return this.mNarrowSpace;
                    }
                }
                set
                {
                    this.mNarrowSpace = value;
                }
            }

            public int NarrowBar
            {
                get
                {
                    switch (this.mBarRatioType)
                    {
                        case BarRatioTypes.Narrow1Wide2:
                        case BarRatioTypes.Narrow1Wide3:
                            return 1;
                        case BarRatioTypes.Narrow2Wide5:
                            return 2;
                        default:
                            return this.mNarrowBar;
                    }
                }
                set
                {
                    this.mNarrowBar = value;
                }
            }

            /// <summary>
            /// Wide widths follow the preset's second number: 2, 3 or 5.
            /// </summary>
            public int WideSpace
            {
                get
                {
                    switch (this.mBarRatioType)
                    {
                        case BarRatioTypes.Narrow1Wide2:
                            return 2;
                        case BarRatioTypes.Narrow1Wide3:
                            return 3;
                        case BarRatioTypes.Narrow2Wide5:
                            return 5;
                        default:
                            return this.mWideSpace;
                    }
                }
                set
                {
                    this.mWideSpace = value;
                }
            }

            public int WideBar
            {
                get
                {
                    switch (this.mBarRatioType)
                    {
                        case BarRatioTypes.Narrow1Wide2:
                            return 2;
                        case BarRatioTypes.Narrow1Wide3:
                            return 3;
                        case BarRatioTypes.Narrow2Wide5:
                            return 5;
                        default:
                            return this.mWideBar;
                    }
                }
                set
                {
                    this.mWideBar = value;
                }
            }

            #endregion
        }

        /// <summary>
        /// Managed copy of the native BITD result: data bars, guard-bar bars and annotation text.
        /// The default value has bit length 0, so IsEmpty is true, and Draw takes that to mean it
        /// has not been built yet.
        /// </summary>
        private struct BarcodeDrawingData
        {
            #region fields

            private int mBitLength;
            private byte[] mDataBits;
            private byte[] mGuardBarBits;
            private string[] mAnnotations;

            #endregion


            #region constructor

            /// <summary>
            /// Unsafe because it reads through the raw pointers held in the BITD.
            /// </summary>
            public unsafe BarcodeDrawingData(BITD bitd, SymbolTypes barcodeType)
            {
                //============ Data

                mBitLength = (int)bitd.bitlen;
                // Rounds the bit count up to whole bytes; 95 bits give 11 full bytes plus 1, so
                // 12.
                int dataLength =mBitLength / 8;
                if (mBitLength % 8 != 0)
                {
                    dataLength++;
                }
                mDataBits = new byte[dataLength];
                mGuardBarBits = new byte[dataLength];
                for (int i = 0; i < dataLength; i++)
                {
                    // Each native int word holds four bytes, highest first: byte 5 comes from word
                    // 1 shifted right by (3 - 1) * 8 = 16. The result is
                    // most-significant-bit-first bytes, matching the 0x80 mask walk in
                    // SetBarPixel.
                    int dwordIndex = i / 4;
                    int shiftLength = (3 - i % 4) * 8;
                    mDataBits[i]  = (byte)((bitd.bbitp[dwordIndex] >> shiftLength) & 0xff);
                    // Guard-bar bits use the same layout and length as the data bits, so both
                    // arrays can be walked with the same bit count.
                    mGuardBarBits[i]  =(byte)((bitd.tbitp[dwordIndex] >> shiftLength) & 0xff);
                }

                
                //============ Annotation

                switch (barcodeType)
                {
                    // GS1-128 text is kept as one line, split into space-separated groups.
                    case SymbolTypes.GS1128AnnotationTop:
                    case SymbolTypes.GS1128AnnotationBottom:

                        // Reads dtlen bytes from bdtp as ASCII characters.
                        string fullAnnotation = new string((sbyte*)bitd.bdtp, 0, bitd.dtlen, Encoding.ASCII );
                        StringBuilder buffer = new StringBuilder();
                        // Groups are characters 0-3, 4, 5-11, 12-20 and 21; a 22-character
                        // "ABCDEFGHIJKLMNOPQRSTUV" becomes "ABCD E FGHIJKL MNOPQRSTU V". Shorter
                        // text stops after its last group, and characters past index 21 are not
                        // shown.
                        if (fullAnnotation.Length > 0)
                        {
                            buffer.Append(fullAnnotation.Substring(0, Math.Min(4, fullAnnotation.Length)));
                        }
                        if (fullAnnotation.Length > 4)
                        {
                            buffer.Append(" ");
                            buffer.Append(fullAnnotation.Substring(4, 1));
                        }
                        if (fullAnnotation.Length > 5)
                        {
                            buffer.Append(" ");
                            buffer.Append(fullAnnotation.Substring(5, Math.Min(7, fullAnnotation.Length - 5)));
                        }
                        if (fullAnnotation.Length > 12)
                        {
                            buffer.Append(" ");
                            buffer.Append(fullAnnotation.Substring(12, Math.Min(9, fullAnnotation.Length - 12)));
                        }
                        if (fullAnnotation.Length > 21)
                        {
                            buffer.Append(" ");
                            buffer.Append(fullAnnotation.Substring(21, 1));
                        }
                        // One element, so Annotation and Annotations[0] hold the same text.
                        this.mAnnotations = new string[1];
                        this.mAnnotations[0] = buffer.ToString();
                        break;

                    // Other symbologies split the text into four consecutive pieces whose lengths
                    // come from the first four ktcnt entries, each clipped to what is left of
                    // dtlen. For example, dtlen 13 with counts 1, 6, 6, 0 gives a 1-character
                    // piece, two 6-character pieces and an empty one.
                    default:
                        this.mAnnotations = new string[4];
                        int head = 0;
                        for (int i = 0; i < this.mAnnotations.Length; i++)
                        {
                            int ktcnt = bitd.ktcnt[i];
                            int len = Math.Min(ktcnt, bitd.dtlen - head);
                            if (len > 0)
                            {
                                this.mAnnotations[i] = new string((sbyte*)bitd.bdtp, head, len, Encoding.ASCII);
                            }
                            else
                            {
                                this.mAnnotations[i] = string.Empty;
                            }
                            head += len;
                        }
                        break;
                }
            }

            #endregion


            #region property

            public int BitLength
            {
                get { return this.mBitLength; }
            }

            public byte[] DataBits
            {
                get { return this.mDataBits; }
            }

            public byte[] GuardBarBits
            {
                get { return this.mGuardBarBits; }
            }

            /// <summary>
            /// Joins the pieces with no separator, so for GS1-128 it returns the spaced single
            /// line.
            /// </summary>
            public string Annotation
            {
                get
                {
                    string text = string.Empty;
                    if (mAnnotations != null)
                    {
                        foreach (string a in mAnnotations)
                        {
                            text += a;
                        }
                    }
                    return text;
                }
            }

            public string[] Annotations
            {
                get { return this.mAnnotations; }
            }

            /// <summary>
            /// Drawing treats zero or negative bit length as "no barcode", which makes Draw return
            /// Size.Empty.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return this.mBitLength <= 0;
                }
            }

            #endregion
        }


        /// <summary>
        /// Managed mirror of the GDI TEXTMETRIC filled by GetTextMetrics. Field order must match
        /// the native layout; only tmHeight and tmMaxCharWidth are read here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct TEXTMETRIC
        {
            public int tmHeight;
            public int tmAscent;
            public int tmDescent;
            public int tmInternalLeading;
            public int tmExternalLeading;
            public int tmAveCharWidth;
            public int tmMaxCharWidth;
            public int tmWeight;
            public int tmOverhang;
            public int tmDigitizedAspectX;
            public int tmDigitizedAspectY;
            public char tmFirstChar;
            public char tmLastChar;
            public char tmDefaultChar;
            public char tmBreakChar;
            public byte tmItalic;
            public byte tmUnderlined;
            public byte tmStruckOut;
            public byte tmPitchAndFamily;
            public byte tmCharSet;
        }


        #endregion


        #region enum

        /// <summary>
        /// Variants of one symbology differ in rendering: the GuardBar and Annotation members turn
        /// on the guard strip, and the Annotation members also draw text (see IsGuardBar and
        /// IsAnnotation).
        /// </summary>
        public enum SymbolTypes
        {
            Ean13,
            Ean13GuardBar,
            Ean13Annotation,
            Ean13Price,
            Ean13PriceGuardBar,
            Ean13PriceAnnotation,
            Ean8,
            Ean8GuardBar,
            Ean8Annotation,
            Codabar,
            Code39,
            Interleaved2of5,
            Industrial2of5,
            Matrix2of5,
            Code93,
            Code128,
            Code128A,
            Code128B,
            Code128C,
            UpcE,
            GS1128,
            GS1128AnnotationTop,
            GS1128AnnotationBottom,
            UpcA2,
            UpcA2GuardBar,
            UpcA2Annotation,
            UpcA,
            UpcAGuardBar,
            UpcAAnnotation,
            Ean128,
            NW7Short,
            NW7Satoc,
            Msi,
            BookLand,
            UpcAddOn,
            Code11,
        }


        /// <summary>
        /// AnyRatio (9) tells BarRatioSettings to use its stored widths; any value other than the
        /// three presets acts the same in its getters.
        /// </summary>
        public enum BarRatioTypes
        {
            Narrow1Wide2,
            Narrow1Wide3,
            Narrow2Wide5,
            AnyRatio = 9,
        }

        #endregion


        #region local structure

        /// <summary>
        /// Length-prefixed pointer to data bytes, passed by pointer to Bcd_Bit.
        /// </summary>
        private struct BDT
        {
            public short len;
            public unsafe byte* dt;
        }

        /// <summary>
        /// Native bit result. bitlen is the number of modules; bbitp and tbitp point to big-endian
        /// int words of data and guard bits; dtlen and bdtp give the text bytes; ktcnt gives the
        /// text piece lengths, of which four are read.
        /// </summary>
        private struct BITD
        {
            public short bitlen;
            public unsafe int* bbitp;
            public unsafe int* tbitp;
            public short dtlen;
            public unsafe byte* bdtp;
            public unsafe fixed short ktcnt[6];
        }

        #endregion


        #region field

        private SymbolTypes mSymbolType;
        /// <summary>
        /// User-chosen ratio; the BarRatio property only returns it for the symbologies that accept
        /// a custom ratio.
        /// </summary>
        private BarRatioSettings mBarRatio;
        private bool mIsBarHeightIncludingGuardBar;
        private string mData;
        private System.Drawing.Font mFont;
        private System.Drawing.Size mFontSize;
        private Encoding mEncoding;

        /// <summary>
        /// Module width and bar height in pixels that mSymbolBitmap was built for. Draw compares
        /// new sizes against them to decide whether the cache is still valid.
        /// </summary>
        private int mBarWidth;
        private int mBarHeight;
        /// <summary>
        /// Offset of the bitmap inside the drawn area (the left and top margins), set at the end of
        /// each Draw.
        /// </summary>
        private Point mBarRelativePosition;

        /// <summary>
        /// Built once, on the first Draw, and kept for the life of the object.
        /// </summary>
        private BarcodeDrawingData mBarcodeDrawingData;
        /// <summary>
        /// Cached bitmap. It is owned and disposed by this class whenever the sizes change.
        /// </summary>
        private Bitmap mSymbolBitmap;
        #endregion


        #region import method

        /// <summary>
        /// GDI imports used only to read the native metrics of mFont through a device context.
        /// </summary>
        [DllImport("GDI32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetTextMetrics")]
        protected static extern bool GetTextMetrics(IntPtr hdc, out TEXTMETRIC lptm);

        [DllImport("GDI32.DLL", EntryPoint = "SelectObject")]
        protected static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObj);

        [DllImport("GDI32.DLL", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObj);

        /// <summary>
        /// Native encoder import with cdecl convention and ANSI charset. It takes the symbology,
        /// guard-bar and annotation flags as shorts, a pointer to ratio values, and pointers to a
        /// BDT and a BITD.
        /// </summary>
        [DllImport("BCD32.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern short Bcd_Bit(short barType, short guardBar, short annotation, short* ratio,
            BDT* bcdp, BITD* bitp);

        #endregion


        #region constructor

        /// <summary>
        /// Only stores settings and turns null data into an empty string. Encoding and drawing data
        /// are built on the first Draw.
        /// </summary>
        public BarcodeSymbol(SymbolTypes symbolType, BarRatioSettings barRatio, bool barHeightIncludingGuardBar, string data,
            System.Drawing.Font font, System.Drawing.Size fontSize, Encoding encoding)
        {
            mSymbolType = symbolType;
            mBarRatio = barRatio;
            mIsBarHeightIncludingGuardBar = barHeightIncludingGuardBar;
            mData = data;
            if (mData == null)
            {
                mData = string.Empty;
            }
            mFont = font;
            mFontSize = fontSize;
            mEncoding = encoding;

            mBarRelativePosition = Point.Empty;
            // The default struct is empty, which is what triggers the lazy build in Draw.
            mBarcodeDrawingData = new BarcodeDrawingData();
        }

        #endregion


        #region property

        public SymbolTypes SymbolType
        {
            get { return this.mSymbolType; }

        }

        /// <summary>
        /// True for the GuardBar and Annotation variants of EAN-13, EAN-13 price, EAN-8, UPC-A2 and
        /// UPC-A. The Annotation variants need the guard strip because their text is drawn over its
        /// lower rows.
        /// </summary>
        public bool IsGuardBar
        {
            get
            {
                switch (this.mSymbolType)
                {
                    case SymbolTypes.Ean13:
                    case SymbolTypes.Ean13Price:
                    case SymbolTypes.Ean8:
                    case SymbolTypes.GS1128:
                    case SymbolTypes.GS1128AnnotationTop:
                    case SymbolTypes.GS1128AnnotationBottom:
                    case SymbolTypes.UpcA2:
                    case SymbolTypes.UpcA:
                        return false;

                    case SymbolTypes.Ean13GuardBar:
                    case SymbolTypes.Ean13PriceGuardBar:
                    case SymbolTypes.Ean8GuardBar:
                    case SymbolTypes.UpcA2GuardBar:
                    case SymbolTypes.UpcAGuardBar:
                        return true;

                    case SymbolTypes.Ean13Annotation:
                    case SymbolTypes.Ean13PriceAnnotation:
                    case SymbolTypes.Ean8Annotation:
                    case SymbolTypes.UpcA2Annotation:
                    case SymbolTypes.UpcAAnnotation:
                        return true;

                    default:
                        return false;
                }
            }
        }


        /// <summary>
        /// The GS1-128 annotation types count here too, but Draw tests for them first, so the
        /// generic text layout only serves the five guard-bar annotation variants.
        /// </summary>
        public bool IsAnnotation
        {
            get
            {
                switch (this.mSymbolType)
                {
                    case SymbolTypes.Ean13:
                    case SymbolTypes.Ean13Price:
                    case SymbolTypes.Ean8:
                    case SymbolTypes.GS1128:
                    case SymbolTypes.UpcA2:
                    case SymbolTypes.UpcA:
                        return false;

                    case SymbolTypes.Ean13GuardBar:
                    case SymbolTypes.Ean13PriceGuardBar:
                    case SymbolTypes.Ean8GuardBar:
                    case SymbolTypes.UpcA2GuardBar:
                    case SymbolTypes.UpcAGuardBar:
                        return false;

                    case SymbolTypes.Ean13Annotation:
                    case SymbolTypes.Ean13PriceAnnotation:
                    case SymbolTypes.Ean8Annotation:
                    case SymbolTypes.GS1128AnnotationTop:
                    case SymbolTypes.GS1128AnnotationBottom:
                    case SymbolTypes.UpcA2Annotation:
                    case SymbolTypes.UpcAAnnotation:
                        return true;

                    default:
                        return false;
                }
            }
        }


        /// <summary>
        /// Most symbologies use a fixed 1:2 ratio and NW7Satoc uses 1:3. Only Codabar, Code39, the
        /// three 2-of-5 types and Code11 return the user ratio. Every named member has a case, so
        /// the exception only fires for values cast from outside the enum.
        /// </summary>
        public BarRatioSettings BarRatio
        {
            get
            {
                switch (this.mSymbolType)
                {
                    case SymbolTypes.Ean13:
                    case SymbolTypes.Ean13GuardBar:
                    case SymbolTypes.Ean13Annotation:
                    case SymbolTypes.Ean13Price:
                    case SymbolTypes.Ean13PriceGuardBar:
                    case SymbolTypes.Ean13PriceAnnotation:
                    case SymbolTypes.Ean8:
                    case SymbolTypes.Ean8GuardBar:
                    case SymbolTypes.Ean8Annotation:
                    case SymbolTypes.UpcE:
                    case SymbolTypes.UpcA2:
                    case SymbolTypes.UpcA2GuardBar:
                    case SymbolTypes.UpcA2Annotation:
                    case SymbolTypes.UpcA:
                    case SymbolTypes.UpcAGuardBar:
                    case SymbolTypes.UpcAAnnotation:
                        return new BarRatioSettings(BarRatioTypes.Narrow1Wide2);

                    case SymbolTypes.NW7Short:
                        return new BarRatioSettings(BarRatioTypes.Narrow1Wide2);

                    case SymbolTypes.NW7Satoc:
                        return new BarRatioSettings(BarRatioTypes.Narrow1Wide3);

                    case SymbolTypes.Code93:
                        return new BarRatioSettings(BarRatioTypes.Narrow1Wide2);

                    case SymbolTypes.Code128:
                    case SymbolTypes.Code128A:
                    case SymbolTypes.Code128B:
                    case SymbolTypes.Code128C:
                        return new BarRatioSettings(BarRatioTypes.Narrow1Wide2);

                    case SymbolTypes.Ean128:
                        return new BarRatioSettings(BarRatioTypes.Narrow1Wide2);

                    case SymbolTypes.Msi:
                        return new BarRatioSettings(BarRatioTypes.Narrow1Wide2);

                    case SymbolTypes.BookLand:
                    case SymbolTypes.UpcAddOn:
                        return new BarRatioSettings(BarRatioTypes.Narrow1Wide2);

                    case SymbolTypes.GS1128:
                    case SymbolTypes.GS1128AnnotationTop:
                    case SymbolTypes.GS1128AnnotationBottom:
                        return new BarRatioSettings(BarRatioTypes.Narrow1Wide2);

                    case SymbolTypes.Codabar:
                        return this.mBarRatio;
                    case SymbolTypes.Code39:
                        return this.mBarRatio;
                    case SymbolTypes.Interleaved2of5:
                        return this.mBarRatio;
                    case SymbolTypes.Industrial2of5:
                        return this.mBarRatio;
                    case SymbolTypes.Matrix2of5:
                        return this.mBarRatio;
                    case SymbolTypes.Code11:
                        return this.mBarRatio;

                    default:
                        throw new InvalidOperationException();
                }
            }
        }

        public bool IsBarHeightIncludingGuardBar
        {
            get { return this.mIsBarHeightIncludingGuardBar; }
        }

        public string Data
        {
            get { return this.mData; }
        }

        public System.Drawing.Font Font
        {
            get { return this.mFont; }
        }

        public System.Drawing.Size FontSize
        {
            get { return this.mFontSize; }
        }

        public Encoding Encoding
        {
            get { return this.mEncoding; }
        }

        public int BarWidth
        {
            get { return this.mBarWidth; }
        }

        public int BarHeight
        {
            get { return this.mBarHeight; }
        }


        public Point BarRelativePosition
        {
            get { return this.mBarRelativePosition; }
        }

        #endregion


        #region public method

        /// <summary>
        /// Zero bar sizes put Draw into fitting mode, and the null Graphics means nothing is
        /// painted. It returns false only when no drawing data could be built; afterwards BarWidth
        /// and BarHeight hold the fitted values.
        /// </summary>
        public bool OptimizeSize(System.Drawing.Size size)
        {
            Size newSize = this.Draw(0, 0, size, null, Color.Black);
            return !newSize.IsEmpty;
        }

        /// <summary>
        /// Measures without painting, but it still updates the cached sizes and bitmap as a side
        /// effect of Draw.
        /// </summary>
        public Size GetDrawingSize(int barWidth, int barHeight)
        {
            if (barWidth <= 0 || barHeight <= 0)
            {
                return Size.Empty;
            }

            Size size = this.Draw(barWidth, barHeight, Size.Empty, null, Color.Black);
            return size;
        }


        /// <summary>
        /// Non-positive sizes are rejected here because Draw would otherwise treat them as a
        /// request to fit.
        /// </summary>
        public bool Draw(int barWidth, int barHeight, Graphics g, Color foreColor)
        {
            if (barWidth <= 0 || barHeight <= 0)
            {
                return false;
            }

            Size newSize = this.Draw(barWidth, barHeight, Size.Empty, g, foreColor);
            return !newSize.IsEmpty;
        }

        #endregion


        #region method

        /// <summary>
        /// Core routine. Positive bar sizes draw at that size; non-positive ones derive sizes from
        /// `size`. A null g only measures. It returns the bitmap size plus margins, or Size.Empty
        /// when there is no drawing data.
        /// </summary>
        private Size Draw(int barWidth, int barHeight, Size size, Graphics g, Color foreColor)
        {
            this.mBarRelativePosition = Point.Empty;
            // Fitting mode always discards the cached bitmap. Positive sizes discard it only when
            // they differ from the cached ones, so repeated draws at the same size reuse it.
            if (barWidth <= 0 || barHeight <= 0)
            {
                this.mSymbolBitmap?.Dispose();
                this.mSymbolBitmap = null;
            }
            else
            {
                if (barWidth != this.mBarWidth || barHeight != this.mBarHeight)
                {
                    this.mSymbolBitmap?.Dispose();
                    this.mSymbolBitmap = null;
                }
            }
            this.mBarWidth = Math.Max(1, barWidth);
            if (this.IsGuardBar && this.IsBarHeightIncludingGuardBar)
            {
                // A minimum of 21 leaves at least one data row above the 20-row guard strip that
                // GetBarcodeImage cuts from the height.
                this.mBarHeight = Math.Max(barHeight, GUARD_BAR_LAP + 6);
            }
            else
            {
                this.mBarHeight = Math.Max(barHeight, 1);
            }

            // Builds the drawing data lazily. The second check catches a build that still produced
            // no bits.
            if (this.mBarcodeDrawingData.IsEmpty)
            {
                this.mBarcodeDrawingData = GetBarcodeDrawingData();
            }
            if (this.mBarcodeDrawingData.IsEmpty)
            {
                return Size.Empty;
            }
            // In fitting mode this builds the bitmap at module width 1, so its width equals the
            // bit count, which the barWidth derivation below relies on.
            if (this.mSymbolBitmap == null)
            {
                this.mSymbolBitmap = this.GetBarcodeImage(this.mBarcodeDrawingData, this.mBarWidth, this.mBarHeight);
            }


            // Pixel margins around the bitmap for text. left and top also become
            // BarRelativePosition.
            int left = 0;
            int right = 0;
            int top = 0;
            int bottom = 0;
            if (this.mSymbolType == SymbolTypes.GS1128AnnotationTop || this.mSymbolType == SymbolTypes.GS1128AnnotationBottom)
            {
                string annotation = this.mBarcodeDrawingData.Annotation;
                float scaleX;
                float scaleY;
                float offsetX;
                // Scale and offset are measured on the actual GS1-128 text.
                this.GetAnnotationScaleAndOffset(this.mBarcodeDrawingData.Annotation, out scaleX, out scaleY, out offsetX);

                // Font height is taken as a magnitude. With font 8x12 and 20 characters the text
                // box is 20 * 8 + 19 * 2 = 198 by 12.
                Size annotationSize = new Size(this.mFontSize.Width * annotation.Length, Math.Abs(this.mFontSize.Height));
                if (annotation.Length > 1)
                {
                    annotationSize.Width += (annotation.Length - 1) * UCC128_ANNOTATION_CHARACTER_PITCH;
                }

                left = 0;
                // Text narrower than the bitmap is centred with no side margin; wider text only
                // grows the right margin.
                right = Math.Max(0, annotationSize.Width - this.mSymbolBitmap.Width);
                switch (this.mSymbolType)
                {
                    case SymbolTypes.GS1128AnnotationTop:
                        // Text above pushes the bitmap down by text height plus the 10-pixel gap;
                        // text below adds the same amount under it.
                        top = annotationSize.Height + UCC128_ANNOTATION_GAP;
                        bottom = 0;
                        break;
                    case SymbolTypes.GS1128AnnotationBottom:
                        top = 0;
                        bottom = annotationSize.Height + UCC128_ANNOTATION_GAP;
                        break;
                    default:
                        top = 0;
                        bottom = 0;
                        break;
                }

                if (g != null)
                {
                    if (this.mFont != null)
                    {
                        // Centres narrower text; bitmap width 300 with text width 198 gives an
                        // offset of 51.
                        int offset = Math.Max(0, (this.mSymbolBitmap.Width - annotationSize.Width) / 2);
                        Point point;
                        if (top > 0)
                        {
                            point = new Point(offset, 0);
                        }
                        else
                        {
                            point = new Point(offset, this.mSymbolBitmap.Height + UCC128_ANNOTATION_GAP);
                        }

                        // The caller's transform is replaced by a pure scale so the font's native
                        // glyphs match fontSize. The finally block restores it even if DrawString
                        // throws.
                        Matrix baseMatrix = g.Transform;
                        try
                        {
                            g.ResetTransform();
                            g.ScaleTransform(scaleX, scaleY);
                            using (SolidBrush brush = new SolidBrush(foreColor))
                            {
                                // Characters are placed one by one at a fixed pitch of font width
                                // plus 2, so character i starts at point.X + i * (W + 2).
                                for (int i = 0; i < annotation.Length; i++)
                                {
                                    string strAnnotation = annotation.Substring(i, 1);
                                    int x = point.X + i * this.mFontSize.Width;
                                    if (i > 0)
                                    {
                                        x += i * UCC128_ANNOTATION_CHARACTER_PITCH;
                                    }
                                    Point location = new Point(x, point.Y);
                                    // Dividing by the scale undoes ScaleTransform, so the glyph
                                    // lands at the intended pixel. With scaleX 0.5, pixel 40
                                    // becomes 80 in scaled space.
                                    PointF locationF = new PointF((location.X + offsetX) / scaleX, location.Y / scaleY);
                                    g.DrawString(strAnnotation, this.mFont, brush, locationF);
                                }
                            }
                        }
                        finally
                        {
                            g.Transform = baseMatrix;
                        }
                    }
                }
            }
            else if (this.IsAnnotation)
            {
                float scaleX;
                float scaleY;
                float offsetX;
                // Scale comes from a digit string rather than the real pieces, so all four pieces
                // share one set of metrics.
                this.GetAnnotationScaleAndOffset("1234567890", out scaleX, out scaleY, out offsetX);

                string[] annotations = this.mBarcodeDrawingData.Annotations;
                if (annotations.Length > 0)
                {
                    // Left margin fits the first piece plus half a character; with W 8 and one
                    // character it is 8 + 4 = 12.
                    left = this.mFontSize.Width * annotations[0].Length;
                }
                else
                {
                    left = 0;
                }
                if (left > 0)
                {
                    left += this.mFontSize.Width / 2;
                }

                // Right margin fits the fourth piece plus half a character, plus 1 more when W is
                // odd. With W 7 and two characters it is 14 + 3 + 1 = 18.
                if (annotations.Length > 3)
                {
                    right = this.mFontSize.Width * annotations[3].Length;
                }
                else
                {
                    right = 0;
                }
                int extraBarWidth;
                if (right > 0)
                {
                    right += this.mFontSize.Width / 2;
                    extraBarWidth = this.mFontSize.Width % 2;
                }
                else
                {
                    extraBarWidth = 0;
                }
                right += extraBarWidth;


                top = 0;
                // Text starts 15 pixels above the bitmap bottom, so only the part taller than that
                // extends below; a height of 20 adds 5.
                bottom = Math.Abs(this.mFontSize.Height) - GUARD_BAR_LAP;
                bottom = Math.Max(0, bottom);

                if (g != null)
                {
                    if (this.mFont != null)
                    {
                        // Start positions for pieces 1, 2 and 3 and the room for pieces 1 and 2,
                        // all in drawing coordinates including the left margin. With a 190-pixel
                        // bitmap, barWidth 2 and left 12: startX1 20, startX2 113, startX3 202,
                        // and both widths 81.
                        int startX1 = 4 * this.mBarWidth + left;
                        int startX2 = this.mSymbolBitmap.Width / 2 + 3 * this.mBarWidth + left;
                        int startX3 = this.mSymbolBitmap.Width + left;
                        int draw1Wide = startX2 - startX1 - (3 * this.mBarWidth * 2);
                        int draw2Wide = this.mSymbolBitmap.Width - startX2 - (4 * this.mBarWidth) + left;

                        Matrix backupTransform = g.Transform;
                        try
                        {
                            g.ResetTransform();
                            g.ScaleTransform(scaleX, scaleY);
                            // One top edge for every text character, inside the guard strip.
                            int y = this.mSymbolBitmap.Height - GUARD_BAR_LAP;

                            // At most four pieces are drawn, matching the four built by
                            // BarcodeDrawingData.
                            int loopCount = Math.Min(4, this.mBarcodeDrawingData.Annotations.Length);
                            using (SolidBrush brush = new SolidBrush(foreColor))
                            {
                                for (int i = 0; i < loopCount; i++)
                                {
                                    string s = this.mBarcodeDrawingData.Annotations[i];
                                    int length = s.Length;
                                    for (int j = 0; j < length; j++)
                                    {
                                        int x;
                                        switch (i)
                                        {
                                            case 0:
                                                // The first piece sits in the left margin from x 0.
                                                x = this.mFontSize.Width * j;
                                                break;
                                            case 1:
                                                x = startX1 + this.mFontSize.Width * j;
                                                if (length - 1 > 0)
                                                {
                                                    // Spreads piece 1 across its room: (81 - 8 * 6) / 5
                                                    // = 6.6 extra pixels per step. If the resulting
                                                    // pitch drops below a third of W, the character is
                                                    // skipped.
                                                    float extra1FontWidth = (float)(draw1Wide - this.mFontSize.Width * length) / (float)(length - 1);
                                                    if (this.mFontSize.Width + extra1FontWidth < this.mFontSize.Width / 3)
                                                    {
                                                        // int.MinValue marks a character that is not drawn;
                                                        // the check below tests for it.
                                                        x = int.MinValue;
                                                    }
                                                    else
                                                    {
                                                        // Rounding away from zero: step 3 gives 19.8, so 20
                                                        // pixels.
                                                        x += (int)Math.Round(extra1FontWidth * j, 0, MidpointRounding.AwayFromZero);
                                                    }
                                                }
                                                break;
                                            case 2:
                                                x = startX2 + this.mFontSize.Width * j;
                                                if (length - 1 > 0)
                                                {
                                                    // Same spreading as piece 1, using the room after
                                                    // the centre of the bitmap.
                                                    float extra2FontWidth = (float)(draw2Wide - this.mFontSize.Width * length) / (float)(length - 1);
                                                    if (this.mFontSize.Width + extra2FontWidth < this.mFontSize.Width / 3)
                                                    {
                                                        x = int.MinValue;
                                                    }
                                                    else
                                                    {
                                                        x += (int)Math.Round(extra2FontWidth * j, 0, MidpointRounding.AwayFromZero);
                                                    }
                                                }
                                                break;
                                            case 3:
                                                // The last piece is right-aligned in the right
                                                // margin. With startX3 202, right 18, W 7 and two
                                                // characters, the first one starts at 202 + 18 - 14
                                                // - 1 = 205, half a character past the bitmap edge.
                                                x = startX3 + (right - this.mFontSize.Width * length) + this.mFontSize.Width * j - extraBarWidth;
                                                break;
                                            default:
                                                x = this.mFontSize.Width * j;
                                                break;
                                        }
                                        if (x > int.MinValue)
                                        {
                                            string sub = s[j].ToString();
                                            Size newSize = new Size(x, y);
                                            // The same unscaling as in the GS1-128 branch, plus
                                            // the bearing offset.
                                            PointF newLocationF = new PointF((newSize.Width + offsetX) / scaleX, newSize.Height / scaleY);
                                            g.DrawString(sub, this.mFont, brush, newLocationF);
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            g.Transform = backupTransform;
                        }
                    }
                }
            }
            else
            {
                left = 0;
                right = 0;
                top = 0;
                bottom = 0;
            }

            if (g != null)
            {
                // Remaps white to transparent and black to foreColor, so only the bars cover what
                // is already on the Graphics.
                ImageAttributes attributes = new ImageAttributes();
                ColorMap whiteToTransparent = new ColorMap();
                whiteToTransparent.OldColor = Color.White;
                whiteToTransparent.NewColor = Color.Transparent;
                ColorMap blackTofColor = new ColorMap();
                blackTofColor.OldColor = Color.Black;
                blackTofColor.NewColor = foreColor;
                ColorMap[] colorMap = new ColorMap[] { whiteToTransparent, blackTofColor };
                attributes.SetRemapTable(colorMap, ColorAdjustType.Bitmap);

                // Drawn at the margin offset, so text and bitmap keep the layout computed above.
                Rectangle newRect = new Rectangle(left, top, this.mSymbolBitmap.Width, this.mSymbolBitmap.Height);
                g.DrawImage(this.mSymbolBitmap, newRect, 0, 0, this.mSymbolBitmap.Width, this.mSymbolBitmap.Height, GraphicsUnit.Pixel, attributes);
                attributes.Dispose();
            }

            // Fitting mode: module width is the available width divided by the bit count, rounded
            // down, with a minimum of 1. For example (400 - 12 - 18) / 95 = 3. GS1-128 divides the
            // full width because its margins do not shrink the bars.
            if (barWidth <= 0)
            {
                switch (this.mSymbolType)
                {
                    case SymbolTypes.GS1128AnnotationTop:
                    case SymbolTypes.GS1128AnnotationBottom:
                        barWidth = size.Width / this.mSymbolBitmap.Width;
                        break;
                    default:
                        barWidth = (size.Width - left - right) / this.mSymbolBitmap.Width;
                        break;
                }

                barWidth = Math.Max(1, barWidth);
            }
            if (barHeight <= 0)
            {
                // The height left after the margins is the bar height. When the guard strip is
                // added on top, its 20 rows are taken out first; when included, it is clamped to
                // 21 as in the start of the method.
                barHeight = size.Height - top - bottom;
                if (this.IsGuardBar && !this.IsBarHeightIncludingGuardBar)
                {
                    barHeight -= 20;
                }

                if (this.IsGuardBar && this.IsBarHeightIncludingGuardBar)
                {
                    barHeight = Math.Max(barHeight, GUARD_BAR_LAP + 6);
                }
                else
                {
                    barHeight = Math.Max(barHeight, 1);
                }
            }

            // Computed from the bitmap drawn in this call. In fitting mode that is the
            // one-pixel-module bitmap, not the fitted one.
            Size drawingSize = this.mSymbolBitmap.Size;
            drawingSize.Width += left + right;
            drawingSize.Height += top + bottom;

            // Storing a changed size drops the bitmap, so the next call rebuilds it at the new
            // size.
            if (this.mBarWidth != barWidth)
            {
                this.mBarWidth = barWidth;
                this.mSymbolBitmap?.Dispose();
                this.mSymbolBitmap = null;
            }
            if (this.mBarHeight != barHeight)
            {
                this.mBarHeight = barHeight;
                this.mSymbolBitmap?.Dispose();
                this.mSymbolBitmap = null;
            }
            this.mBarRelativePosition = new Point(left, top);

            return drawingSize;
        }

        /// <summary>
        /// Bitmap width is bit count times module width. The guard strip is 20 rows: with barHeight
        /// 60 included, data uses rows 0-39 and guard bars 40-59; when excluded, the bitmap is 80
        /// rows tall and the guard rows are 60-79.
        /// </summary>
        private Bitmap GetBarcodeImage(BarcodeDrawingData barcodeDrawingData, int barWidth, int barHeight)
        {
            int height = barHeight;
            int dataHeight = height;
            if (this.IsGuardBar)
            {
                if (this.IsBarHeightIncludingGuardBar)
                {
                    dataHeight -= 20;
                    dataHeight = Math.Max(dataHeight, 1);
                }
                else
                {
                    height += 20;
                }
            }

            // One bit per pixel. The wrapper is disposed after painting, and the bitmap itself
            // goes to the caller, which caches it.
            Bitmap bitmap = new Bitmap(barcodeDrawingData.BitLength * barWidth, height, PixelFormat.Format1bppIndexed);
            using (Bitmap2 bitmap2 = new Bitmap2(bitmap))
            {
                bitmap2.Fill(Color.White);

                SetBarPixel(bitmap2, barcodeDrawingData.DataBits, barcodeDrawingData.BitLength, barWidth, 0, dataHeight);
                if (this.IsGuardBar)
                {
                    // The guard-bar bits fill only the 20 rows below the data rows.
                    SetBarPixel(bitmap2, barcodeDrawingData.GuardBarBits, barcodeDrawingData.BitLength, barWidth, dataHeight, 20);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Maps the font's native size onto fontSize: scaleX = W / tmMaxCharWidth and scaleY = |H|
        /// / tmHeight. Max width 16 and height 24 with fontSize 8x12 give 0.5 and 0.5. offsetX
        /// cancels the blank space before the first glyph. A null font yields zeros; Draw only uses
        /// them when a font is set.
        /// </summary>
        private void GetAnnotationScaleAndOffset(string annotationString, out float scaleX, out float scaleY, out float offsetX)
        {
            if (this.mFont == null)
            {
                scaleX = 0;
                scaleY = 0;
                offsetX = 0;
                return;
            }

            TEXTMETRIC tm = new TEXTMETRIC();
            using (Bitmap bitmap = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.PageUnit = GraphicsUnit.Display;
                    // The metrics are read through the HDC of a 1x1 scratch bitmap.
                    IntPtr hdc = g.GetHdc();
                    try
                    {
                        IntPtr hObj = this.mFont.ToHfont();
                        IntPtr hOldObj = IntPtr.Zero;
                        try
                        {
                            hOldObj = SelectObject(hdc, hObj);
                            GetTextMetrics(hdc, out tm);
                        }
                        finally
                        {
                            // The DC's previous font is selected back, so the HFONT from ToHfont
                            // is no longer selected when it is deleted, whether or not the
                            // metrics call throws.
                            SelectObject(hdc, hOldObj);
                            DeleteObject(hObj);
                        }
                    }
                    finally
                    {
                        // The HDC must be released before the Graphics is used again for the
                        // measurements below.
                        g.ReleaseHdc(hdc);
                    }


                    // Measurement switches to pixels to match the pixel layout used in Draw.
                    g.PageUnit = GraphicsUnit.Pixel;
                    SizeF annotationSizeF = g.MeasureString(annotationString, this.mFont);
                    CharacterRange[] characterRanges = new CharacterRange[] { new CharacterRange(0, annotationString.Length) };
                    RectangleF annotationRectangleF = new RectangleF(0, 0, annotationSizeF.Width, annotationSizeF.Height);
                    using (StringFormat stringFormat = new StringFormat())
                    {
                        stringFormat.SetMeasurableCharacterRanges(characterRanges);
                        // The bounds of the whole-string range start at the blank leading space;
                        // negating its X shifts drawn text so the ink begins at the requested x.
                        Region[] regions = g.MeasureCharacterRanges(annotationString, this.mFont, annotationRectangleF, stringFormat);
                        RectangleF newAnnotationRectangleF = regions[0].GetBounds(g);
                        regions[0].Dispose();
                        offsetX = -newAnnotationRectangleF.X;
                    }
                }
            }

            scaleX = (float)this.mFontSize.Width / (float)tm.tmMaxCharWidth;
            scaleY = (float)Math.Abs(this.mFontSize.Height) / (float)tm.tmHeight;
            // Converts the offset into the scaled coordinate space used when drawing.
            offsetX = offsetX * scaleX;
        }

        /// <summary>
        /// Walks the bits most-significant-first. Each bit becomes barWidth pixels, set bits turn
        /// black and clear bits leave the white fill. Every row in the band from top to top +
        /// height repeats the pattern. Byte 0xA0 with 3 bits at width 2 gives black, black, white,
        /// white, black, black.
        /// </summary>
        private static void SetBarPixel(Bitmap2 bitmap2, byte[] barBits, int bitCount, int barWidth, int top, int height)
        {
            for (int y = 0; y < height; y++)
            {
                int x = 0;
                int pixelY = top + y;
                int dataCount = bitCount / 8;
                if (bitCount % 8 != 0)
                {
                    dataCount++;
                }
                for (int dataIndex = 0; dataIndex < dataCount; dataIndex++)
                {
                    byte data = barBits[dataIndex];
                    byte mask = 0x80;
                    // Stops at bitCount, so padding bits in the last byte are not drawn.
                    for (int bitIndex = 0; bitIndex < 8 && (dataIndex * 8 + bitIndex) < bitCount; bitIndex++)
                    {
                        for (int barWidthIndex = 0; barWidthIndex < barWidth; barWidthIndex++)
                        {
                            if ((data & mask) != 0)
                            {
                                bitmap2.SetPixel(x, pixelY, Color.Black);
                            }
                            x++;
                        }
                        mask >>= 1;
                    }
                }
            }
        }

        #endregion
    }
}
