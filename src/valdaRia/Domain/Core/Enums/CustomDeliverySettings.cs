/*
 * Bit flags kept on each Product; None is 0 and the flags combine by OR.
 */
namespace valdaRia.Domain.Core.Enums;

[Flags]
public enum CustomDeliverySettings
{
    None = 0,
    SkipSignPdfPrinting = 1 << 0,
    Unavailable = 1 << 1
}
