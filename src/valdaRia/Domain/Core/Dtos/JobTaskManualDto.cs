/*
 * Manual job task of one company, listing the documents it covers.
 */
namespace valdaRia.Domain.Core.Dtos;

public class JobTaskManualDto
{
    public string CompanyCode { get; set; }
    public List<JobTaskManualDetail> JobTaskDetails { get; set; }
}
