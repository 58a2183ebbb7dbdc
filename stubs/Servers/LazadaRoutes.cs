// Stand-in for Lazada's open platform API (LazadaClient, answers { code, data }): for an access
// token, the order asked for is a personal order of two units of one item with a Bangkok address
// and a shipping fee, and its finance transactions hold that fee with its VAT; all made from the
// order number.
public static class LazadaRoutes
{
    public static WebApplication MapLazadaRoutes(this WebApplication app)
    {
        static IResult Answer(string access_token, object data) =>
            string.IsNullOrEmpty(access_token) ? Results.Json(new { code = "IllegalAccessToken" }) : Results.Json(new { code = "0", data });

        app.MapGet("lazada/order/get", (string order_id, string access_token) => Answer(access_token, new
        {
            order_number = order_id, branch_number = "", tax_code = D365Routes.TaxId(order_id), customer_first_name = "Buyer", customer_last_name = $"of {order_id}",
            shipping_fee = "50.00", voucher = "",
            address_billing = new { first_name = "Buyer", last_name = $"of {order_id}", phone = "0812345678", address1 = "1 Road", city = "Bangkok", post_code = "10200" },
            address_shipping = new { first_name = "Buyer", last_name = $"of {order_id}", phone = "0812345678", address1 = "1 Road", city = "Bangkok", post_code = "10200" }
        }));
        app.MapGet("lazada/order/items/get", (string order_id, string access_token) =>
            Answer(access_token, Enumerable.Range(1, 2).Select(_ => new { sku = $"SKU-{order_id}", name = $"Item of {order_id}", item_price = "107.00" })));
        app.MapGet("lazada/finance/transaction/details/get", (string trade_order_id, string access_token) =>
            Answer(access_token, new[] { new { order_no = trade_order_id, fee_type = "7", amount = "50.00", vat_in_amount = "3.27" } }));
        return app;
    }
}
