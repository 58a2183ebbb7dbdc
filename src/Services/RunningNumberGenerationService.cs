using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Constants;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using EventBus.Abstractions;
using Microsoft.Extensions.Options;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IntegrationRunningNumberSetting = valdaRia.Domain.Core.Models.RunningNumberSetting;

namespace valdaRia.Core.Generator.Services
{
    public class RunningNumberGenerationService : IRunningNumberGenerationService
    {
        private readonly IRunningNumberSettingRepository runningNumberSettingRepository;
        private readonly IEventBus eventBus;
        private readonly bool isRedisConfigured;
        private readonly IDatabase redisDb;
        private readonly TimeSpan companyCacheTtl;
        private readonly ITemplateTokenRepository templateTokenRepository;
        private readonly IProductRepository productRepository;
        // Raises the hash's endNumber to ARGV[1] only when that is greater; answers 1 when raised.
        private const string RaiseEndNumberScript =
            "if tonumber(ARGV[1]) > (tonumber(redis.call('HGET', KEYS[1], 'endNumber')) or 0) then redis.call('HSET', KEYS[1], 'endNumber', ARGV[1]) return 1 end return 0";
        public RunningNumberGenerationService(
            IRunningNumberSettingRepository runningNumberSettingRepository,
            IEventBus eventBus,
            IOptions<RedisSettings> redisOptions = null,
            IConnectionMultiplexer muxer = null,
            ITemplateTokenRepository templateTokenRepository = null,
            IProductRepository productRepository = null)
        {
            this.runningNumberSettingRepository = runningNumberSettingRepository;
            this.eventBus = eventBus;
            
            // Setup Redis
            string redisConnection = redisOptions?.Value?.ConnectionString;
            this.isRedisConfigured = !string.IsNullOrWhiteSpace(redisConnection);
            // Redis is used only if it is configured and connected when this service is built.
            // Otherwise redisDb stays null for the service's lifetime and every number comes from
            // the database.
            this.redisDb = (this.isRedisConfigured && muxer != null && muxer.IsConnected) 
                ? muxer.GetDatabase() 
                : null;
                
            // Setup Cache TTL
            int? ttlSeconds = redisOptions?.Value?.CompanyCacheTtlSeconds;
            // A missing or non-positive TTL falls back to 30 minutes.
            this.companyCacheTtl = (ttlSeconds.HasValue && ttlSeconds.Value > 0) 
                ? TimeSpan.FromSeconds(ttlSeconds.Value) 
                : TimeSpan.FromMinutes(30);
                
            this.templateTokenRepository = templateTokenRepository;
            this.productRepository = productRepository;
        }
        /// <summary>
        /// Generates running numbers for documents that have a type code but no id.
        /// Sequence:
        /// 1. Try to generate from the Redis hash counter.
        /// 2. If missing/inactive -> fall back to the database settings, increment the end number there,
        ///    seed the Redis hash with TTL.
        /// Numbers generated from Redis are published as integration events for persistence.
        /// Documents that already carry an id advance the counters past that id.
        /// </summary>
        public async Task EnsureDocumentNumbersAsync(DataImportModel dataImport, string companyCode)
        {
            // Without a repository or a company code, no document is touched and no event is
            // published.
            if (runningNumberSettingRepository == null || string.IsNullOrWhiteSpace(companyCode))
            {
                return;
            }

            Dictionary<string, IntegrationRunningNumberSetting> dbSettings = null;
            Dictionary<string, int> redisGeneratedSequences = new();

            List<IntegrationRunningNumberSetting> allSettings = null;
            foreach (var delivery in dataImport.DeliveryModels)
            {
                // Each delivery resolves its own company profile through its template token and
                // product. Counters are kept per profile, not per company code.
                var tokenEntry = await templateTokenRepository.GetByToken(delivery.DeliveryInfo.TemplateToken);
                var product = await productRepository.GetCompanyProductByKey(companyCode, tokenEntry.ProductCode, tokenEntry.TemplateNo);
                string companyProfileCode = product.CompanyProfileCode;

                foreach (var document in delivery.Documents)
                {
                    // Documents without an exchanged document, or with an id already set, are
                    // routed to the manual-id sync.
                    var exchanged = document.Header?.ExchangedDocument;
                    if (!ShouldGenerateRunningNumber(exchanged))
                    {
                        // Settings are loaded on the first document that already has an id, then
                        // reused for the rest of this delivery.
                        if (allSettings == null)
                        {
                            allSettings = await runningNumberSettingRepository.GetByCompanyCode(companyProfileCode);
                        }
                        if (allSettings?.Count > 0)
                        {
                            // The whole delivery is scanned, not only this document, so every
                            // manual id in it is considered.
                            await SyncCountersFromManualIdsAsync(companyProfileCode, new[] { delivery }, allSettings);
                        }
                        continue;
                    }

                    string runningNumberDocCode = GetRunningNumberDocumentCode(exchanged.TypeCode);

                    // 1. Try Redis
                    var (isRedisGenerated, redisSequence) = await TryGenerateFromRedisAsync(companyProfileCode, runningNumberDocCode, exchanged);
                    if (isRedisGenerated)
                    {
                        // Only the last sequence per document code in this delivery is kept. Redis
                        // increments monotonically, so that is also the highest one.
                        redisGeneratedSequences[runningNumberDocCode] = redisSequence;
                        continue;
                    }

                    // 2. Fallback to DB & Seed Redis (Lazy Loading)
                    dbSettings = await GenerateFromDatabaseAsync(companyProfileCode, runningNumberDocCode, exchanged, dbSettings);
                }

                // 3. Publish integration events for DB persistence of generated numbers
                await SyncRedisGeneratedNumbersToDatabaseAsync(companyProfileCode, redisGeneratedSequences);
                // Each delivery publishes only the sequences it generated, so the map is cleared
                // before the next delivery begins. Its settings are dropped too, since the next
                // delivery may resolve to another company profile.
                redisGeneratedSequences = new Dictionary<string, int>();
                dbSettings = null;
                allSettings = null;
            }
        }

        /// <summary>
        /// Scans documents that already carry an <c>Id</c> and a <c>TypeCode</c>. Where the id matches
        /// a setting's prefix and suffix size, the highest sequence found per document code, running type
        /// and suffix size is collected.
        ///
        /// With Redis, the cached end number is raised to the observed sequence when the cached suffix
        /// size matches, and a persistence event is published. Without Redis, or without a cached hash,
        /// a persistence event is published for each observed sequence.
        /// </summary>
        private async Task SyncCountersFromManualIdsAsync(
            string companyProfileCode,
            IEnumerable<DeliveryModel> deliveries,
            List<IntegrationRunningNumberSetting> settings)
        {
            var generatedMaxIds = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var d in deliveries)
            {
                foreach (var doc in d.Documents)
                {
                    var exchanged = doc.Header?.ExchangedDocument;
                    // Only documents that have both an id and a type code can advance a counter.
                    if (exchanged == null || string.IsNullOrWhiteSpace(exchanged.Id) || string.IsNullOrWhiteSpace(exchanged.TypeCode))
                    {
                        continue;
                    }

                    string runningNumberDocCode = GetRunningNumberDocumentCode(exchanged.TypeCode);
                    foreach (var setting in settings.Where(s => s.DocumentCode.Equals(runningNumberDocCode, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // The prefix is formatted with an empty sequence and today's UTC date. A
                        // manual id only matches if it carries the prefix as it would be formatted
                        // now.
                        string prefix = ((RunningType)setting.RunningType).FormatNumber(setting.Prefix ?? string.Empty, string.Empty, DateTime.UtcNow);
                        string inputId = exchanged.Id.Trim();

                        if (!inputId.StartsWith(prefix, StringComparison.InvariantCulture))
                        {
                            continue;
                        }

                        string sequence = inputId[prefix.Length..];
                        // The suffix size is at least 1. For example, prefix "INV" with size 4
                        // accepts "INV0042" as 42 and rejects "INV42".
                        int expectedSuffixSize = Math.Max(1, setting.SuffixSize);
                        if (sequence.Length != expectedSuffixSize || !int.TryParse(sequence, out int sequenceNumber))
                        {
                            continue;
                        }

                        // The key is rebuilt by splitting on '|'. A document code containing '|'
                        // yields more than three parts and is skipped below.
                        string key = $"{runningNumberDocCode}|{setting.RunningType}|{expectedSuffixSize}";
                        if (generatedMaxIds.TryGetValue(key, out int existingMax))
                        {
                            if (sequenceNumber > existingMax)
                            {
                                generatedMaxIds[key] = sequenceNumber;
                            }
                        }
                        else
                        {
                            generatedMaxIds[key] = sequenceNumber;
                        }
                    }
                }
            }

            if (generatedMaxIds.Count == 0)
            {
                return;
            }

            if (redisDb != null)
            {
                foreach (var entry in generatedMaxIds)
                {
                    // The key was built as code|runningType|suffixSize, so the two numeric parts
                    // always parse.
                    string[] parts = entry.Key.Split('|');
                    if (parts.Length == 3)
                    {
                        string docCode = parts[0];
                        int runningType = int.Parse(parts[1]);
                        int expectedSuffixSize = int.Parse(parts[2]);
                        int observed = entry.Value;

                        string redisKey = RedisKeys.GetRunningNumberKey(companyProfileCode, docCode, runningType);
                        var hashEntries = await redisDb.HashGetAllAsync(redisKey);

                        // Only an existing hash is raised. Nothing is seeded here when the key is
                        // absent; the database counter is then advanced as without Redis.
                        if (hashEntries.Length > 0)
                        {
                            var hashDict = hashEntries.ToDictionary(x => x.Name.ToString(), x => x.Value.ToString());

                            // A hash with a different suffix size belongs to another number
                            // format, so its counter is left alone.
                            if (int.TryParse(hashDict.GetValueOrDefault("suffixSize", "0"), out int existingSuffixSize)
                                && existingSuffixSize == expectedSuffixSize)
                            {
                                // Counters only move forward. An observed id at or below the
                                // cached end number changes nothing. The compare and the raise run
                                // as one script, so a concurrent increment is never overwritten.
                                if ((int)await redisDb.ScriptEvaluateAsync(RaiseEndNumberScript, new RedisKey[] { redisKey }, new RedisValue[] { observed }) == 1)
                                {
                                    // Publish integration event for DB persistence
                                    await eventBus.PublishAsync(new RunningNumberPersistEvent(companyProfileCode, docCode, observed - 1));
                                }
                            }
                        }
                        else
                        {
                            await eventBus.PublishAsync(new RunningNumberPersistEvent(companyProfileCode, docCode, observed - 1));
                        }
                    }
                }
            }
            else
            {
                // Redis not configured, publish for DB persistence only
                foreach (var entry in generatedMaxIds)
                {
                    string[] parts = entry.Key.Split('|');
                    if (parts.Length == 3)
                    {
                        string docCode = parts[0];
                        int maxId = entry.Value;
                        await eventBus.PublishAsync(new RunningNumberPersistEvent(companyProfileCode, docCode, maxId - 1));
                    }
                }
            }
        }

        /// <summary>
        /// A number is generated only when the id is blank and a type code is present.
        /// </summary>
        private static bool ShouldGenerateRunningNumber(HExchangedDocument exchanged)
        {
            return exchanged != null
                && string.IsNullOrWhiteSpace(exchanged.Id)
                && !string.IsNullOrWhiteSpace(exchanged.TypeCode);
        }

        private async Task<(bool IsGenerated, int CurrentSequence)> TryGenerateFromRedisAsync(
            string companyCode,
            string runningNumberDocCode,
            HExchangedDocument exchanged)
        {
            if (redisDb == null)
            {
                return (false, 0);
            }

            // Running types are tried in the order GetAllTypes returns them, and the first active
            // hash wins.
            foreach (RunningType runningType in RunningTypeExtensions.GetAllTypes())
            {
                string redisKey = RedisKeys.GetRunningNumberKey(companyCode, runningNumberDocCode, (int)runningType);
                var hashEntries = await redisDb.HashGetAllAsync(redisKey);

                if (hashEntries.Length > 0)
                {
                    var hashDict = hashEntries.ToDictionary(x => x.Name.ToString(), x => x.Value.ToString());
                    if (IsRedisHashActive(hashDict))
                    {
                        // When suffixSize is missing or unparsable, the width defaults to 4, and
                        // it is never below 1.
                        var (prefix, _, width) = ParseRedisHash(hashDict);

                        // Atomic hash increment. No DB call, no lock.
                        int nextNumber = (int)await redisDb.HashIncrementAsync(redisKey, "endNumber", 1);
                        // PadLeft never truncates. For example, 12345 with width 4 stays "12345".
                        string sequence = nextNumber.ToString().PadLeft(width, '0');
                        exchanged.Id = runningType.FormatNumber(prefix, sequence, DateTime.UtcNow);

                        return (true, nextNumber);
                    }
                }
            }
            return (false, 0);
        }

        private async Task<Dictionary<string, IntegrationRunningNumberSetting>> GenerateFromDatabaseAsync(
            string companyCode,
            string runningNumberDocCode,
            HExchangedDocument exchanged,
            Dictionary<string, IntegrationRunningNumberSetting> dbSettings)
        {
            // Lazy load settings from DB if not provided
            if (dbSettings == null)
            {
                var allSettings = await runningNumberSettingRepository.GetByCompanyCode(companyCode);
                // Returning null leaves the settings unloaded, so the next document queries the
                // database again.
                if (allSettings == null || allSettings.Count == 0)
                {
                    return dbSettings;
                }

                // Only active settings are kept, and the newest by DateCreated wins per document
                // code, matched case-insensitively.
                dbSettings = allSettings
                    .Where(s => s.IsActive)
                    .GroupBy(s => s.DocumentCode, StringComparer.InvariantCultureIgnoreCase)
                    .ToDictionary(
                        g => g.Key,
                        g => g.OrderByDescending(s => s.DateCreated).First(),
                        StringComparer.InvariantCultureIgnoreCase);
            }

            // An unknown or inactive document code leaves the id empty.
            if (!dbSettings.TryGetValue(runningNumberDocCode, out var setting) || !setting.IsActive)
            {
                return dbSettings;
            }

            // Increment in database
            int current = await runningNumberSettingRepository.IncrementEndNumberAsync(
                companyCode,
                runningNumberDocCode,
                Math.Max(1, setting.StartNumber));

            // A non-positive result means no number was issued, so the id stays empty and Redis is
            // not seeded.
            if (current <= 0)
            {
                return dbSettings;
            }

            // Generate the running number string
            int width = CalculateSequenceWidth(setting);
            // The custom format pads with zeros. For example, 7 with width 4 gives "0007". Longer
            // values are not cut.
            string sequence = current.ToString(new string('0', width));
            string prefix = setting.Prefix ?? string.Empty;
            
            // Unlike the Redis path, only the setting's own running type is used here.
            exchanged.Id = ((RunningType)setting.RunningType).FormatNumber(prefix, sequence, DateTime.UtcNow);

            // Also sync down to Redis for subsequent requests
            await SeedRedisCacheAsync(companyCode, runningNumberDocCode, setting, current, width);

            return dbSettings;
        }

        private async Task SyncRedisGeneratedNumbersToDatabaseAsync(
            string companyCode,
            Dictionary<string, int> redisGeneratedSequences)
        {
            // Publish integration events to sync generated sequences from Redis down to SQL DB
            foreach (var entry in redisGeneratedSequences)
            {
                // The event carries one less than the generated sequence. For example, generated
                // 42 publishes 41. The same offset is used for manual ids, so the two paths stay
                // consistent.
                await eventBus.PublishAsync(new RunningNumberPersistEvent(
                    companyCode,
                    entry.Key,
                    entry.Value - 1));
            }
        }

        #region Helper Methods

        private static bool IsRedisHashActive(Dictionary<string, string> hashDict)
        {
            // isActive must parse as a boolean and be true. A missing or malformed flag counts as
            // inactive and sends the document to the database path.
            return hashDict.TryGetValue("isActive", out string activeStr) && bool.TryParse(activeStr, out bool isActive) && isActive;
        }

        private static (string Prefix, int EndNumber, int SuffixSize) ParseRedisHash(Dictionary<string, string> hashDict)
        {
            string prefix = hashDict.GetValueOrDefault("prefix", string.Empty);
            if (!int.TryParse(hashDict.GetValueOrDefault("suffixSize", "4"), out int suffixSize))
            {
                suffixSize = 4;
            }
            if (!int.TryParse(hashDict.GetValueOrDefault("endNumber", "0"), out int endNumber))
            {
                endNumber = 0;
            }
            return (prefix, endNumber, Math.Max(1, suffixSize));
        }

        private static int CalculateSequenceWidth(IntegrationRunningNumberSetting setting)
        {
            if (setting.SuffixSize <= 0)
            {
                return 4;
            }

            return setting.SuffixSize;
        }

        /// <summary>
        /// Seeding is skipped when Redis is not in use, and the database stays the only counter.
        /// </summary>
        private async Task SeedRedisCacheAsync(string companyCode, string runningNumberDocCode, IntegrationRunningNumberSetting setting, int currentDb, int width)
        {
            if (redisDb == null)
            {
                return;
            }

            // The key uses the setting's running type, so the Redis path can find it when it
            // iterates over all types.
            string redisKey = RedisKeys.GetRunningNumberKey(companyCode, runningNumberDocCode, setting.RunningType);
            var hashEntries = new HashEntry[]
            {
                new HashEntry("prefix", setting.Prefix ?? string.Empty),
                new HashEntry("endNumber", currentDb.ToString()),
                new HashEntry("suffixSize", width.ToString()),
                new HashEntry("startNumber", setting.StartNumber.ToString()),
                new HashEntry("isActive", "true"),
                new HashEntry("runningType", setting.RunningType.ToString())
            };

            // Every field is overwritten, including endNumber, which is set to the value the
            // database just returned.
            await redisDb.HashSetAsync(redisKey, hashEntries);
            // The expiry is reset on every seed, so the cache lives for companyCacheTtl after the
            // last database fallback.
            await redisDb.KeyExpireAsync(redisKey, companyCacheTtl);
        }

        /// <summary>
        /// Maps a document type code to the document code used for running numbers:
        /// - T02, T03, T04 share the counter of 388
        /// - T06 shares the counter of T05
        /// </summary>
        private static string GetRunningNumberDocumentCode(string docCode)
        {
            // The mapped code is used as the counter key everywhere, so documents whose type codes
            // map to the same code draw from one sequence.
            return docCode switch
            {
                "T02" => "388",
                "T03" => "388",
                "T04" => "388",
                "T06" => "T05",
                _ => docCode
            };
        }

        #endregion
    }
}
