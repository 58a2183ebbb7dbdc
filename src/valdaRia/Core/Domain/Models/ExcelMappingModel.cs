/*
 * Maps each import field to a worksheet column number, grouped as seller, customer, document,
 * reference, item and validation fields, and ends with two settings that are values rather than
 * columns.
 */
namespace valdaRia.Core.Domain.Models;

/// <summary>
/// 1-based worksheet column numbers of the Excel import, plus the default VAT rate and discount reason code.
/// </summary>
public class ExcelMappingModel
{
    /// <summary>
    /// Every column property is an int that is 0 when not set, which lies outside the 1-based
    /// column range.
    /// </summary>
    public int SellerTaxId { get; set; }
    public int SellerName { get; set; }
    public int SellerBranchNo { get; set; }
    public int SellerBuildingNumber { get; set; }
    public int SellerBuildingName { get; set; }
    public int SellerAddressLine1 { get; set; }
    public int SellerAddressLine2 { get; set; }
    public int SellerStreetName { get; set; }
    public int SellerPostcode { get; set; }
    public int SellerSubDistrict { get; set; }
    public int SellerDistrict { get; set; }
    public int SellerProvince { get; set; }
    public int SellerCountry { get; set; }

    /// <summary>
    /// Customer names do not mirror the seller ones, e.g. CustomerBuildingNo against
    /// SellerBuildingNumber and CustomerStreet against SellerStreetName, and only the customer
    /// group has alley, village, mobile, tax type and email columns.
    /// </summary>
    public int CustomerName { get; set; }
    public int CustomerBuildingNo { get; set; }
    public int CustomerBuildingName { get; set; }
    public int CustomerStreet { get; set; }
    public int CustomerAlley { get; set; }
    public int CustomerVillage { get; set; }
    public int CustomerVillageNo { get; set; }
    public int CustomerSubDistrict { get; set; }
    public int CustomerDistrict { get; set; }
    public int CustomerProvince { get; set; }
    public int CustomerPostcode { get; set; }
    public int CustomerCountry { get; set; }
    public int CustomerTaxId { get; set; }
    public int CustomerBranchNo { get; set; }
    public int CustomerMobileNo { get; set; }
    public int CustomerTaxType { get; set; }
    public int CustomerEmail { get; set; }

    public int DocumentType { get; set; }
    public int DocumentNo { get; set; }
    public int DocumentDate { get; set; }
    public int DocumentLanguage { get; set; }
    public int DocumentDiscount { get; set; }
    public int DocumentIsVat { get; set; }
    public int DocumentOrder { get; set; }
    public int DocumentRemark { get; set; }

    /// <summary>
    /// ReferReasonCode is a column number, while ReasonCode at the end holds a reason code value.
    /// </summary>
    public int ReferType { get; set; }
    public int ReferNo { get; set; }
    public int ReferDate { get; set; }
    public int ReferTotalAmount { get; set; }
    public int ReferReasonCode { get; set; }

    public int ItemNo { get; set; }
    public int ItemCode { get; set; }
    public int ItemDescription { get; set; }
    public int ItemDescriptionNote { get; set; }
    public int ItemUnitName { get; set; }
    public int ItemPrice { get; set; }
    public int ItemQty { get; set; }
    public int ItemVatPercentage { get; set; }
    public int ItemDiscount { get; set; }

    /// <summary>
    /// ValidationStatus and ValidationReason are column numbers like the rest, not status values.
    /// </summary>
    public int ValidationStatus { get; set; }
    public int ValidationReason { get; set; }

    /// <summary>
    /// VatRate, a double, and ReasonCode are plain values, so the 1-based column rule does not
    /// apply to them.
    /// </summary>
    public double VatRate { get; set; }
    public int ReasonCode { get; set; }
}
