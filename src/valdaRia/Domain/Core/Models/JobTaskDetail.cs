/*
 * One document of a job, keyed by EtaxNo plus DocumentNo, so a document number can repeat only
 * under different EtaxNo values. It records the type, dates, processing, email and RD status ids,
 * the buyer, the XML path, the DocOne file ids and the money totals.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class JobTaskDetail
{
    public string EtaxNo { get; set; }
    public string CompanyCode { get; set; }
    public string ProductCode { get; set; }
    public string DocumentNo { get; set; }
    public string DocumentType { get; set; }
    public DateTime DateDocument { get; set; }
    public DateTime DateCreated { get; set; }
    public DateTime? DateCompleted { get; set; }
    public int StatusId { get; set; }
    public int? EmailStatusId { get; set; }
    public int? RdstatusId { get; set; }
    public string BuyerName { get; set; }
    public string TaxIdSchemeId { get; set; }
    public string Xmlpath { get; set; }
    public long? PdfDocOneFileId { get; set; }
    public long? XmlDocOneFileId { get; set; }
    public decimal? Price { get; set; }
    public decimal? Vat { get; set; }
    public decimal? Total { get; set; }
    public decimal? Discount { get; set; }
    public string DiscountName { get; set; }
    public bool? IsVatIncluded { get; set; }
    /// <summary>
    /// Owned collection: each item is stored with its parent's EtaxNo and DocumentNo plus its own
    /// LineId, and it loads and saves together with this detail.
    /// </summary>
    public List<JobTaskDetailItem> JobTaskDetailItems { get; set; }
}
