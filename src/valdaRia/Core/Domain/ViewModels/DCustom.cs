/*
 * Fifty free-text slots attached to a detail line, once as Detail.Custom and again in each entry
 * of Detail.SubDetails.
 */
namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// Unlike HCustom, it has no CSV header or row method, and no member here reads, validates or
/// orders the slots.
/// </summary>
public class DCustom
{
    /// <summary>
    /// Names run with two digits from Custom01 to Custom50, spelled the same as the first fifty
    /// HCustom names; the slots carry no meaning in this class.
    /// </summary>
    public string Custom01 { get; set; }
    public string Custom02 { get; set; }
    public string Custom03 { get; set; }
    public string Custom04 { get; set; }
    public string Custom05 { get; set; }
    public string Custom06 { get; set; }
    public string Custom07 { get; set; }
    public string Custom08 { get; set; }
    public string Custom09 { get; set; }
    public string Custom10 { get; set; }
    public string Custom11 { get; set; }
    public string Custom12 { get; set; }
    public string Custom13 { get; set; }
    public string Custom14 { get; set; }
    public string Custom15 { get; set; }
    public string Custom16 { get; set; }
    public string Custom17 { get; set; }
    public string Custom18 { get; set; }
    public string Custom19 { get; set; }
    public string Custom20 { get; set; }
    public string Custom21 { get; set; }
    public string Custom22 { get; set; }
    public string Custom23 { get; set; }
    public string Custom24 { get; set; }
    public string Custom25 { get; set; }
    public string Custom26 { get; set; }
    public string Custom27 { get; set; }
    public string Custom28 { get; set; }
    public string Custom29 { get; set; }
    public string Custom30 { get; set; }
    public string Custom31 { get; set; }
    public string Custom32 { get; set; }
    public string Custom33 { get; set; }
    public string Custom34 { get; set; }
    public string Custom35 { get; set; }
    public string Custom36 { get; set; }
    public string Custom37 { get; set; }
    public string Custom38 { get; set; }
    public string Custom39 { get; set; }
    public string Custom40 { get; set; }
    public string Custom41 { get; set; }
    public string Custom42 { get; set; }
    public string Custom43 { get; set; }
    public string Custom44 { get; set; }
    public string Custom45 { get; set; }
    public string Custom46 { get; set; }
    public string Custom47 { get; set; }
    public string Custom48 { get; set; }
    public string Custom49 { get; set; }
    /// <summary>
    /// Custom50 is the last slot, so a fifty-first value has no place here, while HCustom goes on
    /// to Custom150.
    /// </summary>
    public string Custom50 { get; set; }
}
