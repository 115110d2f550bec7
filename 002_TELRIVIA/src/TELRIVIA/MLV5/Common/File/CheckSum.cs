/*
 * Computes a file's MD5 digest and returns it as a lower-case hex string.
 */
using System.IO;

namespace TELRIVIA.MLV5.Common.File
{
    /// <summary>
    /// チェックサム
    /// </summary>
    public static class CheckSum
    {
        /// <summary>
        /// ファイルの MD5 を小文字16進文字列で返します。
        /// </summary>
        public static string MD5(string sFilePath)
        {
            using (System.Security.Cryptography.MD5 oMD5 = System.Security.Cryptography.MD5.Create())
            using (FileStream oStream = new FileStream(sFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // ToLowerInvariant makes the result lower-case whatever case the hex helper
                // returns.
                return LibString.ToHexStringFromBytes(oMD5.ComputeHash(oStream)).ToLowerInvariant();
            }
        }
    }
}
