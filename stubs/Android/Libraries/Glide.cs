// Stand-in for Bumptech.Glide of the Glide binding: a request records the image URL (or, with no URL, the
// error/placeholder drawable's name) on the target ImageView's ImageSource; nothing is downloaded.
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Bumptech.Glide.Request;
using StandIn;

namespace Bumptech.Glide
{
    public class Glide : Java.Lang.Object
    {
        public static RequestManager With(Context? context) => new();
        public static RequestManager With(Activity? activity) => new();
    }

    public class RequestManager : Java.Lang.Object
    {
        public RequestBuilder Load(string? url) => new(string.IsNullOrEmpty(url) ? null : url);
    }

    public class RequestBuilder : Java.Lang.Object
    {
        private readonly string? _source;
        private readonly RequestOptions _options = new();
        internal RequestBuilder(string? source) => _source = source;
        public RequestBuilder Apply(BaseRequestOptions? options) { if (options is RequestOptions o) _options.Merge(o); return this; }

        /// <summary>Shows the URL at once; a null or empty URL shows the error drawable, else the placeholder, as Glide does.</summary>
        public Request.Target.ViewTarget Into(ImageView? view)
        {
            if (view != null) view.ImageSource = _source ?? _options.ErrorName ?? _options.PlaceholderName;
            return new Request.Target.ViewTarget(view);
        }
    }
}

namespace Bumptech.Glide.Request
{
    public abstract class BaseRequestOptions : Java.Lang.Object { }

    public class RequestOptions : BaseRequestOptions
    {
        internal string? PlaceholderName { get; private set; }
        internal string? ErrorName { get; private set; }
        internal static string Name(int resourceId) => "@" + Res.KindOf(resourceId) + "/" + Res.Name(resourceId);

        public RequestOptions Placeholder(int resourceId) { PlaceholderName = Name(resourceId); return this; }
        public RequestOptions Error(int resourceId) { ErrorName = Name(resourceId); return this; }
        public RequestOptions CenterCrop() => this;
        public RequestOptions Clone() => new RequestOptions().Merge(this);

        internal RequestOptions Merge(RequestOptions other)
        {
            PlaceholderName = other.PlaceholderName ?? PlaceholderName;
            ErrorName = other.ErrorName ?? ErrorName;
            return this;
        }
    }
}

namespace Bumptech.Glide.Request.Target
{
    public class ViewTarget : Java.Lang.Object
    {
        public ViewTarget(View? view) => View = view;
        public View? View { get; }
    }
}
