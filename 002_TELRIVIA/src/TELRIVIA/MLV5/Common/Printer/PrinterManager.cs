/*
 * Loads the printer model definitions from an XML resource and answers lookups over them.
 * Initialize must run first; until then the list is empty, so indexer lookups return null and
 * driver checks return false. Printers matches a name against model names, and against driver
 * names when EnablePrinterDriver is on. GetDriverName asks WMI's Win32_Printer class for the
 * driver of an installed Windows printer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Xml;
using System.Xml.Serialization;

namespace TELRIVIA.MLV5.Common.Printer
{
    /// <summary>
    /// プリンタ定義（コンポーネントのアセンブリに埋め込んだ PrinterDefinitions.xml）を管理します。
    /// </summary>
    public class PrinterManager : ManagerBase
    {
        private const string DefinitionsResourceName = "PrinterDefinitions.xml";

        private List<Printer> m_oPrinters = new List<Printer>();

        public PrinterManager()
        {
            Printers = new PrinterCollection(this);
        }

        /// <summary>
        /// プリンタドライバで印刷する機種（ドライバ名でも引ける機種）を有効にするか
        /// </summary>
        public bool EnablePrinterDriver { get; set; }

        /// <summary>
        /// 機種名で引くプリンタ定義（見つからなければ null）
        /// </summary>
        public PrinterCollection Printers { get; private set; }

        /// <summary>
        /// プリンタ定義を読み込みます。
        /// </summary>
        /// <param name="sErrorText">失敗した場合のエラー内容</param>
        /// <returns>成功したか</returns>
        public bool Initialize(out string sErrorText)
        {
            sErrorText = string.Empty;
            try
            {
                // Resource names carry a namespace prefix, so the file is found by its
                // ".PrinterDefinitions.xml" suffix. First throws when no such resource exists, and
                // the catch turns that into false plus the message.
                string sName = ComponentAssembly.GetManifestResourceNames().First(sItem => sItem.EndsWith("." + DefinitionsResourceName));
                using (Stream oStream = ComponentAssembly.GetManifestResourceStream(sName))
                using (XmlReader oReader = XmlReader.Create(oStream, new XmlReaderSettings() { CheckCharacters = false }))
                {
                    // The list is replaced only after deserialization succeeds; on failure the
                    // previous list stays in place.
                    m_oPrinters = (List<Printer>)new XmlSerializer(typeof(List<Printer>)).Deserialize(oReader);
                }
                return true;
            }
            catch (Exception ex)
            {
                sErrorText = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Windows のプリンタ名からそのプリンタドライバ名を取得します（取得できなければ空文字列）。
        /// </summary>
        public string GetDriverName(string sPrinterName)
        {
            try
            {
                // Scans every installed printer and compares names without regard to case. Both a
                // WMI error, which is swallowed, and no match yield an empty string.
                using (ManagementObjectSearcher oSearcher = new ManagementObjectSearcher("SELECT Name, DriverName FROM Win32_Printer"))
                {
                    foreach (ManagementBaseObject oPrinter in oSearcher.Get())
                    {
                        if (string.Equals(oPrinter["Name"] as string, sPrinterName, StringComparison.OrdinalIgnoreCase))
                        {
                            return (oPrinter["DriverName"] as string) ?? string.Empty;
                        }
                    }
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// プリンタドライバが有効な当社ドライバかどうか
        /// </summary>
        public bool HasEnablePrinterDriver(string sDriverName)
        {
            return EnablePrinterDriver && IsTelriviaPrinterDriver(sDriverName);
        }

        /// <summary>
        /// プリンタ定義にあるドライバ名かどうか
        /// </summary>
        public bool IsTelriviaPrinterDriver(string sDriverName)
        {
            // Driver names are compared case-sensitively here, unlike the printer-name match in
            // GetDriverName.
            return !string.IsNullOrEmpty(sDriverName) && m_oPrinters.Any(oPrinter => oPrinter.BasicInfo.DriverName == sDriverName);
        }

        /// <summary>
        /// 機種名（EnablePrinterDriver のときはドライバ名も）で引くプリンタ定義
        /// </summary>
        public class PrinterCollection
        {
            private readonly PrinterManager m_oManager;

            internal PrinterCollection(PrinterManager oManager)
            {
                m_oManager = oManager;
            }

            public Printer this[string sName]
            {
                get
                {
                    // Returns the first definition in list order whose Name equals sName. With
                    // EnablePrinterDriver on, a matching DriverName also qualifies. For example,
                    // if model A uses driver "X", looking up "X" returns A.
                    return m_oManager.m_oPrinters.FirstOrDefault(oPrinter => oPrinter.Name == sName
                        || (m_oManager.EnablePrinterDriver && oPrinter.BasicInfo.DriverName == sName));
                }
            }
        }
    }
}
