/*
 * Maps a token, which is its key, to a company, a product and a template number.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class TemplateToken
{
    public string Token { get; set; }
    public string CompanyCode { get; set; }
    public string ProductCode { get; set; }
    public string TemplateNo { get; set; }
}
