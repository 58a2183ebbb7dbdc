/*
 * Enumerates tax identifier types; Invalid is zero, so an unassigned value defaults to Invalid.
 */
using System.Numerics;

namespace valdaRia.Core.Generator.Helpers
{
    public enum TaxIdType
    {
        Invalid = 0,
        TXID = 1,
        NIDN = 2,
        CCPT = 3,
        OTHR = 4
    }
}
