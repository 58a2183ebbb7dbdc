// Stand-in for Microsoft Dynamics 365 Business Central: its sign-in (D365AuthClient, POST
// oauth2/v2.0/token: a token made from the client id) and its API (D365BusinessCentralClient, GET
// {resource}?$select&$expand&$filter): for a resource ending in salesInvoices(<id>) and a token it
// issued, an Open invoice numbered <id> with one line and a company customer made from the id.
using System.Text.RegularExpressions;

public static class D365Routes
{
    /// <summary>Thirteen digits made from the text, as a buyer's tax id.</summary>
    internal static string TaxId(string seed) => string.Concat(seed.Select(c => (char)('1' + c % 9)).Concat(Enumerable.Repeat('1', 13)).Take(13));

    public static WebApplication MapD365Routes(this WebApplication app)
    {
        app.MapPost("d365-auth/oauth2/v2.0/token", async (HttpRequest request) =>
            Results.Json(new { token_type = "Bearer", expires_in = 3599, access_token = $"d365-{(await request.ReadFormAsync())["client_id"]}" }));
        app.MapGet("d365/{**resource}", (string resource, HttpRequest request) =>
        {
            var id = Regex.Match(resource, @"salesInvoices\(([^)]+)\)$").Groups[1].Value;
            if (!request.Headers.Authorization.ToString().StartsWith("Bearer d365-"))
            {
                return Results.Unauthorized();
            }

            return id == "" ? Results.NotFound() : Results.Json(new
            {
                id, number = id, invoiceDate = DateTime.Today, pricesIncludeTax = false, discountAmount = 0m, totalAmountExcludingTax = 100m,
                totalTaxAmount = 7m, totalAmountIncludingTax = 107m, status = "Open", currencyCode = "THB",
                salesInvoiceLines = new[]
                {
                    new { id = $"{id}-1", sequence = 10000, lineObjectNumber = $"ITEM-{id}", description = $"Item of {id}", quantity = 1m, unitPrice = 100m, discountAmount = 0m,
                        amountExcludingTax = 100m, taxPercent = 7m, totalTaxAmount = 7m, amountIncludingTax = 107m, unitOfMeasure = new { displayName = "PCS" } }
                },
                customer = new { displayName = $"Customer of {id}", type = "Company", addressLine1 = "1 Road", addressLine2 = "", city = "Bangkok", postalCode = "10200",
                    country = "TH", email = $"{id}@example.com", phoneNumber = "0812345678", taxRegistrationNumber = TaxId(id) }
            });
        });
        return app;
    }
}
