/*
 * Draws a device icon made of an avatar image over a health ring, plus a progress ring shown while
 * the device is connecting. The IconUrl setter turns the URL into a drawable resource id through
 * DefaultAvatarHelper. SetHealth picks the ring image, an optional background ring and a tooltip
 * from the health state and the shared flag, then applies all three at once.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.ViewModel;
using Talratix.Model;
using static Talratix.Droid.Extensions;

namespace Talratix.Droid.Views
{
    /// <summary>
    /// Icon view for Device in Home screen assembling user icon above device health ring
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    internal class HomeDeviceIconView : FrameLayout
    {
        private readonly ImageView _healthRingView;
        private readonly View _healthRingBgView;
        private readonly ImageView _iconImage;
        private readonly ProgressBar _connectingStateRingView;

        /// <summary>
        /// The property is write-only. Assigning it updates the avatar image immediately.
        /// </summary>
        public string IconUrl
        {
            set { SetIconUrl(value); }
        }

        public HomeDeviceIconView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.home_device_icon_view, this, true);

            _healthRingView = FindViewById<ImageView>(Resource.Id.icon_health_ring);
            _healthRingBgView = FindViewById<View>(Resource.Id.icon_health_ring_bg);
            _connectingStateRingView = FindViewById<ProgressBar>(Resource.Id.icon_connecting_state_ring);

            _iconImage = FindViewById<ImageView>(Resource.Id.icon_img);
        }

        private void SetIconUrl(string iconUrl)
        {
            // The image comes from a resource id chosen from the URI; nothing is loaded from the
            // URL itself.
            int iconRing = DefaultAvatarHelper.GetRingResIdFromIconUri(iconUrl);
            _iconImage.SetImageResource(iconRing);
        }

        /// <summary>
        /// HomeDeviceCardView passes the view model's InUseByMany as isShared, which switches every
        /// ring and tooltip to its shared variant.
        /// </summary>
        public void SetHealth(DeviceHealth health, bool isShared, long availableStartTime, long availableEndTime)
        {
            int healthRingResource;
            // This stays 0 for every state except AVAILABLE. Passing 0 to SetBackgroundResource
            // removes the background, so only available devices show the background ring.
            int healthRingBgResource = 0;

            // The progress ring is made Invisible rather than Gone, so it keeps its place in the
            // layout.
            if (health == DeviceHealth.CONNECTING)
            {
                _connectingStateRingView.Visibility = ViewStates.Visible;
            }
            else
            {
                _connectingStateRingView.Visibility = ViewStates.Invisible;
            }

            string description;
            switch (health)
            {
                // CONNECTING has no case of its own and lands here. A connecting device therefore
                // shows the neutral ring and the unknown tooltip, with the progress ring visible
                // on top.
                default:
                    healthRingResource = isShared ? Resource.Mipmap.dashboard_ring_neutral_shared_64dp : Resource.Mipmap.dashboard_ring_neutral_64dp;
                    description = isShared ? I18N.String(I18N.CommonDeviceUnknownSharedTooltipText) : I18N.String(I18N.CommonDeviceUnknownTooltipText);
                    break;

                // An available device keeps the neutral ring in front and puts the available ring
                // behind it as the background.
                case DeviceHealth.AVAILABLE:
                    healthRingResource = isShared ? Resource.Mipmap.dashboard_ring_neutral_shared_64dp : Resource.Mipmap.dashboard_ring_neutral_64dp;
                    description = isShared ? I18N.String(I18N.CommonDeviceAvailableSharedTooltipText) : I18N.String(I18N.CommonDeviceAvailableTooltipText);
                    healthRingBgResource = isShared ? Resource.Mipmap.dashboard_ring_available_shared_64dp : Resource.Mipmap.dashboard_ring_available_64dp;
                    break;

                // An in-use device shows the available ring image in front with no background,
                // which is the reverse of the AVAILABLE layering.
                case DeviceHealth.IN_USE:
                    healthRingResource = isShared ? Resource.Mipmap.dashboard_ring_available_shared_64dp : Resource.Mipmap.dashboard_ring_available_64dp;
                    description = isShared ? I18N.String(I18N.CommonDeviceInUseSharedTooltipText) : I18N.String(I18N.CommonDeviceInUseTooltipText);
                    break;

                case DeviceHealth.ATTENTION:
                    healthRingResource = isShared ? Resource.Mipmap.dashboard_ring_attention_shared_64dp : Resource.Mipmap.dashboard_ring_attention_64dp;
                    description = isShared ? I18N.String(I18N.CommonDeviceWarnSharedTooltipText) : I18N.String(I18N.CommonDeviceWarnTooltipText);
                    break;

                // ERROR and FATAL cannot be told apart on screen; both show the critical ring and
                // the error tooltip.
                case DeviceHealth.ERROR:
                case DeviceHealth.FATAL:
                    healthRingResource = isShared ? Resource.Mipmap.dashboard_ring_critical_shared_64dp : Resource.Mipmap.dashboard_ring_critical_64dp;
                    description = isShared ? I18N.String(I18N.CommonDeviceErrorSharedTooltipText) : I18N.String(I18N.CommonDeviceErrorTooltipText);
                    break;
            }

            // All three values are applied after the switch, so each call fully replaces what the
            // previous state drew, including clearing a background.
            _healthRingBgView.SetBackgroundResource(healthRingBgResource);
            _healthRingView.SetTooltipText(description);
            _healthRingView.SetImageResource(healthRingResource);
        }
    }
}
