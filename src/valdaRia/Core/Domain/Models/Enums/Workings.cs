namespace valdaRia.Core.Domain.Models.Enums;

/// <summary>
/// Bits of Product.WorkingFlag.
/// </summary>
[Flags]
public enum Workings
{
    ApplyDigitalSignature = 1,
    CreatingTaxInvoice = 2,
    GeneratingServiceInvoice = 4,
    ProcessJobTask = 8
}
