/*
 * A setting value stored as text, keyed by convention on its ConfigType Id.
 */
#nullable disable

using valdaRia.Core.Domain.Models.Enums;

namespace valdaRia.Domain.Core.Models;

public class Configuration
{
    public ConfigType Id { get; set; }
    public string Value { get; set; }
}
