/*
 * Declares an empty class with no members, so it carries no data.
 */
namespace valdaRia.Core.Domain.DTOs;

public class GenerationJobRequestDto
{
}
