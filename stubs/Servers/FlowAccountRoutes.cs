// Stand-in for FlowAccount's open API (FlowAccountClient): POST token gives a token made from the
// client id; GET tax-invoices?currentPage&pageSize&startDate&endDate answers, for a token it issued,
// one more invoice than a page holds (so a second page is fetched), numbered from the token, the
// start date and the position; every third one is still a draft (status "5"), the others approved
// ("9").
public static class FlowAccountRoutes
{
    public static WebApplication MapFlowAccountRoutes(this WebApplication app)
    {
        app.MapPost("flowaccount/token", async (HttpRequest request) =>
            Results.Json(new { token_type = "Bearer", expires_in = 86400, access_token = $"fa-{(await request.ReadFormAsync())["client_id"]}" }));
        app.MapGet("flowaccount/tax-invoices", (int currentPage, int pageSize, string startDate, HttpRequest request) =>
        {
            var token = request.Headers.Authorization.ToString();
            if (!token.StartsWith("Bearer fa-"))
            {
                return Results.Unauthorized();
            }

            var total = pageSize + 1;
            var list = Enumerable.Range((currentPage - 1) * pageSize + 1, pageSize).Where(n => n <= total).Select(n =>
            {
                var serial = $"IV{startDate.Replace("-", "")}-{token[^6..]}-{n}";
                return new
                {
                    documentSerial = serial, publishedOn = DateTime.Parse(startDate), status = n % 3 == 0 ? "5" : "9",
                    contactName = $"Customer of {serial}", contactTaxId = D365Routes.TaxId(serial), contactBranch = "สำนักงานใหญ่", contactGroup = "3",
                    contactAddress = "1 Road", contactZipCode = "10200", contactNumber = "0812345678", contactEmail = $"{n}@example.com",
                    isVat = "true", discountAmount = "0", totalWithoutVat = "100.00", vatableAmount = "100.00", vatAmount = "7.00", grandTotal = "107.00",
                    items = new[] { new { name = $"ITEM-{n}", description = $"Item {n} of {serial}", pricePerUnit = "100", quantity = "1", unitName = "", vatRate = "7", discountAmount = "0", total = "100" } }
                };
            });
            return Results.Json(new { status = true, data = new { totalDocument = total.ToString(), list } });
        });
        return app;
    }
}
