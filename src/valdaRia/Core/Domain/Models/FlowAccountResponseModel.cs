namespace valdaRia.Core.Domain.Models;

/// <summary>
/// One page of FlowAccount tax invoices: { data: { totalDocument, list } }.
/// </summary>
public class FlowAccountResponseModel
{
    public FlowAccountResponseData Data { get; set; }
}
