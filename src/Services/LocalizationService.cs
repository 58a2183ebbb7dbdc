/*
 * Loads a phrase object from a JSON file into memory once and hands out that cached instance on
 * request; a failed load leaves null.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Domain.Models;
using Exceptionless;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace valdaRia.Core.Generator.Services;

public class LocalizationService : ILocalizationService
{
    private readonly string TemplatePath = "Template";
    private PhrasePdfMake? _localization;

    public LocalizationService()
    {
    }

    /// <summary>
    /// The path is relative, so it resolves against the process's working directory. Any read or
    /// parse error is reported to Exceptionless with the Localization tag and also discards any
    /// previously loaded value.
    /// </summary>
    public async Task LoadLocalization()
    {
        try
        {
            var jsonString = await File.ReadAllTextAsync(Path.Combine(TemplatePath, "phraseLanguage.json"));
            _localization = JsonConvert.DeserializeObject<PhrasePdfMake>(jsonString);
        }
        catch (Exception ex)
        {
            ex.ToExceptionless().AddTags("Localization").Submit();
            _localization = null;
        }
    }

    public PhrasePdfMake? GetLocalization()
    {
        return _localization;
    }
}
