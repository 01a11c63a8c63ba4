// Stand-in for Plugin.StoreReview (the device's store review; not served here): nothing is shown,
// each request is recorded for a test to read.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.StoreReview
{
    public interface IStoreReview
    {
        Task RequestReview(bool testMode);
        void OpenStoreListing(string appId);
    }

    public static class CrossStoreReview
    {
        static readonly object Gate = new object();
        static readonly List<bool> Reviews = new List<bool>();
        static readonly List<string> Listings = new List<string>();

        public static bool IsSupported => true;

        public static IStoreReview Current { get; } = new HeadlessStoreReview();

        /// <summary>Each RequestReview call's testMode, in order.</summary>
        public static IReadOnlyList<bool> ReviewRequests
        {
            get { lock (Gate) return Reviews.ToArray(); }
        }

        /// <summary>The app ids OpenStoreListing was asked to open, in order.</summary>
        public static IReadOnlyList<string> OpenedStoreListings
        {
            get { lock (Gate) return Listings.ToArray(); }
        }

        public static void ClearForTest()
        {
            lock (Gate)
            {
                Reviews.Clear();
                Listings.Clear();
            }
        }

        sealed class HeadlessStoreReview : IStoreReview
        {
            public Task RequestReview(bool testMode)
            {
                lock (Gate)
                    Reviews.Add(testMode);
                return Task.CompletedTask;
            }

            public void OpenStoreListing(string appId)
            {
                lock (Gate)
                    Listings.Add(appId);
            }
        }
    }
}
