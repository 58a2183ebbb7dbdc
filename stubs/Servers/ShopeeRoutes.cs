// Stand-in for Shopee's open platform order API (ShopeeClient, api/v2/order/*): for an access token,
// each order number asked for is a paid order of two units of one item, with a Bangkok recipient,
// and a personal buyer invoice request whose buyer is made from the order number.
using System.Text.Json.Nodes;

public static class ShopeeRoutes
{
    public static WebApplication MapShopeeRoutes(this WebApplication app)
    {
        app.MapGet("shopee/api/v2/order/get_order_detail", (string order_sn_list, string access_token) => string.IsNullOrEmpty(access_token) ? Results.Unauthorized() : Results.Json(new
        {
            response = new
            {
                order_list = order_sn_list.Split(',').Select(sn => new
                {
                    order_sn = sn, create_time = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), pay_time = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), currency = "THB",
                    recipient_address = new { phone = "66812345678", town = "Phra Borom Maha Ratchawang", city = "Phra Nakhon", state = "Bangkok", zipcode = "10200" },
                    item_list = new[] { new { order_item_id = 1, item_name = $"Item of {sn}", item_sku = $"SKU-{sn}", model_name = "Red", model_sku = $"SKU-{sn}-R",
                        model_quantity_purchased = 2, model_original_price = 120m, model_discounted_price = 107m } }
                })
            }
        }));
        app.MapPost("shopee/api/v2/order/get_buyer_invoice_info", (string access_token, JsonObject body) => string.IsNullOrEmpty(access_token) ? Results.Unauthorized() : Results.Json(new
        {
            invoice_info_list = body["queries"]!.AsArray().Select(q => (string)q!["order_sn"]!).Select(sn => new
            {
                order_sn = sn, invoice_type = "personal",
                invoice_detail = new { name = $"Buyer of {sn}", tax_id = D365Routes.TaxId(sn), email = $"{sn}@example.com", phone_number = "0812345678",
                    address_break_down = new { detailed_address = "1 Road", town = "Phra Borom Maha Ratchawang", city = "Phra Nakhon", state = "Bangkok", post_code = "10200" } }
            })
        }));
        return app;
    }
}
