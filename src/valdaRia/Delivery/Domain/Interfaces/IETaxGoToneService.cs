using valdaRia.Delivery.Domain.Models.TOne;

namespace valdaRia.Delivery.Domain.Interfaces;

/// <summary>
/// Reserves DocOne ids for a job at the remote T-One service.
/// </summary>
public interface IETaxGoToneService
{
    Task<DocOneRequestDocOneIdResult> DocOneRequestDocOneId(DocOneRequestDocOneIdRequest request);
}
