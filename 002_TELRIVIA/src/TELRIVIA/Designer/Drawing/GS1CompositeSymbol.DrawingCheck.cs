namespace Telrivia.Designer.Drawing
{
	public partial class GS1CompositeSymbol
	{
		/// <summary>
		/// 記号描画チェック: 0 when the symbol can be drawn at this bar width and height, otherwise 1.
		/// </summary>
		public int GetSymbolDrawingResult(int barWidth, int barHeight)
		{
			return GetDrawingSize(barWidth, barHeight).IsEmpty ? 1 : 0;
		}
	}
}
