namespace valdaRia.Domain.Core.Models;

public class D365IntegrationScenario
{
    public string CompanyCode { get; set; }
    public string CompanyProfileCode { get; set; }
    public string DocumentType { get; set; }
    public string AdditionalDocumentType { get; set; }
    public string InvoiceStatus { get; set; }
    public bool IsAdditionalCreate { get; set; }
}
