namespace Telrivia.Designer.Drawing
{
    public partial class MaxiSymbol
    {
        /// <summary>
        /// 記号描画チェック: 0 when the symbol can be drawn, otherwise 1.
        /// </summary>
        public int GetSymbolDrawingResult()
        {
            return GetDrawingSize().IsEmpty ? 1 : 0;
        }
    }
}
