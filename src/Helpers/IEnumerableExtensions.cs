/*
 * Runs an async action on every item of a sequence at the same time, with a semaphore limiting how
 * many actions run at once, and completes when all of them have finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valdaRia.Core.Generator.Helpers;

public static class IEnumerableExtensions
{
    public static async Task ParallelForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> asyncAction,
        int? maxCount = null)
    {
        // The default limit is the processor count minus one, but never below 4: 2 cores give 4
        // and 16 cores give 15.
        using var throttler =
            new SemaphoreSlim(maxCount ?? Math.Max(Environment.ProcessorCount - 1, 4));

        async Task ThrottledAction(T item)
        {
            await throttler.WaitAsync();
            try
            {
                await asyncAction(item).ConfigureAwait(false);
            }
            finally
            {
                throttler.Release();
            }
        }

        await Task.WhenAll(source.Select(ThrottledAction));
    }
}
