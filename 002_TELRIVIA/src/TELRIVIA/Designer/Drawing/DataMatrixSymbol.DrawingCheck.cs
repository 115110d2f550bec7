namespace Telrivia.Designer.Drawing
{
    public partial class DataMatrixSymbol
    {
        /// <summary>
        /// 記号描画チェック: 0 when the symbol can be drawn at this cell size, otherwise 1.
        /// </summary>
        public int GetSymbolDrawingResult(int horizontalCellSize, int verticalCellSize)
        {
            return GetDrawingSize(horizontalCellSize, verticalCellSize).IsEmpty ? 1 : 0;
        }
    }
}
