/*
 * EF Core entity for a company, keyed by CompanyCode in ValdaRiaDbContext. It holds the tax and
 * identity data, the file paths and XML name format, the EnabledFeatures flags, references to a
 * key pair and HSM slot, and switches for automatic mail, SMS and RD sending. #nullable disable
 * turns off nullable warnings, so any string member may hold null.
 */
#nullable disable

using valdaRia.Domain.Core.Enums;

namespace valdaRia.Domain.Core.Models;

public class Company
{
    public string CompanyCode { get; set; }
    public string CompanyName { get; set; }
    public string TaxId { get; set; }
    public Guid GuId { get; set; }
    public bool? IsActive { get; set; }
    public int? CreatedByEnv { get; set; }
    public int? RefClientId { get; set; }
    public string CustomerCode { get; set; }
    public string CertificateCustomerCode { get; set; }
    public string BasePath { get; set; }
    public string OutputPath { get; set; }
    public string WorkflowPath { get; set; }
    public string XmlNameFormat { get; set; }
    public EnabledFeatures EnabledFeatures { get; set; }
    public int? Hsmslot { get; set; }
    public int? KeyPairId { get; set; }
    public bool? IsExternalSftp { get; set; }
    public bool IsDocOne { get; set; }
    public bool IsAutoSendMail { get; set; }
    public bool IsAutoSendSms { get; set; }
    public bool IsAutoSendRd { get; set; }
    public bool? IsCoinCheck { get; set; }
}
