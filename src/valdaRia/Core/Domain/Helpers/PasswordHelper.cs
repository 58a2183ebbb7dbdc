namespace valdaRia.Core.Domain.Helpers;

public static class PasswordHelper
{
    /// <summary>
    /// PDF password of a buyer: the 13-digit tax id for a company (scheme TXID), otherwise the
    /// first 4 characters of the id; "" when there is no id.
    /// </summary>
    public static string GeneratePassword(string taxId, string taxIdSchemeId)
    {
        if (string.IsNullOrWhiteSpace(taxId))
        {
            return string.Empty;
        }

        var id = taxId.Trim();
        return taxIdSchemeId?.Trim() == "TXID" ? id.SliceString(13) : id.SliceString(4);
    }
}
