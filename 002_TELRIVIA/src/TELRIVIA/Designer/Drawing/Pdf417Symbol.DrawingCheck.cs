namespace Telrivia.Designer.Drawing
{
    public partial class Pdf417Symbol
    {
        /// <summary>
        /// 記号描画チェック: 0 when the symbol can be drawn at this module size, otherwise 1.
        /// </summary>
        public int GetSymbolDrawingResult(int minModuleWidth, int minModulePitch)
        {
            return GetDrawingSize(minModuleWidth, minModulePitch).IsEmpty ? 1 : 0;
        }
    }
}
