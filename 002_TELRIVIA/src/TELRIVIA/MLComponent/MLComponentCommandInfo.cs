/*
 * Holds one label's send commands as three byte blocks that are never null. It works out how many
 * ACKs to wait for by counting ETX bytes in the header and in the footer. GetBytes joins the
 * blocks in send order.
 */
using System.Linq;

namespace TELRIVIA.MLComponent
{
    /// <summary>
    /// 1ラベル分の送信コマンド（ヘッダ、本文、フッタ）。ACK の数はヘッダとフッタの ETX の数です
    /// （Status3 ではプリンタが STX…ETX の1ブロックごとに ACK を返す）。
    /// </summary>
    public class MLComponentCommandInfo
    {
        private const byte ETX = 0x03;

        public MLComponentCommandInfo(byte[] baHeader, byte[] baBody, byte[] baFooter)
        {
            // A null block becomes an empty array, so the ACK counts and GetBytes need no null
            // checks; for example, a null header gives HeaderAckCount 0.
            Header = baHeader ?? new byte[0];
            Body = baBody ?? new byte[0];
            Footer = baFooter ?? new byte[0];
        }

        /// <summary>ヘッダ（ジョブ開始から本文の前まで）</summary>
        public byte[] Header { get; private set; }

        /// <summary>本文（オブジェクトのコマンド）</summary>
        public byte[] Body { get; private set; }

        /// <summary>フッタ（枚数からジョブ終了まで）</summary>
        public byte[] Footer { get; private set; }

        /// <summary>送信前にフォームオーバーレイを消去するか（保存ジョブの最初のラベル）</summary>
        public bool FormoverlayClear { get; set; }

        /// <summary>両面印刷の1面か</summary>
        public bool IsBothSide { get; set; }

        /// <summary>両面印刷の裏面か</summary>
        public bool IsBackCommand { get; set; }

        /// <summary>ヘッダで待つ ACK の数</summary>
        public int HeaderAckCount
        {
            // Counts every byte equal to 0x03, so a header made of two STX…ETX blocks gives 2.
            get { return Header.Count(b => b == ETX); }
        }

        /// <summary>フッタで待つ ACK の数</summary>
        public int FooterAckCount
        {
            get { return Footer.Count(b => b == ETX); }
        }

        /// <summary>
        /// 送信するバイト列（ヘッダ、本文、フッタの順）を返します。
        /// </summary>
        public byte[] GetBytes()
        {
            // Each call builds a new array; the body adds bytes to send but no ACKs, because only
            // the header and footer are counted.
            return Header.Concat(Body).Concat(Footer).ToArray();
        }
    }
}
