/*
 * A start/stop switch for an app that shows the app's run status as the checked state and its
 * health as the track color and tooltip. Initialize loads four track colors once, and
 * UpdateHealthState picks among them later. SetDappStartStopSwitchState changes the checked state
 * through SetCheckedWithoutFiringCheckedChangeEvent. DAppStartStopToggled turns a user toggle into
 * a start or stop request through DAppRunner, based on the view model's current status.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Talratix.Droid.Common;
using Talratix.Model;
using Talratix.ViewModel;

namespace Talratix.Droid.Common
{
    internal class DAppStartStopSwitch : CloudSwitch
    {
        private ColorStateList _runningColor;
        private ColorStateList _attentionColor;
        private ColorStateList _errorColor;
        private ColorStateList _stoppedColor;

        public DAppStartStopSwitch(Context context) : this(context, null)
        {
        }

        public DAppStartStopSwitch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public DAppStartStopSwitch(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// The base class inflates this layout; Toggle is expected to exist before Initialize runs.
        /// </summary>
        protected override int ResourceLayout => Resource.Layout.view_daapstartstopswitch;

        public void Initialize()
        {
            Toggle.ThumbTintList = Context.GetColorStateList(Resource.Color.fontBlackColor);
            // With Src mode, the track is drawn in the tint color alone, so the color chosen in
            // UpdateHealthState replaces the track's own colors.
            Toggle.TrackTintMode = PorterDuff.Mode.Src;

            _runningColor = Context.GetColorStateList(Resource.Color.cloud_running);
            _attentionColor = Context.GetColorStateList(Resource.Color.cloud_starting);
            _errorColor = Context.GetColorStateList(Resource.Color.cloud_error);
            _stoppedColor = Context.GetColorStateList(Resource.Color.cloud_stopped);
        }

        public void SetDappStartStopSwitchState(AppStatus dAppStatus)
        {
            // Transitional states show their target position: Starting is shown on and Stopping is
            // shown off. Any value not listed throws ArgumentOutOfRangeException.
            switch (dAppStatus)
            {
                case AppStatus.Starting:
                case AppStatus.Started:
                    SetCheckedWithoutFiringCheckedChangeEvent(true);
                    break;
                case AppStatus.Stopping:
                case AppStatus.Stopped:
                    SetCheckedWithoutFiringCheckedChangeEvent(false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void UpdateHealthState(AppHealth dAppHealth)
        {
            // Every health value other than the three listed, including ones added later, falls
            // back to the ready tooltip and the stopped color.
            switch (dAppHealth)
            {
                case AppHealth.RUNNING:
                    this.SetTooltipText(I18N.String(I18N.CommonAppRunningTooltipText));
                    Toggle.TrackTintList = _runningColor;
                    break;
                case AppHealth.ATTENTION:
                    this.SetTooltipText(I18N.String(I18N.CommonAppAttentionTooltipText));
                    Toggle.TrackTintList = _attentionColor;
                    break;
                case AppHealth.ERROR:
                    this.SetTooltipText(I18N.String(I18N.CommonAppErrorTooltipText));
                    Toggle.TrackTintList = _errorColor;
                    break;
                default:
                    this.SetTooltipText(I18N.String(I18N.CommonAppReadyTooltipText));
                    Toggle.TrackTintList = _stoppedColor;
                    break;
            }
        }
        
        /// <summary>
        /// Acts on the status current at toggle time. If the app is Started, it awaits a stop, and
        /// if it is Stopped, it awaits a start. While the app is Starting or Stopping, it returns
        /// Cancel with an empty message and sends no request. An unknown status throws.
        /// </summary>
        public async Task<AsyncResult> DAppStartStopToggled(Context context, IRunApp viewModel, CancellationToken token)
        {
            var dAppRunner = new DAppRunner(Context, viewModel, token);

            switch (viewModel.AppStatus)
            {
                case AppStatus.Starting:
                    return new AsyncResult(AsyncResult.Status.Cancel, "");
                case AppStatus.Started:
                    return await dAppRunner.StopAppWithResultAsync();
                case AppStatus.Stopping:
                    return new AsyncResult(AsyncResult.Status.Cancel, "");
                case AppStatus.Stopped:
                    return await dAppRunner.StartAppWithResultAsync();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
