/*
 * Delivery group of documents with its own settings and a preview flag.
 */
using Newtonsoft.Json;

namespace valdaRia.Core.Domain.ViewModels;

public class DeliveryModel
{
    public string eTaxNo { get; set; }
    public DeliveryInfo DeliveryInfo { get; set; }
    public string RefDocumentNo { get; set; }
    public List<Document> Documents { get; set; } = new();
    public bool IsPreview { get; set; }

    public DeliveryModel Clone()
    {
        // A JSON round trip gives a deep copy: nested documents and settings become new objects,
        // and a null list stays null.
        return JsonConvert.DeserializeObject<DeliveryModel>(JsonConvert.SerializeObject(this));
    }
}
