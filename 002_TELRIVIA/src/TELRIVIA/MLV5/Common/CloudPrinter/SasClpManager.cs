/*
 * Base for SAS CLP managers. It owns the access layer and the collected data, fills printer and
 * account lists from the cache file, flattens the live group tree into accounts, and records for
 * each device whether its job list fetch has finished. Accounts read from the cache pass through
 * RemoveDuplicatedData before they are stored, so only the newest login per login ID remains.
 * _cacheAccessFinish is set once the cache read ends, whether or not a file was found. The
 * per-device finish flags are read and written only under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELRIVIA.MLV5.Common.App.Data;
using TELRIVIA.MLV5.Common.Transfer.SasClp;

namespace TELRIVIA.MLV5.Common.CloudPrinter
{
    /// <summary>
    /// SAS CLP の管理基底。アクセス層と取得データを持つ
    /// </summary>
    public class SasClpManager
    {
        protected SasClpAccess _access = new SasClpAccess();
        protected SasClpData _data = new SasClpData();
        /// <summary>キャッシュからのプリンタ一覧読み込みが終わったか</summary>
        protected bool _cacheAccessFinish = false;
        /// <summary>デバイスID別のジョブ一覧取得終了フラグ</summary>
        private readonly Dictionary<int, bool> _dicSasJobAccessFinish = new Dictionary<int, bool>();

        protected SasClpManager()
        {
        }

        /// <summary>取得データ</summary>
        public SasClpData Data
        {
            get { return _data; }
        }

        /// <summary>直近の通信で発生した例外</summary>
        public Exception GetSasAccessException
        {
            get { return _access.ErrorException; }
        }

        /// <summary>
        /// キャッシュファイルからプリンタ一覧とアカウント一覧を読み込む
        /// </summary>
        public void GetPrintersFromCache()
        {
            // Load returns null for a missing or unreadable file. Then nothing is stored, but the
            // finish flag below is still set.
            SASPrinterListInfo oInfo = SASPrinterListInfo.Load();
            if (oInfo != null && oInfo.PrinterList != null)
            {
                _data.SetPrintersResponse(oInfo.PrinterList);
                // Cache items carry no group ID, so accounts built here leave GroupId unset,
                // unlike those built from the live tree.
                List<SasClpDataDeviceIdAndAccount> lstAccount = oInfo.PrinterList.Select(p => new SasClpDataDeviceIdAndAccount
                {
                    DeviceId = p.DeviceId,
                    AccountName = p.PrinterName ?? string.Empty,
                    GroupName = p.GroupName ?? string.Empty,
                    LoginId = p.LoginId ?? string.Empty,
                    LastLoginAt = p.LastLoginAt ?? string.Empty,
                }).ToList();
                RemoveDuplicatedData(ref lstAccount);
                _data.SetSasClpDataDeviceIdAndAccountList(lstAccount);
            }
            _cacheAccessFinish = true;
        }

        /// <summary>
        /// グループ木を深さ優先でたどり、アカウント一覧を作る（グループ名は "親/子"）
        /// </summary>
        protected List<SasClpDataDeviceIdAndAccount> GetSasClpDataDeviceIdAndAccountList(PrintersResponseGroup group, string parentGroupName = "")
        {
            List<SasClpDataDeviceIdAndAccount> lstAccount = new List<SasClpDataDeviceIdAndAccount>();
            if (group == null)
            {
                return lstAccount;
            }
            // Example: root "A" with child "B" gives "A" for the root's devices and "A/B" for B's
            // devices. A root with an empty or null name passes no prefix, so its child is just
            // "B".
            string groupName = string.IsNullOrEmpty(parentGroupName) ? group.group_name1 : parentGroupName + "/" + group.group_name1;
            // Null device or child lists count as empty. A group's own devices come before those
            // of its subgroups, so the list is in depth-first order.
            foreach (PrintersResponseDevice device in group.devices ?? new List<PrintersResponseDevice>())
            {
                lstAccount.Add(new SasClpDataDeviceIdAndAccount
                {
                    DeviceId = device.clp_device_id,
                    AccountName = device.printer_name ?? string.Empty,
                    GroupName = groupName ?? string.Empty,
                    GroupId = group.group_id.ToString(),
                    LoginId = device.login_id ?? string.Empty,
                    LastLoginAt = device.last_login_at ?? string.Empty,
                });
            }
            foreach (PrintersResponseGroup child in group.children_groups ?? new List<PrintersResponseGroup>())
            {
                lstAccount.AddRange(GetSasClpDataDeviceIdAndAccountList(child, groupName));
            }
            return lstAccount;
        }

        /// <summary>
        /// 同じログインIDのプリンタは最終ログイン日時が新しいものだけを残す
        /// </summary>
        protected void RemoveDuplicatedData(ref List<SasClpDataDeviceIdAndAccount> lstAccount)
        {
            List<SasClpDataDeviceIdAndAccount> lstAll = lstAccount;
            // Keeps each account for which no other account with the same login ID has a strictly
            // later login time. Example: entries for login "u1" at 10:00 and 11:00 leave only
            // 11:00, and two at 11:00 both stay. Unparseable times count as the earliest, so they
            // lose to any valid time. Each account is compared with every other one.
            lstAccount = lstAll.Where(a => !lstAll.Any(b => b.LoginId == a.LoginId && ParseLoginAt(b.LastLoginAt) > ParseLoginAt(a.LastLoginAt))).ToList();
        }

        /// <summary>
        /// ジョブ一覧取得終了フラグを設定
        /// </summary>
        protected void UpdateDictSasJobAccessFinish(int deviceId, bool bFinish)
        {
            lock (_dicSasJobAccessFinish)
            {
                // The indexer adds the flag or overwrites it, so the last call for a device wins.
                _dicSasJobAccessFinish[deviceId] = bFinish;
            }
        }

        /// <summary>
        /// ジョブ一覧取得が終わったか
        /// </summary>
        public bool SasJobAccessFinish(int deviceId)
        {
            lock (_dicSasJobAccessFinish)
            {
                // A device that was never recorded counts as not finished.
                return _dicSasJobAccessFinish.TryGetValue(deviceId, out bool bFinish) && bFinish;
            }
        }

        /// <summary>
        /// SAS 通信のスレッドIDに使うランダム文字列
        /// </summary>
        public string GetSasThreadIdRandomCharacter()
        {
            // The "N" format gives 32 hex digits with no hyphens, new on every call.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 最終ログイン日時（無い、または読めない場合は最小値）
        /// </summary>
        private static DateTime ParseLoginAt(string sLastLoginAt)
        {
            DateTime dtLoginAt;
            // Parsing uses the current culture. Null, empty or unrecognised text gives
            // DateTime.MinValue, which loses to any real time in RemoveDuplicatedData.
            return DateTime.TryParse(sLastLoginAt, out dtLoginAt) ? dtLoginAt : DateTime.MinValue;
        }
    }
}
