// Stand-in for the Solrabex Thai NLP library (not served by any registry): Thai text analysis.
namespace Solrabex.ThaiNLP;

public interface IThaiNlpService
{
    /// <summary>
    /// Splits <paramref name="text"/> into tokens whose concatenation is the text itself; every
    /// whitespace character is a token of its own.
    /// </summary>
    Task<List<string>> TokenizeWord(string text, CancellationToken cancellationToken);
}
