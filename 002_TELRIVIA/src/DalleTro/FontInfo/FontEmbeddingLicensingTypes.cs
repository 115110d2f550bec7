/*
 * Bit flags for font embedding permissions; Installable is zero, so it is the value when no other
 * flag is set.
 */
using System;

namespace DalleTro.FontInfo
{
    [FlagsAttribute]
    public enum FontEmbeddingLicensingTypes
    {
        Installable = 0,
        RestrictedLicense = 2,
        PreviewPrint = 4,
        Editable = 8,
        NoSubsetting = 256,
        BitmapEnbeddingOnly = 512,
    };
}
