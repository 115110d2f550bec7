/*
 * Numbers four component kinds from zero to three, explicitly, so reordering keeps values.
 */
namespace TELRIVIA.MLComponent
{
    public enum EnumComponentType
    {
        MLWatch = 0,
        MLComponent = 1,
        MLPreviewComponent = 2,
        MLWebComponent = 3,
    }
}
