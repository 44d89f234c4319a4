/*
 * Wraps the Google Sheets API service built from a user credential and sends every request through
 * one path that waits on the throttle and retries rate-limit and bad-gateway failures with
 * exponential backoff. Higher-level calls create or read spreadsheets and values, and send batch
 * updates that add or delete sheets. Batch updates drop chart-spec updates when the writer was
 * created to ignore them, and an empty batch is never sent.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Morph.CSContracts.RateLimiting;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

internal sealed class SheetsWriter : IDisposable
{
    private readonly SheetsService _sheetsService;

    private readonly IThrottle _rateLimiter;

    private readonly bool _ignoreObsoleteCharts;

    public SheetsWriter(UserCredential userCredential, IThrottle rateLimiter, bool ignoreObsoleteCharts)
    {
        if (userCredential is null)
        {
            throw new ArgumentNullException(nameof(userCredential));
        }

        this._sheetsService = CreateSheetsService(userCredential);
        this._rateLimiter = rateLimiter ?? throw new ArgumentNullException(nameof(rateLimiter));
        this._ignoreObsoleteCharts = ignoreObsoleteCharts;
    }

    private static SheetsService CreateSheetsService(UserCredential userCredential)
    {
        if (userCredential is null)
        {
            throw new ArgumentNullException(nameof(userCredential));
        }

        return new SheetsService(new BaseClientService.Initializer()
        {
            HttpClientInitializer = userCredential,
            ApplicationName = "Morph"
        });
    }

    public void Dispose()
    {
        this._sheetsService.Dispose();
    }

    /// <summary>
    /// Doubles with each attempt: counter 1 gives 1000 ms and counter 3 gives 4000 ms, while
    /// counter 0 would give 500 ms.
    /// </summary>
    public static int ComputeBackoffMs(int retryCounter)
    {
        return (int)(0 + Math.Pow(2, retryCounter - 1) * 1000); // 1 sec, 2 sec, 4 sec, 8 sec, ...
    }

    /// <summary>
    /// Retries when the parsed error code is 429 or the HTTP status is 502; the caller rethrows any
    /// other failure.
    /// </summary>
    private static bool ShouldRetryRequest(Google.GoogleApiException exception)
    {
        return exception.Error.Code == 429 /*Too Many Requests*/
            || exception.HttpStatusCode == HttpStatusCode.BadGateway /*Bad Gateway*/;
    }

    private async Task<T> SendRequestAsync<T>(ClientServiceRequest<T> request, CancellationToken cancellationToken)
    {
        // The loop has no exit condition and ends only by returning a result or throwing. The
        // throttle is awaited before every attempt, retries included, so each backoff delay is
        // added to the throttle wait.
        for (int retryCounter = 1; ; retryCounter++)
        {
            await this._rateLimiter.WaitAsync(cancellationToken);

            try
            {
                return await request.ExecuteAsync(cancellationToken);
            }
            catch (Google.GoogleApiException exc)
            {
                if (ShouldRetryRequest(exc))
                {
                    // At most nine retries happen: the tenth failure throws, so the longest wait
                    // is 256 seconds after the ninth, and the waits add up to 511 seconds.
                    if (retryCounter >= 10)
                    {
                        throw new Exception("Exceeded number of retries; retryCounter = " + retryCounter + "; try again later",
                            exc
                            );
                    }
                    // Task.Delay observes the token and throws if it is cancelled during the wait.
                    await Task.Delay(ComputeBackoffMs(retryCounter), cancellationToken);
                    continue;
                }
                else throw;
            }
        }
    }

    public async Task<string> CreateSpreadsheetAsync(Spreadsheet spreadsheet, CancellationToken cancellationToken)
    {
        var req = this._sheetsService.Spreadsheets.Create(spreadsheet);
        var response = await this.SendRequestAsync(req, cancellationToken);
        return response.SpreadsheetId;
    }

    public async Task<Spreadsheet> GetSpreadsheetAsync(string spreadsheetId, bool includeGridData, CancellationToken cancellationToken)
    {
        var req = this._sheetsService.Spreadsheets.Get(spreadsheetId);
        req.IncludeGridData = includeGridData;
        return await this.SendRequestAsync(req, cancellationToken);
    }

    public async Task<ValueRange> GetValuesAsync(string spreadsheetId, string range, CancellationToken cancellationToken)
    {
        var req = this._sheetsService.Spreadsheets.Values.Get(spreadsheetId, range);
        return await this.SendRequestAsync(req, cancellationToken);
    }

    /// <summary>
    /// Overload that takes the token before the array and forwards to the IList version.
    /// </summary>
    public Task BatchUpdateAsync(string spreadsheetId, CancellationToken cancellationToken, Request[] requests)
    {
        return this.BatchUpdateAsync(spreadsheetId, requests, cancellationToken);
    }

    public async Task BatchUpdateAsync(string spreadsheetId, IList<Request> requests, CancellationToken cancellationToken)
    {
        if (requests.Count == 0)
        {
            return;
        }

        if (this._ignoreObsoleteCharts)
        {
            // in order not to bloat the implementation of upper functions
            // with additional checks, we filter out UpdateChartSpec requests here.

            requests = requests.Where(r => r.UpdateChartSpec == null)
                .ToImmutableArray();

            // Filtering can empty the batch, and in that case it is skipped as well.
            if (requests.Count == 0)
            {
                return;
            }
        }

        // The response content is not used, so the spreadsheet is left out of it and the result of
        // SendRequestAsync is discarded.
        var body = new BatchUpdateSpreadsheetRequest
        {
            IncludeSpreadsheetInResponse = false,
            Requests = requests,
        };

        await this.SendRequestAsync(
            this._sheetsService.Spreadsheets.BatchUpdate(body, spreadsheetId)
                , cancellationToken);
    }

    public Task PrependRequestAsync(string spreadsheetId,
        int sheetId, string sheetName, int rowCount, int columnCount, IList<Request>? subsequentRequests,
        CancellationToken cancellationToken)
    {
        // The add-sheet request goes first because a batch is applied in order, so later requests
        // in the same batch can target the new sheet id.
        var firstRequest = SheetRequestFactory.CreateAddSheetRequest(sheetId, sheetName
            , rowCount, columnCount);

        if (subsequentRequests != null && subsequentRequests.Count > 0)
        {
            var allRequests = new List<Request>();

            allRequests.Add(firstRequest);
            allRequests.AddRange(subsequentRequests);

            return BatchUpdateAsync(spreadsheetId, allRequests, cancellationToken);
        }
        else
        {
            // With no subsequent requests, the add-sheet request is sent on its own.
            return BatchUpdateAsync(spreadsheetId, cancellationToken, new Request[] { firstRequest });
        }
    }

    public Task DeleteSheetAsync(string spreadsheetId, int sheetId, CancellationToken cancellationToken)
    {
        var request = SheetRequestFactory.CreateDeleteSheetRequest(sheetId);

        return BatchUpdateAsync(spreadsheetId, cancellationToken, new Request[] { request });
    }
}
