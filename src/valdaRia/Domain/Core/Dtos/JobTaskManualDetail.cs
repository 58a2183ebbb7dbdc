namespace valdaRia.Domain.Core.Dtos;

/// <summary>
/// Document entry of a <see cref="JobTaskManualDto"/>.
/// </summary>
public class JobTaskManualDetail
{
    public string CompanyCode { get; set; }
    public string DocumentNo { get; set; }
    public string DocumentType { get; set; }
}
