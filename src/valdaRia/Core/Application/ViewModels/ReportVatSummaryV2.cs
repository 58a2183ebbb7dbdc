/*
 * Declares an empty class with no members, so it carries no data.
 */
namespace valdaRia.Core.Application.ViewModels;

public class ReportVatSummaryV2
{
}
