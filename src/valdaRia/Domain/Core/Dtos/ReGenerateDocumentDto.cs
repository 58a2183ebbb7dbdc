/*
 * Declares a data transfer type that has no members of its own.
 */
namespace valdaRia.Domain.Core.Dtos;

public class ReGenerateDocumentDto
{
}
