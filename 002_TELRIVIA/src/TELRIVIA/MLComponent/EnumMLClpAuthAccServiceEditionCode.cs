namespace TELRIVIA.MLComponent
{
    /// <summary>
    /// クラウドサービスの契約エディション（印刷に使えるのは ProPlus のみ）
    /// </summary>
    public enum EnumMLClpAuthAccServiceEditionCode
    {
        ProPlus = 3,
    }
}
