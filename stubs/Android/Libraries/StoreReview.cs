// Stand-in for Plugin.StoreReview: the in-app review request is recorded in Host.Records ("store review requested") and
// answers that it is done, with nothing shown; the store pages open as a phone with no store app would (market: fails, the
// web page's VIEW intent is recorded).
using StandIn;

namespace Plugin.StoreReview
{
    public enum ReviewStatus { Error = 0, Succeeded = 1, Canceled = 2 }

    public interface IStoreReview
    {
        Task<ReviewStatus> RequestReview(bool testMode);
    }

    public static class CrossStoreReview
    {
        private static readonly IStoreReview Implementation = new StoreReviewImplementation();
        public static IStoreReview Current => Implementation;
    }

    internal sealed class StoreReviewImplementation : IStoreReview
    {
        public Task<ReviewStatus> RequestReview(bool testMode)
        {
            Host.Record("store review requested");
            return Task.FromResult(ReviewStatus.Succeeded);
        }
    }
}
