/*
 * Builds Redis key names for running numbers under valdaria:rn; the two pattern helpers end in *
 * to match every key for a company or company-document prefix.
 */
namespace valdaRia.Core.Generator.Constants;

public static class RedisKeys
{
    public static string GetRunningNumberKey(string companyCode, string docCode, int runningType)
 => $"valdaria:rn:{companyCode}:{docCode}:{runningType}";

    public static string GetCompanyPattern(string companyCode)
        => $"valdaria:rn:{companyCode}:*";

    public static string GetCompanyDocPattern(string companyCode, string docCode)
        => $"valdaria:rn:{companyCode}:{docCode}:*";
}
