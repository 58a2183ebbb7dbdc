namespace valdaRia.Domain.Core.Constants;

public static class ModuleConstants
{
    /// <summary>
    /// Import modules whose data is paid for before it reaches SendJson, so SendJson does not
    /// charge them again.
    /// </summary>
    public static readonly string[] ModulesFromWeb =
    [
        "ImportWeb",
        "ImportExcel",
        "ImportD365",
        "ImportFlowAccount",
        "ImportShopee"
    ];
}
