/*
 * Answer to an id request, carrying only a task id.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class DocOneRequestDocOneIdResult
{
    public long TaskId { get; set; }
}
