/*
 * Line of a form; its amounts are decimals, so sums avoid binary floating-point rounding.
 */
namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// One line of a form view model.
/// </summary>
public class ItemProduct
{
    public string Number { get; set; }
    public string ProductCode { get; set; }
    public string ProductName { get; set; }
    public string Description { get; set; }
    public decimal Quantity { get; set; }
    public string UnitName { get; set; }
    public decimal PricePerItem { get; set; }
    public decimal Discount { get; set; }
    public decimal PercentVAT { get; set; }
    /// <summary>
    /// The three totals are stored as given; nothing here derives them from quantity, price,
    /// discount and PercentVAT.
    /// </summary>
    public decimal TotalAmount { get; set; }
    public decimal TotalVATAmount { get; set; }
    public decimal TotalNetAmount { get; set; }
}
