// Stand-in for the Android-only image and video libraries the app binds: Glide (Com.Bumptech.Glide: a request
// records its source and options and sets the fallback image on its target; no image is fetched), ExoPlayer
// (Com.Google.Android.Exoplayer2: a player keeps its state, nothing plays), Drawabletoolbox
// (Top.Defaults.Drawabletoolbox: builds a drawable holding its settings) and CircularProgressBar.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Com.Bumptech.Glide.Load
{
    public interface ITransformation : IJavaObject { }
    public interface IKey : IJavaObject { }
}
namespace Com.Bumptech.Glide.Load.Resource.Bitmap
{
    public class BitmapTransformation : Java.Lang.Object, Com.Bumptech.Glide.Load.ITransformation { }
    public class CircleCrop : BitmapTransformation { public CircleCrop() { } public CircleCrop(Context c) { } }
    public class CenterCrop : BitmapTransformation { }
    public class RoundedCorners : BitmapTransformation { public RoundedCorners(int r) { } }
}
namespace Com.Bumptech.Glide.Load.Resource.Drawable
{
    public class DrawableTransitionOptions : Java.Lang.Object { public static DrawableTransitionOptions WithCrossFade() => new DrawableTransitionOptions(); }
}
namespace Com.Bumptech.Glide.Load.Model
{
    public class LazyHeaders : Java.Lang.Object
    {
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        public class Builder : Java.Lang.Object
        {
            readonly LazyHeaders _h = new();
            public Builder AddHeader(string key, string value) { _h.Headers[key] = value; return this; }
            public LazyHeaders Build() => _h;
        }
    }
    public class GlideUrl : Java.Lang.Object
    {
        public GlideUrl(string url) { Url = url; }
        public GlideUrl(string url, LazyHeaders headers) { Url = url; Headers = headers; }
        public string Url { get; }
        public LazyHeaders Headers { get; }
        public override string ToString() => Url;
    }
}
namespace Com.Bumptech.Glide.Request
{
    public class BaseRequestOptions : Java.Lang.Object { }
    public class RequestOptions : BaseRequestOptions
    {
        public Com.Bumptech.Glide.Load.ITransformation[] Transformations { get; private set; }
        public int FallbackId { get; private set; }
        public int PlaceholderId { get; private set; }
        public int ErrorId { get; private set; }
        public RequestOptions Transforms(params Com.Bumptech.Glide.Load.ITransformation[] t) { Transformations = t; return this; }
        public RequestOptions Transform(Com.Bumptech.Glide.Load.ITransformation t) { Transformations = new[] { t }; return this; }
        public RequestOptions Fallback(int resId) { FallbackId = resId; return this; }
        public RequestOptions Placeholder(int resId) { PlaceholderId = resId; return this; }
        public RequestOptions Error(int resId) { ErrorId = resId; return this; }
        /// <summary>
        /// Both return the options unchanged, unlike Glide, which adds the crop transformation;
        /// CircleCropTransform likewise carries no transformation.
        /// </summary>
        public RequestOptions CircleCrop() => this;
        public RequestOptions CenterCrop() => this;
        public static RequestOptions CircleCropTransform() => new RequestOptions();
    }
    public interface IRequestListener : IJavaObject { }
}
namespace Com.Bumptech.Glide.Request.Target
{
    public interface ITarget : IJavaObject { }
    public class ImageViewTarget : Java.Lang.Object, ITarget { public ImageViewTarget(ImageView v) { View = v; } public ImageView View { get; } }
    public abstract class SimpleTarget : Java.Lang.Object, ITarget { }
    public abstract class CustomTarget : Java.Lang.Object, ITarget { }
}
namespace Com.Bumptech.Glide
{
    using Com.Bumptech.Glide.Request;
    public class Glide : Java.Lang.Object
    {
        public static RequestManager With(Context context) => new RequestManager();
        public static RequestManager With(Android.Views.View view) => new RequestManager();
        public static RequestManager With(Android.Support.V4.App.Fragment fragment) => new RequestManager();
        public static Glide Get(Context context) => new Glide();
        /// <summary>
        /// Does nothing in this stub, unlike Glide, which empties its memory cache.
        /// </summary>
        public void ClearMemory() { }
    }
    public class RequestManager : Java.Lang.Object
    {
        public RequestBuilder Load(string url) => new RequestBuilder(url);
        public RequestBuilder Load(Android.Net.Uri uri) => new RequestBuilder(uri);
        public RequestBuilder Load(Java.Lang.Object model) => new RequestBuilder(model);
        public RequestBuilder Load(int resId) => new RequestBuilder(resId);
        public RequestBuilder AsBitmap() => new RequestBuilder(null);
        /// <summary>
        /// Does nothing in this stub, unlike Glide, which cancels the view's pending load and frees
        /// its resources.
        /// </summary>
        public void Clear(Android.Views.View view) { }
    }
    /// <summary>Records what is to be shown; the image itself is never fetched here, so the target gets the fallback.</summary>
    public class RequestBuilder : Java.Lang.Object
    {
        internal RequestBuilder(object model) { Model = model; }
        public object Model { get; }
        public RequestOptions Options { get; private set; } = new RequestOptions();
        public RequestBuilder Apply(BaseRequestOptions options) { if (options is RequestOptions o) Options = o; return this; }
        /// <summary>
        /// These three return the builder unchanged, so no thumbnail, transition or listener ever
        /// takes effect, as they would in Glide.
        /// </summary>
        public RequestBuilder Thumbnail(float sizeMultiplier) => this;
        public RequestBuilder Transition(Java.Lang.Object t) => this;
        public RequestBuilder Listener(IRequestListener l) => this;
        public RequestBuilder Load(string url) => new RequestBuilder(url) { Options = Options };
        /// <summary>
        /// Only the fallback, or else the placeholder, is shown; the error image is never used,
        /// since no load ever fails here.
        /// </summary>
        public Com.Bumptech.Glide.Request.Target.ITarget Into(ImageView view)
        {
            var fallback = Options.FallbackId != 0 ? Options.FallbackId : Options.PlaceholderId;
            if (fallback != 0) view.SetImageResource(fallback);
            view.Tag = new Java.Lang.String(Model?.ToString() ?? "");
            return new Com.Bumptech.Glide.Request.Target.ImageViewTarget(view);
        }
        public Com.Bumptech.Glide.Request.Target.ITarget Into(Com.Bumptech.Glide.Request.Target.ITarget target) => target;
    }
}

namespace Com.Google.Android.Exoplayer2
{
    public class PlaybackParameters : Java.Lang.Object { }
    public class Timeline : Java.Lang.Object { }
    public class ExoPlaybackException : Java.Lang.Exception { public ExoPlaybackException(string m) : base(m) { } }
    public interface IRenderersFactory : IJavaObject { }
    public interface ILoadControl : IJavaObject { }
    public class DefaultRenderersFactory : Java.Lang.Object, IRenderersFactory { public DefaultRenderersFactory(global::Android.Content.Context c) { } }
    public class DefaultLoadControl : Java.Lang.Object, ILoadControl { }
    public interface IPlayer : IJavaObject { }
    public interface IPlayerEventListener : IJavaObject
    {
        void OnLoadingChanged(bool isLoading);
        void OnPlaybackParametersChanged(PlaybackParameters playbackParameters);
        void OnPlayerError(ExoPlaybackException exception);
        void OnPlayerStateChanged(bool playWhenReady, int playbackState);
        void OnPositionDiscontinuity(int reason);
        void OnRepeatModeChanged(int repeatMode);
        void OnSeekProcessed();
        void OnShuffleModeEnabledChanged(bool shuffleModeEnabled);
        void OnTimelineChanged(Timeline timeline, Java.Lang.Object manifest, int reason);
        void OnTracksChanged(Com.Google.Android.Exoplayer2.Source.TrackGroupArray trackGroups, Com.Google.Android.Exoplayer2.Trackselection.TrackSelectionArray trackSelections);
    }
    public static class Player { public const int StateIdle = 1, StateBuffering = 2, StateReady = 3, StateEnded = 4; }
    /// <summary>Keeps the player's state; listeners hear state changes when the host raises them.</summary>
    public class SimpleExoPlayer : Java.Lang.Object, IPlayer
    {
        readonly List<IPlayerEventListener> _listeners = new();
        public bool PlayWhenReady { get; set; }
        public long CurrentPosition { get; private set; }
        public int CurrentWindowIndex { get; private set; }
        public int PlaybackState { get; private set; } = Player.StateIdle;
        public Com.Google.Android.Exoplayer2.Source.IMediaSource MediaSource { get; private set; }
        public void Prepare(Com.Google.Android.Exoplayer2.Source.IMediaSource source) => Prepare(source, true, true);
        /// <summary>
        /// resetState is ignored, and the player only ever reaches buffering here; ExoPlayer moves
        /// on to ready by itself, while this stub needs the host to call Raise.
        /// </summary>
        public void Prepare(Com.Google.Android.Exoplayer2.Source.IMediaSource source, bool resetPosition, bool resetState) { MediaSource = source; if (resetPosition) CurrentPosition = 0; Raise(Player.StateBuffering); }
        public void AddListener(IPlayerEventListener l) => _listeners.Add(l);
        public void RemoveListener(IPlayerEventListener l) => _listeners.Remove(l);
        public void SeekTo(int window, long position) { CurrentWindowIndex = window; CurrentPosition = position; }
        public void SeekTo(long position) => CurrentPosition = position;
        /// <summary>
        /// reset is ignored in this stub, so the media source and position stay, unlike ExoPlayer,
        /// which clears them when reset is true.
        /// </summary>
        public void Stop(bool reset) => Raise(Player.StateIdle);
        public void Stop() => Stop(false);
        /// <summary>
        /// Release only drops the listeners here; the state and media source stay as they were.
        /// </summary>
        public void Release() => _listeners.Clear();
        public void Raise(int state) { PlaybackState = state; foreach (var l in _listeners.ToArray()) l.OnPlayerStateChanged(PlayWhenReady, state); }
    }
    public static class ExoPlayerFactory
    {
        public static SimpleExoPlayer NewSimpleInstance(IRenderersFactory r, Com.Google.Android.Exoplayer2.Trackselection.ITrackSelector t, ILoadControl l) => new SimpleExoPlayer();
        public static SimpleExoPlayer NewSimpleInstance(global::Android.Content.Context c, Com.Google.Android.Exoplayer2.Trackselection.ITrackSelector t) => new SimpleExoPlayer();
    }
}
namespace Com.Google.Android.Exoplayer2.Source
{
    public interface IMediaSource : IJavaObject { }
    public class TrackGroupArray : Java.Lang.Object { }
}
namespace Com.Google.Android.Exoplayer2.Source.Hls
{
    public class HlsMediaSource : Java.Lang.Object, Com.Google.Android.Exoplayer2.Source.IMediaSource
    {
        /// <summary>
        /// Only the manifest URI is kept; the factory, handler and listener are ignored.
        /// </summary>
        public HlsMediaSource(global::Android.Net.Uri manifestUri, Com.Google.Android.Exoplayer2.Upstream.IDataSourceFactory factory, global::Android.OS.Handler handler, Java.Lang.Object listener) { ManifestUri = manifestUri; }
        public global::Android.Net.Uri ManifestUri { get; }
    }
}
namespace Com.Google.Android.Exoplayer2.Trackselection
{
    public interface ITrackSelector : IJavaObject { }
    public interface ITrackSelectionFactory : IJavaObject { }
    public class TrackSelectionArray : Java.Lang.Object { }
    public class DefaultTrackSelector : Java.Lang.Object, ITrackSelector { public DefaultTrackSelector() { } public DefaultTrackSelector(ITrackSelectionFactory f) { } }
    public class AdaptiveTrackSelection : Java.Lang.Object { public class Factory : Java.Lang.Object, ITrackSelectionFactory { public Factory() { } public Factory(Com.Google.Android.Exoplayer2.Upstream.IBandwidthMeter m) { } } }
}
namespace Com.Google.Android.Exoplayer2.Upstream
{
    public interface IBandwidthMeter : IJavaObject { }
    public interface ITransferListener : IJavaObject { }
    public interface IDataSourceFactory : IJavaObject { }
    public class DefaultBandwidthMeter : Java.Lang.Object, IBandwidthMeter, ITransferListener { }
    public class DefaultHttpDataSourceFactory : Java.Lang.Object, IDataSourceFactory
    {
        public DefaultHttpDataSourceFactory(string userAgent) { UserAgent = userAgent; }
        public DefaultHttpDataSourceFactory(string userAgent, ITransferListener listener) { UserAgent = userAgent; }
        public string UserAgent { get; }
    }
}
namespace Com.Google.Android.Exoplayer2.UI
{
    public class PlayerView : FrameLayout
    {
        public PlayerView(global::Android.Content.Context c) : base(c) { }
        public PlayerView(global::Android.Content.Context c, IAttributeSet a) : base(c, a) { }
        public Com.Google.Android.Exoplayer2.IPlayer Player { get; set; }
        public bool UseController { get; set; } = true;
    }
}

namespace Top.Defaults.Drawabletoolbox
{
    public class DrawableBuilder : Java.Lang.Object
    {
        readonly BuiltDrawable _d = new();
        public DrawableBuilder Rectangle() { _d.Shape = ShapeType.Rectangle; return this; }
        public DrawableBuilder Oval() { _d.Shape = ShapeType.Oval; return this; }
        public DrawableBuilder Ring() { _d.Shape = ShapeType.Ring; return this; }
        public DrawableBuilder Line() { _d.Shape = ShapeType.Line; return this; }
        public DrawableBuilder SolidColor(int color) { _d.SolidColor = color; return this; }
        public DrawableBuilder SolidColorStateList(Android.Content.Res.ColorStateList list) { _d.SolidColors = list; return this; }
        public DrawableBuilder StrokeColor(int color) { _d.StrokeColor = color; return this; }
        public DrawableBuilder StrokeWidth(int width) { _d.StrokeWidth = width; return this; }
        public DrawableBuilder CornerRadius(int radius) { _d.CornerRadius = radius; return this; }
        public DrawableBuilder Ripple(bool ripple) { _d.Ripple = ripple; return this; }
        public DrawableBuilder RippleColor(int color) { _d.RippleColor = color; return this; }
        public DrawableBuilder Size(int size) => Size(size, size);
        public DrawableBuilder Size(int width, int height) { _d.Width = width; _d.Height = height; return this; }
        /// <summary>
        /// Width, Height and Gradient return the builder unchanged, unlike the library, which
        /// applies them; only Size sets the drawable's size here.
        /// </summary>
        public DrawableBuilder Width(int w) => this;
        public DrawableBuilder Height(int h) => this;
        public DrawableBuilder Gradient() => this;
        public Drawable Build() => _d;
        public class BuiltDrawable : Drawable
        {
            public ShapeType Shape { get; set; }
            public int SolidColor { get; set; }
            public Android.Content.Res.ColorStateList SolidColors { get; set; }
            public int StrokeColor { get; set; }
            public int StrokeWidth { get; set; }
            public int CornerRadius { get; set; }
            public bool Ripple { get; set; }
            public int RippleColor { get; set; }
            public int Width { get; set; } = -1;
            public int Height { get; set; } = -1;
            public override int IntrinsicWidth => Width;
            public override int IntrinsicHeight => Height;
        }
    }
}

namespace MikhaelLopez.CircularProgressBarLib
{
    public class CircularProgressBar : Android.Views.View
    {
        public CircularProgressBar(Context c) : base(c) { }
        public CircularProgressBar(Context c, IAttributeSet a) : base(c, a) { }
        public float Progress { get; set; }
        public float ProgressMax { get; set; } = 100;
        public int Color { get; set; }
        public int BackgroundColor { get; set; }
        public float ProgressBarWidth { get; set; }
        public float BackgroundProgressBarWidth { get; set; }
        /// <summary>
        /// The progress is set at once, with no animation and no duration, unlike the library,
        /// which animates toward the new value.
        /// </summary>
        public void SetProgressWithAnimation(float progress) => Progress = progress;
        public void SetProgressWithAnimation(float progress, int duration) => Progress = progress;
    }
}
