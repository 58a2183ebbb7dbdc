/*
 * Delivery settings for a batch: email and SMS targets, password, print and electronic delivery
 * types, template, company, request id and five custom strings.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class DeliveryInfo
{
    /// <summary>
    /// The custom address lists sit beside the fixed EmailAddress1/2 and SMSTelNo1 fields, and both
    /// lists stay null unless set.
    /// </summary>
    public List<string> CustomEmailAddresses { get; set; }
    public List<string> CustomSMSTelNos { get; set; }
    public string EmailAddress1 { get; set; }
    public string EmailAddress2 { get; set; }
    public string SMSTelNo1 { get; set; }
    public string Password { get; set; }
    public string PrintDeiveryType { get; set; }
    public string eDeliveryType { get; set; }
    public string IsAlertbySMS { get; set; }
    public string TemplateToken { get; set; }
    public string CompanyCode { get; set; }
    public string JobTaskRequestId { get; set; }
    public string CustomAction { get; set; }
    public string Custom01 { get; set; }
    public string Custom02 { get; set; }
    public string Custom03 { get; set; }
    public string Custom04 { get; set; }
    public string Custom05 { get; set; }
}
