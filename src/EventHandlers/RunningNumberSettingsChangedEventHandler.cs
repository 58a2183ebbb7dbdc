/*
 * Rebuilds the Redis cache of a company's running number settings when they change: every key
 * matching the company pattern is deleted, then one hash per event item is written with a
 * 30-minute expiry.
 */
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Generator.Constants;
using valdaRia.Core.Generator.Events;
using EventBus.Abstractions;
using StackExchange.Redis;

namespace valdaRia.Core.Generator.EventHandlers
{
    public class RunningNumberSettingsChangedEventHandler : IIntegrationEventHandler<RunningNumberSettingsChangedEvent>
    {
        /// <summary>
        /// Set only when the multiplexer is connected at construction; otherwise it stays null and
        /// this handler ignores every event for its lifetime.
        /// </summary>
        private readonly IDatabase? redisDb;
        public RunningNumberSettingsChangedEventHandler(IConnectionMultiplexer muxer)
        {
            if (muxer != null && muxer.IsConnected)
                redisDb = muxer.GetDatabase();
        }

        public async Task Handle(RunningNumberSettingsChangedEvent @event)
        {
            if (redisDb == null)
                return;
            var companyCode = @event.CompanyCode;
            RedisKey[] allKeys = Array.Empty<RedisKey>();

            // Keys are scanned on the server of the first endpoint only.
            var server = redisDb.Multiplexer.GetServer(redisDb.Multiplexer.GetEndPoints().First());
            var pattern = RedisKeys.GetCompanyPattern(companyCode);
            // const page size avoids huge memory spikes
            allKeys = server.Keys(pattern: pattern, pageSize: 250).ToArray();

            // All matched keys are removed in one call; an empty match skips the call.
            if (allKeys.Length > 0)
                await redisDb.KeyDeleteAsync(allKeys);

            // Add/Update running number counters
            foreach (var item in @event.Items)
            {
                // One hash per document code and running type; items sharing both write over the
                // same hash fields, the later item winning.
                var redisKey = RedisKeys.GetRunningNumberKey(companyCode, item.DocumentCode, item.RunningType);

                // A suffix size of 0 or less pads to 4, as the numbers issued from the database do.
                var entries = new[]
                {
                    new HashEntry("prefix", item.Prefix ?? string.Empty),
                    new HashEntry("endNumber", item.EndNumber.ToString()),
                    new HashEntry("suffixSize", (item.SuffixSize > 0 ? item.SuffixSize : 4).ToString()),
                    new HashEntry("startNumber", item.StartNumber.ToString()),
                    new HashEntry("isActive", "true"),
                    new HashEntry("runningType", item.RunningType.ToString())
                };
                await redisDb.HashSetAsync(redisKey, entries);

                // TTL guard
                await redisDb.KeyExpireAsync(redisKey, TimeSpan.FromMinutes(30));
            }
        }
    }
}
