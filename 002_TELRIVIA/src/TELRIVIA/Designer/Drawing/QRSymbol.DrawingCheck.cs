namespace Telrivia.Designer.Drawing
{
    public partial class QRSymbol
    {
        /// <summary>
        /// 記号描画チェック: 0 when the symbol can be drawn at this cell size, otherwise 1.
        /// QRS has no version field, so the encoder picks the version itself.
        /// </summary>
        public int GetSymbolDrawingResult(int cellSize, int version)
        {
            return GetDrawingSize(cellSize).IsEmpty ? 1 : 0;
        }
    }
}
