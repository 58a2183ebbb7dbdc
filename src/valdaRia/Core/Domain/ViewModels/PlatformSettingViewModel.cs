/*
 * Settings of one platform: a request setting, two access tokens, a webhook address and a list of
 * event names.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class PlatformSettingViewModel
{
    public EtaxInvoiceRequestSetting EtaxInvoiceRequestSetting { get; set; }
    public string AccessToken { get; set; }
    public string ShopAccessToken { get; set; }
    public string WebHookUrl { get; set; }
    public List<string> Events { get; set; }
}
