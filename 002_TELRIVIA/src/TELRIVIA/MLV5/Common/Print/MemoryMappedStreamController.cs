/*
 * Stores text records in a growable memory-mapped file and reads them back as CSV fields. Each
 * record is an Int32 character count followed by that many UTF-16 code units, and a count of 0
 * ends the data. That means a record of zero characters would also read as the end. Writers pass
 * the file and view by ref because growth replaces both.
 */
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// メモリマップトファイルに印字データのレコードを書き込み、読み出します。
    /// 1レコードは文字数（Int32）と UTF-16 の CSV 1行で、文字数 0 がデータの終わりです。
    /// 文字数で区切るので、データ中の CR/LF はそのまま残ります。
    /// </summary>
    public static class MemoryMappedStreamController
    {
        /// <summary>
        /// 現在位置に1レコード書き込みます。入りきらない場合は2倍以上の大きさのファイルに内容を
        /// 移し、ファイルとビューを差し替えます（元のファイルとビューは破棄します）。
        /// </summary>
        public static void WriteLine(ref MemoryMappedFile oMappedFile, ref MemoryMappedViewStream oStream, string sLine)
        {
            byte[] baText = Encoding.Unicode.GetBytes(sLine);
            long lPosition = oStream.Position;
            // レコードと終端（文字数 0）が入る大きさ
            long lRequired = lPosition + 4 + baText.Length + 4;
            // The space needed covers the record and a trailing terminator. A 3-character line
            // written at position 0 needs 4+6+4 = 14 bytes.
            if (lRequired > oStream.Length)
            {
                // Capacity doubles from the current view length until the record fits, so one long
                // line can grow the file by more than double.
                long lCapacity = oStream.Length * 2;
                while (lCapacity < lRequired)
                {
                    lCapacity *= 2;
                }
                MemoryMappedFile oNewFile = MemoryMappedFile.CreateNew(Path.GetRandomFileName(), lCapacity);
                MemoryMappedViewStream oNewStream = oNewFile.CreateViewStream();
                // Only bytes before the write position are copied. These are the earlier records,
                // without the old terminator.
                oStream.Position = 0;
                byte[] baBuffer = new byte[81920];
                long lRest = lPosition;
                while (lRest > 0)
                {
                    int nRead = oStream.Read(baBuffer, 0, (int)System.Math.Min(baBuffer.Length, lRest));
                    oNewStream.Write(baBuffer, 0, nRead);
                    lRest -= nRead;
                }
                oStream.Dispose();
                oMappedFile.Dispose();
                oMappedFile = oNewFile;
                oStream = oNewStream;
            }

            BinaryWriter oWriter = new BinaryWriter(oStream, Encoding.Unicode);
            // The count is in characters. UTF-16 uses two bytes per char, so ReadFields reads
            // twice this many bytes.
            oWriter.Write(sLine.Length);
            oWriter.Write(baText);
            // Writing a terminator after every record keeps the data readable at any point. Moving
            // back 4 bytes lets the next record overwrite it.
            oWriter.Write(0);
            oWriter.Flush();
            // 次のレコードは終端の位置に書きます
            oStream.Position -= 4;
        }

        /// <summary>
        /// 現在位置がデータの終わりかどうか
        /// </summary>
        public static bool EndOfData(MemoryMappedViewStream oStream)
        {
            // Fewer than 4 bytes left means no count can follow, so that is treated as the end.
            if (oStream.Position + 4 > oStream.Length)
            {
                return true;
            }
            long lPosition = oStream.Position;
            // This peeks at the count and restores the position, so the next ReadFields reads this
            // record.
            int nLength = new BinaryReader(oStream).ReadInt32();
            oStream.Position = lPosition;
            return nLength == 0;
        }

        /// <summary>
        /// 1レコード読み込み、フィールドに分けます。
        /// </summary>
        public static string[] ReadFields(MemoryMappedViewStream oStream)
        {
            BinaryReader oReader = new BinaryReader(oStream);
            int nLength = oReader.ReadInt32();
            string sLine = Encoding.Unicode.GetString(oReader.ReadBytes(nLength * 2));
            string[] aFields;
            LibString.AnalyzeDelimitedText(sLine, ',', '"', true, false, out aFields);
            return aFields;
        }
    }
}
