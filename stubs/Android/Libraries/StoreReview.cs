// Stand-in for Plugin.StoreReview: the in-app review request is recorded in Host.Records ("store review requested") and
// answers that it is done, with nothing shown; the store pages open as a phone with no store app would (market: fails, the
// web page's VIEW intent is recorded).
using Android.Content;
using StandIn;

namespace Plugin.StoreReview
{
    public enum ReviewStatus { Error = 0, Succeeded = 1, Canceled = 2 }

    public interface IStoreReview
    {
        void OpenStoreListing(string appId);
        void OpenStoreReviewPage(string appId);
        Task<ReviewStatus> RequestReview(bool testMode);
    }

    public static class CrossStoreReview
    {
        private static readonly IStoreReview Implementation = new StoreReviewImplementation();
        public static bool IsSupported => true;
        public static IStoreReview Current => Implementation;
    }

    internal sealed class StoreReviewImplementation : IStoreReview
    {
        public void OpenStoreListing(string appId) => Open(appId);
        public void OpenStoreReviewPage(string appId) => Open(appId);

        private static void Open(string appId)
        {
            try
            {
                Host.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appId)).AddFlags(ActivityFlags.NewTask), Host.Application);
            }
            catch (ActivityNotFoundException)
            {
                Host.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + appId)).AddFlags(ActivityFlags.NewTask), Host.Application);
            }
        }

        public Task<ReviewStatus> RequestReview(bool testMode)
        {
            Host.Record("store review requested");
            return Task.FromResult(ReviewStatus.Succeeded);
        }
    }
}
