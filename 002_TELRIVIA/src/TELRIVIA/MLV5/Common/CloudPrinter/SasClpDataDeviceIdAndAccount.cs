/*
 * Holds one printer's cloud account record: a device ID, account, group, login and last-login
 * text, and a connection flag. Each value sits behind a plain get/set property with no validation.
 * The constructor gives every field a defined starting value, so callers can read any property
 * before setting it without meeting null strings.
 */
namespace TELRIVIA.MLV5.Common.CloudPrinter
{
    /// <summary>
    /// クラウド使用の際のプリンターのアカウント情報
    /// </summary>
    public class SasClpDataDeviceIdAndAccount
    {
        //---メンバ変数
        private int m_nDeviceId;                    // デバイスID
        private string m_sAccountName;              // アカウント名
        private string m_sGroupName;                // グループ名
        private string m_sGroupId;                  // グループID
        private string m_sLoginId;                  // ログインID
        /// <summary>
        /// The last-login time is kept as a string, not a DateTime, so its format is whatever the
        /// caller stores; no parsing happens here.
        /// </summary>
        private string m_sLastLoginAt;              // 最終手動ログイン時間
        /// <summary>
        /// Nothing in this class changes this flag after construction; any change comes through the
        /// Unconnected setter.
        /// </summary>
        private bool m_bIsUnconnected;              // 未接続フラグ(サーバーからリクエスト送られたらfalse)

        //---プロパティ
        /// <summary>
        /// デバイスID
        /// </summary>
        public int DeviceId
        {
            get
            {
                return m_nDeviceId;
            }
            set
            {
                m_nDeviceId = value;
            }
        }
        /// <summary>
        /// アカウント名
        /// </summary>
        public string AccountName
        {
            get
            {
                return m_sAccountName;
            }
            set
            {
                m_sAccountName = value;
            }
        }
        /// <summary>
        /// グループ名
        /// </summary>
        public string GroupName
        {
            get
            {
                return m_sGroupName;
            }
            set
            {
                m_sGroupName = value;
            }
        }
        /// <summary>
        /// グループID
        /// </summary>
        public string GroupId
        {
            get
            {
                return m_sGroupId;
            }
            set
            {
                m_sGroupId = value;
            }
        }
        /// <summary>
        /// ログインID
        /// </summary>
        public string LoginId
        {
            get
            {
                return m_sLoginId;
            }
            set
            {
                m_sLoginId = value;
            }
        }
        /// <summary>
        /// 最終手動ログイン時間
        /// </summary>
        public string LastLoginAt
        {
            get
            {
                return m_sLastLoginAt;
            }
            set
            {
                m_sLastLoginAt = value;
            }
        }
        /// <summary>
        /// 未接続フラグ(サーバーからリクエスト送られたらfalse)
        /// </summary>
        public bool Unconnected
        {
            get
            {
                return m_bIsUnconnected;
            }
            set
            {
                m_bIsUnconnected = value;
            }
        }

        //---コンストラクタ
        /// <summary>
        /// クラウド使用の際のプリンターのアカウント情報
        /// </summary>
        public SasClpDataDeviceIdAndAccount()
        {
            // Starts with the UNAVAILABLE member of the device ID enum, cast to int, so a fresh
            // record carries that marker rather than a real ID until DeviceId is set.
            m_nDeviceId = (int)ApplicationSas.Clp.DeviceId.UNAVAILABLE;
            // Strings start empty rather than null, so callers can compare or concatenate them
            // without null checks.
            m_sAccountName = string.Empty;
            m_sGroupName = string.Empty;
            m_sGroupId = string.Empty;
            m_sLoginId = string.Empty;
            m_sLastLoginAt = string.Empty;
            // A new record is therefore not flagged as unconnected until a caller sets the flag.
            m_bIsUnconnected = false;
        }
    }
}
