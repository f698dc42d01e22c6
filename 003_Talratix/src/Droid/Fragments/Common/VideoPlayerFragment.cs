/*
 * Plays an HLS stream full screen from a manifest URL passed through NewInstance, with a close
 * button that pops the back stack. A new player is built in OnStart and released in OnStop.
 * ReleasePlayer saves the position, window index and play-when-ready flag, and the next OnStart
 * seeks back to them, so playback resumes where it stopped. A nested listener shows the loading
 * bar while buffering and hides it when ready.
 */
using System;
using System.Text;
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Source.Hls;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.UI;
using Com.Google.Android.Exoplayer2.Upstream;
using Serilog;

namespace Talratix.Droid.Fragments.Common
{
	class VideoPlayerFragment : BaseFullScreenDialogFragment
	{
		public const string TAG = nameof(VideoPlayerFragment);
		private const string HlsManifestUrlKey = "HlsManifestUrlKey";

		string _hlsManifestUrl;
		PlayerView _videoPlayer;
		/// <summary>
		/// These defaults make the first start begin at window 0, position 0, and play as soon as
		/// it is ready.
		/// </summary>
		bool _playWhenReady = true;
		SimpleExoPlayer _player;
		ProgressBar _loadingBar;
		int _currentWindow = 0;
		long _playbackPosition = 0;

		protected override bool ActionBarVisible => false;

		public static VideoPlayerFragment NewInstance(string hlsManifestUrl)
		{
			var args = new Bundle();
			args.PutString(HlsManifestUrlKey, hlsManifestUrl);

			var fragment = new VideoPlayerFragment()
			{
				Arguments = args
			};

			return fragment;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			_hlsManifestUrl = Arguments.GetString(HlsManifestUrlKey);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var rootView = inflater.Inflate(Resource.Layout.fullscreen_video_player_view, container, false);
			_videoPlayer = rootView.FindViewById<PlayerView>(Resource.Id.video_player_view);
			_loadingBar = rootView.FindViewById<ProgressBar>(Resource.Id.loading_indicator);

			var closeButton = rootView.FindViewById<ImageButton>(Resource.Id.close_button);
			closeButton.Click += (sender, args) => FragmentController.PopBackStack();

			return rootView;
		}

		public override void OnStart()
		{
			base.OnStart();

			// The same bandwidth meter feeds both adaptive track selection and the HTTP data
			// source, so measured throughput guides the choice of quality.
			var bandwidthMeter = new DefaultBandwidthMeter();
			var videoTrackSelectionFactory = new AdaptiveTrackSelection.Factory(bandwidthMeter);
			_player = ExoPlayerFactory.NewSimpleInstance(new DefaultRenderersFactory(Context), new DefaultTrackSelector(videoTrackSelectionFactory), new DefaultLoadControl());
			_videoPlayer.Player = _player;

			var dataSourceFactory = new DefaultHttpDataSourceFactory(AppContext.PlatformApp.GetUserAgent(), bandwidthMeter);
			var mediaSource = new HlsMediaSource(Android.Net.Uri.Parse(_hlsManifestUrl), dataSourceFactory, new Handler(), null);

			_player.PlayWhenReady = _playWhenReady;
			_player.AddListener(new PlayerEventListener(_loadingBar));
			// Seeking before Prepare, with both reset flags false, keeps the restored position
			// instead of starting over.
			_player.SeekTo(_currentWindow, _playbackPosition);
			_player.Prepare(mediaSource, false, false);
		}

		public override void OnStop()
		{
			base.OnStop();

			ReleasePlayer();
		}

		/// <summary>
		/// Does nothing when no player exists. Otherwise it saves the playback state before
		/// stopping and releasing, then clears the field so OnStart builds a fresh player.
		/// </summary>
		private void ReleasePlayer()
		{
			if (_player != null)
			{
				_playbackPosition = _player.CurrentPosition;
				_currentWindow = _player.CurrentWindowIndex;
				_playWhenReady = _player.PlayWhenReady;
				_player.Stop(false);
				_player.Release();
				_player = null;
			}
		}

		private class PlayerEventListener : Java.Lang.Object, IPlayerEventListener
		{
			readonly ProgressBar _loadingBar;

			public PlayerEventListener(ProgressBar loadingBar)
			{
				_loadingBar = loadingBar;
			}

			public void OnLoadingChanged(bool isLoading)
			{
			}

			public void OnPlaybackParametersChanged(PlaybackParameters playbackParameters)
			{
			}

			public void OnPlayerError(ExoPlaybackException exception)
			{
				Log.Error(exception, "Video Playback exception:");
			}

			/// <summary>
			/// Only the buffering and ready states change the loading bar; idle and ended states
			/// leave it as it was.
			/// </summary>
			public void OnPlayerStateChanged(bool playWhenReady, int playbackState)
			{
				switch (playbackState)
				{
					case Player.StateBuffering:
						_loadingBar.Show();
						break;
					case Player.StateReady:
						_loadingBar.Hide();
						break;
				}
			}

			public void OnPositionDiscontinuity(int reason)
			{
			}

			public void OnRepeatModeChanged(int repeatMode)
			{
			}

			public void OnSeekProcessed()
			{
			}

			public void OnShuffleModeEnabledChanged(bool shuffleModeEnabled)
			{
			}

			public void OnTimelineChanged(Timeline timeline, Java.Lang.Object manifest, int reason)
			{
			}

			public void OnTracksChanged(TrackGroupArray trackGroups, TrackSelectionArray trackSelections)
			{
			}
		}
	}
}
