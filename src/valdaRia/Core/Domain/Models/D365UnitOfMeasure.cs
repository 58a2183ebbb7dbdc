/*
 * Holds only a unit's display name and is used as D365SalesInvoiceLine.UnitOfMeasure.
 */
namespace valdaRia.Core.Domain.Models;

public class D365UnitOfMeasure
{
    public string DisplayName { get; set; }
}
