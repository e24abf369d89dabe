using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.Enums;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using TalroRio.Horizon.Infrastructure.DTO;

namespace TalroRio.Horizon.Infrastructure.PrimalCore;

internal class PrimalNewsClient : INewsClient
{
    private readonly IPrimalCms _primalCms;

    public PrimalNewsClient(IPrimalCms primalCms)
    {
        _primalCms = primalCms;
    }

    /// <summary>
    /// Returns at most seven non-feature published items, in the order the response lists them; no
    /// sorting happens here.
    /// </summary>
    public async Task<IEnumerable<PrimalNews>> GetLatestNewsAsync()
    {
        Exception? lastException = null;

        // Add retry logic for transient failures
        for (int retry = 0; retry < 3; retry++)
        {
            try
            {
                var newsResponse = await _primalCms.FetchNewsAsync("-date", -1, "published");

                // Filtering runs before Take, so feature items that appear early in the response
                // do not use up any of the seven slots.
                return newsResponse.Data
                    .Select((NewsDto news) => news.ToDomain())
                    .Where((PrimalNews n) => n.Type != NewsType.feature && n.Status == "published") // Only non-featured published news
                    .Take(7) // Max 7 main news items
                    .ToList();
            }
            catch (System.IO.IOException ioEx)
            {
                lastException = ioEx;
                Console.WriteLine($"PrimalNewsClient - Network error on attempt {retry + 1}/3: {ioEx.Message}");

                if (retry < 2)
                {
                    // Wait progressively longer between retries
                    await Task.Delay(1000 * (retry + 1));
                }
            }
            catch (TaskCanceledException timeoutEx) when (timeoutEx.InnerException is TimeoutException)
            {
                // Only cancellations that wrap a TimeoutException match here. Any other
                // TaskCanceledException falls to the general catch below and is retried on the
                // same schedule.
                lastException = timeoutEx;
                Console.WriteLine($"PrimalNewsClient - Timeout on attempt {retry + 1}/3: {timeoutEx.Message}");

                if (retry < 2)
                {
                    await Task.Delay(1000 * (retry + 1));
                }
            }
            catch (HttpRequestException httpEx)
            {
                lastException = httpEx;
                Console.WriteLine($"PrimalNewsClient - HTTP error on attempt {retry + 1}/3: {httpEx.Message}");

                if (retry < 2)
                {
                    await Task.Delay(1000 * (retry + 1));
                }
            }
            catch (Exception ex)
            {
                // Because this catch takes every remaining exception type, no failure leaves the
                // method; the specific catches above differ only in their log text.
                lastException = ex;
                Console.WriteLine($"PrimalNewsClient - Unexpected error on attempt {retry + 1}/3: {ex.Message}");

                if (retry < 2)
                {
                    await Task.Delay(1000 * (retry + 1));
                }
            }
        }

        // All retries failed, log and return empty list
        if (lastException != null)
        {
            Console.WriteLine($"PrimalNewsClient - All retries failed. Last error: {lastException.Message}");
        }

        // Reached only when all three attempts threw, so lastException is always set by this
        // point.
        return new List<PrimalNews>();
    }

    /// <summary>
    /// Uses the same retry schedule as GetLatestNewsAsync, but keeps only feature items and applies
    /// no count limit.
    /// </summary>
    public async Task<IEnumerable<PrimalNews>> GetFeaturedAsync()
    {
        Exception? lastException = null;

        // Add retry logic for transient failures
        for (int retry = 0; retry < 3; retry++)
        {
            try
            {
                var featuredResponse = await _primalCms.FetchFeaturedAsync("-date", -1, "published", "feature");

                return featuredResponse.Data
                    .Select((NewsDto news) => news.ToDomain())
                    .Where((PrimalNews n) => n.Type == NewsType.feature && n.Status == "published")
                    .ToList();
            }
            catch (System.IO.IOException ioEx)
            {
                lastException = ioEx;
                Console.WriteLine($"PrimalNewsClient - Featured network error on attempt {retry + 1}/3: {ioEx.Message}");

                if (retry < 2)
                {
                    await Task.Delay(1000 * (retry + 1));
                }
            }
            catch (TaskCanceledException timeoutEx) when (timeoutEx.InnerException is TimeoutException)
            {
                lastException = timeoutEx;
                Console.WriteLine($"PrimalNewsClient - Featured timeout on attempt {retry + 1}/3: {timeoutEx.Message}");

                if (retry < 2)
                {
                    await Task.Delay(1000 * (retry + 1));
                }
            }
            catch (HttpRequestException httpEx)
            {
                lastException = httpEx;
                Console.WriteLine($"PrimalNewsClient - Featured HTTP error on attempt {retry + 1}/3: {httpEx.Message}");

                if (retry < 2)
                {
                    await Task.Delay(1000 * (retry + 1));
                }
            }
            catch (Exception ex)
            {
                lastException = ex;
                Console.WriteLine($"PrimalNewsClient - Featured unexpected error on attempt {retry + 1}/3: {ex.Message}");

                if (retry < 2)
                {
                    await Task.Delay(1000 * (retry + 1));
                }
            }
        }

        // All retries failed, log and return empty list
        if (lastException != null)
        {
            Console.WriteLine($"PrimalNewsClient - Featured all retries failed. Last error: {lastException.Message}");
        }

        return new List<PrimalNews>();
    }

    /// <summary>
    /// Gets launcher-only news from the CMS API.
    /// </summary>
    /// <returns>Collection of launcher-only news items, ordered by publish date descending (newest first)</returns>
    public async Task<IEnumerable<PrimalNews>> GetLauncherNewsAsync()
    {
        // Makes a single attempt with no retry, and any failure gives an empty list.
        try
        {
            var newsResponse = await _primalCms.FetchNewsAsync("-date", -1, "published");

            // Reuses the same query as GetLatestNewsAsync but keeps launcher-type items, with no
            // count limit, and sorts them locally.
            return newsResponse.Data
                .Select((NewsDto news) => news.ToDomain())
                .Where((PrimalNews n) => n.Type == NewsType.launcher && n.Status == "published")
                .OrderByDescending((PrimalNews n) => n.Date) // Newest first
                .ToList();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"PrimalNewsClient - Error fetching launcher news: {ex.Message}");
            return new List<PrimalNews>();
        }
    }
}
