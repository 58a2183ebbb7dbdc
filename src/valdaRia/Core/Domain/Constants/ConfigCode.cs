using valdaRia.Core.Domain.Models.Enums;

namespace valdaRia.Core.Domain.Constants;

/// <summary>
/// Configuration row ids, cast to ConfigType.
/// </summary>
public static class ConfigCode
{
    /// <summary>
    /// The signing setting GeneratorContext reads as ConfigType.DocSignEndpoint: both feed CreateXmlSigner.
    /// </summary>
    public const int DocumentSignCertificateContent = (int)ConfigType.DocSignEndpoint;
}
