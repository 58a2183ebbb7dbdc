// Stand-in for the Solrabex Thai NLP library (not served by any registry): a rule-based splitter.
// Thai runs are cut into syllable-like clusters: a leading vowel (เ แ โ ใ ไ) always opens a new
// cluster; a consonant followed by a vowel sign or tone mark opens one; the marks and following
// vowels stick to the consonant before them; up to two further consonants not followed by a vowel
// sign (nor opening a true cluster such as คร, กล) close the cluster, and a consonant silenced by
// the karan (์) always sticks to it. Runs of
// other letters or digits stay whole; whitespace and punctuation characters are tokens of their own.
namespace Solrabex.ThaiNLP.Services;

public class ThaiNlpService : IThaiNlpService
{
    public Task<List<string>> TokenizeWord(string text, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(Tokenize(text ?? string.Empty));
    }

    private static List<string> Tokenize(string text)
    {
        var tokens = new List<string>();
        var i = 0;
        while (i < text.Length)
        {
            var start = i;
            var c = text[i];
            if (IsThai(c))
            {
                i = ThaiCluster(text, i);
                if ((IsMark(c) || c == MaiYamok) && tokens.Count > 0 && IsThai(tokens[^1][^1]))
                {
                    // A mark with no consonant before it belongs to the previous cluster.
                    tokens[^1] += text[start..i];
                    continue;
                }
            }
            else if (char.IsLetterOrDigit(c))
            {
                while (i < text.Length && char.IsLetterOrDigit(text[i]) && !IsThai(text[i]))
                {
                    i++;
                }
            }
            else if (char.IsHighSurrogate(c) && i + 1 < text.Length)
            {
                i += 2;
            }
            else
            {
                i++;
            }

            tokens.Add(text[start..i]);
        }

        return tokens;
    }

    /// <summary>Returns the index just after the Thai cluster that starts at <paramref name="i"/>.</summary>
    private static int ThaiCluster(string text, int i)
    {
        if (IsThaiDigit(text[i]))
        {
            while (i < text.Length && IsThaiDigit(text[i]))
            {
                i++;
            }

            return i;
        }

        if (!IsConsonant(text[i]) && !IsLeadingVowel(text[i]) && !IsMark(text[i]))
        {
            // Other Thai signs (ฯ ๏ ๚ ๛) stand alone; ๆ stays with what comes before it.
            return i + 1;
        }

        if (IsLeadingVowel(text[i]))
        {
            i++;
        }

        if (i < text.Length && IsConsonant(text[i]))
        {
            i++;
            // A second consonant of a cluster such as ปร, กล, คว, when the vowel follows it.
            if (i + 1 < text.Length && IsClusterSecond(text[i]) && IsMark(text[i + 1]) && text[i + 1] != Karan)
            {
                i++;
            }
        }

        while (i < text.Length && IsMark(text[i]))
        {
            i++;
        }

        var finals = 0;
        while (i < text.Length && IsConsonant(text[i]))
        {
            var next = i + 1 < text.Length ? text[i + 1] : '\0';
            if (next == Karan || (IsConsonant(next) && i + 2 < text.Length && text[i + 2] == Karan))
            {
                // Silent consonants: ร์ or ทร์ end the cluster.
                i += next == Karan ? 2 : 3;
                break;
            }

            if (IsMark(next) || finals == 2)
            {
                break;
            }

            if (IsClusterFirst(text[i]) && IsClusterSecond(next) && i + 2 < text.Length && IsMark(text[i + 2]) && text[i + 2] != Karan)
            {
                // The consonant opens a cluster such as คร in ครับ, so it opens the next syllable.
                break;
            }

            i++;
            finals++;
        }

        while (i < text.Length && text[i] == MaiYamok)
        {
            i++;
        }

        return i;
    }

    private const char Karan = '\u0E4C';
    private const char MaiYamok = '\u0E46';

    private static bool IsThai(char c) => c >= '\u0E00' && c <= '\u0E7F';

    private static bool IsConsonant(char c) => c >= '\u0E01' && c <= '\u0E2E';

    private static bool IsLeadingVowel(char c) => c >= '\u0E40' && c <= '\u0E44';

    private static bool IsThaiDigit(char c) => c >= '\u0E50' && c <= '\u0E59';

    private static bool IsClusterSecond(char c) => c is '\u0E23' or '\u0E25' or '\u0E27';

    /// <summary>ก ข ค ต ท ป ผ พ: the consonants that begin a true cluster with ร, ล or ว.</summary>
    private static bool IsClusterFirst(char c) => c is '\u0E01' or '\u0E02' or '\u0E04' or '\u0E15' or '\u0E17' or '\u0E1B' or '\u0E1C' or '\u0E1E';

    /// <summary>Vowel signs, tone marks and following vowels: they cannot open a cluster.</summary>
    private static bool IsMark(char c) =>
        (c >= '\u0E30' && c <= '\u0E3A') || c == '\u0E45' || (c >= '\u0E47' && c <= '\u0E4E');
}
