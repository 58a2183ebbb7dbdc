/*
 * Declares the VwReportVat model type; it has no members.
 */
namespace valdaRia.Domain.Core.Models;

public class VwReportVat
{
}
