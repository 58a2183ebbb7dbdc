namespace valdaRia.Domain.Core.Models;

public class Configuration
{
    public string Value { get; set; }
}
