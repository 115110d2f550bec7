/*
 * Reads delimited text from a stream one record at a time, as a field parser built on
 * StreamReader. ReadFields pulls 1024-character blocks and splits them into physical lines held in
 * the NonProcessedData queue. It hands the gathered lines to LibString.AnalyzeDelimitedText and
 * adds further lines while that call fails, so a quoted field can span line breaks. The queue
 * carries over between calls, so lines read ahead for one record serve the next, and EndOfData is
 * true only once that queue is spent and the stream has ended.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace TELRIVIA.MLV5
{
    /// <summary>
    /// StreamReaderを拡張して指定文字で分割したフィールドを返却する機能を追加したクラス
    /// </summary>
    /// <remarks>StreamReader用のTextFieldParser的なもの。</remarks>
    public class CustomStreamReader : StreamReader
    {
        #region Constructor

        /// <summary>
        /// クラスのコンストラクタ
        /// </summary>
        /// <param name="sPath"> 対象となるファイルパス </param>
        /// <param name="oEncoding"> 対象となるファイルのエンコード </param>
        public CustomStreamReader(string sPath, Encoding oEncoding) : base(sPath, oEncoding)
        {
        }

        /// <summary>
        /// クラスのコンストラクタ
        /// </summary>
        /// <param name="oStream"> 対象となるファイルのストリーム </param>
        /// <param name="oEncoding">対象となるファイルのエンコード </param>
        public CustomStreamReader(Stream oStream, Encoding oEncoding) : base(oStream, oEncoding)
        {
        }

        #endregion

        #region Fields

        /// <summary> 文字の分割判定にCR(改行コードの\r)を用いるか  </summary>
        private bool m_bIsUseCrCodeNewLineOnReadFields;
        /// <summary> フィールドの値をトリミングするか </summary>
        private bool m_bTrimWhiteSpace;
        /// <summary> 区切り文字 </summary>
        private char m_sDelimiteredCharacter = ',';
        /// <summary> 引用文字 </summary>
        private char m_sQuotedCharacter = '\"';
        /// <summary> ファイルにおいて引用文字が挿入されているか </summary>
        private bool m_bHasFieldsEnclosedInQuotes = true;
        /// <summary> 未処理のデータリスト </summary>
        private Queue<string> m_oNonProcessedData = new Queue<string>();

        #endregion

        #region Properties

        /// <summary> 文字の分割判定にCR(改行コードの\r)を用いるか(初期値：False) </summary>
        public bool IsUseCrCodeNewLineOnReadFields
        {
            get
            {
                return this.m_bIsUseCrCodeNewLineOnReadFields;
            }
            set
            {
                if (this.m_bIsUseCrCodeNewLineOnReadFields != value)
                {
                    this.m_bIsUseCrCodeNewLineOnReadFields = value;
                }
            }
        }

        /// <summary> 区切り文字(初期値:,) </summary>
        public char DelimiteredCharacter
        {
            get
            {
                return this.m_sDelimiteredCharacter;
            }
            set
            {
                if (this.m_sDelimiteredCharacter != value)
                {
                    this.m_sDelimiteredCharacter = value;
                }
            }
        }

        /// <summary> 引用文字(初期値:") </summary>
        public char QuotedCharacter
        {
            get
            {
                return this.m_sQuotedCharacter;
            }
            set
            {
                if (this.m_sQuotedCharacter != value)
                {
                    this.m_sQuotedCharacter = value;
                }
            }

        }

        /// <summary> ファイルにおいて引用文字が挿入されているか(初期値：True) </summary>
        public bool HasFieldsEnclosedInQuotes
        {
            get
            {
                return this.m_bHasFieldsEnclosedInQuotes;
            }
            set
            {
                if (this.m_bHasFieldsEnclosedInQuotes != value)
                {
                    this.m_bHasFieldsEnclosedInQuotes = value;
                }
            }
        }

        /// <summary> フィールドの値をトリミングするか </summary>
        public bool TrimWhiteSpace
        {
            get
            {
                return this.m_bTrimWhiteSpace;
            }
            set
            {
                if (this.m_bTrimWhiteSpace != value)
                {
                    this.m_bTrimWhiteSpace = value;
                }
            }
        }

        /// <summary> 全てのデータの読み込みが完了したか </summary>
        public bool EndOfData
        {
            get
            {
                // A queue holding just one empty piece counts as spent: text ending in a line
                // break, e.g. "a\nb\n", splits into "a", "b" and a trailing "", and that trailing
                // piece yields no record.
                return (this.NonProcessedData == null || this.NonProcessedData.Count < 1 || (this.NonProcessedData.Count == 1 && string.IsNullOrEmpty(this.NonProcessedData.Peek()))) && this.EndOfStream;
            }
        }

        /// <summary> 未処理のデータリスト </summary>
        private Queue<string> NonProcessedData
        {
            get
            {
                return this.m_oNonProcessedData;
            }
            set
            {
                if (this.m_oNonProcessedData != value)
                {
                    this.m_oNonProcessedData = value;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// 指定した文字でストリームから分割したデータの一覧を取得します。
        /// </summary>
        /// <returns>指定した文字で分割したデータ</returns>
        public string[] ReadFields()
        {
            string[] csTargetLine = null;
            // Set once a parse of the gathered lines has failed; if the stream then runs out
            // before a later parse succeeds, a FileFormatException is thrown instead of returning
            // null.
            bool bIsError = false;

            // Collects the physical lines of one record. They are rejoined with
            // "\r\n" so a quoted field can span line breaks.
            StringBuilder oBuffer = new StringBuilder();

            while (true)
            {
                // 未処理のデータが1行分の要素数に満たない場合はストリームからデータを取得する。
                // データがない場合は終了する。
                if (NonProcessedData == null || NonProcessedData.Count < 2)
                {
                    StringBuilder oTargetData = new StringBuilder();
                    if (NonProcessedData != null)
                    {
                        // The refill runs only with fewer than two pieces queued, so at most the
                        // one leftover piece is drained here, and newly read text continues that
                        // piece instead of starting a new line.
                        while (true)
                        {
                            if (NonProcessedData == null || NonProcessedData.Count < 1)
                            {
                                break;
                            }
                            if (oTargetData.Length > 0)
                            {
                                oTargetData.Append("\r\n");
                            }
                            // A piece put back loses its widened "\r\n" again, so it is not taken for a line break.
                            oTargetData.Append(NonProcessedData.Dequeue().Replace("\r\n", "\r"));
                        }

                    }

                    while (true)
                    {
                        // At end of stream, any drained or newly read text goes on to be split;
                        // with nothing left the call ends, returning null for no more records or
                        // throwing when a parse had already failed.
                        if (EndOfStream)
                        {
                            if (oTargetData != null && oTargetData.Length > 0)
                            {
                                break;
                            }

                            if (bIsError)
                            {
                                throw new FileFormatException();
                            }
                            else
                            {
                                return null;
                            }
                        }

                        char[] chBuf = new char[1024];
                        int n = ReadBlock(chBuf, 0, chBuf.Length);

                        if (n >= 1 && chBuf != null)
                        {
                            string sBuf = new string(chBuf, 0, n);

                            if (!string.IsNullOrEmpty(sBuf))
                            {
                                oTargetData.Append(sBuf);

                                // 連結したデータが改行で終わってなくて、対象期間に改行コードが含まれている場合は処理を抜けます。
                                if (oTargetData.ToString().Last() != '\r' && (oTargetData.ToString().Contains("\r\n")
                                    || oTargetData.ToString().Contains('\n') || (IsUseCrCodeNewLineOnReadFields && oTargetData.ToString().Contains('\r'))))
                                {
                                    // Reading stops once the text holds a line break and does not
                                    // end in '\r', so a "\r\n" split across two blocks is never
                                    // cut in half: a block ending "x\r" keeps reading until the
                                    // next block supplies the "\n".
                                    break;
                                }
                            }
                        }
                    }

                    // 未処理データキューにデータを入れる。		
                    string sTargetData = oTargetData.ToString().Replace("\r\n", "\n");
                    // Line endings become '\n' for the split: "\r\n" always, a lone '\r' only when
                    // IsUseCrCodeNewLineOnReadFields is set; otherwise a lone '\r' stays inside
                    // its line.
                    if (IsUseCrCodeNewLineOnReadFields)
                    {
                        sTargetData = sTargetData.Replace('\r', '\n');
                    }
                    oTargetData.Clear();

                    if (NonProcessedData == null)
                    {
                        NonProcessedData = new Queue<string>();
                    }

                    // The last piece may be a line cut off at the block boundary; it stays at the
                    // back of the queue until the next refill joins it with more data.
                    foreach (string sLine in sTargetData.Split('\n'))
                    {
                        // Empty pieces go in unchanged so blank lines keep their place; in other
                        // pieces each remaining lone '\r' is widened to "\r\n".
                        if (string.IsNullOrEmpty(sLine))
                        {
                            NonProcessedData.Enqueue(sLine);
                        }
                        else
                        {
                            NonProcessedData.Enqueue(sLine.Replace("\r", "\r\n"));
                        }
                    }
                }

                // 未処理データから次の1行分取出して分割して1行分のフィールド情報を作成する。
                // 分割できなければ未処理データからデータを取り出して同じ事をする。
                if (NonProcessedData == null ) { continue; }
                if (NonProcessedData.Count < 1) { continue; }

                // Lines after the first are rejoined with "\r\n", so an embedded break reaches the
                // parser as "\r\n" whatever the file used.
                if (oBuffer.Length > 0)
                {
                    oBuffer.Append("\r\n");
                }
                oBuffer.Append(NonProcessedData.Dequeue());

                // An empty line with nothing gathered yet is skipped without parsing, so blank
                // lines between records produce no record; an empty line after gathered text adds
                // one more "\r\n".
                if (!string.IsNullOrEmpty(oBuffer.ToString()))
                {
                    // The whole gathered text is parsed each time: on success its fields are
                    // returned; on failure the next queued line is added and the parse repeated,
                    // e.g. if 'a,"b' fails, 'a,"b\r\nc"' is tried with a following line 'c"'.
                    if (LibString.AnalyzeDelimitedText(oBuffer.ToString(), DelimiteredCharacter, QuotedCharacter, HasFieldsEnclosedInQuotes, TrimWhiteSpace, out csTargetLine))
                    {
                        break;
                    }
                    else
                    {
                        bIsError = true;
                    }
                }
            }

            return csTargetLine;
        }

        #endregion
    }
}
