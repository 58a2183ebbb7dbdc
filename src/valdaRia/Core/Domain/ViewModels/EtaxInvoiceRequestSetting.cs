/*
 * Pairs a company profile id with a document code.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class EtaxInvoiceRequestSetting
{
    public int CompanyProfileId { get; set; }
    public string DocumentCode { get; set; }
}
