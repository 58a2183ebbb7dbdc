/*
 * Extends ValidationResult with a history id, success and failure counts and a paid flag.
 */
using System;

namespace valdaRia.Core.Generator.ViewModels;

public class ValidationPaidResult : ValidationResult
{
    public Guid HistoryId { get; set; }
    public int SuccessQty { get; set; }
    public int FailedQty { get; set; }
    public bool IsPaid { get; set; }
}
