namespace valdaRia.Core.Domain.Models.Enums;

/// <summary>
/// Top folders in object storage.
/// </summary>
public enum StorageR2PreFix
{
    Document,
    Logo
}
