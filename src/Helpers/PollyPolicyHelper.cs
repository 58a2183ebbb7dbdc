/*
 * Builds a Polly async policy that retries any exception with doubling waits and logs each retry
 * as a warning, reading optional Operation, Key and TraceId entries from the Polly context
 * supplied when the policy is executed.
 */
using System;
using Microsoft.Extensions.Logging;
using Polly;

namespace valdaRia.Core.Generator.Helpers;

public static class PollyPolicyHelper
{
    // สร้าง Polly Retry Policy แบบ Exponential Backoff (2s, 4s, 8s...) สำหรับ Exception ทุกประเภท
    public static IAsyncPolicy GetRetryPolicy(ILogger logger, int retryCount = 3)
    {
        // After retryCount failed retries, the last exception reaches the caller, so the default
        // of 3 allows up to four attempts in total.
        return Policy
            .Handle<Exception>()
            .WaitAndRetryAsync(
                retryCount: retryCount,
                sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                onRetry: (exception, timeSpan, retry, pollyContext) =>
                {
                    // ดึงค่า Operation, Key, TraceId จาก Context ที่ส่งมาจากภายนอก (ถ้ามี)
                    pollyContext.TryGetValue("Operation", out var operation);
                    // A missing entry leaves its value null, which falls back below to
                    // "PollyRetry", "N/A" or the current Activity trace id.
                    pollyContext.TryGetValue("Key", out var key);
                    pollyContext.TryGetValue("TraceId", out var traceId);
                    logger.LogWarningWithContext(
                        operation: operation?.ToString() ?? "PollyRetry",
                        key: key?.ToString() ?? "N/A",
                        content: $"Attempt {retry}/{retryCount} | Delay {timeSpan.TotalSeconds}s | Error: {exception.Message}",
                        traceId: traceId?.ToString(),
                        ex: exception);
                });
    }
}
