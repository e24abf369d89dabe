using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using TalroRio.Horizon.Infrastructure.DTO;
using Refit;

namespace TalroRio.Horizon.Infrastructure.PrimalCore;

internal class PrimalServerClient : IPrimalServerClient
{
    private readonly IPrimalCms _api;

    public PrimalServerClient(IPrimalCms api)
    {
        _api = api;
    }

    /// <summary>
    /// Exception types not listed below, such as a TaskCanceledException without a TimeoutException
    /// inside, propagate from the first attempt without a retry.
    /// </summary>
    public async Task<List<PrimalServer>> GetServersAsync()
    {
        Exception? lastException = null;

        // Add retry logic for transient failures
        for (int retry = 0; retry < 3; retry++)
        {
            try
            {
                var serversResponse = await _api.GetServersAsync("no-store");

                var servers = new List<PrimalServer>();

                // A missing Data or ServerCollection counts as success and returns an empty list
                // on the first attempt, with no retry.
                if (serversResponse.Data?.ServerCollection != null)
                {
                    servers.AddRange(serversResponse.Data.ServerCollection
                        .Select(serverDto => serverDto.ToDomain()));
                }


                return servers;
            }
            catch (System.IO.IOException ioEx)
            {
                lastException = ioEx;
                Console.WriteLine($"PrimalServerClient - Network error on attempt {retry + 1}/3: {ioEx.Message}");

                if (retry < 2)
                {
                    // The pause grows with each attempt, 1000 ms after the first failure and 2000
                    // ms after the second.
                    await Task.Delay(1000 * (retry + 1));
                }
            }
            catch (TaskCanceledException timeoutEx) when (timeoutEx.InnerException is TimeoutException)
            {
                lastException = timeoutEx;
                Console.WriteLine($"PrimalServerClient - Timeout on attempt {retry + 1}/3: {timeoutEx.Message}");

                if (retry < 2)
                {
                    await Task.Delay(1000 * (retry + 1));
                }
            }
            catch (HttpRequestException httpEx)
            {
                lastException = httpEx;
                Console.WriteLine($"PrimalServerClient - HTTP error on attempt {retry + 1}/3: {httpEx.Message}");

                if (retry < 2)
                {
                    await Task.Delay(1000 * (retry + 1));
                }
            }
        }

        // All retries failed, log and return empty list
        if (lastException != null)
        {
            Console.WriteLine($"PrimalServerClient - All retries failed. Last error: {lastException.Message}");
        }

        // Reached only after three caught failures in a row.
        return new List<PrimalServer>();
    }

    /// <summary>
    /// Any exception from the request or the mapping goes straight to the caller.
    /// </summary>
    public async Task<List<PrimalCategory>> GetCategoriesAsync()
    {

        var response = await _api.FetchCategoryDataAsync();

        return response.Data.Categories
            .Select(category => category.ToDomain())
            .ToList();
    }

    /// <summary>
    /// Fetches server event titles from the API and returns a dictionary keyed by ServerConfigValue
    /// </summary>
    public async Task<Dictionary<string, PrimalServerEvents>> GetServerEventsAsync()
    {
        try
        {
            var response = await _api.GetServerEventsAsync();
            // A null response, Data or Collection gives an empty dictionary rather than an error.
            if (response?.Data?.Collection == null)
            {
                return new Dictionary<string, PrimalServerEvents>(StringComparer.OrdinalIgnoreCase);
            }

            var dictionary = new Dictionary<string, PrimalServerEvents>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in response.Data.Collection)
            {
                // Items without a ServerConfigValue are skipped. When two items share a key
                // regardless of case, the later item replaces the earlier one.
                if (!string.IsNullOrEmpty(item.ServerConfigValue))
                {
                    // Store with lowercase key for case-insensitive lookup
                    dictionary[item.ServerConfigValue.ToLowerInvariant()] = item.ToDomain();
                }
            }

            return dictionary;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"PrimalServerClient - Error fetching server events: {ex.Message}");
            return new Dictionary<string, PrimalServerEvents>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
