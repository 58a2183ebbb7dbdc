namespace valdaRia.Core.Generator.ViewModels.PrintNet;

/// <summary>
/// Parameters Record
/// </summary>
public class PNetParameter
{
    /// <summary>
    /// Each record pairs a module parameter name with its command line text and value.
    /// </summary>
    public List<ParamInputStructor> ParamRecords { get; set; }

    /// <summary>
    /// PNetParameter Type
    /// </summary>
    public PNetParameterType Type { get; set; }

    /// <summary>
    /// PrintNet Command
    /// </summary>
    public string Command { get; set; }

    /// <summary>
    /// PrintNet Module Name
    /// </summary>
    public string ModuleName { get; set; }

    /// <summary>
    /// Input File Path
    /// </summary>
    public string FilePath { get; set; }

    /// <summary>
    /// PDF Viewer Engine
    /// </summary>
    public string Engine { get; set; }

    /// <summary>
    /// PDF Viewer Engine Config Name
    /// </summary>
    public string EngineConfigName { get; set; }

    /// <summary>
    /// PrintNet Job Path File
    /// </summary>
    public string JobPathFile { get; set; }

    /// <summary>
    /// PDF Viewer Start Page
    /// </summary>
    public long StartPage { get; set; }

    /// <summary>
    /// PDF Viewer End Page
    /// </summary>
    public long EndPage { get; set; }

    /// <summary>
    /// PDF Viewer Split
    /// </summary>
    public bool IsSplit { get; set; }

    public bool IsEnabled { get; set; }
    /// <summary>
    /// Numeric values follow EncodeingType's declaration order, so Notset is not the default zero.
    /// </summary>
    public EncodeingType Encodeing { get; set; }
    public bool ReadToSimpleFile { get; set; }
}

/// <summary>
/// Has no parameterless constructor, so JSON readers must bind through this constructor by
/// parameter name.
/// </summary>
public class ParamInputStructor
{
    public ParamInputStructor(string moduleParamName, string commandLine, string value)
    {
        ModuleParamName = moduleParamName;
        CommandLine = commandLine;
        Value = value;
    }

    public string ModuleParamName { get; set; }
    public string CommandLine { get; set; }
    public string Value { get; set; }
}
