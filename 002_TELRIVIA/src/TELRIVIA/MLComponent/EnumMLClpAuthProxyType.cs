namespace TELRIVIA.MLComponent
{
    /// <summary>
    /// CloudAuthProxy のプロキシ種別
    /// </summary>
    public enum EnumMLClpAuthProxyType
    {
        None = 0,
        System = 1,
        Manual = 2,
    }
}
