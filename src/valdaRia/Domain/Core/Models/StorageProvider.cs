/*
 * Two storage choices: Local (0) and Unit (1).
 */
namespace valdaRia.Domain.Core.Models;

public enum StorageProvider
{
    Local,
    Unit
}
