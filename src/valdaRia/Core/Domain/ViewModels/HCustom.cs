/*
 * Carries 150 free-text slots and turns them into CSV. ToCsvHeader builds the column names from a
 * number range, and ToString writes the values from a fixed array. Neither method consults the
 * other, so header and row line up only while both list 1 to 150 in the same order. No state is
 * shared beyond the properties themselves.
 */
namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// Rule for changes: adding, removing or renaming a slot must change both the Range(1, 150) call
/// and the array in ToString, or every later column shifts under the wrong name.
/// </summary>
public class HCustom
{
    /// <summary>
    /// Names below 100 use two digits, Custom01 to Custom99, which is exactly what the :00 format
    /// in ToCsvHeader produces.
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
    /// DCustom ends at Custom50, while HCustom carries on to Custom150.
    /// </summary>
    public string Custom50 { get; set; }
    public string Custom51 { get; set; }
    public string Custom52 { get; set; }
    public string Custom53 { get; set; }
    public string Custom54 { get; set; }
    public string Custom55 { get; set; }
    public string Custom56 { get; set; }
    public string Custom57 { get; set; }
    public string Custom58 { get; set; }
    public string Custom59 { get; set; }
    public string Custom60 { get; set; }
    public string Custom61 { get; set; }
    public string Custom62 { get; set; }
    public string Custom63 { get; set; }
    public string Custom64 { get; set; }
    public string Custom65 { get; set; }
    public string Custom66 { get; set; }
    public string Custom67 { get; set; }
    public string Custom68 { get; set; }
    public string Custom69 { get; set; }
    public string Custom70 { get; set; }
    public string Custom71 { get; set; }
    public string Custom72 { get; set; }
    public string Custom73 { get; set; }
    public string Custom74 { get; set; }
    public string Custom75 { get; set; }
    public string Custom76 { get; set; }
    public string Custom77 { get; set; }
    public string Custom78 { get; set; }
    public string Custom79 { get; set; }
    public string Custom80 { get; set; }
    public string Custom81 { get; set; }
    public string Custom82 { get; set; }
    public string Custom83 { get; set; }
    public string Custom84 { get; set; }
    public string Custom85 { get; set; }
    public string Custom86 { get; set; }
    public string Custom87 { get; set; }
    public string Custom88 { get; set; }
    public string Custom89 { get; set; }
    public string Custom90 { get; set; }
    public string Custom91 { get; set; }
    public string Custom92 { get; set; }
    public string Custom93 { get; set; }
    public string Custom94 { get; set; }
    public string Custom95 { get; set; }
    public string Custom96 { get; set; }
    public string Custom97 { get; set; }
    public string Custom98 { get; set; }
    public string Custom99 { get; set; }
    /// <summary>
    /// From here the names have three digits; :00 sets only a minimum width, so 100 prints as
    /// Custom100 and is not cut to two digits.
    /// </summary>
    public string Custom100 { get; set; }
    public string Custom101 { get; set; }
    public string Custom102 { get; set; }
    public string Custom103 { get; set; }
    public string Custom104 { get; set; }
    public string Custom105 { get; set; }
    public string Custom106 { get; set; }
    public string Custom107 { get; set; }
    public string Custom108 { get; set; }
    public string Custom109 { get; set; }
    public string Custom110 { get; set; }
    public string Custom111 { get; set; }
    public string Custom112 { get; set; }
    public string Custom113 { get; set; }
    public string Custom114 { get; set; }
    public string Custom115 { get; set; }
    public string Custom116 { get; set; }
    public string Custom117 { get; set; }
    public string Custom118 { get; set; }
    public string Custom119 { get; set; }
    public string Custom120 { get; set; }
    public string Custom121 { get; set; }
    public string Custom122 { get; set; }
    public string Custom123 { get; set; }
    public string Custom124 { get; set; }
    public string Custom125 { get; set; }
    public string Custom126 { get; set; }
    public string Custom127 { get; set; }
    public string Custom128 { get; set; }
    public string Custom129 { get; set; }
    public string Custom130 { get; set; }
    public string Custom131 { get; set; }
    public string Custom132 { get; set; }
    public string Custom133 { get; set; }
    public string Custom134 { get; set; }
    public string Custom135 { get; set; }
    public string Custom136 { get; set; }
    public string Custom137 { get; set; }
    public string Custom138 { get; set; }
    public string Custom139 { get; set; }
    public string Custom140 { get; set; }
    public string Custom141 { get; set; }
    public string Custom142 { get; set; }
    public string Custom143 { get; set; }
    public string Custom144 { get; set; }
    public string Custom145 { get; set; }
    public string Custom146 { get; set; }
    public string Custom147 { get; set; }
    public string Custom148 { get; set; }
    public string Custom149 { get; set; }
    /// <summary>
    /// Custom150 must stay the final entry of both the property list and the ToString array so the
    /// row keeps 150 values.
    /// </summary>
    public string Custom150 { get; set; }

    /// <summary>CSV header row: the column names, in the order <see cref="ToString"/> writes the values.</summary>
    public static string ToCsvHeader()
    {
        // Enumerable.Range(1, 150) takes a start and a count, so it yields 1 through 150, and :00
        // pads each number to at least two digits; the result is
        // Custom01,Custom02,...,Custom99,Custom100,...,Custom150, which is 150 names and 149
        // commas with no line break at the end. The method is static and reads no instance, so
        // each call builds the same text.
        return string.Join(",", Enumerable.Range(1, 150).Select(i => $"Custom{i:00}"));
    }

    /// <summary>One CSV row of the custom values, in column order.</summary>
    public override string ToString()
    {
        // The array is a string[], so string.Join writes a null slot as an empty field, and a row
        // always holds 150 values joined by 149 commas; a null and an empty string look the same
        // in the output. Example: Custom01 = "A", Custom03 = "B" and every other slot null gives
        // A,,B followed by 147 commas. Array order is column order, so swapping two entries here
        // silently swaps data under the header. Because this overrides ToString, string
        // interpolation of an HCustom yields this row, not the type name.
        return string.Join(",", new[]
        {
            Custom01,
            Custom02,
            Custom03,
            Custom04,
            Custom05,
            Custom06,
            Custom07,
            Custom08,
            Custom09,
            Custom10,
            Custom11,
            Custom12,
            Custom13,
            Custom14,
            Custom15,
            Custom16,
            Custom17,
            Custom18,
            Custom19,
            Custom20,
            Custom21,
            Custom22,
            Custom23,
            Custom24,
            Custom25,
            Custom26,
            Custom27,
            Custom28,
            Custom29,
            Custom30,
            Custom31,
            Custom32,
            Custom33,
            Custom34,
            Custom35,
            Custom36,
            Custom37,
            Custom38,
            Custom39,
            Custom40,
            Custom41,
            Custom42,
            Custom43,
            Custom44,
            Custom45,
            Custom46,
            Custom47,
            Custom48,
            Custom49,
            Custom50,
            Custom51,
            Custom52,
            Custom53,
            Custom54,
            Custom55,
            Custom56,
            Custom57,
            Custom58,
            Custom59,
            Custom60,
            Custom61,
            Custom62,
            Custom63,
            Custom64,
            Custom65,
            Custom66,
            Custom67,
            Custom68,
            Custom69,
            Custom70,
            Custom71,
            Custom72,
            Custom73,
            Custom74,
            Custom75,
            Custom76,
            Custom77,
            Custom78,
            Custom79,
            Custom80,
            Custom81,
            Custom82,
            Custom83,
            Custom84,
            Custom85,
            Custom86,
            Custom87,
            Custom88,
            Custom89,
            Custom90,
            Custom91,
            Custom92,
            Custom93,
            Custom94,
            Custom95,
            Custom96,
            Custom97,
            Custom98,
            Custom99,
            Custom100,
            Custom101,
            Custom102,
            Custom103,
            Custom104,
            Custom105,
            Custom106,
            Custom107,
            Custom108,
            Custom109,
            Custom110,
            Custom111,
            Custom112,
            Custom113,
            Custom114,
            Custom115,
            Custom116,
            Custom117,
            Custom118,
            Custom119,
            Custom120,
            Custom121,
            Custom122,
            Custom123,
            Custom124,
            Custom125,
            Custom126,
            Custom127,
            Custom128,
            Custom129,
            Custom130,
            Custom131,
            Custom132,
            Custom133,
            Custom134,
            Custom135,
            Custom136,
            Custom137,
            Custom138,
            Custom139,
            Custom140,
            Custom141,
            Custom142,
            Custom143,
            Custom144,
            Custom145,
            Custom146,
            Custom147,
            Custom148,
            Custom149,
            Custom150
        });
    }
}
