/*
 * Counts price requests and their outcomes using Interlocked operations and exposes the counts as
 * read-only properties. It also reports an average time for successful requests and both the
 * current and the peak number of waiting requests. Waiting returns to its earlier level only when
 * each AddWaiting is matched by a RemoveWaiting.
 */
using System;
using System.Threading;

namespace ValtaVik.Services.MarketDataService
{
    public class MarketDataServiceStats : IMarketDataServiceStats
    {
        private int _requestsSent;
        private int _successfulRequests;
        private int _failedRequests;
        /// <summary>
        /// Sum of milliseconds over successful requests only. Failed requests add no time.
        /// </summary>
        private long _totalTime;
        private int _waitingCount;
        private int _maxWaitingCount;

        public void StartRequest()
        {
            Interlocked.Increment(ref _requestsSent);
        }

        public void AddFailedRequest()
        {
            Interlocked.Increment(ref _failedRequests);
        }

        public void AddSuccessfulRequest(int milliseconds)
        {
            Interlocked.Add(ref _totalTime, milliseconds);
            Interlocked.Increment(ref _successfulRequests);
        }

        public void AddWaiting()
        {
            Interlocked.Increment(ref _waitingCount);
            _maxWaitingCount = Math.Max(_maxWaitingCount, _waitingCount);
        }

        public void RemoveWaiting()
        {
            Interlocked.Decrement(ref _waitingCount);
        }

        public int RequestsSent => _requestsSent;

        public int SuccessfulRequests => _successfulRequests;

        public int FailedRequests => _failedRequests;

        /// <summary>
        /// Integer division of total time by the number of successes. For example, 250 ms over 2
        /// successes gives 125, and zero successes gives 0 instead of dividing by zero.
        /// </summary>
        public int AverageTimeMs =>
            _successfulRequests == 0 ? 0 : (int) (_totalTime / _successfulRequests);

        public int Waiting => _waitingCount;

        public int MaxWaitingCount => _maxWaitingCount;
    }
}
