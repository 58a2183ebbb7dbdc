// Stand-in for the PDF service (PdfServiceClient, api/pdf/*): a renderer that answers with a
// one-page PDF listing what the request carried (documents, seller, buyer, items), not a real layout.
using System.Text;
using System.Text.Json.Nodes;

public static class PdfRoutes
{
    public static WebApplication MapPdfRoutes(this WebApplication app)
    {
        app.MapPost("api/pdf/generate", (JsonObject body) => Render("PDF", body));
        // A body with filePdf and xmlFilename is the PDF/A-3 request of one document.
        app.MapPost("api/pdf/generate-preview", (JsonObject body) =>
            body.ContainsKey("filePdf") && body.ContainsKey("xmlFilename") ? PdfA3(body) : Render("PDF preview", body));
        app.MapPost("api/pdf/re-generate", (JsonObject body) => Render("PDF regenerated", body));
        return app;
    }

    /// <summary>The PDF/A-3 of a document: its PDF with the XML file named beside it; the bytes as a base64 JSON string.</summary>
    private static IResult PdfA3(JsonObject body)
    {
        var pdf = (string?)body["filePdf"];
        if (string.IsNullOrEmpty(pdf))
        {
            return Results.BadRequest("filePdf is empty");
        }

        return Results.Json(Convert.ToBase64String(StubPdf.Make([
            $"PDF/A-3 {body["documentCode"]} template {body["templateNo"]}",
            $"{body["pdfFilename"]} ({Convert.FromBase64String(pdf).Length} bytes) with {body["xmlFilename"]} attached",
            $"from {body["basePath"]}/{body["dateFolder"]}"])));
    }

    /// <summary>One line per document of the import; a document without a number is refused.</summary>
    internal static IResult Render(string title, JsonObject body)
    {
        var lines = new List<string> { title };
        foreach (var delivery in Values(body["dataImport"]?["DeliveryModels"]))
        {
            foreach (var document in Values(delivery?["Documents"]))
            {
                var header = document?["Header"];
                var number = (string?)header?["ExchangedDocument"]?["Id"];
                if (string.IsNullOrEmpty(number))
                {
                    return Results.UnprocessableEntity($"Document of {delivery?["eTaxNo"]} has no number");
                }

                lines.Add($"{header["ExchangedDocument"]?["TypeCode"]} {number}: {header["SellerTradeParty"]?["Name"]} to {header["BuyerTradeParty"]?["Name"]}");
                lines.AddRange(Values(document["Details"]).Select(d => $"  {d?["IncludedSupplyChainTradeLineItem"]?["Name"]}"));
            }
        }

        if (lines.Count == 1)
        {
            return Results.UnprocessableEntity("No document to render");
        }

        return Results.Json(new { IsSuccess = true, Pdf = StubPdf.Make(lines) });
    }

    /// <summary>A list as the caller's ReferenceHandler.Preserve writes it ({"$values": [...]}) or plain.</summary>
    internal static IEnumerable<JsonNode?> Values(JsonNode? node) => (node is JsonObject o ? o["$values"] : node) as JsonArray ?? [];
}

/// <summary>A minimal one-page PDF with one line of Helvetica text per given line (non-ASCII shown as '?').</summary>
public static class StubPdf
{
    public static byte[] Make(IEnumerable<string> lines)
    {
        var text = new StringBuilder("BT /F1 11 Tf 40 800 Td 14 TL\n");
        foreach (var line in lines)
        {
            var safe = new string(line.Select(c => c is >= ' ' and <= '~' ? c : '?').ToArray());
            text.Append('(').Append(safe.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(")'\n");
        }

        text.Append("ET");
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream"
        ];
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }

        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}
