/*
 * Provides static predicates that check strings against field formats, mostly through anchored
 * regexes held in lazily created instances; most of them return false for null. GetTaxIdType sorts
 * tax ids by length and pattern. ExcelMapErrorMessage rewrites multi-line validation errors into
 * friendlier lines: it strips array-path prefixes, numbers detail rows from one and maps field
 * names and messages through StringFormatHelper.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using valdaRia.Core.Domain.Helpers;
using TKSLibrary;

namespace valdaRia.Core.Generator.Helpers;

public static partial class ValidationHelper
{
    // Source-Generated Regex
    [GeneratedRegex(@"^[0-9]{13}([0-9]{5})")]
    private static partial Regex TaxIdType_TXID();

    /// <summary>
    /// Only the start is anchored, so any text after the first dotted suffix is accepted as well;
    /// IgnoreCase lets A-Z also cover lowercase letters.
    /// </summary>
    [GeneratedRegex(@"^[0-9A-Z]([0-9A-Z._%+-])*@[0-9A-Z]([0-9A-Z_-])*([.]([A-Z])+)+", RegexOptions.IgnoreCase)]
    private static partial Regex ValidEmail();

    /// <summary>
    /// Accepts a leading "+" code, a bracketed code or a single 0, each followed by nine digits;
    /// for example "0812345678" passes. Only the start is anchored.
    /// </summary>
    [GeneratedRegex(@"^([+][1-9][0-9]{1,2}|[(][+]?[1-9][0-9]{1,2}[)]|[0])[0-9]{9}", RegexOptions.IgnoreCase)]
    private static partial Regex ValidMobile();

    /// <summary>
    /// An optional minus sign, then digits either in comma groups of three or unbroken, then an
    /// optional dot with any number of digits: "1,234.5" and "12." pass, "1,23" fails.
    /// </summary>
    [GeneratedRegex(@"^-?(\d{1,3}(,\d{3})*|\d+)(\.\d{0,})?$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidNumeric();

    /// <summary>
    /// 100 with only zero decimals, or one or two digits with any decimals; end-anchored, so
    /// "150" fails.
    /// </summary>
    [GeneratedRegex(@"^(100([.][0]{0,})?|[0-9]{1,2}([.][0-9]{0,})?)$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidPercentage();

    [GeneratedRegex(@"^([8][0,1]|[3][8][0,8]|[T][0][1-7])$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidDocumentType();

    /// <summary>
    /// A prefix, then G or S, then a two-digit suffix in a fixed range or 99: "DBNG02" passes,
    /// "DBNG03" fails.
    /// </summary>
    [GeneratedRegex(@"^DBN[G,S]([0][1-2]|99)$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidPurposeCodeDBN();

    [GeneratedRegex(@"^CDN[G,S]([0][1-5]|99)$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidPurposeCodeCDN();

    [GeneratedRegex(@"^TIVC([0][1-2]|99)$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidPurposeCodeTIV();

    [GeneratedRegex(@"^RCTC([0][1-4]|99)$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidPurposeCodeRCT();

    /// <summary>
    /// Accepts only the 99 suffix, for any of the four prefix families.
    /// </summary>
    [GeneratedRegex(@"^((DBN|CDN)[G,S]|TIVC|RCTC)99$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidPurposeCodeOther();

    [GeneratedRegex(@"^(28|30|52|55|57|58|65|66|77|82|85|95|96)$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidChargeAllowanceType();

    /// <summary>
    /// Only the first two letters are checked, so "THA" also passes.
    /// </summary>
    [GeneratedRegex(@"^[A-Z]{2}", RegexOptions.IgnoreCase)]
    private static partial Regex ValidCountry();

    [GeneratedRegex(@"^[1-9][0-9]$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidSubCountry();

    /// <summary>
    /// Four digits with a nonzero first digit and a final pair that is not "00": "1001" passes,
    /// "1000" fails.
    /// </summary>
    [GeneratedRegex(@"^[1-9][0-9]([0-9][1-9]|[1-9][0-9])$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidDistrict();

    /// <summary>
    /// Six digits in which neither the second nor the third pair is "00": "100101" passes, "100100"
    /// fails.
    /// </summary>
    [GeneratedRegex(@"^[1-9][0-9]([0-9][1-9]|[1-9][0-9]){2}$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidSubDistrict();

    [GeneratedRegex(@"^[0-9]{5}$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidPostCode();

    /// <summary>
    /// A letter, then one to 34 letters or digits; only the start is anchored, so longer strings
    /// still pass.
    /// </summary>
    [GeneratedRegex(@"^[A-Z]{1}[A-Z0-9]{1,34}", RegexOptions.IgnoreCase)]
    private static partial Regex ValidTaxIdOthr();

    /// <summary>
    /// Only the start is anchored, so any string that begins with 13 digits matches; GetTaxIdType
    /// then decides by length.
    /// </summary>
    [GeneratedRegex(@"^[0-9]{13}([0-9]{5})?", RegexOptions.IgnoreCase)]
    private static partial Regex ValidTaxId();

    [GeneratedRegex(@"^[0-9]{5}$", RegexOptions.IgnoreCase)]
    private static partial Regex ValidBranchNo();

    /// <summary>
    /// These three patterns match leading array paths such as "Details[2]." so that
    /// ExcelMapErrorMessage can remove them from a field name.
    /// </summary>
    [GeneratedRegex(@"^Deliverys[\[][0-9]+[\]][.]", RegexOptions.IgnoreCase)]
    private static partial Regex DeliveryErrorMessage();

    [GeneratedRegex(@"^Document[\[][0-9]+[\]][.]", RegexOptions.IgnoreCase)]
    private static partial Regex DocumentErrorMessage();

    [GeneratedRegex(@"^Details[\[][0-9]+[\]][.]", RegexOptions.IgnoreCase)]
    private static partial Regex DetailErrorMessage();

    [GeneratedRegex(@"[0-9]+", RegexOptions.IgnoreCase)]
    private static partial Regex NumberOnly();

    // ✅ ใช้ static field แบบ Cached instance เพื่อโหลด Regex แบบ Lazy thread-safe
    private static readonly Lazy<Regex> ValidEmailRegex = new(() => ValidEmail());
    private static readonly Lazy<Regex> ValidMobileRegex = new(() => ValidMobile());
    private static readonly Lazy<Regex> ValidNumericRegex = new(() => ValidNumeric());
    private static readonly Lazy<Regex> ValidPercentageRegex = new(() => ValidPercentage());
    private static readonly Lazy<Regex> ValidDocumentTypeRegex = new(() => ValidDocumentType());
    private static readonly Lazy<Regex> ValidPurposeCodeDBNRegex = new(() => ValidPurposeCodeDBN());
    private static readonly Lazy<Regex> ValidPurposeCodeCDNRegex = new(() => ValidPurposeCodeCDN());
    private static readonly Lazy<Regex> ValidPurposeCodeTIVRegex = new(() => ValidPurposeCodeTIV());
    private static readonly Lazy<Regex> ValidPurposeCodeRCTRegex = new(() => ValidPurposeCodeRCT());
    private static readonly Lazy<Regex> ValidPurposeCodeOtherRegex = new(() => ValidPurposeCodeOther());
    private static readonly Lazy<Regex> ValidChargeAllowanceTypeRegex = new(() => ValidChargeAllowanceType());
    private static readonly Lazy<Regex> ValidCountryRegex = new(() => ValidCountry());
    private static readonly Lazy<Regex> ValidSubCountryRegex = new(() => ValidSubCountry());
    private static readonly Lazy<Regex> ValidDistrictRegex = new(() => ValidDistrict());
    private static readonly Lazy<Regex> ValidSubDistrictRegex = new(() => ValidSubDistrict());
    private static readonly Lazy<Regex> ValidPostCodeRegex = new(() => ValidPostCode());
    private static readonly Lazy<Regex> ValidTaxIdOthrRegex = new(() => ValidTaxIdOthr());
    private static readonly Lazy<Regex> ValidTaxIdRegex = new(() => ValidTaxId());
    private static readonly Lazy<Regex> ValidBranchNoRegex = new(() => ValidBranchNo());
    private static readonly Lazy<Regex> DeliveryErrorMessageRegex = new(() => DeliveryErrorMessage());
    private static readonly Lazy<Regex> DocumentErrorMessageRegex = new(() => DocumentErrorMessage());
    private static readonly Lazy<Regex> DetailErrorMessageRegex = new(() => DetailErrorMessage());
    private static readonly Lazy<Regex> NumberOnlyRegex = new(() => NumberOnly());

    /// <summary>
    /// Accepts any format that Guid.TryParse accepts; null gives false.
    /// </summary>
    public static bool GUID(string data) => Guid.TryParse(data, out _);

    public static bool Email(string data) => data != null && ValidEmailRegex.Value.IsMatch(data);
    public static bool Mobile(string data) => data != null && ValidMobileRegex.Value.IsMatch(data);

    public static bool Datetime(string data)
    {
        // Requires exactly this layout in the English culture, so fractional seconds or an offset
        // suffix make the check fail.
        return DateTime.TryParseExact(data, "yyyy-MM-ddTHH:mm:ss", CultureInfoHelper.CultureInfoEN,
            System.Globalization.DateTimeStyles.None, out _);
    }

    public static bool Numeric(string data) => data != null && ValidNumericRegex.Value.IsMatch(data);

    /// <summary>
    /// The limit is inclusive, and data must not be null.
    /// </summary>
    public static bool Length(string data, int limit) => data.Length <= limit;

    public static bool TaxId(string data) => GetTaxIdType(data) != TaxIdType.Invalid;

    /// <summary>
    /// Checks run in a fixed order: blank, all zeros, "N/A", then numeric forms, then CCPT. A digit
    /// string shorter than 13, such as "12345", matches neither pattern and is Invalid.
    /// </summary>
    public static TaxIdType GetTaxIdType(string data)
    {
        if (string.IsNullOrWhiteSpace(data)) return TaxIdType.Invalid;
        // This rejects all-zero strings of any length, which the 13-digit pattern would otherwise
        // accept.
        if (data.All(c => c == '0')) return TaxIdType.Invalid;
        // "N/A" in any case maps to OTHR before any pattern is tried.
        if (data.Equals("N/A", StringComparison.CurrentCultureIgnoreCase)) return TaxIdType.OTHR;

        // A string that starts with 13 digits never reaches the CCPT check: 13 characters give
        // NIDN, 18 digits give TXID, and anything else, such as "1234567890123ABCDE", is Invalid.
        if (ValidTaxIdRegex.Value.IsMatch(data))
        {
            if (data.Length == 13) return TaxIdType.NIDN;
            if (data.Length == 18 && TaxIdType_TXID().IsMatch(data)) return TaxIdType.TXID;
            return TaxIdType.Invalid;
        }

        // Any other value is CCPT when it starts with a letter followed by letters or digits.
        return ValidTaxIdOthrRegex.Value.IsMatch(data) ? TaxIdType.CCPT : TaxIdType.Invalid;
    }

    /// <summary>
    /// Unlike most predicates here this has no null guard, so data must not be null.
    /// </summary>
    public static bool BranchNo(string data) => ValidBranchNoRegex.Value.IsMatch(data);

    public static bool Percentage(string data) => data != null && ValidPercentageRegex.Value.IsMatch(data);

    public static bool DocumentType(string data) => data != null && ValidDocumentTypeRegex.Value.IsMatch(data);

    public static bool PurposeCodeDBN(string data) => data != null && ValidPurposeCodeDBNRegex.Value.IsMatch(data);

    public static bool PurposeCodeCDN(string data) => data != null && ValidPurposeCodeCDNRegex.Value.IsMatch(data);

    public static bool PurposeCodeTIV(string data) => data != null && ValidPurposeCodeTIVRegex.Value.IsMatch(data);

    public static bool PurposeCodeRCT(string data) => data != null && ValidPurposeCodeRCTRegex.Value.IsMatch(data);

    public static bool PurposeCodeOther(string data) =>
        data != null && ValidPurposeCodeOtherRegex.Value.IsMatch(data);

    // ✅ ใช้ OrdinalIgnoreCase เพื่อเปรียบเทียบแบบไม่ขึ้นกับ culture
    public static bool VatType(string data) => data != null &&
        (data.Equals("VAT", StringComparison.OrdinalIgnoreCase) ||
         data.Equals("FRE", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Passes only one of the listed two-digit codes exactly.
    /// </summary>
    public static bool ChargeAllowanceType(string data) =>
        data != null && ValidChargeAllowanceTypeRegex.Value.IsMatch(data);

    /// <summary>
    /// Checks only that the value is not blank; there is no list of allowed units.
    /// </summary>
    public static bool IsoUnitMeasure(string data) =>
        data != null && !string.IsNullOrWhiteSpace(data);

    public static bool Country(string data) => data != null && ValidCountryRegex.Value.IsMatch(data);

    public static bool SubCountry(string data) => data != null && ValidSubCountryRegex.Value.IsMatch(data);

    /// <summary>
    /// Both conditions must hold, for example prefix "10": "1001" passes and "2001" fails. A null
    /// or empty prefix gives false.
    /// </summary>
    public static bool District(string data, string prefix) => data != null && !string.IsNullOrEmpty(prefix) &&
                                                               data.StartsWith(prefix) &&
                                                               ValidDistrictRegex.Value.IsMatch(data);

    /// <summary>
    /// Works the same way as District with the six-digit pattern: prefix "1001" accepts "100101".
    /// </summary>
    public static bool SubDistrict(string data, string prefix) => data != null && !string.IsNullOrEmpty(prefix) &&
                                                                  data.StartsWith(prefix) &&
                                                                  ValidSubDistrictRegex.Value.IsMatch(data);

    public static bool PostCode(string data) => data != null && ValidPostCodeRegex.Value.IsMatch(data);

    /// <summary>
    /// Turns each line of the form "&lt;path&gt; : &lt;message&gt;" into "[Detail No. n:]
    /// &lt;header&gt; &lt;message&gt;" and joins the distinct results with "\n".
    /// </summary>
    public static string ExcelMapErrorMessage(string errorMessage)
    {
        // Null and empty input are returned unchanged.
        if (string.IsNullOrEmpty(errorMessage))
        {
            return errorMessage;
        }

        // Splits on both line-ending styles; blank lines are dropped.
        var messages = errorMessage.Split(new[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < messages.Length; i++)
        {
            // Each line is split once, at the first " : " or space, into a field path and the
            // message that follows: "Details[2].Qty : is required" gives "Details[2].Qty" and "is
            // required".
            var splitErrorMessage = messages[i].Split([" : ", " "], 2, StringSplitOptions.None);

            splitErrorMessage[0] = DeliveryErrorMessageRegex.Value.Replace(splitErrorMessage[0], "");
            splitErrorMessage[0] = DocumentErrorMessageRegex.Value.Replace(splitErrorMessage[0], "");
            // The detail match is taken before the prefix is stripped, so the row index can still
            // be read from it.
            var detailMatch = DetailErrorMessageRegex.Value.Match(splitErrorMessage[0]);
            splitErrorMessage[0] = DetailErrorMessageRegex.Value.Replace(splitErrorMessage[0], "");

            var detailNo = "";
            if (detailMatch.Success)
            {
                // Zero-based indexes become one-based: "Details[2]." gives "Detail No. 3:".
                int.TryParse(NumberOnlyRegex.Value.Match(detailMatch.Value).Value, out int index);
                detailNo = $"Detail No. {index + 1}:";
            }

            // If the header lookup yields null, the stripped field name is used as it is.
            var header = StringFormatHelper.GetExcelErrorMessage(splitErrorMessage[0], true) ??
                         splitErrorMessage[0];

            var message = StringFormatHelper.GetExcelErrorMessage(splitErrorMessage[1], false);

            // ผลลัพธ์ต้องแสดง Excel Friendly Error Message แยกบรรทัด
            messages[i] = string.IsNullOrEmpty(detailNo) ? string.Join(' ', [header, message]) : string.Join(' ', [detailNo, header, message]);
        }

        // Identical rewritten lines are merged, and the result always uses "\n" line endings
        // whatever the input used.
        return string.Join('\n', messages.Distinct().ToArray());
    }
}
