/*
 * Lists the numeric and character comparison data types, each tagged with a display resource key.
 */
using System;

namespace TELRIVIA.MLV5.Common.Input
{
    public enum EnumCompareDataType
    {
        [DisplayString(ResourceKey = "EnumCompareDataType.Numeric")]
        Numeric,
        [DisplayString(ResourceKey = "EnumCompareDataType.Char")]
        Char ,
    }
}
