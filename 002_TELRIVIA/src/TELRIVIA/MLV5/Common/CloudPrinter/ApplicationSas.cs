/*
 * Holds constants for the SAS link; DeviceId.UNAVAILABLE marks that no cloud printer device has
 * been specified.
 */
namespace TELRIVIA.MLV5.Common.CloudPrinter
{
    /// <summary>
    /// SAS連携アプリケーション定義
    /// </summary>
    public static class ApplicationSas
    {
        public static class Clp
        {
            /// <summary>デバイスID</summary>
            public enum DeviceId
            {
                /// <summary>未指定</summary>
                UNAVAILABLE = -1,
            }
        }
    }
}
