/*
 * Batches callers' asset price requests into combined HTTP posts to the price server. GetPrices
 * and GetLivePrice queue an AssetPriceRequest that holds a TaskCompletionSource and return its
 * task at once. A background thread takes the first queued request, waits while requests are
 * suspended, and drains everything else already queued. BuildRequest then groups that batch into
 * at most one live post and one historical post. SendMarketDataRequest sends each post under a
 * semaphore sized to the processor count, records stats, and completes or fails every caller's
 * task from the result. SuspendRequests and ResumeRequests gate the batching thread through a
 * manual reset event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolroTor.Shared.DTO.MarketData;
using SolroTor.Shared.Extensions;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Session;
using ValtaVik.Services.Utilities;

namespace ValtaVik.Services.MarketDataService
{
    public class MarketDataWebService : IMarketDataWebService
    {
        private readonly IHttpClient<MarketDataRequest, MarketDataResponse> _httpClient;
        private readonly ISessionService _sessionService;
        /// <summary>
        /// No bound is given, so TryAdd in GetPrices and GetLivePrice is not refused for capacity.
        /// </summary>
        private readonly BlockingCollection<AssetPriceRequest> _requestsQueue = new BlockingCollection<AssetPriceRequest>();
        private Thread _assetRequestProcessingThread;
        /// <summary>
        /// Shared by the batching loop and every send. The initial and maximum counts are both
        /// Environment.ProcessorCount, for example 8 on an eight-core machine, so at most that many
        /// slots are held at once.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(Environment.ProcessorCount, Environment.ProcessorCount);
        private readonly MarketDataServiceStats _stats = new MarketDataServiceStats();
        private static readonly ILog Log = new Log<MarketDataWebService>();
        /// <summary>
        /// Starts set, so batching runs until SuspendRequests resets it.
        /// </summary>
        private readonly ManualResetEventSlim _batchingSuspensionLock = new ManualResetEventSlim(initialState: true);

        public MarketDataWebService(IHttpClientFactory httpClientFactory, ISessionService sessionService)
        {
            _sessionService = sessionService;
            var url = Config.PriceDbServerBaseUrl + "marketdata/query";
            _httpClient = httpClientFactory.GetHttpClient<MarketDataRequest, MarketDataResponse>(url);
            // A background thread, so it does not keep the process alive when the app ends.
            _assetRequestProcessingThread = new Thread(ProcessPriceRequestQueue) { IsBackground = true };
            _assetRequestProcessingThread.Start();
        }

        public IMarketDataServiceStats Stats => _stats;

        public void SuspendRequests()
        {
            // Only blocks the loop at its next Wait. A batch already past that point is still
            // sent.
            _batchingSuspensionLock.Reset();
        }

        public void ResumeRequests()
        {
            // Releases the loop if it is waiting, and the next batch then includes everything
            // queued during the suspension.
            _batchingSuspensionLock.Set();
        }

        /// <summary>
        /// The returned task completes only after the background loop has sent the batch containing
        /// this request and the response has been handled. The caller's thread does not block.
        /// </summary>
        public Task<List<PricePoint>> GetPrices(string assetCode, DateTime dateFrom, DateTime dateTo)
        {
            var taskSource = new TaskCompletionSource<List<PricePoint>>();
            var assetPriceRequest = new AssetPriceRequest(assetCode, dateFrom, dateTo, taskSource);
            _requestsQueue.TryAdd(assetPriceRequest);
            return taskSource.Task;
        }

        /// <summary>
        /// Live requests leave From and To at DateTime.MinValue, which is what ToString shows for
        /// them.
        /// </summary>
        public Task<List<PricePoint>> GetLivePrice(string assetCode)
        {
            var taskSource = new TaskCompletionSource<List<PricePoint>>();
            var assetPriceRequest = new AssetPriceRequest(assetCode, taskSource);
            _requestsQueue.TryAdd(assetPriceRequest);
            return taskSource.Task;
        }

        /// <summary>
        /// Pairs one caller's query with the completion source that hands that caller its result.
        /// Several of these can share a single HTTP post.
        /// </summary>
        private class AssetPriceRequest
        {
            public AssetPriceRequest(string assetCode, DateTime from, DateTime to, TaskCompletionSource<List<PricePoint>> task)
            {
                AssetCode = assetCode;
                From = from;
                To = to;
                Task = task;
            }

            public AssetPriceRequest(string assetCode, TaskCompletionSource<List<PricePoint>> task)
            {
                AssetCode = assetCode;
                Task = task;
                Live = true;
            }

            public string AssetCode { get; }
            public DateTime From { get; }
            public DateTime To { get; }
            public bool Live { get; set; }

            /// <summary>
            /// TrySetResult returns false instead of throwing when the task is already finished, so
            /// a second completion is ignored.
            /// </summary>
            public void SetResult(List<PricePoint> result)
            {
                try
                {
                    Task.TrySetResult(result);
                }
                catch (Exception)
                {
                    // The explicit name is passed as memberName in place of the CallerMemberName
                    // value.
                    Log.Error("Failed to set result for " + AssetCode + " request", nameof(SetResult));
                }
            }

            /// <summary>
            /// With no exception given, it fails the task with a generic message naming the asset.
            /// CompleteTasks relies on this when the response has no usable data for that asset.
            /// </summary>
            public void SetError(Exception e = null)
            {
                try
                {
                    var setException = e ?? new Exception("Failed to get data for " + AssetCode);
                    Task.TrySetException(setException);
                }
                catch (Exception)
                {
                    Log.Error("Failed to fail task for " + AssetCode + " request", nameof(SetError));
                }
            }

            /// <summary>
            /// Private, so only this class can complete the caller's task.
            /// </summary>
            private TaskCompletionSource<List<PricePoint>> Task { get; }

            public override string ToString()
            {
                return $"AssetRequest: {AssetCode}, IsLive={Live}, From={From.ToUserDate()}, To={To.ToUserDate()}, CurrentTaskStatus={Task.Task.Status}";
            }
        }

        private void ProcessPriceRequestQueue()
        {
            while (true)
            {
                try
                {
                    var requestsBatch = new List<AssetPriceRequest>();
                    // Blocks until at least one request exists, so the thread sleeps rather than
                    // spins while the queue is empty.
                    var first = _requestsQueue.Take();
                    requestsBatch.Add(first);
                    // Captured before the wait so the log can say both that the loop is suspending
                    // and, afterwards, that it resumed.
                    var suspended = !_batchingSuspensionLock.IsSet;
                    if (suspended)
                    {
                        Log.Info("Web request batching for market data is activated. Will suspend",
                            nameof(ProcessPriceRequestQueue));
                    }
                    // if suspended, waits until un-suspended
                    _batchingSuspensionLock.Wait(); 
                    
                    // Holds one slot for the rest of this iteration; the finally releases it.
                    // Dispatching and the pause below therefore count against the same limit as
                    // the posts.
                    _semaphore.Wait();
              
                    if (suspended)
                    {
                        Log.Info("Web request batching for market data is activated. Now unsuspended",
                            nameof(ProcessPriceRequestQueue));
                    }
                    
                    // Only this thread removes items, so when Count is above zero the Take here
                    // returns without blocking.
                    while (_requestsQueue.Count > 0)
                    {
                        var next = _requestsQueue.Take();
                        requestsBatch.Add(next);
                    }

                    var requests = BuildRequest(requestsBatch);
                    Log.Info($"Batched {requestsBatch.Count} requests ", nameof(ProcessPriceRequestQueue));
                    foreach (var tuple in requests)
                    {
                        // SendMarketDataRequest is async void, so the loop does not wait for the
                        // post. Each call returns at its first await, normally the semaphore wait.
                        SendMarketDataRequest(tuple.Item1, tuple.Item2);
                    }

                    // During this pause the loop still holds its slot, so at most ProcessorCount -
                    // 1 posts run at once in that time. New requests keep collecting for the next
                    // batch.
                    Thread.Sleep(300);

                }
                catch (Exception)
                {
                    // The exception is logged and the while loop continues with the next batch, so
                    // the thread keeps running.
                    Log.Error("Exception in PriceProcessing thread", nameof(ProcessPriceRequestQueue));
                }
                finally
                {
                    _semaphore.Release();
                }
            }
        }

        /// <summary>
        /// Either branch settles the tasks for every request in requests: CompleteTasks on success,
        /// FailTasks with the caught exception on failure.
        /// </summary>
        private async void SendMarketDataRequest(MarketDataRequest request, List<AssetPriceRequest> requests)
        {
            var assetsString = request.AssetRequests.Select(x => x.Code).JoinStrings(",");
            try
            {
                // Counts this post as waiting until it gets a semaphore slot, then moves it to the
                // started count.
                _stats.AddWaiting();
                await _semaphore.WaitAsync();
                _stats.RemoveWaiting();
                var stopwatch = Stopwatch.StartNew();
                _stats.StartRequest();
                var response = await _httpClient.Post(request);
                stopwatch.Stop();
                // Elapsed time is truncated to whole milliseconds for the stats.
                _stats.AddSuccessfulRequest((int) stopwatch.ElapsedMilliseconds);
                Log.Info(
                    $"REMOTE CALL: Got {response.Results?.Length} results in {stopwatch.ElapsedMilliseconds}ms for {assetsString}",
                    nameof(SendMarketDataRequest));
                // If anything inside throws, the catch below fails the rest. Tasks already
                // completed ignore that, because TrySetException returns false for them.
                CompleteTasks(requests, response);
            }
            catch (Exception e)
            {
                _stats.AddFailedRequest();
                Log.Error($"REMOTE CALL: Error getting prices for {assetsString}, {e.Message}\n{e.StackTrace}",
                    e, nameof(SendMarketDataRequest));
                // Every caller in the group sees the same exception, including requests for other
                // assets in the same post.
                FailTasks(requests, e);
            }
            finally
            {
                _semaphore.Release();
            }
        }


        /// <summary>
        /// Indexes results by asset code, where the last result wins for a repeated code and
        /// results with a null code are dropped. Each request is then matched to its asset's result
        /// by its own code. A historical result with an empty array still completes with an empty
        /// list rather than an error.
        /// </summary>
        private void CompleteTasks(List<AssetPriceRequest> requests, MarketDataResponse response)
        {
            var responsesByAsset = new Dictionary<string, AssetResult>();
            if (response.Results != null)
            {
                foreach (var assetResult in response.Results.Where(x => x.AssetCode != null))
                {
                    responsesByAsset[assetResult.AssetCode] = assetResult;
                }
            }

            foreach (var assetPriceRequest in requests)
            {
                if (responsesByAsset.TryGetValue(assetPriceRequest.AssetCode, out var assetResult))
                {
                    var prices = new List<PricePoint>();
                    if (assetPriceRequest.Live && assetResult.LivePrice != null)
                    {
                        // Date is today's midnight and PriceDate is the quote time in local time.
                        // PricePoint.IsLive is therefore true for a quote at 14:30 today, and
                        // false for a quote from yesterday.
                        prices.Add(new PricePoint(assetResult.LivePrice.Price, DateTime.Today,
                            assetResult.LivePrice.Time.ToUtcTime().ToLocalTime()));
                        assetPriceRequest.SetResult(prices);
                        continue;
                    }
                    if (!assetPriceRequest.Live && assetResult.HistoricalPrices != null)
                    {
                        for (var i = 0; i < assetResult.HistoricalPrices.Length; i++)
                        {
                            var historicalPrice = assetResult.HistoricalPrices[i];
                            // Both dates are parsed from the server's common date strings, so for
                            // a normal historical point IsLive is false unless PriceDate is a
                            // later day than Date.
                            prices.Add(new PricePoint(historicalPrice.Price,
                                historicalPrice.Date.FromCommonDateString(), historicalPrice.PriceDate.FromCommonDateString()));
                        }

                        assetPriceRequest.SetResult(prices);
                        continue;
                    }
                }

                {
                    // Reached when the asset has no result, or when the part this request needs is
                    // null, for example a live request whose LivePrice is null.
                    var assetResultDetails = responsesByAsset.TryGetValue(assetPriceRequest.AssetCode, out assetResult)
                        ? $"Result for {assetResult.AssetCode}: LivePrice={assetResult.LivePrice?.Price}, historical prices = {assetResult.HistoricalPrices?.Length}"
                        : "No result for asset in response";
                    Log.Error($"Setting error for request {assetPriceRequest}. Response details: {assetResultDetails}", nameof(CompleteTasks));
                    assetPriceRequest.SetError();
                }
            }
        }

        /// <summary>
        /// A separate try for each request, so one failure does not leave later tasks unfinished.
        /// </summary>
        private void FailTasks(List<AssetPriceRequest> requests, Exception e)
        {
            foreach (var assetPriceRequest in requests)
            {
                try
                {
                    assetPriceRequest.SetError(e);
                }
                catch (Exception ex)
                {
                    Log.Error("Unexpected exception in setting exception result. Handling, as we must complete all remaining tasks", ex, nameof(FailTasks));
                }
            }
        }

        /// <summary>
        /// Splits a batch into up to two posts: one listing each distinct live asset, and one
        /// giving each historical asset a merged date range. Every request in a group is paired
        /// with the whole post. A request may therefore receive more days than it asked for:
        /// requests for the 1st–5th and the 3rd–10th both get the 1st–10th.
        /// </summary>
        private Tuple<MarketDataRequest, List<AssetPriceRequest>>[] BuildRequest(List<AssetPriceRequest> requests)
        {
            var listTuple = new List<Tuple<MarketDataRequest, List<AssetPriceRequest>>>();
            var currentLiveRequests = new List<AssetPriceRequest>();
            var currentDeltaRequests = new List<AssetPriceRequest>();
            // Repeated live requests for one code send a single AssetRequest, and CompleteTasks
            // gives each of them the same price.
            var liveAssets = new HashSet<string>();
            var deltaAssets = new Dictionary<string, Tuple<DateTime, DateTime>>();
            foreach (var request in requests)
            {
                if (request.Live)
                {
                    liveAssets.Add(request.AssetCode);
                    currentLiveRequests.Add(request);
                }
                else
                {
                    if (deltaAssets.TryGetValue(request.AssetCode, out var range))
                    {
                        // Widens the stored range to cover this request too, its end capped at
                        // yesterday as well. For example, 1st–5th merged with 3rd–10th gives 1st–10th.
                        deltaAssets[request.AssetCode] =
                            new Tuple<DateTime, DateTime>(range.Item1.OrEarlier(request.From),
                                range.Item2.OrLater(request.To.NoLaterThanYesterday()));
                    }
                    else
                    {
                        deltaAssets[request.AssetCode] =
                            new Tuple<DateTime, DateTime>(request.From, request.To.NoLaterThanYesterday());
                    }

                    currentDeltaRequests.Add(request);
                }
            }

            if (currentLiveRequests.Any())
            {
                // All live assets in the batch share this one post, with IncludeLive set for each.
                var marketDataRequest = new MarketDataRequest()
                {
                    InstallationId = _sessionService.InstallationId,
                    AssetRequests = liveAssets
                        .Select(x => new AssetRequest() { Code = x, IncludeLive = true }).ToArray(),
                };
                listTuple.Add(new Tuple<MarketDataRequest, List<AssetPriceRequest>>(marketDataRequest,
                    currentLiveRequests));
            }

            if (deltaAssets.Any())
            {
                // One entry for each distinct historical asset, with dates formatted as common
                // date strings from the merged range.
                var marketDataRequest = new MarketDataRequest()
                {
                    InstallationId = _sessionService.InstallationId,
                    AssetRequests = deltaAssets.Select(x => new AssetRequest()
                    {
                        Code = x.Key,
                        FromDate = x.Value.Item1.ToCommonDateString(),
                        ToDate = x.Value.Item2.ToCommonDateString()
                    })
                        .ToArray()
                };
                listTuple.Add(new Tuple<MarketDataRequest, List<AssetPriceRequest>>(marketDataRequest,
                    currentDeltaRequests));
            }

            // The live post, when present, comes first, so it is sent before the historical one.
            return listTuple.ToArray();
        }
    }
}
