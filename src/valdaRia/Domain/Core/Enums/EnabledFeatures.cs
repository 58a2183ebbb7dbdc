/*
 * Bit flags of a company's features: Default equals None, so an unset value turns nothing on, and
 * the flags combine by OR.
 */
namespace valdaRia.Domain.Core.Enums;

[Flags]
public enum EnabledFeatures
{
    None = 0,
    Default = None,
    CompanyProfile = 1 << 0,
    DuplicateInvoiceAllowed = 1 << 1,
    ReviseInvoice = 1 << 2,
    CustomFeatures = 1 << 3,
    UseCompanyProfileWorkflow = 1 << 4,
    SendPdfDataInformationToDocone = 1 << 5
}
