using EventBus.Events;

namespace valdaRia.Core.Domain.Events;

/// <summary>
/// Asks for a file copy; with a key pair id and company code the copy is PGP-encrypted.
/// </summary>
public class CopyFileEvent : IntegrationEvent
{
    public CopyFileEvent(string sourcePath, string destinationPath, string? companyCode, string? outputPath, int? keyPairId)
    {
        SourcePath = sourcePath;
        DestinationPath = destinationPath;
        CompanyCode = companyCode;
        OutputPath = outputPath;
        KeyPairId = keyPairId;
    }

    public string SourcePath { get; set; }
    public string DestinationPath { get; set; }
    public string? CompanyCode { get; set; }
    public string? OutputPath { get; set; }
    public int? KeyPairId { get; set; }
}
