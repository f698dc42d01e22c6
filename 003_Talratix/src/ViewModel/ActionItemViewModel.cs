/*
 * Turns one ActionItem notification into display text, an icon URL and up to three callbacks for a
 * list entry. InitInternalAsync first picks the other party, either the sender or the receiver. It
 * then switches on the item's kind, filling the properties from the item's JSON Params and
 * localized strings. It binds PrimaryAction, SecondaryAction and TitleAction either to navigation
 * through the optional helper or to DataBroker calls that accept or delete the item. Navigation
 * actions wrap the helper's result in a completed task, while accept and delete await the broker
 * and report its Succeeded flag. The display properties and callbacks stay null until
 * initialization assigns them, and the lambdas read the captured fields only when they are
 * invoked.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Backs one entry in an action-item list. It is constructed with the item, an optional
    /// navigation helper and an error handler, and InitInternalAsync fills it in.
    /// </summary>
    class ActionItemViewModel : ConnectedViewModel
    {
        /// <summary>
        /// Shared signature for PrimaryAction and SecondaryAction. It lets a synchronous navigation
        /// wrapped with Task.FromResult and an awaited broker call be stored and invoked the same
        /// way.
        /// </summary>
        public delegate Task<AsyncResult<bool>> AsyncAction(CancellationToken ctoken);

        /// <summary>
        /// The source item. Its Type selects the branch in InitInternalAsync, its Params JSON
        /// supplies most displayed values, and the whole item is handed to the broker on accept.
        /// </summary>
        internal ActionItem actionItem;
        public string IconUrl { get; private set; }
        /// <summary>
        /// The counterpart shown on the entry. It stays null when neither sender nor receiver
        /// qualifies, and branches that then read user.FullName throw into the
        /// NullReferenceException handler.
        /// </summary>
        private ActionItem.UserHolder user;
        /// <summary>
        /// Null-conditional access lets bindings read this before initialization or when no
        /// counterpart was chosen.
        /// </summary>
        public string UserDisplayName { get => Util.GetPublicUserDisplayName(user?.FullName, user?.Email); }
        public bool IsUserInitiator { get; private set; }
        /// <summary>
        /// Recomputed from the item's timestamp on every read rather than stored.
        /// </summary>
        public string Timestamp { get => Util.GenerateTimestampString(actionItem.Timestamp); }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public string PrimaryActionText { get; private set; }
        /// <summary>
        /// Set only for the kinds that also assign SecondaryAction: access requests, device share
        /// invites and app share invites. It stays null otherwise, like SecondaryAction itself.
        /// </summary>
        public string SecondaryActionText { get; private set; }
        /// <summary>
        /// Set only for access requests, both share invites, device share acceptance and disabled
        /// devices. It is null for every other kind.
        /// </summary>
        public string AcceptText { get; private set; }
        /// <summary>
        /// Assigned by every branch that returns true except the default branch, where it stays
        /// null.
        /// </summary>
        public AsyncAction PrimaryAction;
        public AsyncAction SecondaryAction;
        /// <summary>
        /// One guard per instance, created with the object and never replaced.
        /// </summary>
        public ReentrancyGuard ActionGuard { get; } = new ReentrancyGuard();
        /// <summary>
        /// Synchronous callback for tapping the title. Every branch routes it through helper?., so
        /// it does nothing when no helper was supplied.
        /// </summary>
        public Action TitleAction;
        /// <summary>
        /// May be null. Every navigation call uses ?. on it, and the action lambdas turn the
        /// resulting null into true with ?? true.
        /// </summary>
        private IActionItemNavigationHelper helper;
        /// <summary>
        /// Passed unchanged to every DataBroker call in this class so broker failures reach the
        /// caller's handler.
        /// </summary>
        private DataBroker.OnErrorHandler ErrorHandler;

        /// <summary>
        /// Only stores its arguments. Nothing is read from the item until InitInternalAsync runs.
        /// </summary>
        public ActionItemViewModel(ActionItem i, IActionItemNavigationHelper h, DataBroker.OnErrorHandler errorHandler)
        {
            actionItem = i;
            helper = h;
            ErrorHandler = errorHandler;
        }

        /// <summary>
        /// Returns true once the fields for the item's kind are set. It returns false for vote
        /// reminders and referral invites, for an empty or absent device list, for a failed badge
        /// icon load, and when a missing value raises a NullReferenceException.
        /// </summary>
        protected async override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Comparing usernames keeps the current user from being shown as their own
                // counterpart. On an item the current user sent, the receiver is chosen instead.
                if (actionItem.Sender != null && actionItem.Sender.Username != AppContext.CurrentUserUsername)
                {
                    user = actionItem.Sender;
                }
                else if (actionItem.Receiver != null)
                {
                    user = actionItem.Receiver;
                }

                // Person-initiated kinds set IsUserInitiator, take Title from the counterpart's
                // name and IconUrl from the initiator in Params. The other kinds title the entry
                // with a target name and use the target's cover image or icon.
                switch (actionItem.Type)
                {
                    case ActionItem.Kind.DEVICE_ACCESS_REQUEST:
                        {
                            IsUserInitiator = true;
                            // Passes an empty string where UserDisplayName passes the email, so
                            // Title and UserDisplayName can differ for the same user.
                            Title = Util.GetPublicUserDisplayName(user.FullName, "");
                            Text = I18N.Format(I18N.ActionItemRequestShareTitle, actionItem.TargetName);
                            PrimaryActionText = I18N.String(I18N.ActionItemRequestSharePrimaryButton);
                            SecondaryActionText = I18N.String(I18N.ActionItemRequestShareSecondaryButton);
                            AcceptText = I18N.Format(I18N.ActionItemRequestShareAcceptHelpMsg, Title, actionItem.TargetName);
                            // On a JSON object, a missing "initiator" key yields null from the
                            // first indexer. Indexing that null throws the NullReferenceException
                            // handled at the end of the method, which fails initialization.
                            IconUrl = (string)actionItem.Params["initiator"]["icon"];

                            // Accepting sends the item to the broker, and declining deletes it.
                            PrimaryAction = AcceptAsync;
                            SecondaryAction = DeleteAsync;
                            TitleAction = () => { helper?.ViewProfile(user.Username); };
                            break;
                        }
                    case ActionItem.Kind.DEVICE_ACCESS_PERMITTED:
                        {
                            IsUserInitiator = false;
                            Title = actionItem.TargetName;
                            Text = I18N.Format(I18N.ActionItemDeviceAccessGrantedTitle, Util.GetPublicUserDisplayName(actionItem.Sender.FullName, ""));
                            IconUrl = (string)actionItem.Params["target"]["coverImageURI"];
                            PrimaryActionText = I18N.String(I18N.ActionItemDeviceAccessGrantedPrimaryButton);

                            PrimaryAction = ViewDevice;
                            // Opens the device under the sender's username. The captured
                            // actionItem field is read when the title is tapped, not during
                            // initialization.
                            TitleAction = () => { helper?.ViewDevice(actionItem.TargetName, actionItem.Sender.Username, false); };
                            break;
                        }
                    case ActionItem.Kind.DEVICE_SHARE_INVITED:
                        {
                            IsUserInitiator = true;
                            Title = Util.GetPublicUserDisplayName(user.FullName, "");
                            Text = I18N.Format(I18N.ActionItemShareDeviceInviteTitle, actionItem.Params["target"]["name"]);
                            IconUrl = (string)actionItem.Params["initiator"]["icon"];
                            PrimaryActionText = I18N.String(I18N.ActionItemShareInvitePrimaryButton);
                            SecondaryActionText = I18N.String(I18N.ActionItemShareInviteSecondaryButton);
                            AcceptText = I18N.Format(I18N.ActionItemShareInviteAcceptHelpMsg, actionItem.Params["target"]["name"]);

                            // AcceptDeviceShareAsync and AcceptAppShareAsync both end in
                            // AcceptAsync, so the two invite kinds send the same broker request.
                            PrimaryAction = AcceptDeviceShareAsync;
                            SecondaryAction = DeleteAsync;
                            TitleAction = () => { helper?.ViewProfile(user.Username); };
                            break;
                        }
                    case ActionItem.Kind.APP_SHARE_INVITED:
                        {
                            IsUserInitiator = true;
                            Title = Util.GetPublicUserDisplayName(user.FullName, "");
                            Text = I18N.Format(I18N.ActionItemShareDAppInviteTitle, actionItem.Params["target"]["name"]);
                            IconUrl = (string)actionItem.Params["initiator"]["icon"];
                            PrimaryActionText = I18N.String(I18N.ActionItemShareInvitePrimaryButton);
                            SecondaryActionText = I18N.String(I18N.ActionItemShareInviteSecondaryButton);
                            AcceptText = I18N.Format(I18N.ActionItemShareInviteAcceptHelpMsg, actionItem.Params["target"]["name"]);

                            PrimaryAction = AcceptAppShareAsync;
                            SecondaryAction = DeleteAsync;
                            TitleAction = () => { helper?.ViewProfile(user.Username); };
                            break;
                        }
                    case ActionItem.Kind.APP_SHARE_INVITE_ACCEPTED:
                        {
                            IsUserInitiator = true;
                            Title = Util.GetPublicUserDisplayName(user.FullName, "");
                            Text = I18N.Format(I18N.ActionItemAppShareAcceptedTitle, actionItem.TargetName);
                            IconUrl = (string)actionItem.Params["initiator"]["icon"];
                            PrimaryActionText = I18N.String(I18N.ActionItemAppShareAcceptedPrimaryButton);

                            // Acceptance notices have nothing left to accept, so the single button
                            // deletes the item through the broker.
                            PrimaryAction = DeleteAsync;
                            TitleAction = () => { helper?.ViewProfile(user.Username); };
                            break;
                        }
                    case ActionItem.Kind.DEVICE_SHARE_INVITE_ACCEPTED:
                        {
                            IsUserInitiator = true;
                            Title = Util.GetPublicUserDisplayName(user.FullName, "");
                            Text = I18N.Format(I18N.ActionItemDeviceShareAcceptedTitle, actionItem.TargetName);
                            IconUrl = (string)actionItem.Params["initiator"]["icon"];
                            PrimaryActionText = I18N.String(I18N.ActionItemDeviceShareAcceptedPrimaryButton);
                            AcceptText = I18N.String(I18N.ActionItemDeviceShareAcceptHelpMsg);

                            PrimaryAction = DeleteAsync;
                            TitleAction = () => { helper?.ViewProfile(user.Username); };
                            break;
                        }
                    case ActionItem.Kind.MAKER_WANTED_FULFILLED:
                        {
                            IsUserInitiator = false;
                            // Captured by both lambdas below, so the name read now is the one used
                            // whenever they run.
                            var fulfillDeviceDefName = (string)actionItem.Params["fulfillTargetName"];
                            Title = fulfillDeviceDefName;
                            Text = I18N.String(I18N.ActionItemMakerFulfilledTitle);
                            IconUrl = (string)actionItem.Params["icon"];
                            PrimaryActionText = I18N.String(I18N.ActionItemMakerFulfilledPrimaryButton);

                            // The only helper call that is awaited. Without a helper it completes
                            // with a result built from true, true and an empty message, matching
                            // the fallback of the navigation lambdas.
                            PrimaryAction = async (ctoken) =>
                            {
                                if (helper != null)
                                {
                                    // The helper's AddDevice result is returned as is, with
                                    // "production" passed alongside the device name.
                                    return await helper?.AddDevice(fulfillDeviceDefName, "production", ctoken);
                                }
                                return new AsyncResult<bool>(true, true, "");
                            };

                            TitleAction = () => { helper?.ViewShowroomSoftDevice(fulfillDeviceDefName, null); };
                            break;
                        }
                    case ActionItem.Kind.MAKER_WANTED_REQUEST:
                        {
                            IsUserInitiator = false;
                            Title = actionItem.TargetName;
                            IconUrl = (string)actionItem.Params["icon"];
                            // numUsers goes into the format as the raw JSON token, placed before
                            // the target name.
                            Text = I18N.Format(I18N.ActionItemMakerRequestTitle, actionItem.Params["numUsers"], actionItem.TargetName);
                            PrimaryActionText = I18N.String(I18N.ActionItemMakerRequestPrimaryButton);
                            PrimaryAction = (ctoken) =>
                            {
                                // Without a helper, helper?.ViewStudioSoftDevice yields null and
                                // ?? true turns that into true. The value becomes the first
                                // constructor argument, followed by true and an empty message.
                                return Task.FromResult(new AsyncResult<bool>(helper?.ViewStudioSoftDevice(actionItem.TargetName, string.Empty) ?? true, true, ""));
                            };
                            TitleAction = () => { helper?.ViewShowroomSoftDevice(actionItem.TargetName, "wanted"); };
                            break;
                        }
                    case ActionItem.Kind.QUESTION_ANSWERED:
                        {
                            IsUserInitiator = true;
                            var answerUsername = (string)actionItem.Params["answerUsername"];
                            var answerTimestamp = (long)actionItem.Params["answerTimestamp"];
                            Title = Util.GetPublicUserDisplayName(user.FullName, "");
                            Text = I18N.Format(I18N.ActionItemQuestionAnsweredTitle, (string)actionItem.Params["questionTitle"]);
                            IconUrl = (string)actionItem.Params["initiator"]["icon"];
                            PrimaryActionText = I18N.String(I18N.ActionItemQuestionAnsweredPrimaryButton);

                            PrimaryAction = (ctoken) =>
                            {
                                // The question is found by the item's PostUsername and
                                // PostTimestamp.
                                return Task.FromResult(new AsyncResult<bool>(helper?.ViewQuestion(actionItem.PostUsername, actionItem.PostTimestamp) ?? true, true, ""));
                            };

                            TitleAction = () => { helper?.ViewProfile(user.Username); };
                            break;
                        }
                    case ActionItem.Kind.DEVICE_DEF_VETTING_SUBMITTED:
                        {
                            IsUserInitiator = false;
                            var targetName = (string)actionItem.Params["targetName"];
                            Title = targetName;

                            // The nullable cast gives null for an absent flag instead of throwing,
                            // and BoolOrFalse receives that null. The outcome only selects between
                            // the two texts.
                            if (Util.BoolOrFalse((bool?)actionItem.Params["hasProductionDApps"]))
                            {
                                Text = I18N.String(I18N.ActionItemVettingSubmittedWithAppsTitle);
                            }
                            else
                            {
                                Text = I18N.String(I18N.ActionItemVettingSubmittedNoAppsTitle);
                            }

                            IconUrl = (string)actionItem.Params["target"]["coverImageURI"];
                            PrimaryActionText = I18N.String(I18N.ActionItemVettingSubmittedPrimaryButton);

                            // Both the button and the title open the showroom entry with
                            // "experimental".
                            PrimaryAction = (ctoken) => { return Task.FromResult(new AsyncResult<bool>(helper?.ViewShowroomSoftDevice(targetName, "experimental") ?? true, true, "")); };
                            TitleAction = () => { helper?.ViewShowroomSoftDevice(targetName, "experimental"); };
                            break;
                        }
                    case ActionItem.Kind.DEVICE_DEF_VETTING_PASSED:
                        {
                            IsUserInitiator = false;
                            var targetName = (string)actionItem.Params["targetName"];
                            Title = targetName;
                            Text = I18N.Format(I18N.ActionItemVettingPassedTitle, targetName);
                            IconUrl = (string)actionItem.Params["target"]["coverImageURI"];
                            PrimaryActionText = I18N.String(I18N.ActionItemVettingPassedPrimaryButton);

                            PrimaryAction = (ctoken) => { return Task.FromResult(new AsyncResult<bool>(helper?.ViewShowroomSoftDevice(targetName, null) ?? true, true, "")); };
                            TitleAction = () => { helper?.ViewShowroomSoftDevice(targetName, null); };
                            break;
                        }
                    case ActionItem.Kind.DEVICE_DEF_VETTING_AVAILABLE:
                        {
                            IsUserInitiator = false;
                            var targetName = (string)actionItem.Params["targetName"];
                            Title = targetName;

                            // The cast gives null when deviceNames is absent, and the check below
                            // treats that like an empty array.
                            var devices = (JArray)actionItem.Params["deviceNames"];
                            if (devices == null || devices.Count == 0)
                            {
                                // With no device to name or open, the item cannot be shown, so
                                // initialization reports failure.
                                DebugAlert.Fail("No devices given");
                                return false;
                            }
                            else if (devices.Count == 1)
                            {
                                // With one device, the text names it directly and the button opens
                                // it for the current user, passing true as the third argument
                                // where the other ViewDevice calls pass false.
                                Text = I18N.Format(I18N.ActionItemVettingAvailableTitle, devices[0].ToString());
                                PrimaryActionText = I18N.String(I18N.ActionItemVettingAvailablePrimaryButton);

                                PrimaryAction = (ctoken) => { return Task.FromResult(new AsyncResult<bool>(helper?.ViewDevice((string)devices[0], AppContext.CurrentUserUsername, true) ?? true, true, "")); };
                            }
                            else
                            {
                                var homeNamesString = "";
                                // Builds a comma-separated list of home display names. The
                                // separator is skipped after the last index, so three devices give
                                // "A, B, C" with no trailing comma.
                                for (int i = 0; i < devices.Count; ++i)
                                {
                                    homeNamesString += Util.GetHomeDisplayName((string)devices[i], AppContext.CurrentUserUsername, string.Empty);

                                    if (i != devices.Count - 1)
                                    {
                                        homeNamesString += ", ";
                                    }
                                }

                                Text = I18N.Format(I18N.ActionItemVettingAvailableManyTitle, homeNamesString);
                                PrimaryActionText = I18N.String(I18N.ActionItemVettingAvailableManyPrimaryButton);

                                // With several devices there is no single target to open, so the
                                // button deletes the item instead.
                                PrimaryAction = DeleteAsync;
                            }

                            // Read after the device-count check, so an empty list returns before
                            // the cover image is looked up.
                            IconUrl = (string)actionItem.Params["target"]["coverImageURI"];

                            TitleAction = () => { helper?.ViewShowroomSoftDevice(targetName, "experimental"); };
                            break;
                        }
                    case ActionItem.Kind.DEVICE_DEF_VETTING_FAILED:
                        {
                            IsUserInitiator = false;
                            var targetName = (string)actionItem.Params["targetName"];
                            Title = targetName;
                            Text = I18N.String(I18N.ActionItemVettingFailedTitle);
                            IconUrl = (string)actionItem.Params["target"]["coverImageURI"];
                            PrimaryActionText = I18N.String(I18N.ActionItemVettingFailedPrimaryButton);

                            PrimaryAction = (ctoken) => { return Task.FromResult(new AsyncResult<bool>(helper?.ViewReviews(ReviewType.DEVICE, targetName) ?? true, true, "")); };
                            TitleAction = () => { helper?.ViewStudioSoftDevice(targetName, string.Empty); };
                            break;
                        }
                    case ActionItem.Kind.DEVICE_DEF_VETTING_OPEN:
                        {
                            IsUserInitiator = false;
                            var targetName = (string)actionItem.Params["targetName"];
                            Title = targetName;
                            IconUrl = (string)actionItem.Params["target"]["coverImageURI"];

                            var resultReleaseStatus = (string)actionItem.Params["resultReleaseStatus"];
                            // Only "abandoned" and "production" choose a text. Any other status,
                            // including a missing one, raises the debug alert and leaves Text
                            // null, and initialization still succeeds.
                            if (resultReleaseStatus == "abandoned")
                            {
                                Text = I18N.String(I18N.ActionItemVettingOpenAbandonedTitle);
                            }
                            else if (resultReleaseStatus == "production")
                            {
                                Text = I18N.String(I18N.ActionItemVettingOpenPassedTitle);
                            }
                            else
                            {
                                DebugAlert.Fail("Status was " + resultReleaseStatus + ". Only 'abandoned' or 'production' expected");
                            }
                            PrimaryActionText = I18N.String(I18N.ActionItemVettingOpenPrimaryButton);

                            // The button opens the studio, while the title opens the showroom's
                            // "production" listing.
                            PrimaryAction = (ctoken) => { return Task.FromResult(new AsyncResult<bool>(helper?.ViewStudioSoftDevice(targetName, string.Empty) ?? true, true, "")); };
                            TitleAction = () => { helper?.ViewShowroomSoftDevice(targetName, "production"); };
                            break;
                        }
                    case ActionItem.Kind.DEVICE_DEF_VETTING_VOTE_REMINDER:
                        // Vote reminders are rejected before any field is set.
                        DebugAlert.Fail("This is not supported in the UI");
                        return false;
                    case ActionItem.Kind.DEVICE_DEF_VETTING_FEEDBACK:
                        {
                            IsUserInitiator = false;
                            var targetName = (string)actionItem.Params["targetName"];
                            Title = targetName;
                            Text = I18N.String(I18N.ActionItemVettingFeedbackTitle);
                            IconUrl = (string)actionItem.Params["target"]["coverImageURI"];
                            PrimaryActionText = I18N.String(I18N.ActionItemVettingFeedbackPrimaryButton);

                            PrimaryAction = (ctoken) => { return Task.FromResult(new AsyncResult<bool>(helper?.ViewReviews(ReviewType.DEVICE, targetName) ?? true, true, "")); };
                            TitleAction = () => { helper?.ViewShowroomSoftDevice(targetName, "experimental"); };
                            break;
                        }
                    case ActionItem.Kind.NEW_REIVEW:
                        {
                            IsUserInitiator = false;
                            var targetName = (string)actionItem.Params["targetName"];
                            IconUrl = (string)actionItem.Params["target"]["coverImageURI"];

                            var targetType = (string)actionItem.Params["targetType"];
                            // A target type of "deviceDef" opens device reviews and the
                            // soft-device showroom. Any other value, including a missing one, is
                            // handled as an app.
                            if (targetType == "deviceDef")
                            {
                                Util.BoolOrFalse((bool?)actionItem.Params["experimental"]);
                                TitleAction = () => { helper?.ViewShowroomSoftDevice(targetName, null); };
                                PrimaryAction = (ctoken) => { return Task.FromResult(new AsyncResult<bool>(helper?.ViewReviews(ReviewType.DEVICE, targetName) ?? true, true, "")); };
                            }
                            else
                            {
                                TitleAction = () => { helper?.ViewShowroomApp(targetName); };
                                PrimaryAction = (ctoken) => { return Task.FromResult(new AsyncResult<bool>(helper?.ViewReviews(ReviewType.APP, targetName) ?? true, true, "")); };
                            }

                            Title = targetName;
                            Text = I18N.String(I18N.ActionItemNewReviewTitle);
                            PrimaryActionText = I18N.String(I18N.ActionItemNewReivewPrimaryButton);
                            break;
                        }
                    case ActionItem.Kind.BADGE_GRANTED:
                        {
                            IsUserInitiator = false;
                            // Icons are loaded before GetBadgeIcons reads the cache, and
                            // initialization's cancellation token is forwarded. A failed load
                            // fails initialization.
                            var loadIcons = await DataBroker.PopulateIconMapAsync(ErrorHandler, cancellationToken, false);
                            if (loadIcons.Succeeded == false)
                            {
                                return false;
                            }
                            var iconMap = CloudCache.GetBadgeIcons();
                            // Only "maker" and "earlyAccess" set Title, Text and IconUrl. Any
                            // other badge name leaves them null, while the button and title still
                            // lead to stats.
                            switch ((string)actionItem.Params["badgeName"])
                            {
                                case "maker":
                                    Title = I18N.String(I18N.ActionItemMakerBadgeTitle);
                                    Text = I18N.String(I18N.ActionItemMakerBadgeMessage);
                                    // The icon map is keyed by "Maker" and "Early Access", not by
                                    // the badgeName values matched in the switch.
                                    IconUrl = iconMap["Maker"].ActiveIcon;
                                    break;
                                case "earlyAccess":
                                    Title = I18N.String(I18N.ActionItemEABadgeTitle);
                                    Text = I18N.String(I18N.ActionItemEABadgeMessage);
                                    IconUrl = iconMap["Early Access"].ActiveIcon;
                                    break;
                            }
                            PrimaryActionText = I18N.String(I18N.ActionItemBadgePrimaryButton);

                            PrimaryAction = ViewStats;
                            TitleAction = () => { helper?.ViewStats(); };
                            break;
                        }
                    case ActionItem.Kind.REFERRAL_INVITED:
                        // Referral invites are not shown. Unlike vote reminders, they return false
                        // without a debug alert.
                        return false;
                    case ActionItem.Kind.DEVICE_DISABLED:
                        IsUserInitiator = false;
                        Title = actionItem.TargetName;
                        Text = I18N.String(I18N.ActionItemDeviceDisabledTitle);
                        IconUrl = (string)actionItem.Params["target"]["coverImageURI"];
                        PrimaryActionText = I18N.String(I18N.ActionItemDeviceDisabledPrimaryButton);
                        AcceptText = I18N.Format(I18N.ActionItemDeviceDisabledDeepLinkAcceptHelpMsg, actionItem.TargetName);
                        // Resetting a disabled device goes through the same broker accept as the
                        // share invites.
                        PrimaryAction = ResetDeviceAsync;
                        // Uses the owner's username, where the access-permitted case uses the
                        // sender's.
                        TitleAction = () => { helper?.ViewDevice(actionItem.TargetName, actionItem.Owner.Username, false); };
                        break;
                    case ActionItem.Kind.SOFTDEVICE_AVAILABLE:
                        IsUserInitiator = false;
                        // This section has no braces, so its locals belong to the whole switch
                        // block's scope.
                        var softdeviceName = (string)actionItem.Params["targetName"];
                        Title = softdeviceName;
                        Text = I18N.String(I18N.ActionItemSoftDeviceAvailableTitle);
                        IconUrl = (string)actionItem.Params["target"]["coverImageURI"];
                        PrimaryActionText = I18N.String(I18N.ActionItemSoftDeviceAvailablePrimaryButton);

                        PrimaryAction = (ctoken) => { return Task.FromResult(new AsyncResult<bool>(helper?.ViewShowroomSoftDevice(softdeviceName, null) ?? true, true, "")); };
                        TitleAction = () => { helper?.ViewShowroomSoftDevice(softdeviceName, null); };
                        break;
                    case ActionItem.Kind.APP_VIDEO_SHOWROOM_PUBLISHED:
                        IsUserInitiator = false;
                        // appName is declared here in switch-block scope. The two failure cases
                        // below reuse it by plain assignment instead of declaring it again.
                        var appName = (string)actionItem.Params["target"]["name"];
                        Title = appName;
                        Text = I18N.String(I18N.ActionItemVideoAvailableTitle);
                        IconUrl = (string)actionItem.Params["target"]["icon"];
                        PrimaryActionText = I18N.String(I18N.ActionItemVideoAvailablePrimaryButton);

                        PrimaryAction = (ctoken) => { return Task.FromResult(new AsyncResult<bool>(helper?.ViewShowroomApp(appName) ?? true, true, "")); };
                        TitleAction = () => { helper?.ViewStudioApp(appName); };
                        break;
                    case ActionItem.Kind.APP_VIDEO_SHOWROOM_FAILED:
                        IsUserInitiator = false;
                        // Assigned again here because the published section that declared it does
                        // not run for this kind. The value must be set before the lambdas capture
                        // it.
                        appName = (string)actionItem.Params["target"]["name"];
                        Title = appName;
                        IconUrl = (string)actionItem.Params["target"]["icon"];

                        // First-time failures send the button to the showroom and later ones to
                        // the studio. The title always opens the studio.
                        if ((bool)actionItem.Params["firstPublish"])
                        {
                            Text = I18N.String(I18N.ActionItemVideoFirstPublishFailedTitle);
                            PrimaryActionText = I18N.String(I18N.ActionItemVideoFirstPublishFailedPrimaryButton);
                            PrimaryAction = (ctoken) => { return Task.FromResult(new AsyncResult<bool>(helper?.ViewShowroomApp(appName) ?? true, true, "")); };
                        }
                        else
                        {
                            Text = I18N.String(I18N.ActionItemVideoPublishFailedTitle);
                            PrimaryActionText = I18N.String(I18N.ActionItemVideoPublishFailedPrimaryButton);
                            PrimaryAction = (ctoken) => { return Task.FromResult(new AsyncResult<bool>(helper?.ViewStudioApp(appName) ?? true, true, "")); };
                        }

                        TitleAction = () => { helper?.ViewStudioApp(appName); };
                        break;
                    case ActionItem.Kind.APP_VIDEO_STUDIO_FAILED:
                        IsUserInitiator = false;
                        appName = (string)actionItem.Params["target"]["name"];
                        Title = appName;
                        Text = I18N.String(I18N.ActionItemVideoStudioFailedTitle);
                        IconUrl = (string)actionItem.Params["target"]["icon"];
                        PrimaryActionText = I18N.String(I18N.ActionItemVideoStudioFailedPrimaryButton);

                        PrimaryAction = (ctoken) => { return Task.FromResult(new AsyncResult<bool>(helper?.ViewStudioApp(appName) ?? true, true, "")); };
                        TitleAction = () => { helper?.ViewStudioApp(appName); };
                        break;
                    default:
                        // Unknown kinds only raise a debug alert. The method still returns true
                        // with every display field and callback left unset.
                        DebugAlert.Fail("Missing a case");
                        break;
                }

                // An empty property name tells bindings that every property may have changed. One
                // call covers all the private setters assigned above.
                OnPropertyChanged(String.Empty);
                return true;
            }
            catch (NullReferenceException e)
            {
                // Logs the kind and the full Params JSON so the missing value can be traced, then
                // fails initialization instead of letting the exception escape. Other exception
                // types are not caught here.
                Log.Error(e, $"There was a problem loading an action item of type {actionItem.Type}; Params: {actionItem.Params.ToString()}");
                return false;
            }
        }

        /// <summary>
        /// Wraps the helper's stats navigation in a completed task to fit AsyncAction. Without a
        /// helper, the first argument is true.
        /// </summary>
        private Task<AsyncResult<bool>> ViewStats(CancellationToken ctoken)
        {
            return Task.FromResult(new AsyncResult<bool>(helper?.ViewStats() ?? true, true, ""));
        }

        /// <summary>
        /// Returns a plain Task&lt;bool&gt;, so it does not match the AsyncAction signature. It
        /// reads the user field at call time.
        /// </summary>
        private Task<bool> ViewProfile(CancellationToken ctoken)
        {
            return Task.FromResult(helper?.ViewProfile(user.Username) ?? true);
        }

        /// <summary>
        /// Bound to the access-permitted button. It reads TargetName and the owner's username when
        /// pressed, not during initialization.
        /// </summary>
        private Task<AsyncResult<bool>> ViewDevice(CancellationToken ctoken)
        {
            return Task.FromResult(new AsyncResult<bool>(helper?.ViewDevice(actionItem.TargetName, actionItem.Owner.Username, false) ?? true, true, ""));
        }

        /// <summary>
        /// ResetDeviceAsync, AcceptAppShareAsync and AcceptDeviceShareAsync each forward to
        /// AcceptAsync unchanged.
        /// </summary>
        private async Task<AsyncResult<bool>> ResetDeviceAsync(CancellationToken ctoken)
        {
            return await AcceptAsync(ctoken);
        }

        private async Task<AsyncResult<bool>> AcceptAppShareAsync(CancellationToken ctoken)
        {
            return await AcceptAsync(ctoken);
        }

        private async Task<AsyncResult<bool>> AcceptDeviceShareAsync(CancellationToken ctoken)
        {
            return await AcceptAsync(ctoken);
        }

        /// <summary>
        /// Sends the whole item to the broker, with failures going to ErrorHandler. The result
        /// carries false first, the broker's Succeeded flag second, and an empty message.
        /// </summary>
        private async Task<AsyncResult<bool>> AcceptAsync(CancellationToken ctoken)
        {
            var ret = await DataBroker.AcceptActionItemAsync(actionItem, ErrorHandler, ctoken);
            return new AsyncResult<bool>(false, ret.Succeeded, "");
        }

        /// <summary>
        /// Public, unlike the other actions. It identifies the item to the broker by its timestamp
        /// alone and builds its result the same way as AcceptAsync.
        /// </summary>
        public async Task<AsyncResult<bool>> DeleteAsync(CancellationToken ctoken)
        {
            var ret = await DataBroker.DeleteActionItemAsync(actionItem.Timestamp, ErrorHandler, ctoken);
            return new AsyncResult<bool>(false, ret.Succeeded, "");
        }
    }
}
