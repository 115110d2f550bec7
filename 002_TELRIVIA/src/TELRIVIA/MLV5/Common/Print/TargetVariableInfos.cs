/*
 * Decides for each variable whether printing may edit it. CanEdit ignores both arguments and
 * answers true for every variable.
 */
using TELRIVIA.MLV5.Common.Variable.Data;

namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// 印刷時に編集する変数の指定。コンポーネントの印刷はすべての変数を編集します。
    /// </summary>
    public class TargetVariableInfos
    {
        /// <summary>
        /// 変数を編集するか
        /// </summary>
        public bool CanEdit(EnumPrintVariableReference eVariableReference, int nVariableNumber)
        {
            return true;
        }
    }
}
