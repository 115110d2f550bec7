/*
 * Bundles the settings of one output request as plain auto-properties, with no validation and no
 * defaults beyond the language's null, zero and false. MLComponent's private OutputParam extends
 * it with a print data type, a form overlay and a cut type. Print data can be held in three shapes
 * at once, PrnData, PrnDataArray and PrnDataList, and nothing here keeps them consistent.
 */
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Print;
using System.Collections.Generic;

namespace TELRIVIA.MLComponent
{
    /// <summary>
    /// Internal, so only this assembly can create or read these parameter objects.
    /// </summary>
    internal class OutputParamBase
    {
        /// <summary>ステータス（調査用区別番号)</summary>
        public int StatusID
        {
            get;
            set;
        }

        /// <summary>ジョブ名</summary>
        public string JobName
        {
            get;
            set;
        }



        /// <summary>選択レイアウトのパス情報</summary>
        public string LayoutPath
        {
            // LayoutPath and LayoutFile are set independently; no code here derives one from the
            // other.
            get;
            set;
        }
        /// <summary>選択レイアウトファイル情報（パス含む）</summary>
        public MLFile LayoutFile
        {
            get;
            set;
        }
        /// <summary>印字データ</summary>
        public string PrnData
        {
            get;
            set;
        }
        /// <summary>印字データ配列</summary>
        public string[] PrnDataArray
        {
            get;
            set;
        }



        /// <summary>濃度</summary>
        public string Darkness
        {
            get;
            set;
        }
        /// <summary>速度</summary>
        public string Speed
        {
            get;
            set;
        }
        /// <summary>オフセット</summary>
        public string Offset
        {
            get;
            set;
        }

        /// <summary>X 方向の印字開始位置の横位置から見た相対調整量</summary>
        public double OffsetX
        {
            // OffsetX and OffsetY are doubles beside the string Offset above; this class does no
            // conversion between them, and both start at 0.0.
            get;
            set;
        }
        /// <summary>Y 方向の印字開始位置の縦位置から見た相対調整量</summary>
        public double OffsetY
        {
            get;
            set;
        }
        /// <summary>マルチカット数</summary>
        public int MultiCut
        {
            get;
            set;
        }
        /// <summary>センサー切替え</summary>
        public bool SortMark
		{
            get;
            set;
        }
        /// <summary>用紙トーカットの設定, true：実行する、false 実行しない。</summary>
        public bool EjectCut
        {
            get;
            set;
        }



        /// <summary>ヘッダ・テール印字の設定</summary>
        public bool HeaderTailSetting
        {
            // HeaderFile and TailFile below are plain strings, independent of this flag; setting
            // the flag does not fill them here.
            get;
            set;
        }
        /// <summary>ヘッダファイル情報（パス含む）</summary>
        public string HeaderFile
        {
            get;
            set;
        }
        /// <summary>テールファイル情報（パス含む）</summary>
        public string TailFile
        {
            get;
            set;
        }


        /// <summary>共通項目：レイアウトファイルのファイル名本体呼称印字用</summary>
        public string LayoutNameCaption
        {
            get;
            set;
        }
        /// <summary>共通項目：連続印字実行ラベル数印字用</summary>
        public int TotalQtyCaption
        {
            get;
            set;
        }
        /// <summary>消費税</summary>
        public string TaxRate
        {
            get;
            set;
        }

        /// <summary>共通ヘッダ・テールファイル情報全体</summary>
        public ArrayOfMLFileInfo GlobalHeadTailFileInfos
        {
            // The three ArrayOfMLFileInfo properties start null, so a consumer must assign them
            // before reading their contents.
            get;
            set;
        }
        /// <summary>共通項目情報全体</summary>
        public ArrayOfMLFileInfo GlobalTableFileInfos
        {
            get;
            set;
        }
        /// <summary>共通チェック表情報全体</summary>
        public ArrayOfMLFileInfo GlobalCheckTableFileInfos
        {
            get;
            set;
        }



        /// <summary>
        /// Holds the enum's zero value until it is set.
        /// </summary>
        public EnumMLWatchDividePrintJob MLWatchDividePrintJob
        {
            get;
            set;
        }

        /// <summary>印字データの配列型。</summary>
        public List<string> PrnDataList
        {
            // Starts null, not as an empty list.
            get;
            set;
        }
    }
}
