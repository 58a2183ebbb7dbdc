/*
 * A company's product, keyed by CompanyCode, ProductCode and TemplateNo together, so one product
 * code can carry several templates. It has its own paths, XML and cycle file-name formats, a key
 * pair id and sending switches; several switches that are plain bools on Company are nullable
 * here. CustomDeliverySetting holds combinable CustomDeliverySettings flags.
 */
#nullable disable

using valdaRia.Domain.Core.Enums;

namespace valdaRia.Domain.Core.Models;

public class Product
{
    public string CompanyCode { get; set; }
    public string ProductCode { get; set; }
    public string TemplateNo { get; set; }
    public string CompanyProfileCode { get; set; }
    public string BasePath { get; set; }
    public string OutputPath { get; set; }
    public string XmlNameFormat { get; set; }
    public string FilenameCyclePattern { get; set; }
    public string FileNameCycleFormat { get; set; }
    public string FileNameCycleCulture { get; set; }
    public int WorkingFlag { get; set; }
    public CustomDeliverySettings CustomDeliverySetting { get; set; }
    public int? KeyPairId { get; set; }
    public bool? IsExternalSftp { get; set; }
    public bool? IsDocOne { get; set; }
    public bool? IsAutoSendMail { get; set; }
    public bool? IsAutoSendSms { get; set; }
    public bool? IsAutoSendRd { get; set; }
}
