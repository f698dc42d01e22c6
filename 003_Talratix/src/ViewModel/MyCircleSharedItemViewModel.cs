/*
 * Represents one item shared between the current user and a circle user, exposing display text
 * derived from the SharedCircleItem. Resending and deleting go through its own DataBroker,
 * choosing the device request calls when the item has a hardware id and the circle share calls
 * otherwise. A successful delete calls the OnPermitRevoked callback so the owner can drop this
 * view model from its list.
 */
using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    abstract class MyCircleSharedItemViewModel : BaseViewModel
    {
        public String IconUrl { get { return Item.CoverImageURI; } }
        public String Name { get { return Item.Name; } }
        /// <summary>
        /// Owned items get the outgoing date text and others the incoming one; IssueDate is
        /// converted from cloud time and formatted with ShortDateString.
        /// </summary>
        public String Shared { get { return Owned ? I18N.Format(I18N.SettingsCircleSharedOutgoingDate, Util.ConvertFromCloudTime(Item.IssueDate).ToString(ShortDateString)) : I18N.Format(I18N.SettingsCircleSharedIncomingDate, Util.ConvertFromCloudTime(Item.IssueDate).ToString(ShortDateString)); } }
        /// <summary>
        /// Invites count as owned even when not shared by me.
        /// </summary>
        public bool Owned { get { return Item.SharedByMe || Item.IsInvite; } }
        public String TargetName { get; }
        public bool Pending { get { return Item.Pending; } }
        public SharedCircleItem Item { get; }
        public virtual String PendingText
        {
            get
            {
                if (!Item.Pending)
                {
                    return "";
                }
                return Item.ExpiresAt > 0 ? I18N.Format(I18N.SettingsCircleCardPendingExpiresText, Util.ConvertFromCloudTime(Item.ExpiresAt).Subtract(System.DateTime.Now).Days) : I18N.String(I18N.SettingsCircleCardPendingText);
            }
        }
        protected CircleUserDetail User { get; }

        protected DataBroker DataBroker = new DataBroker();

        public delegate void PermitRevokedHandler(MyCircleSharedItemViewModel vm);
        protected PermitRevokedHandler OnPermitRevoked;
        protected DataBroker.OnErrorHandler ErrorHandler;

        public MyCircleSharedItemViewModel(SharedCircleItem item, CircleUserDetail user, PermitRevokedHandler onPermitRevoked, 
            DataBroker.OnErrorHandler errorHandler)
        {
            Item = item;
            User = user;
            // Computed once here, so later changes to the user are not reflected.
            TargetName = Util.GetPublicUserDisplayName(user.User?.FullName, user.Email);
            OnPermitRevoked = onPermitRevoked;
            ErrorHandler = errorHandler;
        }

        /// <summary>
        /// With a hardware id the device share request is sent again by HwId; otherwise the item is
        /// shared again by name to the user's email and username.
        /// </summary>
        public async Task<bool> ResendActionItemAsync(CancellationToken ctoken)
        {
            if (Item.HasHwId)
            {
                return (await DataBroker.RequestShareDeviceAsync(Item.HwId, ErrorHandler, ctoken)).Succeeded;
            }
            else
            {
                return (await DataBroker.ShareToCircleAsync(new System.Collections.Generic.List<string>() { Item.Name }, 
                    User.Email, User.User?.Username, ErrorHandler, ctoken)).Succeeded;
            }
        }

        /// <summary>
        /// The error callback keeps the extracted error summary in Error, which stays empty on
        /// success; OnPermitRevoked runs only when the delete succeeded.
        /// </summary>
        public async Task<AsyncResult> DeletePermitAsync(CancellationToken ctoken)
        {
            string Error = "";
            bool success;
            if (Item.HasHwId)
            {
                success = (await DataBroker.CancelRequestShareDeviceAsync(Item.HwId, args =>
                {
                    var result = Util.ExtractError(args.Ex, I18N.String(I18N.UtilGenericErrorSummary));
                    Error = result.Item1;
                    return true;
                }, ctoken)).Succeeded;
            }
            else
            {
                success = (await DataBroker.UnshareFromCircleAsync(Item, User.Email, User.User?.Username, args =>
                {
                    var result = Util.ExtractError(args.Ex, I18N.String(I18N.UtilGenericErrorSummary));
                    Error = result.Item1;
                    return true;
                }, ctoken)).Succeeded;
            }
            if (success)
            {
                OnPermitRevoked?.Invoke(this);
            }
            return new AsyncResult(success, Error);
        }

        /// <summary>
        /// Read once when the type is initialized.
        /// </summary>
        protected static readonly string ShortDateString = I18N.String(I18N.CommonShortDateStringFormat);
    }
}
