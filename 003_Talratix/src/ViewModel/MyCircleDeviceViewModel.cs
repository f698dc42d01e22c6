/*
 * View model for a device shared in a circle; it differs from its base only in the pending text.
 */
using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;

namespace Talratix.ViewModel
{
    class MyCircleDeviceViewModel : MyCircleSharedItemViewModel
    {
        /// <summary>
        /// Empty when not pending. With an expiry it shows whole days left, truncated, e.g. 3 for
        /// three and a half days; owned items and requests from others use different texts.
        /// </summary>
        public override string PendingText
        {
            get
            {
                if (!Item.Pending)
                {
                    return "";
                }
                if (Owned)
                    return Item.ExpiresAt > 0 ? I18N.Format(I18N.SettingsCircleCardPendingExpiresText, Util.ConvertFromCloudTime(Item.ExpiresAt).Subtract(System.DateTime.Now).Days) : I18N.String(I18N.SettingsCircleCardPendingText);
                else
                    return Item.ExpiresAt > 0 ? I18N.Format(I18N.SettingsCircleSharedPendingAccessRequest, Util.ConvertFromCloudTime(Item.ExpiresAt).Subtract(System.DateTime.Now).Days) : I18N.String(I18N.SettingsCircleCardPendingText);
            }
        }

        public MyCircleDeviceViewModel(SharedCircleItem device, CircleUserDetail user, PermitRevokedHandler onPermitRevoked,
            DataBroker.OnErrorHandler errorHandler) : base(device, user, onPermitRevoked, errorHandler)
        {
        }


    }
}
