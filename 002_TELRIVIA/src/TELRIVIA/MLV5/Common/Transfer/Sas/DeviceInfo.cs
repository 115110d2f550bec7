namespace TELRIVIA.MLV5.Common.Transfer.Sas
{
    /// <summary>
    /// デバイス情報（リクエストに添える端末情報。現在は保持する項目なし）
    /// </summary>
    public class DeviceInfo
    {
    }
}
