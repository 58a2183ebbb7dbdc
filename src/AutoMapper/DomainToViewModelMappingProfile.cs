/*
 * Registers AutoMapper maps that turn stored domain records into view models and logs, and turn
 * sales-invoice data from two sources into the header and line parts of a tax-invoice document.
 * D365SalesInvoices and its lines, and FlowAccountTaxInvoice and its items, each map onto the same
 * set of target types. A caller builds one document by mapping a single source object into each
 * target in turn. Every map is declared once in the constructor. Destination members not
 * configured explicitly are filled by AutoMapper's match-by-name convention.
 */
using AutoMapper;
using valdaRia.Core.Application.ViewModels;
using valdaRia.Core.Application.ViewModels.JobTasks;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.ViewModels.Addresses;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Domain.Core.Events;
using valdaRia.Domain.Core.Models;
using System;
using ZonedDateTime;
using DIncludedSupplyChainTradeLineItem = valdaRia.Core.Domain.ViewModels.DIncludedSupplyChainTradeLineItem;
using CreateUpdateCompanyViewModel = valdaRia.Domain.Core.ViewModels.CreateUpdateCompanyViewModel;

namespace valdaRia.Core.Generator.AutoMapper;

/// <summary>
/// Internal, so only code in this assembly can reference the profile type directly; AutoMapper
/// reads its maps when the profile is added to a mapper configuration.
/// </summary>
internal class DomainToViewModelMappingProfile : Profile
{
    /// <summary>
    /// All maps are built here; a map is only usable for types declared below, so mapping an
    /// unlisted pair fails at runtime.
    /// </summary>
    public DomainToViewModelMappingProfile()
    {
        // Id is ignored so the log entry never takes a key from the stored event. ExtendedData
        // reads the nested Details.Metadata; AutoMapper guards MapFrom expression chains, so a
        // null Details yields the default instead of throwing.
        CreateMap<StoredEvent, EventLog>()
            .ForMember(m => m.Id, opt => opt.Ignore())
            .ForMember(m => m.UserId, opt => opt.MapFrom(src => src.User))
            .ForMember(m => m.Action, opt => opt.MapFrom(src => src.MessageType))
            .ForMember(m => m.ExtendedData, opt => opt.MapFrom(src => src.Details.Metadata));

        // PdfStatus and XmlStatus both read StatusId, so the two always carry the same value for a
        // detail row.
        CreateMap<JobTaskDetail, JobTaskDetailViewModel>()
            .ForMember(m => m.DateStart, opt => opt.MapFrom(src => src.DateCreated))
            .ForMember(m => m.DateFinish, opt => opt.MapFrom(src => src.DateCompleted))
            .ForMember(m => m.DeliveryStatus, opt => opt.MapFrom(src => src.EmailStatusId))
            .ForMember(m => m.PdfStatus, opt => opt.MapFrom(src => src.StatusId))
            .ForMember(m => m.XmlStatus, opt => opt.MapFrom(src => src.StatusId))
            .ForMember(m => m.TransferRdStatus, opt => opt.MapFrom(src => src.RdstatusId));
        // Uses the same member rules as the JobTaskDetail map above, so both sources produce
        // identical view models; change them together.
        CreateMap<VwJobTaskDetailHistory, JobTaskDetailViewModel>()
            .ForMember(m => m.DateStart, opt => opt.MapFrom(src => src.DateCreated))
            .ForMember(m => m.DateFinish, opt => opt.MapFrom(src => src.DateCompleted))
            .ForMember(m => m.DeliveryStatus, opt => opt.MapFrom(src => src.EmailStatusId))
            .ForMember(m => m.PdfStatus, opt => opt.MapFrom(src => src.StatusId))
            .ForMember(m => m.XmlStatus, opt => opt.MapFrom(src => src.StatusId))
            .ForMember(m => m.TransferRdStatus, opt => opt.MapFrom(src => src.RdstatusId));

        // Plain by-name map with no member overrides.
        CreateMap<ReportVat, ReportVatSummary>();

        // The four address lookup maps rely entirely on matching property names.
        CreateMap<Province, ProvinceViewModel>();
        CreateMap<District, DistrictViewModel>();
        CreateMap<SubDistrict, SubDistrictViewModel>();
        CreateMap<Post, PostViewModel>();

        // Only Code and Name are renamed; the rest match by name.
        CreateMap<Company, CompanyViewModel>()
            .ForMember(m => m.Code, opt => opt.MapFrom(src => src.CompanyCode))
            .ForMember(m => m.Name, opt => opt.MapFrom(src => src.CompanyName));
        // This map and the next form a round trip between Company and the create/update model,
        // both by name.
        CreateMap<Company, CreateUpdateCompanyViewModel>();

        CreateMap<CreateUpdateCompanyViewModel, Company>();

        CreateMap<VwReportVat, ReportVatSummaryV2>();

        // Response can be built from a validation result or from a send response; both maps copy
        // matching names only.
        CreateMap<ValidationResult, Response>();

        CreateMap<SendDataResponse, Response>();

        // Message joins the error with an optional warning line. With ErrorMessage "Bad" and
        // WarningMessage "Late" the result is "Bad", a newline, then "Warning: Late"; a null or
        // empty warning leaves just the error text.
        CreateMap<Response, RequestLog>()
            .ForMember(m => m.Message, opt => opt.MapFrom(src => src.ErrorMessage + (string.IsNullOrEmpty(src.WarningMessage) ? "" : (Environment.NewLine + "Warning: " + src.WarningMessage))))
           ;


        // The nullable source fields get fixed fallbacks: IsActive null becomes false,
        // CreatedByEnv null becomes 64001, RefClientId null becomes 0.
        CreateMap<Company, CurrentViewModel>()
            .ForMember(m => m.CompanyCode, opt => opt.MapFrom(c => c.CompanyCode))
            .ForMember(m => m.CompanyName, opt => opt.MapFrom(c => c.CompanyName))
            .ForMember(m => m.TaxId, opt => opt.MapFrom(c => c.TaxId))
            .ForMember(m => m.IsActive, opt => opt.MapFrom(c => c.IsActive ?? false))
            .ForMember(m => m.CreateEnvId, opt => opt.MapFrom(c => c.CreatedByEnv ?? 64001))
            .ForMember(m => m.RefClientId, opt => opt.MapFrom(c => c.RefClientId ?? 0));

        CreateMap<ValidationResult, ValidationPaidResult>();

        CreateMap<CompanyProfile, AddressGeneratorModel>();

        // TaxId joins TaxId and BranchNo with no separator, so "1234" and "00001" give
        // "123400001", and a null BranchNo adds nothing. AddressLine2 repeats Address1 when
        // Address2 is null or empty. The city and province members receive codes, not names.
        CreateMap<CompanyProfile, HSellerTradeParty>()
            .ForMember(m => m.Id, opt => opt.MapFrom(src => src.CompanyCode))
            .ForMember(m => m.Name, opt => opt.MapFrom(src => src.CompanyName))
            .ForMember(m => m.TaxId, opt => opt.MapFrom(src => $"{src.TaxId}{src.BranchNo}"))
            .ForMember(m => m.Postcode, opt => opt.MapFrom(src => src.PostCode))
            .ForMember(m => m.AddressLine1, opt => opt.MapFrom(src => src.Address1))
            .ForMember(m => m.AddressLine2, opt => opt.MapFrom(src => string.IsNullOrEmpty(src.Address2) ? src.Address1 : src.Address2))
            .ForMember(m => m.StreetName, opt => opt.MapFrom(src => src.Street))
            .ForMember(m => m.CitySubDivisionName, opt => opt.MapFrom(src => src.SubDistrictCode))
            .ForMember(m => m.CityName, opt => opt.MapFrom(src => src.DistrictCode))
            .ForMember(m => m.CountrySubDivisionName, opt => opt.MapFrom(src => src.ProvinceCode))
            .ForMember(m => m.CountryId, opt => opt.MapFrom(src => src.CountryCode));

        // Dates are written as text with no offset. CreationDateTime is read from
        // ZonedDateTimeHelper.Now at mapping time, so mapping the same invoice twice gives
        // different values.
        CreateMap<D365SalesInvoices, HExchangedDocument>()
            .ForMember(m => m.Id, opt => opt.MapFrom(src => src.Number))
            .ForMember(m => m.IssueDateTime, opt => opt.MapFrom(src => src.InvoiceDate.ToString("yyyy-MM-ddTHH:mm:ss")))
            .ForMember(m => m.CreationDateTime, opt => opt.MapFrom(src => ZonedDateTimeHelper.Now.ToString("yyyy-MM-ddTHH:mm:ss")))
            ;

        CreateMap<D365SalesInvoices, HBuyerTradeParty>()
            .ForMember(m => m.Id, opt => opt.MapFrom(src => src.Number))
            .ForMember(m => m.Name, opt => opt.MapFrom(src => src.Customer.DisplayName))
            .ForMember(m => m.TaxId, opt => opt.MapFrom(src => src.Customer.TaxRegistrationNumber))
            .ForMember(m => m.TaxIdSchemeId, opt => opt.MapFrom(src => src.Customer.Type == "Company" ? "TXID" : "NIDN"))
            .ForMember(m => m.Postcode, opt => opt.MapFrom(src => src.Customer.PostalCode))
            .ForMember(m => m.AddressLine1, opt => opt.MapFrom(src => src.Customer.AddressLine1))
            .ForMember(m => m.AddressLine2, opt => opt.MapFrom(src => $"{src.Customer.AddressLine2} {src.Customer.City}"))
            .ForMember(m => m.PhoneNumber, opt => opt.MapFrom(src => src.Customer.PhoneNumber));

        // CurrencyCode falls back to "THB" when blank. CalculatedRate is always "7" whatever the
        // invoice holds. The amounts are formatted "0.00" with the current culture, so 1234.5
        // becomes "1234.50".
        CreateMap<D365SalesInvoices, HApplicableTradeTax>()
            .ForMember(m => m.CurrencyCode, opt => opt.MapFrom(src => string.IsNullOrEmpty(src.CurrencyCode) ? "THB" : src.CurrencyCode))
            .ForMember(m => m.TypeCode, opt => opt.MapFrom(src => "VAT"))
            .ForMember(m => m.CalculatedRate, opt => opt.MapFrom(src => "7"))
            .ForMember(m => m.BasisAmount, opt => opt.MapFrom(src => src.TotalAmountExcludingTax.ToString("0.00")))
            .ForMember(m => m.CalculatedAmount, opt => opt.MapFrom(src => src.TotalTaxAmount.ToString("0.00")))
            .ForMember(m => m.IsIncludeVat, opt => opt.MapFrom(src => src.PricesIncludeTax));

        // Only ActualAmount comes from the invoice. ChargeIndicator, ReasonCode and the Thai
        // reason text are fixed constants.
        CreateMap<D365SalesInvoices, HSpecifiedTradeAllowance>()
            .ForMember(m => m.ChargeIndicator, opt => opt.MapFrom(src => "false"))
            .ForMember(m => m.ActualAmount, opt => opt.MapFrom(src => src.DiscountAmount))
            .ForMember(m => m.ReasonCode, opt => opt.MapFrom(src => "95"))
            .ForMember(m => m.Reason, opt => opt.MapFrom(src => "ส่วนลดจากราคาปกติ"))
            ;

        // LineTotalAmount and TaxBasisTotalAmount both take TotalAmountExcludingTax, so they are
        // always equal for this source.
        CreateMap<D365SalesInvoices, HSpecifiedTradeSettlementHeaderMonetarySummation>()
            .ForMember(m => m.LineTotalAmount, opt => opt.MapFrom(src => src.TotalAmountExcludingTax))
            .ForMember(m => m.TaxBasisTotalAmount, opt => opt.MapFrom(src => src.TotalAmountExcludingTax))//มูลค่าสินค้าหรือบริการ
            .ForMember(m => m.TaxTotalAmount, opt => opt.MapFrom(src => src.TotalTaxAmount))
            .ForMember(m => m.GrandTotalAmount, opt => opt.MapFrom(src => src.TotalAmountIncludingTax))
            ;

        // Id comes from LineObjectNumber, and the unit name from the nested
        // UnitOfMeasure.DisplayName.
        CreateMap<D365SalesInvoiceLine, DIncludedSupplyChainTradeLineItem>()
            .ForMember(m => m.LineId, opt => opt.MapFrom(src => src.Sequence))
            .ForMember(m => m.Id, opt => opt.MapFrom(src => src.LineObjectNumber))
            .ForMember(m => m.Name, opt => opt.MapFrom(src => src.Description))
            .ForMember(m => m.ChargeAmount, opt => opt.MapFrom(src => src.UnitPrice))
            .ForMember(m => m.BilledQuantity, opt => opt.MapFrom(src => src.Quantity))
            .ForMember(m => m.BilledQuantityUnit, opt => opt.MapFrom(src => src.UnitOfMeasure.DisplayName))
            ;

        // Unlike the header map, the line rate comes from the line's own TaxPercent rather than a
        // constant.
        CreateMap<D365SalesInvoiceLine, DApplicableTradeTax>()
            .ForMember(m => m.TypeCode, opt => opt.MapFrom(src => "VAT"))
            .ForMember(m => m.CalculatedRate, opt => opt.MapFrom(src => src.TaxPercent))
            .ForMember(m => m.BasisAmount, opt => opt.MapFrom(src => src.AmountExcludingTax))
            .ForMember(m => m.CalculatedAmount, opt => opt.MapFrom(src => src.TotalTaxAmount))
            ;

        // Uses the same constants as the header allowance map, so header and line allowances carry
        // identical reason values.
        CreateMap<D365SalesInvoiceLine, DSpecifiedTradeAllowance>()
            .ForMember(m => m.ChargeIndicator, opt => opt.MapFrom(src => "false"))
            .ForMember(m => m.ActualAmount, opt => opt.MapFrom(src => src.DiscountAmount))
            .ForMember(m => m.Reason, opt => opt.MapFrom(src => "ส่วนลดจากราคาปกติ"))
            .ForMember(m => m.ReasonCode, opt => opt.MapFrom(src => "95"))
            ;

        // Each line's net, tax and gross totals copy the line's own amounts without recalculation.
        CreateMap<D365SalesInvoiceLine, DSpecifiedTradeSettlementMonetarySummation>()
            .ForMember(m => m.NetLineTotalAmount, opt => opt.MapFrom(src => src.AmountExcludingTax))
            .ForMember(m => m.TaxTotalAmount, opt => opt.MapFrom(src => src.TotalTaxAmount))
            .ForMember(m => m.NetIncludingTaxesLineTotalAmount, opt => opt.MapFrom(src => src.AmountIncludingTax))
            ;

        // Follows the same date rules as the D365 header map, with PublishedOn as the issue date.
        CreateMap<FlowAccountTaxInvoice, HExchangedDocument>()
            .ForMember(m => m.Id, opt => opt.MapFrom(src => src.DocumentSerial))
            .ForMember(m => m.IssueDateTime, opt => opt.MapFrom(src => src.PublishedOn.ToString("yyyy-MM-ddTHH:mm:ss")))
            .ForMember(m => m.CreationDateTime, opt => opt.MapFrom(src => ZonedDateTimeHelper.Now.ToString("yyyy-MM-ddTHH:mm:ss")));


        // TaxIdSchemeId is "TXID" only when ContactGroup is the string "3"; every other value
        // gives "NIDN". The whole contact address goes into AddressLine1.
        CreateMap<FlowAccountTaxInvoice, HBuyerTradeParty>()
            .ForMember(m => m.Id, opt => opt.MapFrom(src => src.DocumentSerial))
            .ForMember(m => m.Name, opt => opt.MapFrom(src => src.ContactName))
            .ForMember(m => m.TaxId, opt => opt.MapFrom(src => src.ContactTaxId))
            .ForMember(m => m.TaxIdSchemeId, opt => opt.MapFrom(src => src.ContactGroup == "3" ? "TXID" : "NIDN"))
            .ForMember(m => m.Postcode, opt => opt.MapFrom(src => src.ContactZipCode))
            .ForMember(m => m.AddressLine1, opt => opt.MapFrom(src => src.ContactAddress))
            .ForMember(m => m.PhoneNumber, opt => opt.MapFrom(src => src.ContactNumber));

        // CurrencyCode is always "THB". IsIncludeVat is true only when IsVat is exactly the string
        // "false"; "False", "true" or null all give false.
        CreateMap<FlowAccountTaxInvoice, HApplicableTradeTax>()
            .ForMember(m => m.CurrencyCode, opt => opt.MapFrom(src => "THB"))
            .ForMember(m => m.TypeCode, opt => opt.MapFrom(src => "VAT"))
            .ForMember(m => m.CalculatedRate, opt => opt.MapFrom(src => "7"))
            .ForMember(m => m.BasisAmount, opt => opt.MapFrom(src => src.TotalWithoutVat))
            .ForMember(m => m.CalculatedAmount, opt => opt.MapFrom(src => src.VatAmount))
            .ForMember(m => m.IsIncludeVat, opt => opt.MapFrom(src => src.IsVat == "false"));

        // Uses the same constants as the D365 allowance maps, with only the amount taken from the
        // source.
        CreateMap<FlowAccountTaxInvoice, HSpecifiedTradeAllowance>()
            .ForMember(m => m.ChargeIndicator, opt => opt.MapFrom(src => "false"))
            .ForMember(m => m.ActualAmount, opt => opt.MapFrom(src => src.DiscountAmount))
            .ForMember(m => m.ReasonCode, opt => opt.MapFrom(src => "95"))
            .ForMember(m => m.Reason, opt => opt.MapFrom(src => "ส่วนลดจากราคาปกติ"));

        // Unlike the D365 map, TaxBasisTotalAmount comes from VatableAmount, while LineTotalAmount
        // comes from TotalWithoutVat, so the two can differ.
        CreateMap<FlowAccountTaxInvoice, HSpecifiedTradeSettlementHeaderMonetarySummation>()
            .ForMember(m => m.LineTotalAmount, opt => opt.MapFrom(src => src.TotalWithoutVat))
            .ForMember(m => m.TaxBasisTotalAmount, opt => opt.MapFrom(src => src.VatableAmount))
            .ForMember(m => m.TaxTotalAmount, opt => opt.MapFrom(src => src.VatAmount))
            .ForMember(m => m.GrandTotalAmount, opt => opt.MapFrom(src => src.GrandTotal));

        // Id takes the item Name. Name uses Description unless it is blank, then falls back to
        // Name. A blank UnitName is replaced by a fixed Thai unit word.
        CreateMap<FlowAccountTaxInvoiceItem, DIncludedSupplyChainTradeLineItem>()
            .ForMember(m => m.Id, opt => opt.MapFrom(src => src.Name))
            .ForMember(m => m.Name, opt => opt.MapFrom(src => string.IsNullOrWhiteSpace(src.Description) ? src.Name : src.Description))
            .ForMember(m => m.ChargeAmount, opt => opt.MapFrom(src => src.PricePerUnit))
            .ForMember(m => m.BilledQuantity, opt => opt.MapFrom(src => src.Quantity))
            .ForMember(m => m.BilledQuantityUnit, opt => opt.MapFrom(src => string.IsNullOrWhiteSpace(src.UnitName) ? "หน่วย" : src.UnitName));

        // A VatRate of "-1" is written as "0"; any other rate passes through unchanged, so "7"
        // stays "7".
        CreateMap<FlowAccountTaxInvoiceItem, DApplicableTradeTax>()
            .ForMember(m => m.TypeCode, opt => opt.MapFrom(src => "VAT"))
            .ForMember(m => m.CalculatedRate, opt => opt.MapFrom(src => src.VatRate == "-1" ? "0" : src.VatRate))
            .ForMember(m => m.BasisAmount, opt => opt.MapFrom(src => src.Total))
            .ForMember(m => m.CalculatedAmount, opt => opt.MapFrom(src => src.TotalTax));

        // Uses the same fixed reason values as the other allowance maps.
        CreateMap<FlowAccountTaxInvoiceItem, DSpecifiedTradeAllowance>()
            .ForMember(m => m.ChargeIndicator, opt => opt.MapFrom(src => "false"))
            .ForMember(m => m.ActualAmount, opt => opt.MapFrom(src => src.DiscountAmount))
            .ForMember(m => m.Reason, opt => opt.MapFrom(src => "ส่วนลดจากราคาปกติ"))
            .ForMember(m => m.ReasonCode, opt => opt.MapFrom(src => "95"));

        // Line totals copy Total, TotalTax and GrandTotal straight from the item.
        CreateMap<FlowAccountTaxInvoiceItem, DSpecifiedTradeSettlementMonetarySummation>()
            .ForMember(m => m.NetLineTotalAmount, opt => opt.MapFrom(src => src.Total))
            .ForMember(m => m.TaxTotalAmount, opt => opt.MapFrom(src => src.TotalTax))
            .ForMember(m => m.NetIncludingTaxesLineTotalAmount, opt => opt.MapFrom(src => src.GrandTotal));
    }
}
