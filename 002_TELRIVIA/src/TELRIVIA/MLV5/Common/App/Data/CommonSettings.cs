using System;

namespace TELRIVIA.MLV5.Common.App.Data
{
    /// <summary>
    /// 共通設定（埋め込みリソース CommonSettings.bin、BinaryFormatter 形式）
    /// </summary>
    [Serializable]
    public class CommonSettings
    {
        /// <summary>
        /// 表示文字列をローカライズする。共通設定は表示文字列を持たないため、置き換えるものはない。
        /// </summary>
        public void Localize(LocalizeStrings oLocalizeStrings)
        {
        }
    }
}
