/*
 * Draws GS1 DataBar, UPC/EAN and GS1-128 composite symbols through the native CC_Encode routine,
 * caching the rendered symbol in a bitmap tied to the current bar width and height. The public
 * methods all go through the private Draw overload. When no bitmap is cached, it measures the
 * symbol on a 1x1 bitmap, then allocates a bitmap of that size and encodes again into it. The
 * cached image is copied to the caller's Graphics with white made transparent and black
 * recoloured. In fit-to-size mode, bar dimensions are worked out from the cached image and stored,
 * and the cache is dropped so the next call renders at them.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;

namespace Telrivia.Designer.Drawing
{
	public partial class GS1CompositeSymbol
	{
		private SymbolTypes mSymbolType;
		private int mSegment;
		private byte[] mData;

		private int mBarWidth;
		private int mBarHeight;
		private Bitmap mSymbolBitmap;

		public GS1CompositeSymbol(SymbolTypes symbolType, int segment, byte[] data)
		{
			mSymbolType = symbolType;
			mSegment = segment;
			mData = data;
			if (mData == null)
			{
				mData = new byte[0];
			}
		}

		public SymbolTypes SymbolType
		{
			get
			{
				return mSymbolType;
			}
		}

		public int Segment
		{
			get
			{
				// Only the expanded stacked type uses the stored segment; every other type, and a
				// zero segment, gives 22.
				int segment = mSymbolType == SymbolTypes.GS1DatabarExpandedStacked ? mSegment : 0;
				if (segment == 0)
				{
					segment = 22; // Set the default segment to 22
				}
				return segment;
			}
		}

		public byte[] Data
		{
			get { return mData; }
		}

		public int BarWidth
		{
			get
			{
				return mBarWidth;
			}
		}
		public int BarHeight
		{
			get
			{
				return mBarHeight;
			}
		}

		

		/// <summary>
		/// Passing zero bars renders at the 1x1 minimum, then stores the bar width and height that
		/// fit size; returns false when encoding fails.
		/// </summary>
		public bool OptimizeSize(Size size)
		{
			return !Draw(0, 0, size, null, Color.Black).IsEmpty;
		}

		public Size GetDrawingSize(int barWidth, int barHeight)
		{
			if (barWidth <= 0 || barHeight <= 0)
			{
				return Size.Empty;
			}
			return Draw(barWidth, barHeight, Size.Empty, null, Color.Black);
		}

		public bool Draw(int barWidth, int barHeight, Graphics g, Color foreColor)
		{
			if (barWidth <= 0 || barHeight <= 0)
			{
				return false;
			}
			return !Draw(barWidth, barHeight, Size.Empty, g, foreColor).IsEmpty;
		}

		private Size Draw(int barWidth, int barHeight, Size size, Graphics g, Color foreColor)
		{
			// Non-positive bars mean fit-to-size, which always re-measures at minimum bars rather
			// than reusing the cache.
			if (barWidth <= 0 || barHeight <= 0)
			{
				mSymbolBitmap?.Dispose();
				mSymbolBitmap = null;
			}
			else if (barWidth != mBarWidth || barHeight != mBarHeight)
			{
				mSymbolBitmap?.Dispose();
				mSymbolBitmap = null;
			}

			mBarWidth = Math.Max(1, barWidth);
			mBarHeight = Math.Max(1, barHeight);

			// The first pass only learns the pixel size CC_Encode reports, so the real bitmap can
			// be allocated exactly.
			if (mSymbolBitmap == null)
			{
				Size drawingSize;
				using (Bitmap bitmap = new Bitmap(1, 1, PixelFormat.Format24bppRgb))
				{
					using (Graphics g2 = Graphics.FromImage(bitmap))
					{
						drawingSize = Draw(mBarWidth, mBarHeight, g2);
					}
				}
				if(drawingSize.IsEmpty)
				{
					return Size.Empty;
				}

				mSymbolBitmap = new Bitmap(drawingSize.Width, drawingSize.Height, PixelFormat.Format24bppRgb);
				using (Graphics g2 = Graphics.FromImage(mSymbolBitmap))
				{
					drawingSize = Draw(mBarWidth, mBarHeight, g2);
				}
				if (drawingSize.IsEmpty)
				{
					mSymbolBitmap?.Dispose();
					mSymbolBitmap = null;
					return Size.Empty;
				}
			}

			if (g != null)
			{
				// The native code draws black on white, so this remap lets the symbol sit over any
				// background in foreColor.
				ImageAttributes att = new ImageAttributes();
				ColorMap map1 = new ColorMap();
				map1.OldColor = Color.White;
				map1.NewColor = Color.Transparent;
				ColorMap map2 = new ColorMap();
				map2.OldColor = Color.Black;
				map2.NewColor = foreColor;
				att.SetRemapTable(new ColorMap[] { map1, map2 }, ColorAdjustType.Bitmap);
				Rectangle rect = new Rectangle(0, 0, mSymbolBitmap.Width, mSymbolBitmap.Height);
				g.DrawImage(mSymbolBitmap, rect, 0, 0, mSymbolBitmap.Width, mSymbolBitmap.Height, GraphicsUnit.Pixel, att);
				att.Dispose();
			}

			// Example: size.Width 300 and a cached width of 100 at 1-pixel bars give barWidth 3.
			if (barWidth <= 0)
			{
				barWidth = size.Width / mSymbolBitmap.Width;
				barWidth = Math.Max(1, barWidth);
			}
			if (barHeight <= 0)
			{
				// Example: size.Height 200, a cached height of 50 and barWidth 3 give (200 - 150)
				// / 3 + 1 = 17.
				barHeight = (size.Height - mSymbolBitmap.Height * barWidth) / barWidth + 1;
				barHeight = Math.Max(1, barHeight);
			}
			Size result = mSymbolBitmap.Size;
			// A changed bar value drops the cache, but result still holds the size measured before
			// the change.
			if (mBarWidth != barWidth)
			{
				mBarWidth = barWidth;
				mSymbolBitmap?.Dispose();
				mSymbolBitmap = null;
			}
			if (mBarHeight != barHeight)
			{
				mBarHeight = barHeight;
				mSymbolBitmap?.Dispose();
				mSymbolBitmap = null;
			}
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		unsafe private Size Draw(int barWidth, int barHeight, Graphics g)
		{
			CCS cc;
			// Both expanded types share code 6 and differ only by the Segment field; an unlisted
			// type throws.
			switch (mSymbolType)
			{
				case SymbolTypes.GS1DatabarOmnidirectional:
					cc.Type = 1;
					break;
				case SymbolTypes.GS1DatabarTruncated:
					cc.Type = 2;
					break;
				case SymbolTypes.GS1DatabarStacked:
					cc.Type = 3;
					break;
				case SymbolTypes.GS1DatabarStackedOmnidirectional:
					cc.Type = 4;
					break;
				case SymbolTypes.GS1DatabarLimited:
					cc.Type = 5;
					break;
				case SymbolTypes.GS1DatabarExpanded:
				case SymbolTypes.GS1DatabarExpandedStacked:
					cc.Type = 6;
					break;
				case SymbolTypes.UpcA:
					cc.Type = 7;
					break;
				case SymbolTypes.UpcE:
					cc.Type = 8;
					break;
				case SymbolTypes.Ean13:
					cc.Type = 9;
					break;
				case SymbolTypes.Ean8:
					cc.Type = 10;
					break;
				case SymbolTypes.GS1128CCAB:
					cc.Type = 11;
					break;
				case SymbolTypes.GS1128CCC:
					cc.Type = 12;
					break;
				default:
					throw new InvalidOperationException();
			}
			// These casts to short truncate values above 32767.
			cc.Minb = (short)barWidth;
			cc.Height = (short)barHeight;
			cc.Segment = (short)Segment;
			
			Size result;
			result = new Size();
			// The device context stays locked while native code draws; the finally block releases
			// it so g can be used again.
			IntPtr hDC = g.GetHdc();
			try
			{
				// A zero length Composite Component string would crash the DLL, so pass a single null byte instead
				byte[] localData = mData;
				if (localData.Length <= 0)
				{
					localData = new byte[1];
					localData[0] = 0;
				}

				fixed (byte* pData = localData)
				{
					cc.dtp = pData;
					// The length comes from mData, so the substitute null byte is passed with
					// length zero.
					cc.dt_len = (short)mData.Length;

					RSIZE rs;
					rs = new RSIZE();

					// If CC_Encode throws, the exception is swallowed and error stays -1, giving
					// an empty size; the HandleProcessCorruptedStateExceptions attribute lets this
					// catch see access violations as well.
					int error = -1;
					try
					{
						error = CC_Encode(hDC, &cc, &rs);
					}
					catch
					{ 
					}
					if (error == 0)
					{
						result.Width = rs.width;
						result.Height = rs.height;
					}
				}
			}
			finally
			{
				g.ReleaseHdc(hDC);
			}
			return result;
		}

		[DllImport("BCD32.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		unsafe private static extern short CC_Encode(IntPtr hDC, CCS* cc, RSIZE* rs);

		/// <summary>
		/// Receives the pixel size of the drawn symbol from CC_Encode.
		/// </summary>
		private struct RSIZE
		{
			// The width of the drawing area.
			public short width;
			// The height of the drawing area.
			public short height;
		}

		/// <summary>
		/// Field order and types must match the native structure, since a pointer to it is passed
		/// as is.
		/// </summary>
		unsafe private struct CCS
		{
			// The type of symbol to produce.
			public short Type;
			// The smallest width of any bar or
			// space in the produced symbol.
			public short Minb;
			// The height of any bar in the produced symbol.
			public short Height;
			// Pointer to the data to encode in the symbol.
			public byte* dtp;
			// The length of the data located at the pointer.
			public short dt_len;
			// GS1 DataBar Segment width.
			public short Segment;

		}

		public enum SymbolTypes
		{
			GS1DatabarOmnidirectional,
			GS1DatabarTruncated,
			GS1DatabarStacked,
			GS1DatabarStackedOmnidirectional,
			GS1DatabarLimited,
			GS1DatabarExpanded,
			GS1DatabarExpandedStacked,
			UpcA,
			UpcE,
			Ean13,
			Ean8,
			GS1128CCAB,
			GS1128CCC,
		}
	}
}
