namespace TELRIVIA.MLV5.Common.Printer
{
    /// <summary>
    /// 印刷ドライバー種別（GetDriverNameList などの PrinterDriverType）
    /// </summary>
    public enum EnumPrinterType
    {
        PDRV = 0,                           // 印刷ドライバー(自社ドライバー名)
        DRV = 1,                            // 印刷ドライバー(すべて)
    }
}
