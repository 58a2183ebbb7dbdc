/*
 * Computes one line item's amounts from price, quantity, discount and VAT rate through chained
 * read-only properties, so every total is recalculated on each read from the current inputs and
 * IsIncludeVat.
 */
namespace valdaRia.Core.Generator.ViewModels;

public class DetailCalculateModel
{
    public string ItemsNumber { get; set; }
    public string Sku { get; set; }
    public string ItemsDescription { get; set; }        // สินค้าและบริการ
    public string ItemsDescriptionNote { get; set; }    // รายละเอียด       (EX : A1 CD IJ,XYZ Special)
    public string ItemsUnitName { get; set; }           // หน่วย            (EX : PAC, PCS, TON)
    public decimal ItemsPrice { get; set; }             // ราคา/หน่วย       ราคาต่อต่อหน่วย
    public decimal ItemsQuantity { get; set; }          // จำนวน            จำนวน
    public decimal VatRate { get; set; }                // ภาษี             ภาษีมูลค่าเพิ่มร้อยละ
    public decimal Discount { get; set; }               // ส่วนลด           ส่วนลดรายการ
    public decimal SubTotal => ItemsPrice * ItemsQuantity;
    /// <summary>
    /// A discount equal to or above the subtotal clamps the result to zero instead of going
    /// negative.
    /// </summary>
    public decimal SubTotalAfterDiscount => SubTotal > Discount
                                     ? SubTotal - Discount
                                     : 0;
    /// <summary>
    /// When prices include VAT the net is backed out. At 7%, 107 gives 107*100/107 = 100, then Vat
    /// is 7 and TotalAmount is 107.
    /// </summary>
    public decimal BasisBeforeVat => IsIncludeVat
                                     ? SubTotalAfterDiscount * 100 / (100 + VatRate)
                                     : SubTotalAfterDiscount;
    public decimal Vat => BasisBeforeVat * VatRate / 100;
    public decimal TotalAmount => BasisBeforeVat + Vat;
    public bool IsIncludeVat { get; set; }
}
