/*
 * Holds one cloud printer and its print jobs, built either from a live printer list response or
 * from a cache item. Every string property is turned from null into empty. When both sources are
 * given, the response wins. The cache only fills the printer name, login ID and last login time
 * that the response left empty.
 */
using System.Collections.Generic;
using System.Linq;
using TELRIVIA.MLV5.Common.App.Data;
using TELRIVIA.MLV5.Common.Transfer.SasClp;

namespace TELRIVIA.MLV5.Common.CloudPrinter
{
    /// <summary>
    /// クラウドプリンタ1台の情報。文字列は null にならない
    /// </summary>
    public class SasClpDataPrinter
    {
        /// <summary>
        /// プリンタ一覧の応答から作成する。キャッシュ項目は空の項目だけを補う
        /// </summary>
        public SasClpDataPrinter(PrintersResponseGroup group, PrintersResponseDevice device, string groupPath, bool isRootGroup, PrinterListItem cacheItem)
        {
            SetPrintersResponse(group, device, groupPath);
            if (cacheItem != null)
            {
                // Example: a null printer_name in the response has become "", so the cache's name
                // is used instead, and a null cache name gives "" again. A non-empty response name
                // is kept. DeviceId and GroupName always come from the response.
                PrinterName = PrinterName.Length > 0 ? PrinterName : cacheItem.PrinterName ?? string.Empty;
                LoginId = LoginId.Length > 0 ? LoginId : cacheItem.LoginId ?? string.Empty;
                LastLoginAt = LastLoginAt.Length > 0 ? LastLoginAt : cacheItem.LastLoginAt ?? string.Empty;
            }
        }

        /// <summary>
        /// キャッシュ項目から作成する
        /// </summary>
        public SasClpDataPrinter(PrinterListItem item)
        {
            DeviceId = item.DeviceId;
            PrinterName = item.PrinterName ?? string.Empty;
            GroupName = item.GroupName ?? string.Empty;
            LoginId = item.LoginId ?? string.Empty;
            LastLoginAt = item.LastLoginAt ?? string.Empty;
        }

        public int DeviceId { get; private set; }
        public string PrinterName { get; private set; }
        /// <summary>グループのパス（"親/子"）</summary>
        public string GroupName { get; private set; }
        public string LoginId { get; private set; }
        public string LastLoginAt { get; private set; }
        /// <summary>
        /// Starts as an empty list, so a printer whose jobs were never loaded has no jobs rather
        /// than null.
        /// </summary>
        public List<SasCplDataPrinterJob> Jobs { get; private set; } = new List<SasCplDataPrinterJob>();

        public void SetPrintersResponse(PrintersResponseGroup group, PrintersResponseDevice device, string groupPath)
        {
            DeviceId = device.clp_device_id;
            PrinterName = device.printer_name ?? string.Empty;
            // groupPath is the joined "parent/child" path built by the caller, not the group's own
            // name.
            GroupName = groupPath ?? string.Empty;
            LoginId = device.login_id ?? string.Empty;
            LastLoginAt = device.last_login_at ?? string.Empty;
        }

        public void SetPrintersDeviceIdResponse(PrintersDeviceIdResponse response)
        {
            // Replaces the whole job list. A null response or a null print_reqs gives an empty
            // list, and each request becomes one job in the same order.
            Jobs = (response?.print_reqs ?? new List<PrintRequestResponsePrintReq>()).Select(p => new SasCplDataPrinterJob(p)).ToList();
        }
    }
}
