/*
 * Decides whether a one-time new-user message should be shown, and records it as seen. The seen
 * state lives in an app profile that is fetched and saved through DataBroker. NeedsToShowAsync
 * runs one caller at a time under an async lock. It rejects early when no user is logged in or the
 * cached profile already marks the key seen, then applies a per-key condition to the caller's
 * data, and finally reloads the profile to confirm the key is still unseen. MarkAsSeenAsync and
 * ResetMessageStatesAsync each reload the profile, change its message states and write it back.
 * CachedProfile is the shared state: each successful reload replaces it, and a failed reload
 * leaves the old one.
 */
using Talratix.Cloud;
using Talratix.Model;
using Talratix.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix
{
    class NewUserMessageController
    {
        /// <summary>
        /// Each controller has its own broker, and every profile read and write in this class goes
        /// through it.
        /// </summary>
        DataBroker dataBroker = new DataBroker();
        /// <summary>
        /// Holds whole NeedsToShowAsync calls apart, so overlapping checks do not refresh and read
        /// CachedProfile at the same time.
        /// </summary>
        AsyncLock HandleLock = new AsyncLock();
        /// <summary>
        /// Last profile loaded successfully; it is null until the first successful refresh and is
        /// replaced by each later one.
        /// </summary>
        AppProfile CachedProfile;

        /// <summary>
        /// The data argument must match the key: a ShowroomListViewModel or ShowroomViewModel for
        /// SoftDevices2, a HomeApp for HomeDApps2, DApps4 and DApps3, a HomeAppsViewModel for
        /// DApps2 and Publish1, a HomeDevicesViewModel for HomeDevices1, an ActionItemListViewModel
        /// for Sharing2 to Sharing4, a bool for HomeDevices2 and a string for DseRules1. A wrong
        /// type makes the casts throw; other keys ignore data.
        /// </summary>
        public async Task<bool> NeedsToShowAsync( 
            NewUserMessage.Key messageKey,
            object data,
            DataBroker.OnErrorHandler onError, 
            CancellationToken ctoken)
        {
            using( await HandleLock.LockAsync())
            {
                // Without a logged-in user there is no profile to consult, so nothing is shown.
                if (!AppContext.UserLoggedIn)
                    return false;

                // Checks the cache without going to the network, so a key already known as seen
                // costs no request.
                if (CheckIsSeenLocal(messageKey))
                    return false;

                // The refresh result is not checked here. If it fails, CachedProfile stays null,
                // and the profile-based conditions below come out false.
                if( CachedProfile == null)
                    await RefreshAppProfile(onError, ctoken);

                var result = false;

                // Each case either returns false when its condition fails or breaks to the final
                // cloud check; keys with no case go straight to that check.
                switch( messageKey)
                {
                    // With a ShowroomListViewModel the message is shown only once the list holds
                    // at least 100 items (99 returns false, 100 passes). With a ShowroomViewModel
                    // it is shown only when every search result list is empty. Any other data
                    // raises a debug alert and still goes on to the cloud check.
                    case NewUserMessage.Key.SoftDevices2:
                        if (data is ShowroomListViewModel)
                        {
                            var vm = data as ShowroomListViewModel;
                            if (vm.ItemList.Count < 100)
                                return false;
                        }
                        else if( data is ShowroomViewModel)
                        {
                            var vm = data as ShowroomViewModel;
                            foreach( var l in vm.SearchResultLists)
                            {
                                if (l.ItemList.Count > 0)
                                    return false;
                            }
                        }
                        else
                            DebugAlert.Fail("SoftDevices2 triggered without passing expected VM");

                        break;

                    case NewUserMessage.Key.HomeDApps2:
                        HomeApp homeApp = (HomeApp)data;
                        // Shown only for an app the profile treats as a default app or device, and
                        // only while it is started.
                        if ((CachedProfile?.IsDefaultAppOrDevice(homeApp.Name) ?? false) && homeApp.Status == AppStatus.Started)
                            break;
                        else
                            return false;

                    case NewUserMessage.Key.DApps2:
                        // Shown only when the profile reports non-default apps in the given list.
                        result = CachedProfile?.HasNonDefaultApps(((HomeAppsViewModel)data).AppList) ?? false;
                        if (result)
                            break;
                        else
                            return false;

                    case NewUserMessage.Key.HomeDevices1:
                        // Shown only when the profile reports non-default devices in the given
                        // list.
                        result = CachedProfile?.HasNonDefaultDevices(((HomeDevicesViewModel)data).DeviceList) ?? false;
                        if (result)
                            break;
                        else
                            return false;

                    case NewUserMessage.Key.DApps4:
                        var appDApps4 = (HomeApp)data;
                        // Shown only for a non-default app that is a production app and is
                        // started.
                        if ((CachedProfile?.IsDefaultAppOrDevice(appDApps4.Name) ?? false) 
                            || !appDApps4.IsProduction
                            || appDApps4.Status != AppStatus.Started)
                            return false;
                        break;

                    case NewUserMessage.Key.DApps3:
                        var appDApps3 = (HomeApp)data;
                        // Shown only for a development app that is started.
                        if (!appDApps3.IsDevelopment || appDApps3.Status != AppStatus.Started)
                            return false;
                        break;

                    case NewUserMessage.Key.Sharing2:
                        // Shown only when the action items include a device access request;
                        // Sharing3 and Sharing4 do the same for device share and app share
                        // invitations.
                        result = SearchForActionItem(ActionItem.Kind.DEVICE_ACCESS_REQUEST, data);
                        if( result)
                            break;
                        else
                            return false;

                    case NewUserMessage.Key.Sharing3:
                        result = SearchForActionItem(ActionItem.Kind.DEVICE_SHARE_INVITED, data);
                        if (result)
                            break;
                        else
                            return false;

                    case NewUserMessage.Key.Sharing4:
                        result = SearchForActionItem(ActionItem.Kind.APP_SHARE_INVITED, data);
                        if (result)
                            break;
                        else
                            return false;

                    case NewUserMessage.Key.Publish1:
                        {
                            HomeAppsViewModel vm = (HomeAppsViewModel)data;
                            // The cutoff is one hour before the current local time. An app created
                            // 90 minutes ago is earlier than the cutoff and qualifies; one created
                            // 30 minutes ago does not.
                            DateTime moreThanHourAgo = DateTime.Now.Subtract(new TimeSpan(1, 0, 0));
                            foreach (DashboardAppViewModel item in vm.AppList)
                            {
                                // Requires an owned app older than the cutoff; default apps are
                                // skipped, and the first match ends the loop.
                                if (Util.ConvertFromCloudTime(item.App.CreatedAt).CompareTo(moreThanHourAgo) < 0 && item.IsOwner)
                                {
                                    if (CachedProfile?.IsDefaultAppOrDevice(item.App.Name) ?? false)
                                        continue;
                                    result = true;
                                    // This break leaves only the foreach; the check after the loop
                                    // is what exits the switch.
                                    break;
                                }
                            }

                            if (result)
                                break;
                            else
                                return false;
                        }

                    case NewUserMessage.Key.HomeDevices2:
                        // data is a boxed bool that says whether devices exist.
                        bool devicesExist = (bool)data;
                        if (!devicesExist)
                            return false;

                        var softPanelSeen = CheckIsSeenLocal(NewUserMessage.Key.SoftPanel1);
                        // Asks the cloud only when the cache has no record of SoftPanel1; a failed
                        // refresh counts as seen here.
                        if (!softPanelSeen)
                            softPanelSeen = await CheckIsSeenAsync(NewUserMessage.Key.SoftPanel1, onError, ctoken);

                        if (!softPanelSeen)
                            return false;

                        break;

                    case NewUserMessage.Key.DseRules1:
                        {
                            // A null or unlisted name returns false, and Contains compares the
                            // strings case-sensitively.
                            string which = (string)data;
                            var list = new List<string>
                            {
                                  "rule_when_updated"
                                , "rule_when_leveled_triggered"
                                , "rule_when_bool_triggered"
                                , "rule_onExit"
                                , "rule_onStart"
                                , "rule_named"
                                , "rule_trigger"
                            };
                            if (!list.Contains(which))
                                return false;
                            break;
                        }
                } // switch


                // Reloads the profile so that a seen flag saved after the cache was filled is
                // still honored. If the reload fails, the key counts as seen and nothing is shown.
                if (await CheckIsSeenAsync(messageKey, onError, ctoken))
                    return false;

                return true;
            }
        }


        public async Task<bool> MarkAsSeenAsync(NewUserMessage.Key messageKey,
            DataBroker.OnErrorHandler onError,
            CancellationToken ctoken)
        {
            // Reloads first so the seen flag is added to the latest stored profile before it is
            // written back.
            if (!await RefreshAppProfile(onError, ctoken)) // go to the cloud for saved state
                return false;  // can't do anything but assume user hasn't seen it 

            // If the reloaded profile or its message states are null, nothing is marked, yet the
            // update below still runs with CachedProfile as it is.
            CachedProfile?.NewUserMessages?.MarkSeen(messageKey);

            var result = await dataBroker.UpdateAppProfileAsync(CachedProfile, onError, ctoken);

            return result.Succeeded;
        }

        private bool CheckIsSeenLocal(NewUserMessage.Key messageKey)
        {
            // With nothing cached the answer is unknown, so it is reported as unseen and the
            // caller goes on to the cloud check.
            if (CachedProfile == null)
                return false;

            return CachedProfile.NewUserMessages.HasBeenSeen(messageKey);
        }

        private async Task<bool> CheckIsSeenAsync(
            NewUserMessage.Key messageKey,
            DataBroker.OnErrorHandler onError,
            CancellationToken ctoken)
        {
            if (!await RefreshAppProfile(onError, ctoken))
                return true; // well, we can't tell if we've seen it, so take it as true

            // seen is a nullable bool, so comparing it with true turns a missing profile or a
            // missing message-state object into false.
            var seen = CachedProfile?.NewUserMessages?.HasBeenSeen(messageKey);
            return seen == true;
        }

        private async Task<bool> RefreshAppProfile(DataBroker.OnErrorHandler onError,
            System.Threading.CancellationToken ctoken)
        {
            // On success the loaded profile replaces CachedProfile; on failure the previous cache
            // is kept.
            var result = await dataBroker.GetAppProfileAsync(onError, ctoken, true);
            if (!result.Succeeded)
                return false; // can't do anything but assume user hasn't seen it 

            CachedProfile = result.Data;
            return true;
        }

        /// <summary>
        /// Reloads the profile, clears every seen state and saves it, so all messages become
        /// eligible again. Returns false if either the reload or the save fails.
        /// </summary>
        public async Task<bool> ResetMessageStatesAsync(DataBroker.OnErrorHandler onError,
            System.Threading.CancellationToken ctoken)
        {
            if (!await RefreshAppProfile(onError, ctoken)) // go to the cloud for saved state
                return false;  // can't do anything but assume user hasn't seen it 

            CachedProfile?.NewUserMessages?.ClearStates();

            var result = await dataBroker.UpdateAppProfileAsync(CachedProfile, onError, ctoken);

            return result.Succeeded;
        }

        bool SearchForActionItem(ActionItem.Kind kind, object data) // ActionItemListViewModel
        {
            // Throws for data of any other type. The first item of the given kind ends the search,
            // and an empty list yields false.
            ActionItemListViewModel vm = (ActionItemListViewModel)data;
            var l = vm.ActionItemList;

            bool found = false;

            foreach (var item in l)
            {
                if (item.actionItem.Type == kind)
                {
                    found = true;
                    break;
                }
            }

            return found;
        }
    }
}
