/*
 * Wraps System.IO calls used around layout files, mostly turning exceptions into a bool or null
 * result plus the exception message. A layout is handled in three steps on one stream: OpenMLFile
 * opens it with sharing chosen by the open mode, LoadMLFile deserializes an MLFile from it and
 * leaves it open, and CloseMLFile disposes it. The other helpers create, name and delete temporary
 * folders, read a file's write time and compare two paths.
 */
using System;
using System.IO;

namespace TELRIVIA.MLV5.Common.File
{
    /// <summary>
    /// ファイルライブラリ
    /// </summary>
    public static class Library
    {
        /// <summary>
        /// フォルダを作成します（空のパスでは何もしません）。
        /// </summary>
        public static void CreateFolder(string sFolderPath)
        {
            string sError;
            // Throws an IOException that carries only the message from the overload below; the
            // type of the original exception is lost.
            if (!CreateFolder(sFolderPath, out sError))
            {
                throw new IOException(sError);
            }
        }

        /// <summary>
        /// フォルダを作成します。失敗した場合はエラー内容を返します。
        /// </summary>
        public static bool CreateFolder(string sFolderPath, out string sError)
        {
            sError = string.Empty;
            // A null or empty path counts as success without touching the file system.
            if (string.IsNullOrEmpty(sFolderPath))
            {
                return true;
            }
            try
            {
                // CreateDirectory also creates missing parent folders, and it succeeds when the
                // folder already exists.
                Directory.CreateDirectory(sFolderPath);
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 一時フォルダの下に新しいフォルダのパスを返します（作成はしません）。
        /// </summary>
        public static string GetNewTempFolder()
        {
            // Format "N" gives 32 hex digits without hyphens, so the name is a single path
            // segment; nothing is created on disk.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// フォルダを中身ごと削除します（無ければ何もしません）。
        /// </summary>
        public static void DeleteFolder(string sFolderPath)
        {
            if (Directory.Exists(sFolderPath))
            {
                // Recursive. Unlike most helpers here, any exception from Directory.Delete passes
                // to the caller.
                Directory.Delete(sFolderPath, true);
            }
        }

        /// <summary>
        /// ファイルの最終更新日時を取得します（取得できなければ null）。
        /// </summary>
        public static DateTime? TryGetLastWriteTime(string sFilePath)
        {
            try
            {
                // A missing file and any exception (bad path, no access) both give null, so the
                // caller cannot tell them apart.
                if (!System.IO.File.Exists(sFilePath))
                {
                    return null;
                }
                return System.IO.File.GetLastWriteTime(sFilePath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 2つのパスが同じファイルを指すかどうか（大文字小文字は Windows でのみ区別しません）。
        /// </summary>
        public static bool EqualsFilePath(string sFilePath1, string sFilePath2)
        {
            if (string.IsNullOrEmpty(sFilePath1) || string.IsNullOrEmpty(sFilePath2))
            {
                return false;
            }
            try
            {
                // A backslash separator means Windows, where paths compare case-insensitively;
                // elsewhere the comparison is exact.
                StringComparison eComparison = (Path.DirectorySeparatorChar == '\\') ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                // GetFullPath resolves relative parts against the current directory, so
                // sub\..\b.txt and b.txt compare equal. It neither follows links nor checks that
                // the file exists.
                return string.Equals(Path.GetFullPath(sFilePath1), Path.GetFullPath(sFilePath2), eComparison);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// レイアウトファイルを開きます。失敗した場合は null とエラー内容を返します。
        /// </summary>
        public static FileStream OpenMLFile(string sFilePath, EnumOpenMode eOpenMode, out string sError)
        {
            sError = string.Empty;
            try
            {
                // Both modes use FileMode.Open, so a missing file gives null plus a message. Refer
                // reads and lets others read and write. Edit reads and writes but lets others only
                // read, so a second Edit open of the same file fails while the first is still
                // open.
                if (eOpenMode == EnumOpenMode.Refer)
                {
                    return new FileStream(sFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                return new FileStream(sFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// レイアウトファイル（MLFile の XML）を読み込みます。データ中の制御文字（&amp;#x7; など）も
        /// 読めるよう、文字チェックをせずに読みます。失敗した場合は null とエラー内容を返します。
        /// </summary>
        public static Data.MLFile LoadMLFile(FileStream oStream, out string sError)
        {
            sError = string.Empty;
            try
            {
                // CloseInput = false leaves oStream open when the reader is disposed, so the
                // caller still owns it and must call CloseMLFile. Reading starts at the stream's
                // current position.
                using (System.Xml.XmlReader oReader = System.Xml.XmlReader.Create(oStream, new System.Xml.XmlReaderSettings() { CheckCharacters = false, CloseInput = false }))
                {
                    // Creates a new XmlSerializer on each call. Any XML or type error is caught
                    // below and reported as null plus the message.
                    return (Data.MLFile)new System.Xml.Serialization.XmlSerializer(typeof(Data.MLFile)).Deserialize(oReader);
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// レイアウトファイルを閉じます。
        /// </summary>
        public static void CloseMLFile(FileStream oStream)
        {
            // Disposing releases the sharing lock taken by OpenMLFile.
            oStream.Dispose();
        }
    }
}
