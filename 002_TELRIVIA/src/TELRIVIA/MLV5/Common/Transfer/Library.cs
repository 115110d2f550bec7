/*
 * Checks at runtime whether the Newtonsoft.Json assembly can be loaded, loading it by name.
 */
using System;
using System.Reflection;

namespace TELRIVIA.MLV5.Common.Transfer
{
    /// <summary>
    /// 通信ライブラリ
    /// </summary>
    public static class Library
    {
        /// <summary>
        /// JSON ライブラリ（Newtonsoft.Json）が読み込めるか。
        /// 型を直接参照すると呼び出し元の JIT で失敗するため、名前で読み込む
        /// </summary>
        public static bool ExistsJsonDll()
        {
            try
            {
                // Any load failure, such as the assembly file being absent, is caught and reported
                // as false instead of thrown.
                return Assembly.Load("Newtonsoft.Json") != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
