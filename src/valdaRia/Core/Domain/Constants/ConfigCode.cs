namespace valdaRia.Core.Domain.Constants;

/// <summary>
/// Configuration row ids, cast to ConfigType.
/// </summary>
public static class ConfigCode
{
    public const int DocumentSignCertificateContent = 9;
}
