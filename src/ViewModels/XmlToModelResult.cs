/*
 * Result of converting XML to a DeliveryModel. The model is created up front, so it is non-null
 * even when IsSuccess stays false.
 */
using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Core.Generator.ViewModels;

public class XmlToModelResult
{
    public XmlToModelResult()
    {
        DeliveryModel = new DeliveryModel();
        ErrorMessage = null;
        IsSuccess = false;
    }

    public DeliveryModel DeliveryModel { get; set; }
    public string ErrorMessage { get; set; }
    public bool IsSuccess { get; set; }
}
