/*
 * Computes document-level totals where SubTotal and Vat are supplied rather than derived, and the
 * other amounts follow from them.
 */
using System;

namespace valdaRia.Core.Generator.ViewModels;

public class HeaderCalculateModel
{
    public decimal ReferAmountTotal { get; set; }
    public decimal Discount { get; set; }
    public decimal VatRate { get; set; }
    public decimal SubTotal { get; set; }
    public decimal SubTotalAfterDiscount => SubTotal > Discount
                                    ? SubTotal - Discount
                                    : 0;
    /// <summary>
    /// With VAT included, the supplied Vat is subtracted from the discounted total; otherwise it is
    /// added to form TotalAmount.
    /// </summary>
    public decimal BasisAmount => IsIncludeVat
                                     ? SubTotalAfterDiscount - Vat
                                     : SubTotalAfterDiscount;
    public decimal Vat { get; set; }
    public decimal TotalAmount => IsIncludeVat
                                  ? SubTotalAfterDiscount
                                  : SubTotalAfterDiscount + Vat;
    /// <summary>
    /// Absolute gap between the reference total and TotalAmount: a reference of 100 against 99.5
    /// gives 0.5. A zero or negative reference gives 0.
    /// </summary>
    public decimal DifferenceSales => ReferAmountTotal > 0
                                  ? Math.Abs(ReferAmountTotal - TotalAmount)
                                  : 0;
    public bool IsIncludeVat { get; set; }
}
