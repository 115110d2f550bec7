namespace TELRIVIA.MLV5.Common.App.Data
{
    /// <summary>
    /// 共通設定のローカライズ文字列（埋め込みリソース ja/CommonSettingsLanguage.xml、XmlSerializer 形式）。
    /// 共通設定が表示文字列を持たないため、項目はない。
    /// </summary>
    public class LocalizeStrings
    {
    }
}
