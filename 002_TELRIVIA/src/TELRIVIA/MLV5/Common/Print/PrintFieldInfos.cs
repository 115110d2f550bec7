/*
 * Builds a map from each input item's ObjectID to its column number in the print data. Columns are
 * numbered 0, 1, 2 in the order that Input.Library.CreateInputDataFieldInfos yields the items.
 */
using System.Collections.Generic;
using TELRIVIA.MLV5.Common.Input.Data;

namespace TELRIVIA.MLV5.Common.Print
{
    /// <summary>
    /// 印字データの列の並び（入力項目ID → 列番号）
    /// </summary>
    public class PrintFieldInfos
    {
        /// <summary>入力項目IDごとの列番号</summary>
        public Dictionary<string, int> Fields { get; private set; } = new Dictionary<string, int>();

        /// <summary>
        /// 入力項目から作成します。列は入力と印字枚数の項目を InputOrder 順に並べたものです。
        /// </summary>
        public static PrintFieldInfos Create(ArrayOfInput oInputObjects)
        {
            PrintFieldInfos oInfos = new PrintFieldInfos();
            foreach (Input.Data.Input oInput in Input.Library.CreateInputDataFieldInfos(oInputObjects))
            {
                // Fields.Count before the add is the next free column, so the third item gets 2. A
                // repeated ObjectID makes Dictionary.Add throw.
                oInfos.Fields.Add(oInput.ObjectID, oInfos.Fields.Count);
            }
            return oInfos;
        }
    }
}
