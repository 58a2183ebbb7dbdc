namespace valdaRia.Core.Domain.Models;

/// <summary>
/// Change notifications pushed by Business Central.
/// </summary>
public class D365EventConsumeModel
{
    public List<D365EventMetadata> Value { get; set; }
}
