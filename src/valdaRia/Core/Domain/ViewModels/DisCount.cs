namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// Header discount of a form view model.
/// </summary>
public class DisCount
{
    public decimal Amount { get; set; }
    public string Description { get; set; }
}
