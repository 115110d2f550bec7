/*
 * Appends print-history records to a file as tab-separated UTF-16 text. Open creates the folder if
 * needed and opens the file for appending, and it must come before any write, because WriteHeader
 * and WriteData do nothing while no writer exists. WriteHeader writes the current date and time,
 * print name, number and base date with no line end. WriteData then adds its items, each after a
 * tab, and ends the line, so a header followed by one data call makes a single record. Close
 * releases everything and may be called in any state.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// PrintHistoryの管理クラス
    /// </summary>
    public class PrintHistory
    {
        string m_sFilePath;

        FileStream m_oFileStream;

        StreamWriter m_oStreamWriter;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sFilePath"></param>
        public PrintHistory(string sFilePath)
        {
            m_sFilePath = sFilePath;
        }

        /// <summary>
        /// ストリーム開く
        /// </summary>
        /// <param name="sError"></param>
        /// <returns></returns>
        public bool Open(out string sError)
        {
            sError = string.Empty;
            bool bRet = false;
            try
            {
                //フォルダが無い場合は作成する
                string sFolderPath = System.IO.Path.GetDirectoryName(m_sFilePath);
                // Creates the folder first; opening the file in a missing directory throws.
                if (!System.IO.Directory.Exists(sFolderPath))
                {
                    TELRIVIA.MLV5.Common.File.Library.CreateFolder(sFolderPath);
                }

                //ストリーム作成
                m_oFileStream = new System.IO.FileStream(m_sFilePath, System.IO.FileMode.Append,
                    System.IO.FileAccess.Write, System.IO.FileShare.Read);
                if (m_oFileStream != null)
                {
                    // Encoding.Unicode writes UTF-16 little-endian text.
                    m_oStreamWriter = new System.IO.StreamWriter(m_oFileStream, Encoding.Unicode);
                    if (m_oStreamWriter != null)
                    {
                        bRet = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                sError = ex.Message;
                // Releases a stream that opened before a later step failed; sError carries the
                // exception message back to the caller.
                this.Close();
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// ストリーム閉じる
        /// </summary>
        public void Close()
        {
            try
            {
                if (m_oStreamWriter != null)
                {
                    m_oStreamWriter.Close();
                }
                if (m_oFileStream != null)
                {
                    m_oFileStream.Close();
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // Runs even if closing throws. The fields are reset to null, so later writes are
                // skipped and Open can be called again.
                if (m_oStreamWriter != null)
                {
                    m_oStreamWriter.Dispose();
                }
                if (m_oFileStream != null)
                {
                    m_oFileStream.Dispose();
                }
                m_oStreamWriter = null;
                m_oFileStream = null;
            }
        }

        public void WriteHeader(string sPrintName, int nPrintNumber, DateTime dtBaseTime)
        {
            // Uses the current culture's short date and short time formats; DateTime.Now is read
            // separately for the date and for the time.
            string sHeader = String.Format("{0}\t{1}\t{2}\t{3}\t{4}", DateTime.Now.ToString("d"), DateTime.Now.ToString("t"), sPrintName, nPrintNumber.ToString(), dtBaseTime.ToString("d"));
            if (m_oStreamWriter != null)
            {
                m_oStreamWriter.Write(sHeader);
            }
        }

        /// <summary>
        /// データ書き込みメソッド
        /// </summary>
        /// <param name="oInputItems"></param>
        public void WriteData(string[] oInputItems)
        {
            StringBuilder sLineString = new StringBuilder();
            if (oInputItems != null)
            {
                //TAB区切りの１行文字列を作る
                foreach (string sInputItem in oInputItems)
                {
                    // Each item gets a leading tab so it continues the header's fields on the same
                    // line. A null or empty array writes only the line end.
                    sLineString.Append("\t" + sInputItem);
                }
            }

            if (m_oStreamWriter != null)
            {
                //１行書き込む
                m_oStreamWriter.WriteLine(sLineString.ToString());
            }
        }
    }
}
