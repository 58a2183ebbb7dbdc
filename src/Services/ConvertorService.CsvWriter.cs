using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Models;
using Solrabex.ThaiNLP;
using Solrabex.Hsm.Core.Interfaces;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using static SecureBlackbox.Base.SBConstants;
using static SecureBlackbox.PDF.SBPDFCore;
using static valdaRia.Core.Domain.CrossCutting.StringHelper;
using SecureBlackbox.PDF;
using System.Net.Http.Json;
using System.Security.Policy;
using ZonedDateTime;

namespace valdaRia.Core.Generator.Services;
public partial class ConvertorService : IConvertorService
{
    private void WriteCsvData(StringBuilder csv, DataImportModel newDataImport, TemplateToken template, ref int countHeader)
    {
        // The count starts over on each call rather than adding to the caller's value. Because it
        // is a ref parameter, each increment below reaches the caller at once, so if a document
        // throws midway the caller still holds the number of documents completed before it.
        countHeader = 0;
        foreach (DeliveryModel d in newDataImport.DeliveryModels)
        {
            string CustomEmailAddresses = d.DeliveryInfo.CustomEmailAddresses == null ? string.Empty : string.Join(",", d.DeliveryInfo.CustomEmailAddresses);
            // Same joining rule as the email list: null becomes an empty string and an empty list
            // also gives an empty string, so a reader of the line cannot tell the two apart.
            string CustomSMSTelNos = d.DeliveryInfo.CustomSMSTelNos == null ? string.Empty : string.Join(",", d.DeliveryInfo.CustomSMSTelNos);

            // Nineteen fields in fixed order: the tag I (field 1), the four template values (2 to
            // 5), seven delivery values (6 to 12), the two joined lists (13 and 14), then Custom01
            // to Custom05 (15 to 19). Being a string array, every entry must be a string or
            // convertible to one.
            string[] values = ["I",
                                                    template.Token,
                                                    template.CompanyCode,
                                                    template.ProductCode,
                                                    template.TemplateNo,
                                                    d.DeliveryInfo.EmailAddress1,
                                                    d.DeliveryInfo.EmailAddress2,
                                                    d.DeliveryInfo.SMSTelNo1,
                                                    d.DeliveryInfo.Password,
                                                    d.DeliveryInfo.PrintDeiveryType,
                                                    d.DeliveryInfo.eDeliveryType,
                                                    d.DeliveryInfo.IsAlertbySMS,
                                                    CustomEmailAddresses,
                                                    CustomSMSTelNos,
                                                    d.DeliveryInfo.Custom01,
                                                    d.DeliveryInfo.Custom02,
                                                    d.DeliveryInfo.Custom03,
                                                    d.DeliveryInfo.Custom04,
                                                    d.DeliveryInfo.Custom05];
            // Each value is wrapped in quotes, its own quotes doubled, and a null becomes "".
            // Unlike the H, D and SD lines, this line has no trailing comma after its last field.
            csv.AppendLine(string.Join(",", values.Select(it => $@"""{it?.Replace("\"", "\"\"")}""")));

            // Each document yields exactly one H line followed by its details; countHeader is
            // bumped only after the whole document, details and sub-details included, has been
            // appended.
            foreach (Document doc in d.Documents)
            {
                doc.Header.ExchangedDocument = doc.Header.ExchangedDocument.ReplaceAllDoubleQuote();
                doc.Header.SellerTradeParty = doc.Header.SellerTradeParty.ReplaceAllDoubleQuote();
                doc.Header.BuyerTradeParty = doc.Header.BuyerTradeParty.ReplaceAllDoubleQuote();
                doc.Header.AdditionalReferencedDocument = doc.Header.AdditionalReferencedDocument.ReplaceAllDoubleQuote();
                doc.Header.ApplicableTradeTax = doc.Header.ApplicableTradeTax.ReplaceAllDoubleQuote();
                doc.Header.SpecifiedTradeAllowance = doc.Header.SpecifiedTradeAllowance.ReplaceAllDoubleQuote();
                doc.Header.SpecifiedTradeCharge = doc.Header.SpecifiedTradeCharge.ReplaceAllDoubleQuote();
                doc.Header.SpecifiedTradeSettlementHeaderMonetarySummation = doc.Header.SpecifiedTradeSettlementHeaderMonetarySummation.ReplaceAllDoubleQuote();
                doc.Header.Custom = doc.Header.Custom.ReplaceAllDoubleQuote();

                // The H line has 216 fields: the tag, 9 document fields, 16 seller and 16 buyer
                // party fields, 3 referenced-document fields, 5 tax, 4 allowance, 4 charge and 8
                // summation fields, then Custom01 to Custom150. A parser splitting on commas sees
                // one extra empty field after Custom150, 217 in all.
                csv.Append(@$"""H"",");

                // An interpolated null becomes an empty string, so a missing value gives "" rather
                // than an error; fields 2 to 10 carry the document values in the order listed.
                csv.Append(@$"""{doc.Header.ExchangedDocument.Id}"",");
                csv.Append(@$"""{doc.Header.ExchangedDocument.Name}"",");
                csv.Append(@$"""{doc.Header.ExchangedDocument.TypeCode}"",");
                // Goes through the same interpolation as the text fields, so if this is a date or
                // number type its text form follows the current culture rather than a fixed
                // pattern, and the same data can produce different text under different culture
                // settings.
                csv.Append(@$"""{doc.Header.ExchangedDocument.IssueDateTime}"",");
                csv.Append(@$"""{doc.Header.ExchangedDocument.Purpose}"",");
                csv.Append(@$"""{doc.Header.ExchangedDocument.PurposeCode}"",");
                csv.Append(@$"""{doc.Header.ExchangedDocument.CreationDateTime}"",");
                csv.Append(@$"""{doc.Header.ExchangedDocument.Subject}"",");
                csv.Append(@$"""{doc.Header.ExchangedDocument.Content}"",");

                // Seller fields occupy 11 to 26. The buyer block below repeats the same sixteen
                // names in the same order at 27 to 42, starting exactly sixteen columns later.
                csv.Append(@$"""{doc.Header.SellerTradeParty.Id}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.Name}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.TaxId}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.Postcode}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.BuildingName}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.AddressLine1}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.AddressLine2}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.Line3}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.Line4}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.Line5}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.StreetName}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.CityName}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.CitySubDivisionName}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.CountryId}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.CountrySubDivisionName}"",");
                csv.Append(@$"""{doc.Header.SellerTradeParty.BuildingNumber}"",");

                // Buyer block, fields 27 to 42, mirroring the seller block field for field.
                csv.Append(@$"""{doc.Header.BuyerTradeParty.Id}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.Name}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.TaxId}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.Postcode}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.BuildingName}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.AddressLine1}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.AddressLine2}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.Line3}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.Line4}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.Line5}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.StreetName}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.CityName}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.CitySubDivisionName}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.CountryId}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.CountrySubDivisionName}"",");
                csv.Append(@$"""{doc.Header.BuyerTradeParty.BuildingNumber}"",");

                // Referenced-document fields 43 to 45.
                csv.Append(@$"""{doc.Header.AdditionalReferencedDocument.IssueAssignedId}"",");
                csv.Append(@$"""{doc.Header.AdditionalReferencedDocument.IssueDateTime}"",");
                csv.Append(@$"""{doc.Header.AdditionalReferencedDocument.ReferenceTypeCode}"",");

                // Header tax occupies fields 46 to 50 and starts with CurrencyCode; the
                // detail-level tax block below has no currency field and starts at TypeCode.
                csv.Append(@$"""{doc.Header.ApplicableTradeTax.CurrencyCode}"",");
                csv.Append(@$"""{doc.Header.ApplicableTradeTax.TypeCode}"",");
                csv.Append(@$"""{doc.Header.ApplicableTradeTax.CalculatedRate}"",");
                csv.Append(@$"""{doc.Header.ApplicableTradeTax.BasisAmount}"",");
                csv.Append(@$"""{doc.Header.ApplicableTradeTax.CalculatedAmount}"",");

                // Allowance (51 to 54) and charge (55 to 58) use the same four field names in the
                // same order, ChargeIndicator included on both.
                csv.Append(@$"""{doc.Header.SpecifiedTradeAllowance.ChargeIndicator}"",");
                csv.Append(@$"""{doc.Header.SpecifiedTradeAllowance.ActualAmount}"",");
                csv.Append(@$"""{doc.Header.SpecifiedTradeAllowance.ReasonCode}"",");
                csv.Append(@$"""{doc.Header.SpecifiedTradeAllowance.Reason}"",");

                csv.Append(@$"""{doc.Header.SpecifiedTradeCharge.ChargeIndicator}"",");
                csv.Append(@$"""{doc.Header.SpecifiedTradeCharge.ActualAmount}"",");
                csv.Append(@$"""{doc.Header.SpecifiedTradeCharge.ReasonCode}"",");
                csv.Append(@$"""{doc.Header.SpecifiedTradeCharge.Reason}"",");

                // Summation fields 59 to 66 are copied as the model holds them; this method
                // computes none of these totals and does not check them against one another.
                csv.Append(@$"""{doc.Header.SpecifiedTradeSettlementHeaderMonetarySummation.OriginalInformationAmount}"",");
                csv.Append(@$"""{doc.Header.SpecifiedTradeSettlementHeaderMonetarySummation.LineTotalAmount}"",");
                csv.Append(@$"""{doc.Header.SpecifiedTradeSettlementHeaderMonetarySummation.DifferenceSalesInformationAmount}"",");
                csv.Append(@$"""{doc.Header.SpecifiedTradeSettlementHeaderMonetarySummation.AllowanceTotalAmount}"",");
                csv.Append(@$"""{doc.Header.SpecifiedTradeSettlementHeaderMonetarySummation.ChargeTotalAmount}"",");
                csv.Append(@$"""{doc.Header.SpecifiedTradeSettlementHeaderMonetarySummation.TaxBasisTotalAmount}"",");
                csv.Append(@$"""{doc.Header.SpecifiedTradeSettlementHeaderMonetarySummation.TaxTotalAmount}"",");
                csv.Append(@$"""{doc.Header.SpecifiedTradeSettlementHeaderMonetarySummation.GrandTotalAmount}"",");

                // Custom01 to Custom150 fill fields 67 to 216, written in blocks of ten.
                csv.Append(@$"""{doc.Header.Custom.Custom01}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom02}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom03}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom04}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom05}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom06}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom07}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom08}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom09}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom10}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom11}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom12}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom13}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom14}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom15}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom16}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom17}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom18}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom19}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom20}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom21}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom22}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom23}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom24}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom25}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom26}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom27}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom28}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom29}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom30}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom31}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom32}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom33}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom34}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom35}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom36}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom37}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom38}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom39}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom40}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom41}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom42}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom43}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom44}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom45}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom46}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom47}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom48}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom49}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom50}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom51}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom52}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom53}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom54}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom55}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom56}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom57}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom58}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom59}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom60}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom61}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom62}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom63}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom64}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom65}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom66}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom67}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom68}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom69}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom70}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom71}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom72}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom73}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom74}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom75}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom76}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom77}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom78}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom79}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom80}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom81}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom82}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom83}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom84}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom85}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom86}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom87}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom88}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom89}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom90}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom91}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom92}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom93}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom94}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom95}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom96}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom97}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom98}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom99}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom100}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom101}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom102}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom103}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom104}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom105}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom106}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom107}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom108}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom109}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom110}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom111}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom112}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom113}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom114}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom115}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom116}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom117}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom118}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom119}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom120}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom121}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom122}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom123}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom124}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom125}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom126}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom127}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom128}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom129}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom130}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom131}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom132}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom133}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom134}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom135}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom136}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom137}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom138}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom139}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom140}"",");

                csv.Append(@$"""{doc.Header.Custom.Custom141}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom142}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom143}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom144}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom145}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom146}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom147}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom148}"",");
                csv.Append(@$"""{doc.Header.Custom.Custom149}"",");
                // AppendLine ends the H line here after its trailing comma; the D lines for this
                // document start on the next line.
                csv.AppendLine(@$"""{doc.Header.Custom.Custom150}"",");

                foreach (Detail item in doc.Details)
                {
                    // Same in-place reassignment as on the header. Because SubDetails is also
                    // reassigned, the collection looped over below is the one
                    // ReplaceAllDoubleQuote returned, not necessarily the one the caller supplied.
                    item.IncludedSupplyChainTradeLineItem = item.IncludedSupplyChainTradeLineItem.ReplaceAllDoubleQuote();
                    item.ApplicableTradeTax = item.ApplicableTradeTax.ReplaceAllDoubleQuote();
                    item.SpecifiedTradeAllowance = item.SpecifiedTradeAllowance.ReplaceAllDoubleQuote();
                    item.SpecifiedTradeSettlementMonetarySummation = item.SpecifiedTradeSettlementMonetarySummation.ReplaceAllDoubleQuote();
                    item.Custom = item.Custom.ReplaceAllDoubleQuote();
                    item.SubDetails = item.SubDetails.ReplaceAllDoubleQuote();

                    // The D line has 68 fields: the tag, 6 line-item fields, 4 tax, 4 allowance
                    // and 3 summation fields, then Custom01 to Custom50, each again followed by a
                    // comma.
                    csv.Append(@$"""D"",");

                    // LineId is the first value after the tag, so it is field 2; it is written as
                    // given and is not generated or renumbered here.
                    csv.Append(@$"""{item.IncludedSupplyChainTradeLineItem.LineId}"",");
                    csv.Append(@$"""{item.IncludedSupplyChainTradeLineItem.Id}"",");
                    csv.Append(@$"""{item.IncludedSupplyChainTradeLineItem.Name}"",");
                    csv.Append(@$"""{item.IncludedSupplyChainTradeLineItem.ChargeAmount}"",");
                    csv.Append(@$"""{item.IncludedSupplyChainTradeLineItem.BilledQuantity}"",");
                    csv.Append(@$"""{item.IncludedSupplyChainTradeLineItem.BilledQuantityUnit}"",");

                    // Detail tax has four fields (8 to 11), one fewer than the header tax block,
                    // because it omits CurrencyCode.
                    csv.Append(@$"""{item.ApplicableTradeTax.TypeCode}"",");
                    csv.Append(@$"""{item.ApplicableTradeTax.CalculatedRate}"",");
                    csv.Append(@$"""{item.ApplicableTradeTax.BasisAmount}"",");
                    csv.Append(@$"""{item.ApplicableTradeTax.CalculatedAmount}"",");

                    // Detail allowance takes fields 12 to 15 with the same four names and order as
                    // the header allowance block.
                    csv.Append(@$"""{item.SpecifiedTradeAllowance.ChargeIndicator}"",");
                    csv.Append(@$"""{item.SpecifiedTradeAllowance.ActualAmount}"",");
                    csv.Append(@$"""{item.SpecifiedTradeAllowance.ReasonCode}"",");
                    csv.Append(@$"""{item.SpecifiedTradeAllowance.Reason}"",");

                    // Fields 16 to 18; here TaxTotalAmount comes before the two net totals.
                    csv.Append(@$"""{item.SpecifiedTradeSettlementMonetarySummation.TaxTotalAmount}"",");
                    csv.Append(@$"""{item.SpecifiedTradeSettlementMonetarySummation.NetLineTotalAmount}"",");
                    csv.Append(@$"""{item.SpecifiedTradeSettlementMonetarySummation.NetIncludingTaxesLineTotalAmount}"",");

                    // Custom01 to Custom50 fill fields 19 to 68.
                    csv.Append(@$"""{item.Custom.Custom01}"",");
                    csv.Append(@$"""{item.Custom.Custom02}"",");
                    csv.Append(@$"""{item.Custom.Custom03}"",");
                    csv.Append(@$"""{item.Custom.Custom04}"",");
                    csv.Append(@$"""{item.Custom.Custom05}"",");
                    csv.Append(@$"""{item.Custom.Custom06}"",");
                    csv.Append(@$"""{item.Custom.Custom07}"",");
                    csv.Append(@$"""{item.Custom.Custom08}"",");
                    csv.Append(@$"""{item.Custom.Custom09}"",");
                    csv.Append(@$"""{item.Custom.Custom10}"",");

                    csv.Append(@$"""{item.Custom.Custom11}"",");
                    csv.Append(@$"""{item.Custom.Custom12}"",");
                    csv.Append(@$"""{item.Custom.Custom13}"",");
                    csv.Append(@$"""{item.Custom.Custom14}"",");
                    csv.Append(@$"""{item.Custom.Custom15}"",");
                    csv.Append(@$"""{item.Custom.Custom16}"",");
                    csv.Append(@$"""{item.Custom.Custom17}"",");
                    csv.Append(@$"""{item.Custom.Custom18}"",");
                    csv.Append(@$"""{item.Custom.Custom19}"",");
                    csv.Append(@$"""{item.Custom.Custom20}"",");

                    csv.Append(@$"""{item.Custom.Custom21}"",");
                    csv.Append(@$"""{item.Custom.Custom22}"",");
                    csv.Append(@$"""{item.Custom.Custom23}"",");
                    csv.Append(@$"""{item.Custom.Custom24}"",");
                    csv.Append(@$"""{item.Custom.Custom25}"",");
                    csv.Append(@$"""{item.Custom.Custom26}"",");
                    csv.Append(@$"""{item.Custom.Custom27}"",");
                    csv.Append(@$"""{item.Custom.Custom28}"",");
                    csv.Append(@$"""{item.Custom.Custom29}"",");
                    csv.Append(@$"""{item.Custom.Custom30}"",");

                    csv.Append(@$"""{item.Custom.Custom31}"",");
                    csv.Append(@$"""{item.Custom.Custom32}"",");
                    csv.Append(@$"""{item.Custom.Custom33}"",");
                    csv.Append(@$"""{item.Custom.Custom34}"",");
                    csv.Append(@$"""{item.Custom.Custom35}"",");
                    csv.Append(@$"""{item.Custom.Custom36}"",");
                    csv.Append(@$"""{item.Custom.Custom37}"",");
                    csv.Append(@$"""{item.Custom.Custom38}"",");
                    csv.Append(@$"""{item.Custom.Custom39}"",");
                    csv.Append(@$"""{item.Custom.Custom40}"",");

                    csv.Append(@$"""{item.Custom.Custom41}"",");
                    csv.Append(@$"""{item.Custom.Custom42}"",");
                    csv.Append(@$"""{item.Custom.Custom43}"",");
                    csv.Append(@$"""{item.Custom.Custom44}"",");
                    csv.Append(@$"""{item.Custom.Custom45}"",");
                    csv.Append(@$"""{item.Custom.Custom46}"",");
                    csv.Append(@$"""{item.Custom.Custom47}"",");
                    csv.Append(@$"""{item.Custom.Custom48}"",");
                    csv.Append(@$"""{item.Custom.Custom49}"",");
                    // Ends the D line. Its SD lines, if any, follow immediately, so they sit
                    // between this D line and the next D or H line.
                    csv.AppendLine(@$"""{item.Custom.Custom50}"",");

                    // Each sub-detail becomes one SD line of 51 fields, the tag plus Custom01 to
                    // Custom50, with no other values; a detail with no sub-details writes no SD
                    // line.
                    foreach (DCustom customItem in item.SubDetails)
                    {
                        csv.Append(@$"""SD"",");

                        // Sub-detail values sit in fields 2 to 51, one column per custom value in
                        // numeric order.
                        csv.Append(@$"""{customItem.Custom01}"",");
                        csv.Append(@$"""{customItem.Custom02}"",");
                        csv.Append(@$"""{customItem.Custom03}"",");
                        csv.Append(@$"""{customItem.Custom04}"",");
                        csv.Append(@$"""{customItem.Custom05}"",");
                        csv.Append(@$"""{customItem.Custom06}"",");
                        csv.Append(@$"""{customItem.Custom07}"",");
                        csv.Append(@$"""{customItem.Custom08}"",");
                        csv.Append(@$"""{customItem.Custom09}"",");
                        csv.Append(@$"""{customItem.Custom10}"",");

                        csv.Append(@$"""{customItem.Custom11}"",");
                        csv.Append(@$"""{customItem.Custom12}"",");
                        csv.Append(@$"""{customItem.Custom13}"",");
                        csv.Append(@$"""{customItem.Custom14}"",");
                        csv.Append(@$"""{customItem.Custom15}"",");
                        csv.Append(@$"""{customItem.Custom16}"",");
                        csv.Append(@$"""{customItem.Custom17}"",");
                        csv.Append(@$"""{customItem.Custom18}"",");
                        csv.Append(@$"""{customItem.Custom19}"",");
                        csv.Append(@$"""{customItem.Custom20}"",");

                        csv.Append(@$"""{customItem.Custom21}"",");
                        csv.Append(@$"""{customItem.Custom22}"",");
                        csv.Append(@$"""{customItem.Custom23}"",");
                        csv.Append(@$"""{customItem.Custom24}"",");
                        csv.Append(@$"""{customItem.Custom25}"",");
                        csv.Append(@$"""{customItem.Custom26}"",");
                        csv.Append(@$"""{customItem.Custom27}"",");
                        csv.Append(@$"""{customItem.Custom28}"",");
                        csv.Append(@$"""{customItem.Custom29}"",");
                        csv.Append(@$"""{customItem.Custom30}"",");

                        csv.Append(@$"""{customItem.Custom31}"",");
                        csv.Append(@$"""{customItem.Custom32}"",");
                        csv.Append(@$"""{customItem.Custom33}"",");
                        csv.Append(@$"""{customItem.Custom34}"",");
                        csv.Append(@$"""{customItem.Custom35}"",");
                        csv.Append(@$"""{customItem.Custom36}"",");
                        csv.Append(@$"""{customItem.Custom37}"",");
                        csv.Append(@$"""{customItem.Custom38}"",");
                        csv.Append(@$"""{customItem.Custom39}"",");
                        csv.Append(@$"""{customItem.Custom40}"",");

                        csv.Append(@$"""{customItem.Custom41}"",");
                        csv.Append(@$"""{customItem.Custom42}"",");
                        csv.Append(@$"""{customItem.Custom43}"",");
                        csv.Append(@$"""{customItem.Custom44}"",");
                        csv.Append(@$"""{customItem.Custom45}"",");
                        csv.Append(@$"""{customItem.Custom46}"",");
                        csv.Append(@$"""{customItem.Custom47}"",");
                        csv.Append(@$"""{customItem.Custom48}"",");
                        csv.Append(@$"""{customItem.Custom49}"",");
                        csv.AppendLine(@$"""{customItem.Custom50}"",");
                    }
                }

                // Incremented once per document across all delivery models. For example, two
                // models with 3 and 2 documents leave countHeader at 5; I, D and SD lines never
                // add to it.
                countHeader++;
            }
        }
    }

    /// <summary>
    /// Writes a separate, untagged layout for one delivery model: a header row followed by one row
    /// per document, taken from that document's Custom part. Unlike WriteCsvData, it writes no I, D
    /// or SD lines, passes nothing through ReplaceAllDoubleQuote and leaves the model unchanged. It
    /// runs synchronously, and its only return is true, so a caller gets true whenever it finishes
    /// and an exception otherwise.
    /// </summary>
    private static bool WriteCsvDataFromCustomHeaderAsync(StringBuilder csv, DeliveryModel model)
    {
        // The header row comes from HCustom's static ToCsvHeader and each data row from ToString
        // on the Custom part, so column order and quoting are decided there. The two must stay in
        // step for the rows to line up with the header. The header is written even when there are
        // no documents.
        csv.AppendLine(HCustom.ToCsvHeader());
        foreach (Document doc in model.Documents)
        {
            // One line per document, in Documents order; details and sub-details are not visited.
            csv.AppendLine(doc.Header.Custom.ToString());
        }

        return true;
    }
}
