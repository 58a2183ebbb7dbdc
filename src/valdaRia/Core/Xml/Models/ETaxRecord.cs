namespace valdaRia.Core.Xml.Models;

/// <summary>
/// One record handed to the XML generator; the callers only pass lists of it along.
/// </summary>
public class ETaxRecord
{
}
