/*
 * Reports an outcome as a success flag and a message string.
 */
namespace valdaRia.Core.Domain.DTOs;

public class GeneratorContextResultDto
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; }
}
