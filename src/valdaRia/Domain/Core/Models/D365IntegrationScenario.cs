#nullable disable

namespace valdaRia.Domain.Core.Models;

/// <summary>
/// A company's Business Central subscription: which notifications it takes (subscription and
/// client state), the sign-in it fetches invoices with and how they become documents.
/// </summary>
public class D365IntegrationScenario
{
    public string SubscriptionId { get; set; }
    public string ClientState { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string CompanyCode { get; set; }
    public string CompanyProfileCode { get; set; }
    public string DocumentType { get; set; }
    public string AdditionalDocumentType { get; set; }
    public string InvoiceStatus { get; set; }
    public bool IsAdditionalCreate { get; set; }
}
