/*
 * Inserts zero-width spaces between the tokens a word tokenizer finds in a text, with the
 * tokenizer call guarded by a timeout and a fallback. AddZeroWidthSpaceAsync splits the input
 * before each space and packs the pieces into batches of at most 1000 characters. It then
 * tokenizes each batch and rejoins the tokens with the zero-width character. Results are cached
 * per batch and per whole input under one key prefix, so repeated text skips tokenization. When
 * tokenizing a batch fails or times out, that batch is kept as it was.
 */
using Polly;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using valdaRia.Core.Generator.Interfaces;
using Solrabex.ThaiNLP;
using System.Collections.Generic;
using Polly.Fallback;
using LazyCache;

namespace valdaRia.Core.Generator.Services;

public class ReportPdfService:IReportPdfService
{

    /// <summary>
    /// Upper bound on the characters sent to the tokenizer in one call; a single word longer than
    /// this is cut into pieces of this length.
    /// </summary>
    private const int maxBatchSize = 1000;
    private const string cachePrefix = "nlp_tw_";
    private const string ZeroWidthSpaceChar = "\u200B";
    private readonly IThaiNlpService _thaiNlpService;
    private readonly IAppCache _appCache;

    public ReportPdfService(IThaiNlpService thaiNlpService, IAppCache appCache)
    {
        _thaiNlpService = thaiNlpService;
        _appCache = appCache;
    }

    public async Task<string> AddZeroWidthSpaceAsync(string input, int? minimumChar = null, TimeSpan? timeout = null)
    {
        // Null, empty and whitespace-only input returns an empty string, not the input.
        if (string.IsNullOrWhiteSpace(input)) return string.Empty;
        if (minimumChar != null)
        {
            // Text shorter than minimumChar comes back exactly as passed, untrimmed and uncached.
            if (input.Length < minimumChar) return input;
        }

        if (_appCache.TryGetValue(cachePrefix + input, out string inputCached))
        {
            return inputCached;
        }

        var fallbackOptions = new FallbackStrategyOptions<List<string>>()
        {
            ShouldHandle = new PredicateBuilder<List<string>>().Handle<Exception>(),
            FallbackAction = _ =>
            {
                // Return a fallback value when an exception occurs
                return Outcome.FromResultAsValueTask<List<string>>(null);
            }
        };
        var timeoutOptions = new Polly.Timeout.TimeoutStrategyOptions()
        {
            Timeout = timeout ?? TimeSpan.FromSeconds(5)
        };

        // The fallback is added first, so it wraps the timeout. A timeout rejection or any
        // tokenizer exception therefore becomes a null result instead of escaping. The default
        // timeout is 5 seconds per batch.
        var failSafePipeline = new ResiliencePipelineBuilder<List<string>>()
            .AddFallback(fallbackOptions)
            .AddTimeout(timeoutOptions)
            .Build();

        // The lookahead splits before each space and keeps it, so "ab cd" becomes ["ab", " cd"],
        // with each space carried at the start of the following word.
        var words = Regex.Split(input, @"(?= )").ToList().Where(word => !string.IsNullOrEmpty(word)).ToList();
        var batches = new List<string>();
        var currentBatch = string.Empty;
        var word = words.FirstOrDefault(string.Empty);
        if (!string.IsNullOrEmpty(word))
            words.RemoveAt(0);
        // The condition always holds, so the loop ends only through the break below, after the
        // last word has been added and the final batch flushed.
        while (words.Count >= 0)
        {
            if (!string.IsNullOrEmpty(word) && (currentBatch + word).Length <= maxBatchSize)
            {
                currentBatch += word;
            }
            else
            {
                // An empty batch with a word that did not fit means the word exceeds 1000
                // characters. It is cut into 1000-character batches, and the remainder starts the
                // next batch. For example, a 2500-character word yields two full batches and
                // carries 500 characters on.
                if (string.IsNullOrEmpty(currentBatch))
                {
                    while (word.Length > maxBatchSize)
                    {
                        batches.Add(word.Substring(0, maxBatchSize));
                        word = word.Substring(maxBatchSize);
                    }
                    currentBatch = word;
                }
                else
                {
                    // The full batch is flushed, and continue skips fetching a new word, so the
                    // same word is tried again against the now empty batch.
                    batches.Add(currentBatch);
                    currentBatch = string.Empty;
                    continue;
                }
            }

            if (words.Count == 0)
            {
                // Setting word to empty sends the next pass into the else branch, which flushes
                // the last batch. The pass after that finds nothing left and breaks.
                if (!string.IsNullOrEmpty(currentBatch))
                    word = string.Empty;
                else
                    break;
            }
            else
            {
                word = words.ElementAt(0);
                words.RemoveAt(0);
            }
        }

        var result = string.Empty;
        foreach (var batch in batches)
        {
            if (_appCache.TryGetValue(cachePrefix + batch, out string cachedResult))
            {
                result += cachedResult;
            }
            else
            {
                var resultTokenizeBatch = await failSafePipeline.ExecuteAsync(async (wordInput,ct) => await _thaiNlpService.TokenizeWord(wordInput,ct), batch);
                var tokenizeBatch = resultTokenizeBatch == null ? batch : resultTokenizeBatch.FirstOrDefault(string.Empty);
                if (resultTokenizeBatch != null)
                {
                    for (int i = 0; i < resultTokenizeBatch.Count - 1; i++)
                    {
                        var current = resultTokenizeBatch[i];
                        var next = resultTokenizeBatch[i + 1];
                        if (string.IsNullOrWhiteSpace(current) && current != "\n")
                        {
                            tokenizeBatch += next;
                            continue;
                        }

                        if (string.IsNullOrWhiteSpace(next) && next != "\n")
                        {
                            tokenizeBatch += " ";
                            continue;
                        }

                        tokenizeBatch = tokenizeBatch + ZeroWidthSpaceChar + next;
                    }
                }
                // In the fallback case the untouched batch is cached as well, so that text is
                // served unchanged for as long as the entry lives.
                _appCache.Add(cachePrefix + batch, tokenizeBatch);
                result += tokenizeBatch;
            }


        }
        // Collapses runs of plain spaces into one and strips leading and trailing spaces;
        // zero-width spaces and other whitespace are left alone.
        result = string.Join(" ", result.Split(" ", StringSplitOptions.RemoveEmptyEntries));
        _appCache.Add(cachePrefix + input, result);
        return result ;
    }

}
