/*
 * Holds the latest SAS Clever Print results: the raw printer-list reply, a map of
 * SasClpDataPrinter objects keyed by device ID that is built from that reply, per-device job
 * replies, the device-id/account list, and one slot for each other request's reply.
 * SetPrintersResponse flattens the nested group tree into the device map. It pairs each new device
 * with a cached printer-list entry, then drops devices that share a login ID with a more recently
 * logged-in device. SetPrintersDeviceIdResponse stores each job reply both in the per-device map
 * and on the matching printer object. Clear, which the constructor runs, sets the four collection
 * and response fields to null; Printers and PrinterJobs turn a missing map into an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using TELRIVIA.MLV5.Common.Transfer.SasClp;
using TELRIVIA.MLV5.Common.App.Data;

namespace TELRIVIA.MLV5.Common.CloudPrinter
{
    /// <summary>
    /// @~japanese
    /// SAS Clever Print  の情報
    /// @~english
    /// SAS Clever Print Data
    /// </summary>
    public class SasClpData
    {
        #region 変数

        /// <summary>
        /// Only the PrintersResponse overload of SetPrintersResponse sets this field; the
        /// ArrayOfPrinterListItem overload leaves it unchanged.
        /// </summary>
        PrintersResponse _printersResponce;
        /// <summary>
        /// Null until the first job reply is stored; SetPrintersDeviceIdResponse creates it on
        /// demand.
        /// </summary>
        Dictionary<int, PrintersDeviceIdResponse> _dicPrintersDeviceIdResponse;
        /// <summary>
        /// デバイスID、デバイスプロパティ
        /// </summary>
        private Dictionary<int, SasClpDataPrinter> _dicPrinters;

        /// <summary>
        /// Replaced as a whole object by SetSasClpDataDeviceIdAndAccountList; the list is never
        /// built or copied here.
        /// </summary>
        List<SasClpDataDeviceIdAndAccount> _SasClpDataDeviceIdAndAccountList;
        #endregion 変数

        #region プロパティ

        /// <summary>
        /// PrintersResponse
        /// </summary>
        public PrintersResponse PrintersResponse
        {
            get { return _printersResponce; }
        }

        /// <summary>
        /// SasClpDataDeviceIdAndAccount
        /// </summary>
        public List<SasClpDataDeviceIdAndAccount> SasClpDataDeviceIdAndAccountList
        {
            get { return _SasClpDataDeviceIdAndAccountList; }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, and returns null before any job reply
        /// has been stored.
        /// </summary>
        public Dictionary<int, PrintersDeviceIdResponse> PrintersDeviceIdResponseDict
        {
            get { return _dicPrintersDeviceIdResponse; }
        }

        /// <summary>
        /// The controller's request workers write this slot and set it to null when their call
        /// outlives the timeout.
        /// </summary>
        public PrintRequestResponse PrintRequestResponse { get; set; }

        public UploadCompleteResponse UploadCompleteResponse { get; set; }

        public PrintRequestCompleteResponse PrintRequestCompleteResponse { get; set; }

        public DownloadCompleteResponse DownloadCompleteResponse { get; set; }

        public RefreshUrlResponse RefreshUrlResponse { get; set; }
        public PrintFinishResponse PrintFinishResponse { get; set; }
        /// <summary>
        /// PrintPauseResponse
        /// </summary>
        public PrintPauseResponse PrintPauseResponse { get; set; }
        /// <summary>
        /// PrintResumeResponse
        /// </summary>
        public PrintResumeResponse PrintResumeResponse { get; set; }
        /// <summary>
        /// PrintCancelResponse
        /// </summary>
        public PrintCancelResponse PrintCancelResponse { get; set; }
        /// <summary>
        /// PasscodeResponse
        /// </summary>
        public PasscodeResponse PasscodeResponse { get; set; }
        /// <summary>
        /// UploadFileResponse
        /// </summary>
        public HttpWebResponse UploadFileResponse { get; set; }
        #endregion プロパティ

        #region コンストラクタ・デストラクタ・コピーコンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SasClpData()
        {
            // Clear resets only the four fields above; the reply properties start out null as
            // auto-properties.
            this.Clear();
        }
        #endregion コンストラクタ・デストラクタ・コピーコンストラクタ

        #region メソッド
        /// <summary>
        /// プリンタリスト
        /// </summary>
        /// <returns></returns>
        public List<SasClpDataPrinter> Printers
        {
            get
            {
                // With no map yet, a new empty list is returned instead of null.
                if (_dicPrinters == null)
                {
                    return new List<SasClpDataPrinter>();
                }
                // This builds a new list on every read, in the dictionary's enumeration order.
                // Adding or removing items in it does not change the stored map.
                return _dicPrinters.Values.ToList();
            }
        }

        /// <summary>
        /// プリンタ別ジョブ
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public List<SasCplDataPrinterJob> PrinterJobs(int deviceId)
        {
            // The finally block replaces a null result with an empty list, so callers never get
            // null. A null result comes from an unknown device, no map, or a printer whose Jobs is
            // null. Otherwise the caller receives the same list object that Jobs returned.
            List<SasCplDataPrinterJob> response = null;
            try
            {
                if (_dicPrinters != null && _dicPrinters.ContainsKey(deviceId))
                {
                    response = _dicPrinters[deviceId].Jobs;
                }
            }
            finally
            {
                if (response == null)
                {
                    response = new List<SasCplDataPrinterJob>();
                }
            }
            return response;
        }

        /// <summary>
        /// SasClpDataPrinter.Jobs保存用
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public PrintersDeviceIdResponse PrintersDeviceIdResponse(int deviceId)
        {
            PrintersDeviceIdResponse response = null;
            try
            {
                // The indexer throws KeyNotFoundException for an unknown device and
                // NullReferenceException before any job reply has been stored; the catch turns
                // both into null.
                response = _dicPrintersDeviceIdResponse[deviceId];
            }
            catch
            {
                response = null;
            }
            return response;
        }

        /// <summary>
        /// SASプリンタリストを保存
        /// </summary>
        /// <param name="result"></param>
        public void SetPrintersResponse(PrintersResponse response)
        {
            // The map is rebuilt from scratch, so devices missing from this reply disappear and
            // new SasClpDataPrinter objects replace the old ones. _dicPrintersDeviceIdResponse is
            // left as it is.
            _dicPrinters = GetCplPrinters(response.groups);
            RemoveDuplicatedData();
            _printersResponce = response;
        }

        /// <summary>
        /// SASプリンタリストを保存
        /// </summary>
        /// <param name="result"></param>
        public void SetPrintersResponse(ArrayOfPrinterListItem printerList)
        {
            // PrintersResponse is not touched here, so it can still hold an earlier server reply
            // that no longer matches the map.
            _dicPrinters = GetCplPrinters(printerList);
            RemoveDuplicatedData();
        }

        /// <summary>
        /// SASプリンタリストを保存
        /// </summary>
        /// <param name="result"></param>
        public void SetPrintersDeviceIdResponse(int deviceId, PrintersDeviceIdResponse response)
        {
            try
            {
                // The map is created on first use, because Clear leaves it null.
                if (_dicPrintersDeviceIdResponse == null)
                {
                    _dicPrintersDeviceIdResponse = new Dictionary<int, PrintersDeviceIdResponse>();
                }
                if (_dicPrintersDeviceIdResponse.ContainsKey(deviceId))
                {
                    _dicPrintersDeviceIdResponse[deviceId] = response;
                }
                else
                {
                    _dicPrintersDeviceIdResponse.Add(deviceId, response);
                }

                //プリンタリストにも保存
                if (_dicPrinters.ContainsKey(deviceId))
                {
                    SasClpDataPrinter printer = _dicPrinters[deviceId];
                    if (printer != null)
                    {
                        // The reply is also handed to the printer object, so the printer's own
                        // data is updated along with the map.
                        printer.SetPrintersDeviceIdResponse(response);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// SASプリンタリストを保存
        /// </summary>
        /// <param name="result"></param>
        public void SetPrintersDeviceIdResponse(SasClpDataPrinter cplPrinter, PrintersDeviceIdResponse response)
        {
            try
            {
                // A null cplPrinter throws here; the exception is swallowed and nothing is stored.
                SetPrintersDeviceIdResponse(cplPrinter.DeviceId, response);
            }
            catch
            {
            }
        }

        /// <summary>
        /// SetSasClpDataDeviceIdAndAccountList
        /// </summary>
        /// <param name="lstSasClpDataDeviceIdAndAccount"></param>
        public void SetSasClpDataDeviceIdAndAccountList(List<SasClpDataDeviceIdAndAccount> lstSasClpDataDeviceIdAndAccount)
        {
            // Only the reference is stored, so later changes the caller makes to the list show up
            // here.
            this._SasClpDataDeviceIdAndAccountList = lstSasClpDataDeviceIdAndAccount;
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            _printersResponce = null;
            _dicPrintersDeviceIdResponse = null;
            _dicPrinters = null;
            _SasClpDataDeviceIdAndAccountList = null;
        }

        /// <summary>
        /// Walks one group and then, recursively, its children, and returns devices keyed by
        /// clp_device_id. groupName is the slash-joined path: a root group A with child B gives
        /// A/B, and a grandchild C gives A/B/C.
        /// </summary>
        private Dictionary<int, SasClpDataPrinter> GetCplPrinters(PrintersResponseGroup groups, string parentGroupName = "")
        {
            Dictionary<int, SasClpDataPrinter> dictionary = new Dictionary<int, SasClpDataPrinter>();
            string groupName = String.Empty;
            // Loaded again on every call, including each recursive one. It may be null; it is used
            // only to find a cached entry for each new device.
            SASPrinterListInfo printerListInfo = SASPrinterListInfo.Load();

            if (groups != null)
            {
                groupName = String.IsNullOrEmpty(parentGroupName) ? groups.group_name1 : parentGroupName + "/" + groups.group_name1;
                if (groups.devices != null)
                {
                    foreach (PrintersResponseDevice device in groups.devices)
                    {
                        // A device listed twice in the same group updates its existing entry with
                        // this group's data instead of creating a second entry.
                        if (dictionary.ContainsKey(device.clp_device_id))
                        {
                            dictionary[device.clp_device_id].SetPrintersResponse(groups, device, groupName);
                        }
                        else
                        {
                            // True only for devices placed directly in the top group, because only
                            // that call has an empty parentGroupName.
                            bool isRootGroup = String.IsNullOrEmpty(parentGroupName);
                            TELRIVIA.MLV5.Common.App.Data.PrinterListItem printerListItem = null;
                            if (printerListInfo != null && printerListInfo.PrinterList != null)
                            {
                                // There is no break, so if several cached entries share the device
                                // ID, the last one wins.
                                foreach (TELRIVIA.MLV5.Common.App.Data.PrinterListItem cache_printerListItem in printerListInfo.PrinterList)
                                {
                                    if (device.clp_device_id == cache_printerListItem.DeviceId)
                                    {
                                        printerListItem = cache_printerListItem;
                                    }
                                }
                            }
                            dictionary.Add(device.clp_device_id, new SasClpDataPrinter(groups, device, groupName, isRootGroup, printerListItem));
                        }
                    }
                }
                if (groups.children_groups != null)
                {
                    foreach (PrintersResponseGroup group in groups.children_groups)
                    {
                        // A child's result overwrites same-ID entries from this level and from
                        // earlier children. A device found in several groups therefore keeps the
                        // data and path of the last group visited.
                        Dictionary<int, SasClpDataPrinter> dictionaryLayer2 = GetCplPrinters(group, groupName);
                        foreach (int cplDeviceId in dictionaryLayer2.Keys)
                        {
                            if (dictionary.ContainsKey(cplDeviceId))
                            {
                                dictionary[cplDeviceId] = dictionaryLayer2[cplDeviceId];
                            }
                            else
                            {
                                dictionary.Add(cplDeviceId, dictionaryLayer2[cplDeviceId]);
                            }
                        }
                    }
                }
            }
            // A dictionary is always returned, empty when groups is null. RemoveDuplicatedData
            // depends on this, since it reads _dicPrinters.Count with no null check.
            return dictionary;
        }

        private Dictionary<int, SasClpDataPrinter> GetCplPrinters(ArrayOfPrinterListItem printerList)
        {
            Dictionary<int, SasClpDataPrinter> dictionary = new Dictionary<int, SasClpDataPrinter>();
            foreach (var printerListItem in printerList)
            {
                // Dictionary.Add throws ArgumentException when two items share a DeviceId. The
                // exception leaves SetPrintersResponse before _dicPrinters is assigned, so the old
                // map stays.
                dictionary.Add(printerListItem.DeviceId, new SasClpDataPrinter(printerListItem));
            }
            return dictionary;
        }

        /// <summary>
        /// 同じログインIDのプリンタは最終ログイン日時が新しいものだけを残す
        /// </summary>
        private void RemoveDuplicatedData()
        {
            if (_dicPrinters.Count > 0)
            {
                int index = 0;
                List<int> removeDeviceIds = new List<int>();
                // The snapshot has the same order as the foreach below, so printerList[i] for i
                // greater than index walks the later entries and each pair is compared once.
                // Removal waits until the end, because changing a dictionary during foreach throws
                // InvalidOperationException.
                List<KeyValuePair<int, SasClpDataPrinter>> printerList = _dicPrinters.ToList();
                foreach (KeyValuePair<int, SasClpDataPrinter> printer in _dicPrinters)
                {
                    for (int i = index + 1; i < _dicPrinters.Count; i++)
                    {
                        KeyValuePair<int, SasClpDataPrinter> other = printerList[i];
                        if (printer.Value.LoginId.Equals(other.Value.LoginId))
                        {
                            // An empty or unparsable LastLoginAt stays at DateTime.MinValue, so it
                            // loses to any parsed time, and two such entries tie. DateTime.Parse
                            // reads the text using the current culture.
                            DateTime printerLoginAt = default(DateTime);
                            DateTime otherLoginAt = default(DateTime);
                            try
                            {
                                if (!string.IsNullOrEmpty(printer.Value.LastLoginAt))
                                {
                                    printerLoginAt = DateTime.Parse(printer.Value.LastLoginAt);
                                }
                            }
                            catch
                            {
                            }
                            try
                            {
                                if (!string.IsNullOrEmpty(other.Value.LastLoginAt))
                                {
                                    otherLoginAt = DateTime.Parse(other.Value.LastLoginAt);
                                }
                            }
                            catch
                            {
                            }
                            // Only the older printer of a pair is queued, and on a tie neither is.
                            // Example: three printers share a login with times T1 < T2 < T3. Pairs
                            // (1,2) and (1,3) queue printer 1, pair (2,3) queues printer 2, and
                            // only printer 3 remains.
                            if (printerLoginAt < otherLoginAt)
                            {
                                if (!removeDeviceIds.Contains(printer.Key))
                                {
                                    removeDeviceIds.Add(printer.Key);
                                }
                            }
                            else if (otherLoginAt < printerLoginAt)
                            {
                                if (!removeDeviceIds.Contains(other.Key))
                                {
                                    removeDeviceIds.Add(other.Key);
                                }
                            }
                        }
                    }
                    index++;
                }
                // All queued devices are removed after the enumeration has finished.
                foreach (int deviceId in removeDeviceIds)
                {
                    _dicPrinters.Remove(deviceId);
                }
            }
        }
         #endregion メソッド
    }
}
