namespace valdaRia.Core.Generator.ViewModels.PrintNet;

/// <summary>
/// EncodeingType Record
/// </summary>
public enum EncodeingType
{
    /// <summary>
    /// Sent as numbers by default, so inserting a member shifts later values.
    /// </summary>
    UTF8,
    Thai_874_2000,
    ibm_874,
    Ascii,
    Notset
}
