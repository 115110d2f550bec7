/*
 * Defines the XML shape of the cloud printer list cache and reads it from the user's application
 * data folder. A missing file and an unreadable file both yield null instead of an exception, so
 * callers treat "no cache" and "bad cache" alike.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TELRIVIA.MLV5.Common.App.Data
{
    /// <summary>
    /// クラウドプリンタ一覧のキャッシュ項目
    /// </summary>
    public class PrinterListItem
    {
        public int DeviceId { get; set; }
        public string PrinterName { get; set; }
        public string GroupName { get; set; }
        public string LoginId { get; set; }
        public string LastLoginAt { get; set; }
    }

    /// <summary>
    /// クラウドプリンタ一覧のキャッシュ項目リスト
    /// </summary>
    public class ArrayOfPrinterListItem : List<PrinterListItem>
    {
    }

    /// <summary>
    /// クラウドプリンタ一覧のキャッシュファイル（共通データフォルダの SASPrinterListInfo.xml）。
    /// 書き込むのは別アプリケーションで、ここでは読み込みのみ
    /// </summary>
    public class SASPrinterListInfo
    {
        public ArrayOfPrinterListItem PrinterList { get; set; }

        private static string FilePath
        {
            get
            {
                // The configured folder uses backslashes. They are swapped for the platform's
                // separator so the combined path also works where '/' separates folders.
                return global::System.IO.Path.Combine(
                    global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.ApplicationData),
                    CommonConst.FilePath.CommonData.Folder.Replace('\\', global::System.IO.Path.DirectorySeparatorChar),
                    CommonConst.FilePath.CommonData.SASPrinterListInfo);
            }
        }

        /// <summary>
        /// キャッシュファイルがあるか
        /// </summary>
        public static bool IsFileExists()
        {
            return global::System.IO.File.Exists(FilePath);
        }

        /// <summary>
        /// キャッシュファイルを読み込む。無い場合、読めない場合は null
        /// </summary>
        public static SASPrinterListInfo Load()
        {
            // Checking first avoids an exception in the common no-file case. The catch below still
            // covers the file vanishing or failing to parse after this check.
            if (!IsFileExists())
            {
                return null;
            }
            try
            {
                // The file is opened read-only with read sharing. If the writing application holds
                // it open for writing, the open throws and Load returns null.
                using (global::System.IO.FileStream oStream = new global::System.IO.FileStream(FilePath, global::System.IO.FileMode.Open, global::System.IO.FileAccess.Read, global::System.IO.FileShare.Read))
                {
                    // Any XML that does not deserialize to this type throws here and also ends as
                    // null.
                    return (SASPrinterListInfo)new XmlSerializer(typeof(SASPrinterListInfo)).Deserialize(oStream);
                }
            }
            catch (global::System.Exception)
            {
                return null;
            }
        }
    }
}
