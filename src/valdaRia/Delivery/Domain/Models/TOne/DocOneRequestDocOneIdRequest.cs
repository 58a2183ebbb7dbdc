/*
 * Asks for RequestQty DocOne ids for one customer, product and job cycle.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class DocOneRequestDocOneIdRequest
{
    public string CustomerCode { get; set; }
    public string ProductCode { get; set; }
    public DateTime JobCycle { get; set; }
    public int RequestQty { get; set; }
}
