using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using RtspClientSharp;
using Talratix.ViewModel.AppInterface.ControlPanel;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views.VideoDisplay
{
    /// <summary>
    /// Control-panel video element: the button starts and stops the RTSP stream named by the view
    /// model; a spinner shows while connecting.
    /// </summary>
    internal class VideoDisplayView : FrameLayout
    {
        private ProgressBar _connectingIndicator;
        private ImageButton _playerButton;
        private CancellationTokenSource _playCts;

        public RTSPPlayerState State { get; private set; } = RTSPPlayerState.Stopped;

        public VideoDisplayVM ViewModel { get; set; }

        public VideoDisplayView(Context context) : base(context)
        {
        }

        public VideoDisplayView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void Initialize()
        {
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.control_panel_video_display, this, true);
            _connectingIndicator = FindViewById<ProgressBar>(Resource.Id.control_panel_video_display_connecting_indicator);
            _playerButton = FindViewById<ImageButton>(Resource.Id.control_panel_video_display_playerButton);
            _playerButton.Click += PlayerButtonOnClick;
            SetState(RTSPPlayerState.Stopped);
        }

        private void PlayerButtonOnClick(object sender, EventArgs e)
        {
            if (State == RTSPPlayerState.Stopped)
            {
                PlayAsync().FireAndForget();
            }
            else if (State != RTSPPlayerState.Stopping)
            {
                Stop();
            }
        }

        private async Task PlayAsync()
        {
            SetState(RTSPPlayerState.Connecting);
            _playCts = new CancellationTokenSource();
            var ctoken = _playCts.Token;
            try
            {
                // Null means the stream cannot be reached (no URL or no bridge).
                var connectionParameters = await ViewModel.GetRTSPConnectionParameters(ctoken);
                if (connectionParameters != null)
                {
                    using (var client = new RtspClient(connectionParameters))
                    {
                        await client.ConnectAsync(ctoken);
                        SetState(RTSPPlayerState.Playing);
                        await client.ReceiveAsync(ctoken);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
            }

            SetState(RTSPPlayerState.Stopped);
        }

        private void Stop()
        {
            SetState(RTSPPlayerState.Stopping);
            _playCts?.Cancel();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // A stream left running would keep its connection open after the page has gone.
            _playCts?.Cancel();
        }

        private void SetState(RTSPPlayerState state)
        {
            State = state;
            var busy = state == RTSPPlayerState.Connecting || state == RTSPPlayerState.Stopping;
            _connectingIndicator.Visibility = busy ? ViewStates.Visible : ViewStates.Gone;
            _playerButton.SetImageResource(state == RTSPPlayerState.Stopped ? Resource.Drawable.cp_icon_play_arrow : Resource.Drawable.cp_icon_stop);
        }
    }
}
