/*
 * Table-driven checks of ValidationHelper: GetTaxIdType classifying tax id strings, and
 * DocumentType accepting or refusing document type codes.
 */
using valdaRia.Core.Generator.Helpers;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

public class ValidationHelperTests
{
    /// <summary>
    /// Among digit strings, 13 digits give NIDN and 18 give TXID, while 14 digits or thirteen zeros
    /// are Invalid. Letters with digits and "n/a" map to other types; short, punctuation-only or
    /// empty input is Invalid.
    /// </summary>
    [Theory]
    [InlineData("0105556123456", TaxIdType.NIDN)]
    [InlineData("010555612345600001", TaxIdType.TXID)]
    [InlineData("0000000000000", TaxIdType.Invalid)]
    [InlineData("01055561234567", TaxIdType.Invalid)]
    [InlineData("n/a", TaxIdType.OTHR)]
    [InlineData("AB1234567", TaxIdType.CCPT)]
    [InlineData("123", TaxIdType.Invalid)]
    [InlineData("-.-", TaxIdType.Invalid)]
    [InlineData("", TaxIdType.Invalid)]
    public void GetTaxIdType_ClassifiesTheValue(string taxId, TaxIdType expected)
    {
        Assert.Equal(expected, ValidationHelper.GetTaxIdType(taxId));
    }

    [Theory]
    [InlineData("388", true)]
    [InlineData("T08", false)]
    public void DocumentType_AcceptsOnlyTheETaxCodes(string code, bool expected)
    {
        Assert.Equal(expected, ValidationHelper.DocumentType(code));
    }
}
