using TELRIVIA.MLV5.Common.File.Data;

namespace TELRIVIA.MLV5.Common.Design.Data
{
    /// <summary>
    /// デザイン設定
    /// </summary>
    public class DesignSettings
    {
        /// <summary>機器種別</summary>
        public EnumDeviceType DeviceType { get; set; }

        /// <summary>プリンタ機種名（PrinterManager.Printers のキー）</summary>
        public string PrinterModel { get; set; }

        /// <summary>両面印刷</summary>
        public bool PrinterBothSide { get; set; }

        /// <summary>多面付け設定</summary>
        public MultipleSettings MultipleSettings { get; set; } = new MultipleSettings();

        /// <summary>カラープリンタ設定</summary>
        public ColorPrinterSettings ColorPrinterSettings { get; set; } = new ColorPrinterSettings();
    }

    /// <summary>
    /// 多面付け設定
    /// </summary>
    public class MultipleSettings
    {
        /// <summary>多面付けするか</summary>
        public bool IsMultiple { get; set; }
    }

    /// <summary>
    /// カラープリンタ設定
    /// </summary>
    public class ColorPrinterSettings
    {
        /// <summary>プリンタドライバ名</summary>
        public string DriverName { get; set; }
    }
}
