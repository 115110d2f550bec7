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
            if (string.IsNullOrEmpty(sFolderPath))
            {
                return true;
            }
            try
            {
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
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// フォルダを中身ごと削除します（無ければ何もしません）。
        /// </summary>
        public static void DeleteFolder(string sFolderPath)
        {
            if (Directory.Exists(sFolderPath))
            {
                Directory.Delete(sFolderPath, true);
            }
        }
    }
}
