// Stand-in for the billing (coin ledger) service that charges a company for its documents; the
// ledger itself is not part of this module.
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Infrastructure.Core.Services;

/// <summary>
/// Answers unpaid (-1) to every charge. Only a test may switch it to paid, by setting
/// <see cref="PaidForTests"/>; it then charges one coin per document.
/// </summary>
public class CoinService : ICoinService
{
    public static bool PaidForTests { get; set; }

    public Task<int> CalculateAndPay(string companyCode, DataImportModel model, string module, CancellationToken cancellationToken = default) =>
        Task.FromResult(PaidForTests ? model.DeliveryModels.Sum(d => d.Documents.Count) : -1);
}
