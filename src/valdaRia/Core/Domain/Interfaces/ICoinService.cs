using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Core.Domain.Interfaces;

public interface ICoinService
{
    /// <summary>
    /// Charges the company for the documents of the model; returns -1 when the payment does not
    /// go through.
    /// </summary>
    Task<int> CalculateAndPay(string companyCode, DataImportModel model, string module, CancellationToken cancellationToken = default);
}
