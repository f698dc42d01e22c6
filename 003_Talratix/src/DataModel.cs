/*
 * Keeps the in-memory cache of the user's apps, devices, studio soft devices, bridges, activity
 * and alert feeds, event streams, var panels and listener topics, most of it keyed by a
 * HomeObjectKey built from a name and an owner. The Action methods change the cache and then push
 * each change to listeners registered through the StartListen and StopListen pairs; those
 * listeners are held by weak reference and pruned whenever their list is scanned. Get methods hand
 * out copies of lists, while SoftPanelData panels are returned live and relay their own
 * PropertyChanged events to per-key handler lists. Renames move every keyed entry, handler lists
 * included, so subscriptions follow a renamed item. ActionSetHomeMap replaces the four home lists
 * wholesale and completes the task that WaitForHomeMapAsync waits on. The class takes no locks of
 * its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

using Serilog;

using Talratix.Model;
using Constants = Talratix.Constants;
using Newtonsoft.Json.Linq;

namespace Talratix
{
    // Main model core - holds the local cache of the data model and notifies registered listeners
    // when items are added, removed, replaced or updated.
    internal class DataModel
    {
        /// <summary>
        /// Cap on the per-key app debug event and device event buffers. When an add makes a buffer
        /// hold 201 entries, the oldest entry is dropped and its handlers get ItemRemoved at index
        /// 0 before ItemAdded. App event streams and the activity and alert lists are not trimmed
        /// by this value.
        /// </summary>
        public static readonly int EVENT_SCROLLBACK_LIMIT = 200;

        // Implementers get callbacks when the associated collection updates.
        internal interface IDataCollectionChangedHandler<T>
        {
            /// <summary>
            /// Called when an item has been added to the collection
            /// </summary>
            /// <param name="item">The added item</param>
            /// <param name="index">The index at which the item was inserted</param>
            void ItemAdded(T item, int index);
            
            /// <summary>
            /// Called when an item has been removed from the collection
            /// </summary>
            /// <param name="item">The removed item</param>
            /// <param name="index">The index at which the item was removed</param>
            void ItemRemoved(T item, int index);
            
            /// <summary>
            /// Called when an item has been replaced in the collection
            /// </summary>
            /// <param name="newItem">The new item that has taken the place of the old item</param>
            /// <param name="oldItem">The old item that has been replaced in the collection</param>
            /// <param name="index">The index at which the item was replaced</param>
            void ItemReplaced(T newItem, T oldItem, int index);
            
            /// <summary>
            /// Called when the entire collection has been replaced with a new collection, which is in "items".
            /// </summary>
            /// <param name="items">The new items in the entire collection</param>
            void CollectionSet(List<T> items);
        }

        // Implementers get callbacks when the associated item is updated, through the registered event handler.
        internal interface IDataItemPropertyChangedHandler
        {
            /// <summary>
            /// Receives the PropertyChanged events raised by a SoftPanelData held in this cache,
            /// with the panel as sender. When the device StartListen methods are called with invoke
            /// set, they call it directly with an empty property name, the usual
            /// INotifyPropertyChanged signal that every property may have changed.
            /// </summary>
            void HandlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args);
        }

        // Registered listeners, held by weak reference.
        List<WeakReference<IDataCollectionChangedHandler<Activity>>> ActivityFeedHandlers =
           new List<WeakReference<IDataCollectionChangedHandler<Activity>>>();
        /// <summary>
        /// Per-app handler lists keyed by name and owner. A key's list is created by the first
        /// StartListen call for that key and stays, possibly empty, after StopListen;
        /// ActionUpdateAppName moves it to the new key.
        /// </summary>
        Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<Activity>>>> AppActivityStreamHandlers =
            new Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<Activity>>>>();
        /// <summary>
        /// Per-device counterpart of the app activity handlers, keyed the same way and moved to the
        /// new key by ActionUpdateDeviceName.
        /// </summary>
        Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<Activity>>>> DeviceActivityStreamHandlers =
            new Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<Activity>>>>();

        /// <summary>
        /// Alert feed listeners use the same Activity item type as the activity feed, but only the
        /// alert-feed actions notify them.
        /// </summary>
        List<WeakReference<IDataCollectionChangedHandler<Activity>>> AlertFeedHandlers =
           new List<WeakReference<IDataCollectionChangedHandler<Activity>>>();
        Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<Activity>>>> AppAlertStreamHandlers =
            new Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<Activity>>>>();
        Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<Activity>>>> DeviceAlertStreamHandlers =
            new Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<Activity>>>>();

        /// <summary>
        /// Listeners for an app's event frames, notified by ActionAddAppEvent with the appended
        /// index and reset by ActionClearAppEvents.
        /// </summary>
        Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<BaseAppEventStreamFrame>>>> AppEventListHandlers =
            new Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<BaseAppEventStreamFrame>>>>();

        /// <summary>
        /// Listeners for an app's debug frames; besides ItemAdded they get ItemRemoved at index 0
        /// when the scrollback cap trims the oldest frame.
        /// </summary>
        Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<AppEventStreamDataFrame>>>> AppDebugEventListHandlers =
            new Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<AppEventStreamDataFrame>>>>();

        /// <summary>
        /// Listeners for a device's event messages. ActionAddDevEvent notifies them, but
        /// ActionClearDeviceEvents empties the buffer without telling them.
        /// </summary>
        Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<EventMessage>>>> DeviceEventListHandlers =
            new Dictionary<HomeObjectKey, List<WeakReference<IDataCollectionChangedHandler<EventMessage>>>>();

        /// <summary>
        /// Action items live in a dictionary with no positions, so every ItemAdded, ItemReplaced
        /// and ItemRemoved sent to these handlers carries -1 as the index.
        /// </summary>
        List<WeakReference<IDataCollectionChangedHandler<ActionItem>>> ActionItemListHandlers =
            new List<WeakReference<IDataCollectionChangedHandler<ActionItem>>>();

        /// <summary>
        /// For the home app, device, studio soft device and bridge lists, the index passed to
        /// handlers is the item's position in the list after sorting with HomeListSorter.
        /// </summary>
        List<WeakReference<IDataCollectionChangedHandler<HomeApp>>> HomeAppListHandlers =
            new List<WeakReference<IDataCollectionChangedHandler<HomeApp>>>();

        List<WeakReference<IDataCollectionChangedHandler<HomeDevice>>> HomeDeviceListHandlers =
            new List<WeakReference<IDataCollectionChangedHandler<HomeDevice>>>();

        List<WeakReference<IDataCollectionChangedHandler<StudioSoftDevice>>> StudioSoftDeviceListHandlers =
            new List<WeakReference<IDataCollectionChangedHandler<StudioSoftDevice>>>();

        List<WeakReference<IDataCollectionChangedHandler<HomeBridge>>> HomeBridgeListHandlers =
            new List<WeakReference<IDataCollectionChangedHandler<HomeBridge>>>();

        /// <summary>
        /// Fed by the PropertyChanged lambdas that ActionSetDevicePvars, ActionSetDeviceSysVars and
        /// ActionSetAppPvars attach when a panel is first stored.
        /// </summary>
        Dictionary<HomeObjectKey, List<WeakReference<IDataItemPropertyChangedHandler>>> DevicePvarHandlers =
            new Dictionary<HomeObjectKey, List<WeakReference<IDataItemPropertyChangedHandler>>>();
        Dictionary<HomeObjectKey, List<WeakReference<IDataItemPropertyChangedHandler>>> DeviceSysVarHandlers =
            new Dictionary<HomeObjectKey, List<WeakReference<IDataItemPropertyChangedHandler>>>();
        Dictionary<HomeObjectKey, List<WeakReference<IDataItemPropertyChangedHandler>>> AppPvarHandlers =
            new Dictionary<HomeObjectKey, List<WeakReference<IDataItemPropertyChangedHandler>>>();

        /// <summary>
        /// Returns the registered handlers matching "handler", pruning references whose targets were collected.
        /// </summary>
        private IEnumerable<WeakReference<IDataCollectionChangedHandler<T>>> GetMatch<T>(List<WeakReference<IDataCollectionChangedHandler<T>>> handlers, IDataCollectionChangedHandler<T> handler)
        {
            // Dead references are collected during the filter and removed afterwards, because
            // removing from handlers while Where is still enumerating it would throw.
            var deadRefs = new List<WeakReference<IDataCollectionChangedHandler<T>>>();
            // ToList runs the lambda over every entry right now, so deadRefs is complete before
            // the removal loop. It also means callers that call Count and then First on the result
            // don't run the filter again.
            var matches = handlers.Where(wr =>
            {
                if (wr.TryGetTarget(out var target))
                {
                    // Matching is by object identity, so a handler that overrides Equals still
                    // matches only itself.
                    return ReferenceEquals(handler, target);
                }
                deadRefs.Add(wr);
                return false;
            }).ToList();
            foreach (var deadRef in deadRefs)
            {
                handlers.Remove(deadRef);
            }
            // Normally holds zero or one entry, because the StartListen methods add a handler only
            // when no match exists.
            return matches;
        }

        /// <summary>
        /// Same logic as the generic overload above, for property handlers, whose interface has no
        /// type parameter.
        /// </summary>
        private IEnumerable<WeakReference<IDataItemPropertyChangedHandler>> GetMatch(List<WeakReference<IDataItemPropertyChangedHandler>> handlers, IDataItemPropertyChangedHandler handler)
        {
            var deadRefs = new List<WeakReference<IDataItemPropertyChangedHandler>>();
            var matches = handlers.Where(wr =>
            {
                if (wr.TryGetTarget(out var target))
                {
                    return ReferenceEquals(handler, target);
                }
                deadRefs.Add(wr);
                return false;
            }).ToList();
            foreach (var deadRef in deadRefs)
            {
                handlers.Remove(deadRef);
            }
            return matches;
        }

        /// <summary>
        /// Iterates over a ToArray snapshot, so a callback may call StartListen or StopListen on
        /// this same list without breaking the loop. References whose targets were collected are
        /// removed once every live handler has been called.
        /// </summary>
        private void NotifyItemAdded<T>(List<WeakReference<IDataCollectionChangedHandler<T>>> handlers, T item, int idx)
        {
            var deadRefs = new List<WeakReference<IDataCollectionChangedHandler<T>>>();
            foreach (var wr in handlers.ToArray())
            {
                if (wr.TryGetTarget(out var target))
                {
                    // If a handler throws, the exception escapes to the Action method that
                    // triggered the notification: the handlers after it are skipped and the dead
                    // references found so far are not pruned.
                    target.ItemAdded(item, idx);
                }
                else
                {
                    deadRefs.Add(wr);
                }
            }
            foreach (var deadRef in deadRefs)
            {
                handlers.Remove(deadRef);
            }
        }

        /// <summary>
        /// Same snapshot-and-prune pattern as NotifyItemAdded; idx is the position the item held
        /// before removal, or -1 for action items.
        /// </summary>
        private void NotifyItemRemoved<T>(List<WeakReference<IDataCollectionChangedHandler<T>>> handlers, T item, int idx)
        {
            var deadRefs = new List<WeakReference<IDataCollectionChangedHandler<T>>>();
            foreach (var wr in handlers.ToArray())
            {
                if (wr.TryGetTarget(out var target))
                {
                    target.ItemRemoved(item, idx);
                }
                else
                {
                    deadRefs.Add(wr);
                }
            }
            foreach (var deadRef in deadRefs)
            {
                handlers.Remove(deadRef);
            }
        }

        /// <summary>
        /// Same pattern; idx is the slot both items share, because replacements are written in
        /// place without re-sorting.
        /// </summary>
        private void NotifyItemReplaced<T>(List<WeakReference<IDataCollectionChangedHandler<T>>> handlers, T newItem, T oldItem, int idx)
        {
            var deadRefs = new List<WeakReference<IDataCollectionChangedHandler<T>>>();
            foreach (var wr in handlers.ToArray())
            {
                if (wr.TryGetTarget(out var target))
                {
                    target.ItemReplaced(newItem, oldItem, idx);
                }
                else
                {
                    deadRefs.Add(wr);
                }
            }
            foreach (var deadRef in deadRefs)
            {
                handlers.Remove(deadRef);
            }
        }

        /// <summary>
        /// Handlers receive items exactly as passed. Most callers pass a fresh copy, but
        /// ActionSetHomeMap passes its internal lists themselves.
        /// </summary>
        private void NotifyCollectionSet<T>(List<WeakReference<IDataCollectionChangedHandler<T>>> handlers, List<T> items)
        {
            var deadRefs = new List<WeakReference<IDataCollectionChangedHandler<T>>>();
            foreach (var wr in handlers.ToArray())
            {
                if (wr.TryGetTarget(out var target))
                {
                    target.CollectionSet(items);
                }
                else
                {
                    deadRefs.Add(wr);
                }
            }
            foreach (var deadRef in deadRefs)
            {
                handlers.Remove(deadRef);
            }
        }

        /// <summary>
        /// Relays a panel's PropertyChanged event to every live handler for one key, with the
        /// original sender and args.
        /// </summary>
        private void NotifyPropertyChanged(List<WeakReference<IDataItemPropertyChangedHandler>> handlers, object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            var deadRefs = new List<WeakReference<IDataItemPropertyChangedHandler>>();
            foreach (var wr in handlers.ToArray())
            {
                if (wr.TryGetTarget(out var target))
                {
                    target.HandlePropertyChanged(sender, args);
                }
                else
                {
                    deadRefs.Add(wr);
                }
            }
            foreach (var deadRef in deadRefs)
            {
                handlers.Remove(deadRef);
            }
        }

        /// <summary>
        /// Start listening for Activity Feed updates. The handler will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        public void StartListenActivityFeed(IDataCollectionChangedHandler<Activity> handler)
        {
            // Registering a handler a second time does nothing, so one object never receives
            // duplicate callbacks from this list; the GetMatch call also prunes dead entries.
            if (GetMatch(ActivityFeedHandlers, handler).Count() == 0)
            {
                // Only a weak reference is stored, so the model does not keep the handler alive.
                // Its owner must hold a strong reference, or it can be collected and silently
                // dropped from notifications.
                var wr = new WeakReference<IDataCollectionChangedHandler<Activity>>(handler);
                ActivityFeedHandlers.Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for Activity Feed updates.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenActivityFeed(IDataCollectionChangedHandler<Activity> handler)
        {
            // Stopping a handler that was never registered changes nothing apart from pruning dead
            // entries.
            var matches = GetMatch(ActivityFeedHandlers, handler);
            if (matches.Count() > 0)
            {
                // Removes the first match; because StartListen prevents duplicates there is at
                // most one.
                ActivityFeedHandlers.Remove(matches.First());
            }
        }

        /// <summary>
        /// Start listening for App Activity Stream updates of the specified app. The handler will be invoked on the
        /// main thread.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="appName">The app to listen for.</param>
        public void StartListenAppActivityStream(IDataCollectionChangedHandler<Activity> handler, string appName, string ownerName)
        {
            // The key combines app name and owner, so apps with the same name under different
            // owners have separate handler lists.
            var key = new HomeObjectKey(appName, ownerName);
            if (!AppActivityStreamHandlers.ContainsKey(key))
            {
                // The list for a key is created on first use and is not removed when it later
                // becomes empty.
                AppActivityStreamHandlers.Add(key, new List<WeakReference<IDataCollectionChangedHandler<Activity>>>());
            }
            if (GetMatch(AppActivityStreamHandlers[key], handler).Count() == 0)
            {
                var wr = new WeakReference<IDataCollectionChangedHandler<Activity>>(handler);
                AppActivityStreamHandlers[key].Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for App Activity Stream list updates of the specified app.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="appName"></param>
        public void StopListenAppActivityStream(IDataCollectionChangedHandler<Activity> handler, string appName, string ownerName)
        {
            var key = new HomeObjectKey(appName, ownerName);
            // Returns early without creating an entry for a key nobody ever listened on.
            if (!AppActivityStreamHandlers.ContainsKey(key))
            {
                return;
            }
            var matches = GetMatch(AppActivityStreamHandlers[key], handler);
            if (matches.Count() > 0)
            {
                AppActivityStreamHandlers[key].Remove(matches.First());
            }
        }

        /// <summary>
        /// Start listening for Device Activity Stream updates. The handler will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        public void StartListenDeviceActivityStream(IDataCollectionChangedHandler<Activity> handler, string deviceName, string ownerName)
        {
            // Keyed by device name and owner, matching the keys used by ActionAddDeviceActivity
            // and ActionSetDeviceActivityStream.
            var key = new HomeObjectKey(deviceName, ownerName);
            if (!DeviceActivityStreamHandlers.ContainsKey(key))
            {
                DeviceActivityStreamHandlers.Add(key, new List<WeakReference<IDataCollectionChangedHandler<Activity>>>());
            }
            if (GetMatch(DeviceActivityStreamHandlers[key], handler).Count() == 0)
            {
                var wr = new WeakReference<IDataCollectionChangedHandler<Activity>>(handler);
                DeviceActivityStreamHandlers[key].Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for Device Activity Stream list updates.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenDeviceActivityStream(IDataCollectionChangedHandler<Activity> handler, string deviceName, string ownerName)
        {
            var key = new HomeObjectKey(deviceName, ownerName);
            // A device that was never listened to leaves the dictionary untouched.
            if (!DeviceActivityStreamHandlers.ContainsKey(key))
            {
                return;
            }
            var matches = GetMatch(DeviceActivityStreamHandlers[key], handler);
            if (matches.Count() > 0)
            {
                DeviceActivityStreamHandlers[key].Remove(matches.First());
            }
        }

        /// <summary>
        /// Start listening for Alert Feed updates. The handler will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        public void StartListenAlertFeed(IDataCollectionChangedHandler<Activity> handler)
        {
            // Same duplicate guard as the activity feed, applied to the separate alert feed
            // handler list.
            if (GetMatch(AlertFeedHandlers, handler).Count() == 0)
            {
                var wr = new WeakReference<IDataCollectionChangedHandler<Activity>>(handler);
                AlertFeedHandlers.Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for Alert Feed updates.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenAlertFeed(IDataCollectionChangedHandler<Activity> handler)
        {
            var matches = GetMatch(AlertFeedHandlers, handler);
            if (matches.Count() > 0)
            {
                AlertFeedHandlers.Remove(matches.First());
            }
        }

        /// <summary>
        /// Start listening for App Alert Stream updates of the specified app. The handler will be invoked on the
        /// main thread.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="appName">The app to listen for.</param>
        public void StartListenAppAlertStream(IDataCollectionChangedHandler<Activity> handler, string appName, string ownerName)
        {
            // Mirrors StartListenAppActivityStream, but for the app alert streams filled by
            // ActionAddAppAlert and ActionSetAppAlertStream.
            var key = new HomeObjectKey(appName, ownerName);
            if (!AppAlertStreamHandlers.ContainsKey(key))
            {
                AppAlertStreamHandlers.Add(key, new List<WeakReference<IDataCollectionChangedHandler<Activity>>>());
            }
            if (GetMatch(AppAlertStreamHandlers[key], handler).Count() == 0)
            {
                var wr = new WeakReference<IDataCollectionChangedHandler<Activity>>(handler);
                AppAlertStreamHandlers[key].Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for App Alert Stream list updates of the specified app.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="appName"></param>
        public void StopListenAppAlertStream(IDataCollectionChangedHandler<Activity> handler, string appName, string ownerName)
        {
            var key = new HomeObjectKey(appName, ownerName);
            if (!AppAlertStreamHandlers.ContainsKey(key))
            {
                return;
            }
            var matches = GetMatch(AppAlertStreamHandlers[key], handler);
            if (matches.Count() > 0)
            {
                AppAlertStreamHandlers[key].Remove(matches.First());
            }
        }

        /// <summary>
        /// Start listening for Device Alert Stream updates. The handler will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        public void StartListenDeviceAlertStream(IDataCollectionChangedHandler<Activity> handler, string deviceName, string ownerName)
        {
            // Device alert handlers are keyed by device name and owner and follow a device rename
            // through ActionUpdateDeviceName.
            var key = new HomeObjectKey(deviceName, ownerName);
            if (!DeviceAlertStreamHandlers.ContainsKey(key))
            {
                DeviceAlertStreamHandlers.Add(key, new List<WeakReference<IDataCollectionChangedHandler<Activity>>>());
            }
            if (GetMatch(DeviceAlertStreamHandlers[key], handler).Count() == 0)
            {
                var wr = new WeakReference<IDataCollectionChangedHandler<Activity>>(handler);
                DeviceAlertStreamHandlers[key].Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for Device Alert Stream list updates.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenDeviceAlertStream(IDataCollectionChangedHandler<Activity> handler, string deviceName, string ownerName)
        {
            var key = new HomeObjectKey(deviceName, ownerName);
            if (!DeviceAlertStreamHandlers.ContainsKey(key))
            {
                return;
            }
            var matches = GetMatch(DeviceAlertStreamHandlers[key], handler);
            if (matches.Count() > 0)
            {
                DeviceAlertStreamHandlers[key].Remove(matches.First());
            }
        }

        /// <summary>
        /// Start listening for Action Item List updates. The handler will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        public void StartListenActionItemList(IDataCollectionChangedHandler<ActionItem> handler)
        {
            // Registers for action item changes; handlers should not rely on the index argument,
            // which is always -1 for this list.
            if (GetMatch(ActionItemListHandlers, handler).Count() == 0)
            {
                var wr = new WeakReference<IDataCollectionChangedHandler<ActionItem>>(handler);
                ActionItemListHandlers.Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for Action Item List updates.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenActionItemList(IDataCollectionChangedHandler<ActionItem> handler)
        {
            var matches = GetMatch(ActionItemListHandlers, handler);
            if (matches.Count() > 0)
            {
                ActionItemListHandlers.Remove(matches.First());
            }
        }

        /// <summary>
        /// Start listening for App updates, including adding new HomeApp items.The handler will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        public void StartListenHomeAppList(IDataCollectionChangedHandler<HomeApp> handler)
        {
            // Registers for changes to the sorted home app list; ActionSetHomeMap sends these
            // handlers the internal list itself.
            if (GetMatch(HomeAppListHandlers, handler).Count() == 0)
            {
                var wr = new WeakReference<IDataCollectionChangedHandler<HomeApp>>(handler);
                HomeAppListHandlers.Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for App list updates.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenHomeAppList(IDataCollectionChangedHandler<HomeApp> handler)
        {
            var matches = GetMatch(HomeAppListHandlers, handler);
            if (matches.Count() > 0)
            {
                HomeAppListHandlers.Remove(matches.First());
            }
        }

        /// <summary>
        /// Returns the list of all HomeApps.
        /// </summary>
        /// <returns></returns>
        public List<HomeApp> GetHomeAppList()
        {
            // Returns a new list in sorted order; the HomeApp objects themselves are shared with
            // the cache.
            return homeApps.ToList();
        }

        public List<HomeApp> GetStudioAppList()
        {
            // Keeps only apps with IsStudio set, in the same sorted order as homeApps.
            var result = new List<HomeApp>();
            foreach (var app in homeApps)
            {
                if (app.IsStudio)
                {
                    result.Add(app);
                }
            }
            return result;
        }

        /// <summary>
        /// Find a "home app" (under Hello>Apps) with the given name and owner
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ownerName"></param>
        /// <returns></returns>
        public HomeApp GetHomeApp(string name, string ownerName)
        {
            // Returns the first match in sorted order, or null when none matches. Every app is
            // expected to have a non-null Owner, since its Username is read for each one.
            return homeApps.Where(a => a.Name == name && a.Owner.Username == ownerName).FirstOrDefault();
        }

        public HomeApp GetHomeApp(string addr)
        {
            // Lookup by address, used by GetAppKeyFromAddr to turn an address into a name and
            // owner key; returns null when no app has that address.
            return homeApps.Where(a => a.Addr == addr).FirstOrDefault();
        }

        /// <summary>
        /// Start listening for Device list updates, including adding new HomeDevice items.The handler will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        public void StartListenHomeDeviceList(IDataCollectionChangedHandler<HomeDevice> handler)
        {
            if (GetMatch(HomeDeviceListHandlers, handler).Count() == 0)
            {
                var wr = new WeakReference<IDataCollectionChangedHandler<HomeDevice>>(handler);
                HomeDeviceListHandlers.Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for Device list updates.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenHomeDeviceList(IDataCollectionChangedHandler<HomeDevice> handler)
        {
            var matches = GetMatch(HomeDeviceListHandlers, handler);
            if (matches.Count() > 0)
            {
                HomeDeviceListHandlers.Remove(matches.First());
            }
        }

        public bool IsSoftDeviceShared(string name)
        {
            // True when at least one home device was made from the named soft device, has
            // ReleaseStatus "development" and has SharedByMe set.
            return GetHomeDeviceList().Where(d =>
               (d.SoftDeviceName == name
               && d.ReleaseStatus == "development"
               && d.SharedByMe)).Count() > 0;
        }

        /// <summary>
        /// Returns the list of all HomeDevices.
        /// </summary>
        /// <returns></returns>
        public List<HomeDevice> GetHomeDeviceList()
        {
            // A copy, so callers can enumerate it while Action methods modify homeDevices.
            return homeDevices.ToList();
        }

        /// <summary>
        /// Find a "home device" (under Hello>Devices) with the given name and owner
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ownerName"></param>
        /// <returns></returns>
        public HomeDevice GetHomeDevice(string name, string ownerName)
        {
            return homeDevices.Where(d => d.Name == name && d.Owner.Username == ownerName).FirstOrDefault();
        }

        public HomeDevice GetHomeDeviceForAppLink(string name, string ownerName)
        {
            // The matching rule lives in HomeDevice.CompareForLink; the first device in sorted
            // order that satisfies it is returned, or null.
            return homeDevices.Where(d => d.CompareForLink(name, ownerName)).FirstOrDefault();
        }

        public HomeDevice GetHomeDevice(string addr)
        {
            // Lookup by address, used by GetDeviceKeyFromAddr; returns null when nothing matches.
            return homeDevices.Where(d => d.Addr == addr).FirstOrDefault();
        }

        /// <summary>
        /// Start listening for Studio soft device list updates. The handler will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        public void StartListenStudioSoftDeviceList(IDataCollectionChangedHandler<StudioSoftDevice> handler)
        {
            // Studio soft device handlers are told about the soft device list, which is matched by
            // name alone rather than by name and owner.
            if (GetMatch(StudioSoftDeviceListHandlers, handler).Count() == 0)
            {
                var wr = new WeakReference<IDataCollectionChangedHandler<StudioSoftDevice>>(handler);
                StudioSoftDeviceListHandlers.Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for Studio soft device list updates.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenStudioSoftDeviceList(IDataCollectionChangedHandler<StudioSoftDevice> handler)
        {
            var matches = GetMatch(StudioSoftDeviceListHandlers, handler);
            if (matches.Count() > 0)
            {
                StudioSoftDeviceListHandlers.Remove(matches.First());
            }
        }

        public List<StudioSoftDevice> GetStudioSoftDeviceList()
        {
            // A copy of the sorted soft device list.
            return studioSoftDevices.ToList();
        }

        public StudioSoftDevice GetStudioSoftDevice(string name)
        {
            // Soft devices have no owner in the key, so only the name is compared.
            return studioSoftDevices.Where(d => d.Name == name).FirstOrDefault();
        }
        
        /// <summary>
        /// Start listening for Bridge list updates. The handler will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        public void StartListenHomeBridgeList(IDataCollectionChangedHandler<HomeBridge> handler)
        {
            // Registers for bridge list changes; the index in each notification is the bridge's
            // position in the sorted list.
            if (GetMatch(HomeBridgeListHandlers, handler).Count() == 0)
            {
                var wr = new WeakReference<IDataCollectionChangedHandler<HomeBridge>>(handler);
                HomeBridgeListHandlers.Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for Bridge list updates.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenHomeBridgeList(IDataCollectionChangedHandler<HomeBridge> handler)
        {
            var matches = GetMatch(HomeBridgeListHandlers, handler);
            if (matches.Count() > 0)
            {
                HomeBridgeListHandlers.Remove(matches.First());
            }
        }

        /// <summary>
        /// Returns the list of all HomeBridges.
        /// </summary>
        /// <returns></returns>
        public List<HomeBridge> GetHomeBridgeList()
        {
            // A copy of the bridge list; CanScan uses it when no bridge name is given.
            return homeBridges.ToList();
        }

        /// <summary>
        /// Find a "home bridge" (under Hello>Bridges) with the given name and owner
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ownerName"></param>
        /// <returns></returns>
        public HomeBridge GetHomeBridge(string name, string ownerName)
        {
            // Bridges carry their owner as the string OwnerName, so the comparison uses that
            // instead of Owner.Username.
            return homeBridges.Where(d => d.Name == name && d.OwnerName == ownerName).FirstOrDefault();
        }

        /// <summary>
        /// Returns the name of the first bridge in sorted order with IsLocal set, or null when
        /// there is none.
        /// </summary>
        public string LocalBridgeName()
        {
            foreach (var bridge in homeBridges)
            {
                if (bridge.IsLocal)
                {
                    return bridge.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as LocalBridgeName but returns the bridge object itself.
        /// </summary>
        public HomeBridge LocalBridge()
        {
            foreach (var bridge in homeBridges)
            {
                if (bridge.IsLocal)
                {
                    return bridge;
                }
            }
            return null;
        }

        /// <summary>
        /// True as soon as any bridge reports Connected; false when the list is empty.
        /// </summary>
        public bool IsAnyBridgeConnected()
        {
            foreach (var bridge in homeBridges)
            {
                if (bridge.Connected)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if at least one bridge has the specified protocol enabled.
        /// </summary>
        public bool IsBridgeProtocolEnabled(string protocolId)
        {
            // A bridge counts here even if it is not connected; only its IsProtocolEnabled answer
            // is checked.
            foreach (var bridge in homeBridges)
            {
                if (bridge.IsProtocolEnabled(protocolId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if at least one bridge supports the specified protocol.
        /// </summary>
        public bool IsBridgeProtocolSupported(string protocolId)
        {
            // Like IsBridgeProtocolEnabled, this ignores connection state.
            foreach (var bridge in homeBridges)
            {
                if (bridge.IsProtocolSupported(protocolId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns whether a discovery scan can be requested for the given Protocol ID. In most cases a scan will be
        /// made against all bridges, if multiple are present. However, if some are available and some are not, we should consider
        /// the scan available and apply it only the available bridges.
        /// </summary>
        public ScanAvailability CanScan(string protocolId)
        {
            // Works on a copy of the bridge list, so the result reflects a single snapshot.
            var bridges = GetHomeBridgeList();
            return CanScan(bridges, protocolId);
        }

        public ScanAvailability CanScan(List<HomeBridge> bridges, string protocolId)
        {
            // The protocol check comes before the bridge count, so an unknown protocol reports
            // ProtocolNotKnown even when there are no bridges.
            if (!ProtocolConfig.Known(protocolId))
            {
                return ScanAvailability.ProtocolNotKnown;
            }
            // No bridges at all is reported the same way as bridges that are all disconnected.
            if (bridges.Count == 0)
            {
                return ScanAvailability.NotConnected;
            }

            // Counts the bridges that can scan and keeps the reason for every bridge that cannot,
            // so a single reason can be picked if none can.
            int availableBridgesCount = 0;
            var availabilities = new List<ScanAvailability>();
            foreach (var bridge in bridges)
            {
                var thisAvailability = CanScan(bridge, protocolId);
                if (thisAvailability == ScanAvailability.Available)
                {
                    availableBridgesCount++;
                }
                else
                {
                    availabilities.Add(thisAvailability);
                }
            }

            // With no available bridge the reasons are ranked NotConnected, then NeedsUpdate, then
            // ProtocolNotEnabled, then ProtocolNotSupported. Example: bridge A is disconnected and
            // bridge B needs an update, so the result is NotConnected. Because of this ranking,
            // one bridge without support plus another with support but disabled yields
            // ProtocolNotEnabled.
            if (availableBridgesCount == 0)
            {
                if (availabilities.Contains(ScanAvailability.NotConnected))
                {
                    return ScanAvailability.NotConnected;
                }
                else if (availabilities.Contains(ScanAvailability.NeedsUpdate))
                {
                    return ScanAvailability.NeedsUpdate;
                }
                else if (availabilities.Contains(ScanAvailability.ProtocolNotEnabled))
                {
                    return ScanAvailability.ProtocolNotEnabled;
                }
                else if (availabilities.Contains(ScanAvailability.ProtocolNotSupported))
                {
                    return ScanAvailability.ProtocolNotSupported;
                }
                else
                {
                    // Reached only if a bridge reported a status outside the four ranked ones;
                    // ProtocolNotKnown cannot be among them because it is returned before the
                    // loop.
                    DebugAlert.Fail("No bridges were available for scan, but scan reason is unknown");
                    return ScanAvailability.NotConnected;
                }
            }
            else
            {
                // At least one bridge can run the scan.
                return ScanAvailability.Available;
            }
        }

        /// <summary>
        /// Returns true if the specified bridge can scan for the specified protocol.
        /// </summary>
        public ScanAvailability CanScan(HomeBridge bridge, string protocolId)
        {
            // Checks in a fixed order: known protocol, bridge present and connected, API version 3
            // or later, protocol supported, protocol enabled. The first failure wins, so an API
            // version 2 bridge without the protocol reports NeedsUpdate, not ProtocolNotSupported.
            if (!ProtocolConfig.Known(protocolId))
            {
                return ScanAvailability.ProtocolNotKnown;
            }
            if (bridge == null || !bridge.Connected)
            {
                return ScanAvailability.NotConnected;
            }
            // Any bridge below API version 3 is reported as needing an update, whatever protocols
            // it lists.
            if (bridge.ApiVersion < 3)
            {
                return ScanAvailability.NeedsUpdate;
            }
            if (!bridge.IsProtocolSupported(protocolId))
            {
                return ScanAvailability.ProtocolNotSupported;
            }
            if (!bridge.IsProtocolEnabled(protocolId))
            {
                return ScanAvailability.ProtocolNotEnabled;
            }
            return ScanAvailability.Available;
        }

        public ScanAvailability CanScan(string bridgeName, string protocolId, string bridgeOwnerName = null)
        {
            // A null or empty bridge name means checking across every bridge, with the ranking of
            // the list overload.
            if (string.IsNullOrEmpty(bridgeName))
            {
                var bridges = GetHomeBridgeList();
                return CanScan(bridges, protocolId);
            }
            else
            {
                // With the default null owner, only a bridge whose OwnerName is null matches.
                var bridge = GetHomeBridge(bridgeName, bridgeOwnerName);
                if (bridge == null)
                {
                    // A named bridge that is not in the cache is reported as NotConnected, even
                    // for an unknown protocol, because the protocol check happens only inside the
                    // per-bridge overload.
                    return ScanAvailability.NotConnected;
                }
                return CanScan(bridge, protocolId);
            }
        }

        /// <summary>
        /// Start listening for Device Event List updates. The handler will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="deviceName">The device event stream to listen for.</param>
        public void StartListenDeviceEventList(IDataCollectionChangedHandler<EventMessage> handler, string deviceName, string ownerName)
        {
            // Device event handlers are keyed by device name and owner, the same key
            // ActionAddDevEvent uses.
            var key = new HomeObjectKey(deviceName, ownerName);
            if (!DeviceEventListHandlers.ContainsKey(key))
            {
                DeviceEventListHandlers.Add(key, new List<WeakReference<IDataCollectionChangedHandler<EventMessage>>>());
            }
            if (GetMatch(DeviceEventListHandlers[key], handler).Count() == 0)
            {
                var wr = new WeakReference<IDataCollectionChangedHandler<EventMessage>>(handler);
                DeviceEventListHandlers[key].Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for Device Event List updates.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenDeviceEventList(IDataCollectionChangedHandler<EventMessage> handler, string deviceName, string ownerName)
        {
            // Stops delivery for one device only; handlers for other devices or owners are
            // untouched.
            var key = new HomeObjectKey(deviceName, ownerName);
            if (!DeviceEventListHandlers.ContainsKey(key))
            {
                return;
            }
            var matches = GetMatch(DeviceEventListHandlers[key], handler);
            if (matches.Count() > 0)
            {
                DeviceEventListHandlers[key].Remove(matches.First());
            }
        }

        /// <summary>
        /// Start listening for App Event List updates. The handler will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="appName">The app event stream to listen for.</param>
        public void StartListenAppEventList(IDataCollectionChangedHandler<BaseAppEventStreamFrame> handler, string appName, string ownerName)
        {
            // App event frame handlers are keyed by app name and owner, the same key
            // ActionAddAppEvent and ActionClearAppEvents use.
            var key = new HomeObjectKey(appName, ownerName);
            if (!AppEventListHandlers.ContainsKey(key))
            {
                AppEventListHandlers.Add(key, new List<WeakReference<IDataCollectionChangedHandler<BaseAppEventStreamFrame>>>());
            }
            if (GetMatch(AppEventListHandlers[key], handler).Count() == 0)
            {
                var wr = new WeakReference<IDataCollectionChangedHandler<BaseAppEventStreamFrame>>(handler);
                AppEventListHandlers[key].Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for App Event List updates.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenAppEventList(IDataCollectionChangedHandler<BaseAppEventStreamFrame> handler, string appName, string ownerName)
        {
            var key = new HomeObjectKey(appName, ownerName);
            if (!AppEventListHandlers.ContainsKey(key))
            {
                return;
            }
            var matches = GetMatch(AppEventListHandlers[key], handler);
            if (matches.Count() > 0)
            {
                AppEventListHandlers[key].Remove(matches.First());
            }
        }

        /// <summary>
        /// Start listening for App Debug Event List updates. The handler will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="appName">The app debug event stream to listen for.</param>
        public void StartListenAppDebugEventList(IDataCollectionChangedHandler<AppEventStreamDataFrame> handler, string appName, string ownerName)
        {
            // Debug frame handlers are kept apart from ordinary app event handlers and receive
            // trim notifications as well as additions.
            var key = new HomeObjectKey(appName, ownerName);
            if (!AppDebugEventListHandlers.ContainsKey(key))
            {
                AppDebugEventListHandlers.Add(key, new List<WeakReference<IDataCollectionChangedHandler<AppEventStreamDataFrame>>>());
            }
            if (GetMatch(AppDebugEventListHandlers[key], handler).Count() == 0)
            {
                var wr = new WeakReference<IDataCollectionChangedHandler<AppEventStreamDataFrame>>(handler);
                AppDebugEventListHandlers[key].Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for App Debug Event List updates.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenAppDebugEventList(IDataCollectionChangedHandler<AppEventStreamDataFrame> handler, string appName, string ownerName)
        {
            // Returns without change when nothing ever listened on this app's debug stream.
            var key = new HomeObjectKey(appName, ownerName);
            if (!AppDebugEventListHandlers.ContainsKey(key))
            {
                return;
            }
            var matches = GetMatch(AppDebugEventListHandlers[key], handler);
            if (matches.Count() > 0)
            {
                AppDebugEventListHandlers[key].Remove(matches.First());
            }
        }

        /// <summary>
        /// Icon maps keyed by category or badge name. The ActionSet icon methods merge into them
        /// and never remove a key.
        /// </summary>
        Dictionary<string, IconHolder> appDefCategoryIcons = new Dictionary<string, IconHolder>();
        Dictionary<string, IconHolder> deviceDefCategoryIcons = new Dictionary<string, IconHolder>();
        Dictionary<string, IconHolder> badgeIcons = new Dictionary<string, IconHolder>();

        /// <summary>
        /// One comparer orders all four home lists. Additions re-sort the list, while replacements
        /// keep the old slot.
        /// </summary>
        IComparer<ISortable> HomeListSorter = new DescendingSorter();

        /// <summary>
        /// Returns a new dictionary, so callers may change it freely; the IconHolder objects inside
        /// are shared with the cache.
        /// </summary>
        public Dictionary<string, IconHolder> GetAppCategoryIcons() =>
            appDefCategoryIcons.ToDictionary(pair => pair.Key, pair => pair.Value);

        public Dictionary<string, IconHolder> GetDeviceCategoryIcons() =>
            deviceDefCategoryIcons.ToDictionary(pair => pair.Key, pair => pair.Value);

        public Dictionary<string, IconHolder> GetBadgeIcons() =>
            badgeIcons.ToDictionary(pair => pair.Key, pair => pair.Value);

        /// <summary>
        /// Get the updated Activity Feed from the local cache.
        /// </summary>
        /// <returns>The whole list of recent activity</returns>
        public List<Activity> GetActivityFeed()
        {
            // A copy of the activity feed, which InternalAddActivity keeps newest first.
            return activityFeed.ToList();
        }

        /// <summary>
        /// Get the updated App Activity Stream from the local cache.
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        public List<Activity> GetAppActivityStream(string appName, string ownerName)
        {
            // Returns null when nothing has been set or added for this app, which callers can tell
            // apart from an empty stream.
            var key = new HomeObjectKey(appName, ownerName);
            if (appActivityStreams.ContainsKey(key))
            {
                // A copy, so later inserts by ActionAddAppActivity do not change the returned
                // list.
                return new List<Activity>(this.appActivityStreams[key]);
            }
            return null;
        }
        
        /// <summary>
        /// Get the upated Device Activity Stream from the local cache.
        /// </summary>
        /// <returns>The whole list of recent activity</returns>
        public List<Activity> GetDeviceActivityStream(string deviceName, string ownerName)
        {
            // Returns null for a device whose stream was never set or added, otherwise a copy.
            var key = new HomeObjectKey(deviceName, ownerName);
            if (deviceActivityStreams.ContainsKey(key))
            {
                return new List<Activity>(this.deviceActivityStreams[key]);
            }
            return null;
        }

        /// <summary>
        /// Get the updated Alert Feed from the local cache.
        /// </summary>
        /// <returns>The whole list of recent alerts</returns>
        public List<Activity> GetAlertFeed()
        {
            // A copy of the alert feed, newest first like the activity feed.
            return alertFeed.ToList();
        }

        /// <summary>
        /// Get the updated App Alert Stream from the local cache.
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        public List<Activity> GetAppAlertStream(string appName, string ownerName)
        {
            // Returns null when no alert stream exists for this app and owner, otherwise a copy.
            var key = new HomeObjectKey(appName, ownerName);
            if (appAlertStreams.ContainsKey(key))
            {
                return new List<Activity>(this.appAlertStreams[key]);
            }
            return null;
        }

        /// <summary>
        /// Get the updated Device Alert Stream from the local cache.
        /// </summary>
        /// <returns>The whole list of recent alerts</returns>
        public List<Activity> GetDeviceAlertStream(string deviceName, string ownerName)
        {
            // Same null-or-copy rule as the other keyed stream getters.
            var key = new HomeObjectKey(deviceName, ownerName);
            if (deviceAlertStreams.ContainsKey(key))
            {
                return new List<Activity>(this.deviceAlertStreams[key]);
            }
            return null;
        }

        /// <summary>
        /// Return the custom pvars of an app.
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        public SoftPanelData GetAppPVars(string appName, string ownerName)
        {
            // Returns the stored panel itself, not a copy; changes made through it raise the
            // PropertyChanged events relayed to AppPvarHandlers.
            HomeObjectKey key = new HomeObjectKey(appName, ownerName);
            if (appPvars.ContainsKey(key))
            {
                return appPvars[key];
            }
            return null;
        }

        /// <summary>
        /// Return the mapper cache of an app. This is a hacky implementation for data that will eventually
        /// change structure, and requires that all values be retained until the app is stopped and restarted.
        /// </summary>
        /// <param name="appAddr"></param>
        /// <returns></returns>
        public List<ParsedMapperMessage> GetAppMapperCache(string appAddr)
        {
            // Keyed by app address rather than name and owner, and returns an empty list instead
            // of null when nothing is cached.
            if (appMapperMessages.ContainsKey(appAddr))
            {
                // A copy of the set, in HashSet enumeration order rather than arrival order.
                return new List<ParsedMapperMessage>(appMapperMessages[appAddr]);
            }
            return new List<ParsedMapperMessage>();
        }

        /// <summary>
        /// Return the events that have occurred for an app.
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        public List<BaseAppEventStreamFrame> GetAppEvents(string appName, string ownerName)
        {
            // Null when the app has no events yet, otherwise a copy in arrival order.
            var key = new HomeObjectKey(appName, ownerName);
            if (appEvents.ContainsKey(key))
            {
                return new List<BaseAppEventStreamFrame>(appEvents[key]);
            }
            return null;
        }

        /// <summary>
        /// Return the "live" Pvar device data.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public SoftPanelData GetDevicePVars(string deviceName, string ownerName)
        {
            // Returns the live panel, so callers see later MergeVars results without fetching
            // again.
            HomeObjectKey key = new HomeObjectKey(deviceName, ownerName);
            if (devicePvars.ContainsKey(key))
            {
                return devicePvars[key];
            }
            return null;
        }

        /// <summary>
        /// Return the "live" Sysvars device data.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public SoftPanelData GetDeviceSysVars(string deviceName, string ownerName)
        {
            // The sysvars panel is created on demand by ActionApplyHomeDeviceDetail or
            // ActionUpdateDeviceSysVars; before that this returns null.
            HomeObjectKey key = new HomeObjectKey(deviceName, ownerName);
            if (deviceSysVars.ContainsKey(key))
            {
                return deviceSysVars[key];
            }
            return null;
        }

        /// <summary>
        /// Return the events that have occurred since the device network subscription was started.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public List<EventMessage> GetDeviceEvents(string deviceName, string ownerName)
        {
            // A copy of at most EVENT_SCROLLBACK_LIMIT messages, oldest first.
            HomeObjectKey key = new HomeObjectKey(deviceName, ownerName);
            if (deviceEvents.ContainsKey(key))
            {
                return new List<EventMessage>(deviceEvents[key]);
            }
            return null;
        }

        /// <summary>
        /// Return the pending action items.
        /// </summary>
        /// <returns></returns>
        public List<ActionItem> GetActionItems()
        {
            // Values come back in the dictionary's enumeration order, not sorted by timestamp.
            return actionItems.Values.ToList();
        }

        public bool HasHomeAppsOrDevices()
        {
            var apps = GetHomeAppList();
            var devs = GetHomeDeviceList();
            // True when either the app list or the device list has at least one entry.
            return (apps != null && apps.Count != 0) || (devs != null && devs?.Count != 0);
        }

        /// <summary>
        /// Start listening for Device Pvar property changes, firing immediately if "invoke" is set. "handler" 
        /// will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="deviceName">The device to listen for.</param>
        public void StartListenDevicePvarPropertyChanged(IDataItemPropertyChangedHandler handler, string deviceName, string ownerName, bool invoke = false)
        {
            // The handler list is created on the first call for this device and owner.
            var key = new HomeObjectKey(deviceName, ownerName);
            if (!DevicePvarHandlers.ContainsKey(key))
            {
                DevicePvarHandlers.Add(key, new List<WeakReference<IDataItemPropertyChangedHandler>>());
            }
            if (GetMatch(DevicePvarHandlers[key], handler).Count() == 0)
            {
                var wr = new WeakReference<IDataItemPropertyChangedHandler>(handler);
                DevicePvarHandlers[key].Add(wr);
            }
            // With invoke set, the handler is called at once on the calling thread, with the
            // stored panel as sender and an empty property name. This happens even when the
            // handler was already registered, and nothing fires if no panel is stored yet.
            if (invoke && devicePvars.ContainsKey(key))
            {
                handler.HandlePropertyChanged(devicePvars[key], new System.ComponentModel.PropertyChangedEventArgs(string.Empty));
            }
        }

        /// <summary>
        /// Stop listening for Device Pvar property changed events.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenDevicePvarPropertyChanged(IDataItemPropertyChangedHandler handler, string deviceName, string ownerName)
        {
            // Leaves the key's list in place even when it becomes empty.
            var key = new HomeObjectKey(deviceName, ownerName);
            if (!DevicePvarHandlers.ContainsKey(key))
            {
                return;
            }
            var matches = GetMatch(DevicePvarHandlers[key], handler);
            if (matches.Count() > 0)
            {
                DevicePvarHandlers[key].Remove(matches.First());
            }
        }

        /// <summary>
        /// Start listening for Device SysVar property changes, firing immediately if "invoke" is set. "handler" 
        /// will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="deviceName">The device to listen for.</param>
        public void StartListenDeviceSysVarPropertyChanged(IDataItemPropertyChangedHandler handler, string deviceName, string ownerName, bool invoke = false)
        {
            // Same registration and optional immediate call as the pvar variant, against the
            // sysvars panel.
            var key = new HomeObjectKey(deviceName, ownerName);
            if (!DeviceSysVarHandlers.ContainsKey(key))
            {
                DeviceSysVarHandlers.Add(key, new List<WeakReference<IDataItemPropertyChangedHandler>>());
            }
            if (GetMatch(DeviceSysVarHandlers[key], handler).Count() == 0)
            {
                var wr = new WeakReference<IDataItemPropertyChangedHandler>(handler);
                DeviceSysVarHandlers[key].Add(wr);
            }
            // Lets a new view fill itself from the current sysvars without waiting for the next
            // change.
            if (invoke && deviceSysVars.ContainsKey(key))
            {
                handler.HandlePropertyChanged(deviceSysVars[key], new System.ComponentModel.PropertyChangedEventArgs(string.Empty));
            }
        }

        /// <summary>
        /// Stop listening for Device SysVar property changed events.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenDeviceSysVarPropertyChanged(IDataItemPropertyChangedHandler handler, string deviceName, string ownerName)
        {
            var key = new HomeObjectKey(deviceName, ownerName);
            if (!DeviceSysVarHandlers.ContainsKey(key))
            {
                return;
            }
            var matches = GetMatch(DeviceSysVarHandlers[key], handler);
            if (matches.Count() > 0)
            {
                DeviceSysVarHandlers[key].Remove(matches.First());
            }
        }

        /// <summary>
        /// Start listening for App Pvar property changes. "handler" will be invoked on the main thread.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="appName">The app to listen for.</param>
        public void StartListenAppPvarPropertyChanged(IDataItemPropertyChangedHandler handler, string appName, string ownerName)
        {
            // Unlike the device variants, there is no immediate-call option; the handler hears
            // only later changes.
            var key = new HomeObjectKey(appName, ownerName);
            if (!AppPvarHandlers.ContainsKey(key))
            {
                AppPvarHandlers.Add(key, new List<WeakReference<IDataItemPropertyChangedHandler>>());
            }
            if (GetMatch(AppPvarHandlers[key], handler).Count() == 0)
            {
                var wr = new WeakReference<IDataItemPropertyChangedHandler>(handler);
                AppPvarHandlers[key].Add(wr);
            }
        }

        /// <summary>
        /// Stop listening for App Pvar property changed events.
        /// </summary>
        /// <param name="handler"></param>
        public void StopListenAppPvarPropertyChanged(IDataItemPropertyChangedHandler handler, string appName, string ownerName)
        {
            var key = new HomeObjectKey(appName, ownerName);
            if (!AppPvarHandlers.ContainsKey(key))
            {
                return;
            }
            var matches = GetMatch(AppPvarHandlers[key], handler);
            if (matches.Count() > 0)
            {
                AppPvarHandlers[key].Remove(matches.First());
            }
        }

        public bool DeviceExists(string deviceName, string ownerName)
        {
            // SingleOrDefault throws InvalidOperationException when two devices share a name and
            // owner, rather than returning true.
            HomeDevice device = (
                from nextDevice in homeDevices
                where nextDevice.Name == deviceName && nextDevice.Owner.Username == ownerName
                select nextDevice
            ).SingleOrDefault();
            return (device != null);
        }

        /// <summary>
        /// The local data store passed to the constructor.
        /// </summary>
        private readonly DataModelLocal localDataStore;
        public UserMisc UserMisc;
        public AccountStatus AccountStatus;

        public DataModel(DataModelLocal localData)
        {
            localDataStore = localData;
        }

        /// <summary>
        /// Set by the first ActionSetAppProfile call; later calls merge into the same object.
        /// </summary>
        public AppProfile appProfile { get; private set; }

        public void ActionAddAppDebugEvent(string appName, string ownerName, AppEventStreamDataFrame ev)
        {
            // The debug buffer is created on the first frame for this app and owner.
            var key = new HomeObjectKey(appName, ownerName);
            if (!appDebugEvents.ContainsKey(key))
            {
                appDebugEvents.Add(key, new ObservableCollection<AppEventStreamDataFrame>());
            }
            appDebugEvents[key].Add(ev);
            // Example: with 200 frames stored, adding one makes 201, so frame 0 is removed and
            // handlers get ItemRemoved at 0. The add notification that follows then uses index
            // 199.
            if (appDebugEvents[key].Count > EVENT_SCROLLBACK_LIMIT)
            {
                var removedEv = appDebugEvents[key][0];
                appDebugEvents[key].RemoveAt(0);
                if (AppDebugEventListHandlers.ContainsKey(key))
                {
                    // The removal is announced before the addition so that handlers mirroring the
                    // list by index stay in step.
                    NotifyItemRemoved(AppDebugEventListHandlers[key], removedEv, 0);
                }
            }
            if (AppDebugEventListHandlers.ContainsKey(key))
            {
                // The new frame is always the last entry, so its index is Count - 1 after any
                // trim.
                NotifyItemAdded(AppDebugEventListHandlers[key], ev, appDebugEvents[key].Count - 1);
            }
        }

        public void ActionClearAppDebugEvents(string name, string ownerName)
        {
            var key = new HomeObjectKey(name, ownerName);
            if (appDebugEvents.ContainsKey(key))
            {
                // Replaces the collection object instead of clearing it; getters hand out copies,
                // so no caller holds the old object through this class.
                appDebugEvents[key] = new ObservableCollection<AppEventStreamDataFrame>();
            }
            // Handlers are told only when the app had a debug stream, and they receive the new
            // empty list as a full reset.
            if (AppDebugEventListHandlers.ContainsKey(key) && appDebugEvents.ContainsKey(key))
            {
                NotifyCollectionSet(AppDebugEventListHandlers[key], appDebugEvents[key].ToList());
            }
        }

        public void ActionAddAppEvent(string appName, string ownerName, BaseAppEventStreamFrame ev)
        {
            var key = new HomeObjectKey(appName, ownerName);
            // App event streams are appended without trimming and grow until ActionClearAppEvents
            // replaces them.
            if (appEvents.ContainsKey(key))
            {
                appEvents[key].Add(ev);
            }
            else
            {
                // The first frame for a key creates its collection.
                appEvents[key] = new ObservableCollection<BaseAppEventStreamFrame>();
                appEvents[key].Add(ev);
            }
            if (AppEventListHandlers.ContainsKey(key))
            {
                // Appended frames are always last, so the index is Count - 1.
                NotifyItemAdded(AppEventListHandlers[key], ev, appEvents[key].Count - 1);
            }
        }

        public void ActionClearAppEvents(string appName, string ownerName)
        {
            var key = new HomeObjectKey(appName, ownerName);
            if (appEvents.ContainsKey(key))
            {
                // Replaced with a new empty collection only when the app already had one; unknown
                // apps stay absent, and the getter keeps returning null for them.
                appEvents[key] = new ObservableCollection<BaseAppEventStreamFrame>();
            }
            if (AppEventListHandlers.ContainsKey(key) && appEvents.ContainsKey(key))
            {
                // Handlers get a full reset with the empty list rather than a removal per frame.
                NotifyCollectionSet(AppEventListHandlers[key], appEvents[key].ToList());
            }
        }

        public void ActionAddDevEvent(string deviceName, string ownerName, EventMessage ev)
        {
            var key = new HomeObjectKey(deviceName, ownerName);
            // The scrollback cap is applied only when the device already has a stream; a new
            // stream starts with one message.
            if (deviceEvents.ContainsKey(key))
            {
                deviceEvents[key].Add(ev);
                // Example: a device at 200 messages gets a 201st, so message 0 is dropped and
                // announced before the new message is announced at index 199.
                if (deviceEvents[key].Count > EVENT_SCROLLBACK_LIMIT)
                {
                    var removedEv = deviceEvents[key][0];
                    deviceEvents[key].RemoveAt(0);
                    if (DeviceEventListHandlers.ContainsKey(key))
                    {
                        NotifyItemRemoved(DeviceEventListHandlers[key], removedEv, 0);
                    }
                }
            }
            else
            {
                // The first message for a device creates its buffer.
                deviceEvents[key] = new ObservableCollection<EventMessage>();
                deviceEvents[key].Add(ev);
            }
            if (DeviceEventListHandlers.ContainsKey(key))
            {
                // The index is computed after any trim, so it always points at the new last entry.
                NotifyItemAdded(DeviceEventListHandlers[key], ev, deviceEvents[key].Count - 1);
            }
        }

        public void ActionApplyHomeAppDetail(string fetchName, HomeAppDetail app)
        {
            // The panel is looked up under the name the detail was fetched with and the owner
            // taken from the detail.
            var pvars = GetAppPVars(fetchName, app.Owner.Username);
            // A new panel is built from WarmStartValues only when none is stored or its definition
            // differs. ActionSetAppPvars then merges it into any existing panel, so the object
            // held by callers and handlers stays the same.
            if (pvars == null || !pvars.DefMatches(app.WarmStartValues))
            {
                // Ok, ok, but why don't you just do this every time? because we inflate the values when we build them. :(
                ActionSetAppPvars(fetchName, app.Owner.Username, new SoftPanelData(app.WarmStartValues));
            }
        }

        public void ActionSetAppPvars(string appName, string ownerName, SoftPanelData sp)
        {
            // Key of name and owner; the first store for a key attaches the relay lambda below.
            var key = new HomeObjectKey(appName, ownerName);
            if (appPvars.ContainsKey(key))
            {
                // An existing panel takes the new structure through UpdateStructure; the sp
                // argument is then dropped and gets no handler.
                this.appPvars[key].UpdateStructure(sp);
            }
            else
            {
                this.appPvars[key] = sp;
                // The handler is attached only when the panel is first stored. Later calls merge
                // into the existing instance through UpdateStructure, so the handler keeps firing
                // and is never attached twice. The lambda looks up the panel's current key, so
                // after a rename it finds handlers under the new name.
                sp.PropertyChanged += (object sender, PropertyChangedEventArgs args) =>
                {
                    // This event handler has to be added explicitly to these items, because they're the
                    // Pvars return values, which may need updates as a whole, rather than the pvars themselves
                    // being the things which need to update.
                    var currentKey = appPvars.Where(p => ReferenceEquals(p.Value, sp)).Select(p => p.Key).DefaultIfEmpty(key).First();
                    // DefaultIfEmpty falls back to the key used when the panel was stored, for the
                    // case where the panel is no longer in appPvars.
                    if (AppPvarHandlers.ContainsKey(currentKey))
                    {
                        NotifyPropertyChanged(AppPvarHandlers[currentKey], sender, args);
                    }
                };
            }
        }

        public void ActionSetAppProfile(AppProfile profile)
        {
            // The first profile is stored as given; later profiles are merged into it through
            // AppProfile.Merge.
            if (this.appProfile == null)
            {
                this.appProfile = profile;
            }
            else
            {
                this.appProfile.Merge(profile);
            }
        }

        public void ActionUpdateAppPvars(string appName, string ownerName, string appVar, string value, long timestamp, long connectionId)
        {
            var key = new HomeObjectKey(appName, ownerName);
            // Updates for apps without a stored panel are dropped silently; nothing creates a
            // panel on this path.
            if (!appPvars.ContainsKey(key) || appPvars[key] == null)
            {
                return;
            }
            // Wraps the single name and value pair in a JObject, the shape MergeVars takes.
            var vars = new JObject();
            vars[appVar] = value;
            // Merged under the customizable values service with the caller's timestamp and
            // connection id.
            this.appPvars[key].MergeVars(Constants.SERVICE_CUSTOMIZABLE_VALUES, vars, timestamp, connectionId);
        }

        private HomeObjectKey GetAppKeyFromAddr(string addr)
        {
            // The address must belong to an app in homeApps; otherwise app is null and reading its
            // Name throws NullReferenceException.
            var app = GetHomeApp(addr);
            return new HomeObjectKey(app.Name, app.Owner.Username);
        }

        public void ActionUpdateAppVars(string appAddr, JArray pVars)
        {
            // Resolves the address to a name and owner key first, so an unknown address throws
            // before the panel check.
            var key = GetAppKeyFromAddr(appAddr);
            if (!appPvars.ContainsKey(key) || appPvars[key] == null)
            {
                return;
            }
            // Merge the results into our own format, under the customizable values service.
            var dupe = (JArray)pVars.DeepClone();
            // Works on a deep clone so the caller's array is not changed. Each entry must be a
            // JArray, or the cast throws; an entry [a, b] becomes [SERVICE_CUSTOMIZABLE_VALUES, a,
            // b].
            foreach (var v in dupe)
            {
                ((JArray)v).Insert(0, Constants.SERVICE_CUSTOMIZABLE_VALUES);
            }
            // Merged through the array overload of MergeVars with 0 as its second argument.
            this.appPvars[key].MergeVars(dupe, 0);
        }

        public void ActionUpdateAppMesage(string appAddr, ParsedMapperMessage msg)
        {
            // Each app address gets its own set on first use; ActionClearAppMessages drops it.
            if (!appMapperMessages.ContainsKey(appAddr))
            {
                appMapperMessages.Add(appAddr, new HashSet<ParsedMapperMessage>());
            }
            // Workaround: these intermediate messages can't be merged, and since they're transient anyway, we're
            // first splitting up the Message instances here.
            if (msg.SourceDeviceLinkNames.Count > 1)
            {
                // Example: a message with link names A and B becomes two entries, one holding only
                // A and one holding only B, each with the same pvar, service, source type and
                // value.
                foreach (var linkName in msg.SourceDeviceLinkNames)
                {
                    // Only these four fields are copied into each split entry; other fields keep
                    // their defaults.
                    var thisEntry = new ParsedMapperMessage
                    {
                        SourceDevicePVarName = msg.SourceDevicePVarName,
                        SourceDeviceServiceName = msg.SourceDeviceServiceName,
                        UpdateSourceType = msg.UpdateSourceType,
                        Value = msg.Value
                    };
                    thisEntry.SourceDeviceLinkNames.Add(linkName);
                    appMapperMessages[appAddr].Add(thisEntry);
                }
            }
            else
            {
                // Messages with zero or one link name are stored as they are.
                appMapperMessages[appAddr].Add(msg);
            }
        }

        public void ActionClearAppMessages(string appName, string appOwnerName)
        {
            // Looks the app up by name and owner to get its address; the app must exist, or
            // reading Addr throws NullReferenceException.
            var appAddr = GetHomeApp(appName, appOwnerName).Addr;
            if (appMapperMessages.ContainsKey(appAddr))
            {
                // Removing the whole set means GetAppMapperCache returns an empty list for this
                // app afterwards.
                appMapperMessages.Remove(appAddr);
            }
        }

        public void ActionApplyHomeDeviceDetail(string fetchName, HomeDeviceDetail device)
        {
            // Same rebuild-only-if-needed check as for apps, using the device's SoftPanel
            // definition.
            var pvars = GetDevicePVars(fetchName, device.Owner.Username);
            if (pvars == null || !pvars.DefMatches(device.SoftPanel))
            {
                // Ok, ok, but why don't you just do this every time? because we inflate the values when we build them. :(
                ActionSetDevicePvars(fetchName, device.Owner.Username, new SoftPanelData(device.SoftPanel));
            }
            // The sysvars panel uses the fixed HomeDeviceDetail.SysVarsDef, so it is built only
            // once per device and later details leave it alone.
            pvars = GetDeviceSysVars(fetchName, device.Owner.Username);
            if (pvars == null)
            {
                ActionSetDeviceSysVars(fetchName, device.Owner.Username, new SoftPanelData(HomeDeviceDetail.SysVarsDef));
            }
        }

        public SoftPanelData ActionSetDevicePvars(string name, string ownerName, SoftPanelData sp)
        {
            // Key of device name and owner, the same key the pvar handlers use.
            var key = new HomeObjectKey(name, ownerName);
            if (devicePvars.ContainsKey(key))
            {
                // Merges into the existing panel so the object, and the relay lambda attached to
                // it, stay in place.
                this.devicePvars[key].UpdateStructure(sp);
            }
            else
            {
                this.devicePvars[key] = sp;
                // Relays panel changes to DevicePvarHandlers. The current key is found by
                // reference, so after a rename notifications reach handlers under the new name.
                sp.PropertyChanged += (object sender, PropertyChangedEventArgs args) =>
                {
                    // This event handler has to be added explicitly to these items, because they're the device
                    // Pvars return values, which may need updates as a whole, rather than the pvars themselves
                    // being the things which need to update.
                    var currentKey = devicePvars.Where(p => ReferenceEquals(p.Value, sp)).Select(p => p.Key).DefaultIfEmpty(key).First();
                    if (DevicePvarHandlers.ContainsKey(currentKey))
                    {
                        NotifyPropertyChanged(DevicePvarHandlers[currentKey], sender, args);
                    }
                };
            }
            // Returns the stored panel, which is the older object when one existed, so callers
            // should use the return value rather than sp.
            return this.devicePvars[key];
        }

        public SoftPanelData ActionSetDeviceSysVars(string name, string ownerName, SoftPanelData sp)
        {
            // Sysvars panels follow the same store-once, merge-later rule as device pvars.
            var key = new HomeObjectKey(name, ownerName);
            if (deviceSysVars.ContainsKey(key))
            {
                deviceSysVars[key].UpdateStructure(sp);
            }
            else
            {
                deviceSysVars[key] = sp;
                // Same relay as for device pvars, aimed at DeviceSysVarHandlers and falling back
                // to the original key.
                sp.PropertyChanged += (object sender, PropertyChangedEventArgs args) =>
                {
                    // This event handler has to be added explicitly to these items, because they're the device
                    // SysVars return values, which may need updates as a whole, rather than the vars themselves
                    // being the things which need to update.
                    var currentKey = deviceSysVars.Where(p => ReferenceEquals(p.Value, sp)).Select(p => p.Key).DefaultIfEmpty(key).First();
                    if (DeviceSysVarHandlers.ContainsKey(currentKey))
                    {
                        NotifyPropertyChanged(DeviceSysVarHandlers[currentKey], sender, args);
                    }
                };
            }
            // Returns the stored instance, which may be an older object than sp.
            return this.deviceSysVars[key];
        }

        public bool ActionUpdateDeviceSysVars(string deviceName, string ownerName, JObject data)
        {
            // The incoming object must carry panel, service, pVar, value and timestamp; a missing
            // field makes these reads throw.
            var panel = data["panel"].ToString();
            var service = data["service"].ToString();
            var pvar = data["pVar"].ToString();
            var vars = new JObject();
            // The value token is stored under the pvar name as received, with no conversion.
            vars[pvar] = data["value"];
            // The cast throws if timestamp is missing or not numeric.
            var timestamp = (long)data["timestamp"];
            var key = new HomeObjectKey(deviceName, ownerName);
            // Creates the sysvars panel on demand, so updates can arrive before any device detail.
            if (!deviceSysVars.ContainsKey(key))
            {
                ActionSetDeviceSysVars(deviceName, ownerName, new SoftPanelData(HomeDeviceDetail.SysVarsDef));
            }
            var sp = deviceSysVars[key];
            // Under the $system service, debug and adapterError updates are only counted by the
            // rate detector and never merged into the panel. The return value is true while the
            // rate is within limits and false once it is exceeded.
            if (service == "$system")
            {
                if (vars["debug"] != null || vars["adapterError"] != null)
                {
                    sp.EventRateExceeded = devicePvarsDetector.TrackEvent(key);
                    return !sp.EventRateExceeded;
                }
            }
            long connectionId;
            // A Device Status update carries its connection id inside the value. The device's pvar
            // panel gets Clear with that id before the new status is merged.
            if (pvar == "Device Status")
            {
                connectionId = (long)data["value"]["connectionId"];
                if (this.devicePvars.ContainsKey(key))
                {
                    this.devicePvars[key].Clear(connectionId);
                }
            }
            else
            {
                // Other updates carry the connection id at the top level of the object.
                connectionId = (long)data["connectionId"];
            }
            // The merge path always returns false; only the debug and adapterError branch can
            // return true.
            sp.MergeVars(service, vars, timestamp, connectionId);
            return false;
        }

        private HomeObjectKey GetDeviceKeyFromAddr(string addr)
        {
            var dev = GetHomeDevice(addr);
            return new HomeObjectKey(dev.Name, dev.Owner.Username);
        }

        public bool ActionUpdateDevicePvars(string deviceAddr, JArray pVars, long connectionId)
        {
            // Resolves the address to a key; an unknown address throws inside GetDeviceKeyFromAddr
            // before the panel check.
            var key = GetDeviceKeyFromAddr(deviceAddr);
            if (!devicePvars.ContainsKey(key))
            {
                return false;
            }
            var sp = devicePvars[key];
            // Every update is counted, and the exceeded flag is stored on the panel, where
            // anything holding the panel can read it.
            this.devicePvars[key].EventRateExceeded = devicePvarsDetector.TrackEvent(key);
            if (!sp.EventRateExceeded)
            {
                // While the rate is exceeded, incoming values are dropped rather than merged.
                sp.MergeVars(pVars, connectionId);
            }
            // Returns false on every path.
            return false;
        }

        public List<List<string>> ActionAddDeviceListener(string deviceName, string ownerName, List<List<string>> topics)
        {
            var key = new HomeObjectKey(deviceName, ownerName);
            // The device's topic set is created on first use and removed again by
            // ActionRemoveDeviceListener once it is empty.
            ListenerTopics listeners = null;
            if (deviceListeners.ContainsKey(key))
            {
                listeners = deviceListeners[key];
            }
            else
            {
                listeners = new ListenerTopics();
                deviceListeners.Add(key, listeners);
            }
            // AddTopics returns only the topics that were not already present, so callers act only
            // on real additions.
            var newTopics = listeners.AddTopics(topics);
            foreach (var topic in newTopics)
            {
                // Newly opening the debug topic turns off the shared rate detector for
                // DeviceDebugEventRateIgnoreTimespan, after which a timer turns it back on. The
                // detector is shared, so this affects every device; if it is already off, no
                // second timer is started.
                if (topic == SwitcherClient.DEVICE_DEBUG_TOPIC)
                {
                    if (devicePvarsDetector.IsEnabled)
                    {
                        devicePvarsDetector.IsEnabled = false;
                        AppContext.PlatformApp.CreateTimer().Start(DeviceDebugEventRateIgnoreTimespan, (object obj) =>
                        {
                            devicePvarsDetector.IsEnabled = true;
                        });
                    }
                }
            }
            return newTopics;
        }

        public void ActionSilentCloseDevice(string deviceName, string ownerName)
        {
            // Only devices with a topic set are affected; others are ignored.
            var key = new HomeObjectKey(deviceName, ownerName);
            if (deviceListeners.ContainsKey(key))
            {
                // This avoids sending an Update to the Server again.
                deviceListeners[key].RemoveTopics(new List<List<string>>{ SwitcherClient.OpenDeviceTopic }, false);
            }
        }

        public void ActionSilentCloseApp(string appName, string ownerName)
        {
            // Same silent removal as for devices, using the app open topic.
            var key = new HomeObjectKey(appName, ownerName);
            if (appListeners.ContainsKey(key))
            {
                // This avoids sending an Update to the Server again.
                appListeners[key].RemoveTopics(new List<List<string>> { SwitcherClient.OpenAppTopic }, false);
            }
        }

        public List<List<string>> ActionRemoveDeviceListener(string deviceName, string ownerName, IList<List<string>> topics, bool force = false)
        {
            // Looks up the device's topics; an unknown device logs a warning and returns an empty
            // list.
            var key = new HomeObjectKey(deviceName, ownerName);
            ListenerTopics listeners = null;
            if (deviceListeners.ContainsKey(key))
            {
                listeners = deviceListeners[key];
            }
            else
            {
                Log.Warning($"Cannot remove non-existent device listener for {key}");
                return new List<List<string>>();
            }
            // force is passed through; ActionDeleteHomeItem uses true to remove every topic.
            var actualTopics = listeners.RemoveTopics(topics, force);
            foreach (var topic in actualTopics)
            {
                // When the open topic is really removed, the detector forgets this device's event
                // history, so a reopened device starts with a fresh count.
                if (topic == SwitcherClient.OpenDeviceTopic)
                {
                    devicePvarsDetector.ClearEventList(key);
                }
            }
            // Dropping the empty entry keeps GetListenedDeviceNames limited to devices that still
            // have topics.
            if (listeners.IsEmpty)
            {
                deviceListeners.Remove(key);
            }
            return actualTopics;
        }

        public void ActionUpdateDeviceName(string oldName, string newName, string ownerName)
        {
            // An unchanged name returns at once, so callers such as ActionUpdateHomeDevice may
            // call this on every update.
            if (oldName == newName)
            {
                // We're done
                return;
            }
            // Moves every device-keyed dictionary, handler lists included, so views subscribed
            // under the old name keep receiving updates under the new one. The relay lambdas find
            // their panel by reference, so they follow the move.
            MoveName(oldName, newName, ownerName, deviceListeners);
            MoveName(oldName, newName, ownerName, devicePvars);
            MoveName(oldName, newName, ownerName, deviceSysVars);
            MoveName(oldName, newName, ownerName, deviceActivityStreams);
            MoveName(oldName, newName, ownerName, deviceAlertStreams);
            MoveName(oldName, newName, ownerName, deviceEvents);
            MoveName(oldName, newName, ownerName, DevicePvarHandlers);
            MoveName(oldName, newName, ownerName, DeviceSysVarHandlers);
            MoveName(oldName, newName, ownerName, DeviceEventListHandlers);
            MoveName(oldName, newName, ownerName, DeviceActivityStreamHandlers);
            MoveName(oldName, newName, ownerName, DeviceAlertStreamHandlers);
        }

        public void ActionUpdateAppName(string oldName, string newName, string ownerName)
        {
            if (oldName == newName)
            {
                // We're done
                return;
            }
            // The app counterpart moves listeners, panels, streams, events, debug events and all
            // five app handler dictionaries.
            MoveName(oldName, newName, ownerName, appListeners);
            MoveName(oldName, newName, ownerName, appPvars);
            MoveName(oldName, newName, ownerName, appActivityStreams);
            MoveName(oldName, newName, ownerName, appAlertStreams);
            MoveName(oldName, newName, ownerName, appEvents);
            MoveName(oldName, newName, ownerName, appDebugEvents);
            MoveName(oldName, newName, ownerName, AppPvarHandlers);
            MoveName(oldName, newName, ownerName, AppEventListHandlers);
            MoveName(oldName, newName, ownerName, AppActivityStreamHandlers);
            MoveName(oldName, newName, ownerName, AppAlertStreamHandlers);
            MoveName(oldName, newName, ownerName, AppDebugEventListHandlers);
        }

        private void MoveName<T>(string oldName, string newName, string ownerName, Dictionary<HomeObjectKey, T> data)
        {
            // Only the name changes; the owner stays the same in both keys.
            var key = new HomeObjectKey(oldName, ownerName);
            var newKey = new HomeObjectKey(newName, ownerName);
            if (data.ContainsKey(key))
            {
                // Any entry already stored under the new key is overwritten; when the old key is
                // absent nothing happens.
                data[newKey] = data[key];
                data.Remove(key);
            }
        }

        public ICollection<HomeObjectKey> GetListenedDeviceNames()
        {
            // A copy of the keys, so callers can remove listeners while enumerating the result.
            return deviceListeners.Keys.ToList();
        }

        public IList<List<string>> GetListenedDeviceTopics(string deviceName, string ownerName)
        {
            var key = new HomeObjectKey(deviceName, ownerName);
            if (deviceListeners.ContainsKey(key))
            {
                // Null when the device has no topics; otherwise a copy of all its topics.
                return deviceListeners[key].AllTopics.ToList();
            }
            return null;
        }

        public ICollection<HomeObjectKey> GetListenedAppNames()
        {
            // A copy of the app keys that currently have topics.
            return appListeners.Keys.ToList();
        }

        public IList<List<string>> GetListenedAppTopics(string appName, string ownerName)
        {
            var key = new HomeObjectKey(appName, ownerName);
            if (appListeners.ContainsKey(key))
            {
                // Null when the app has no topics.
                return appListeners[key].AllTopics.ToList();
            }
            return null;
        }

        public List<List<string>> ActionAddAppListener(string appName, string ownerName, List<List<string>> topics)
        {
            // The app's topic set is created on first use.
            var key = new HomeObjectKey(appName, ownerName);
            ListenerTopics listeners = null;
            if (appListeners.ContainsKey(key))
            {
                listeners = appListeners[key];
            }
            else
            {
                listeners = new ListenerTopics();
                appListeners.Add(key, listeners);
            }
            // Returns only the topics that were newly added; apps have no rate-detector handling
            // here.
            return listeners.AddTopics(topics);
        }

        public List<List<string>> ActionRemoveAppListener(string appName, string ownerName, IList<List<string>> topics, bool force = false)
        {
            // Looks up the app's topics; unknown apps log a warning and return an empty list.
            var key = new HomeObjectKey(appName, ownerName);
            ListenerTopics listeners = null;
            if (appListeners.ContainsKey(key))
            {
                listeners = appListeners[key];
            }
            else
            {
                Log.Warning("Cannot remove non-existent app listener for " + appName);
                return new List<List<string>>();
            }
            // Returns the topics that were really removed, and drops the entry once none remain.
            var actualTopics = listeners.RemoveTopics(topics, force);
            if (listeners.IsEmpty)
            {
                appListeners.Remove(key);
            }
            return actualTopics;
        }

        /// <summary>
        /// One-shot completion source. Once set to true, every later WaitForHomeMapAsync returns
        /// true at once; nothing in this class resets it.
        /// </summary>
        TaskCompletionSource<bool> homeMapTCS = new TaskCompletionSource<bool>();
        /// <summary>
        /// 30 000 ms, the delay raced against the home map in WaitForHomeMapAsync.
        /// </summary>
        public const int HomeMapWaitTimeoutMs = 30 * 1000;

        public async Task<bool> WaitForHomeMapAsync(CancellationToken ctoken)
        {
            // Returns true only when the home map arrives within HomeMapWaitTimeoutMs (30 s). A
            // timeout returns false. Cancellation throws for this caller only; the shared task
            // that backs every call is left untouched.
            var winner = await Task.WhenAny(homeMapTCS.Task, Task.Delay(HomeMapWaitTimeoutMs, ctoken));
            // The delay task won, either because it timed out or because ctoken was cancelled. A
            // cancelled Task.Delay completes without making WhenAny throw, so the token is checked
            // explicitly.
            if (winner != homeMapTCS.Task)
            {
                ctoken.ThrowIfCancellationRequested();
            }
            // After a timeout the winner is the delay task, so this yields false without awaiting
            // the map task.
            return winner == homeMapTCS.Task && (await homeMapTCS.Task);
        }

        public void ActionSetHomeMap(List<HomeApp> apps, List<HomeDevice> devices, List<StudioSoftDevice> softDevices, List<HomeBridge> bridges)
        {
            // One tick value is taken so that every app and device in this map gets the same
            // LocalUpdatedTime.
            var time = DateTime.Now.Ticks;
            // The existing List objects are cleared and refilled rather than replaced, so any
            // reference to them stays valid.
            homeApps.Clear();
            homeApps.AddRange(apps);
            // Sorted with the shared DescendingSorter, so positions match what the single-item
            // updates later produce.
            homeApps.Sort(HomeListSorter);
            // Set the apps' and devices' updated locally at time fields to the time that we processed the HomeMap out of the response.
            foreach (var app in this.homeApps)
            {
                app.LocalUpdatedTime = time;
            }
            homeDevices.Clear();
            homeDevices.AddRange(devices);
            homeDevices.Sort(HomeListSorter);
            // Devices get the same timestamp as the apps.
            foreach (var device in this.homeDevices)
            {
                device.LocalUpdatedTime = time;
            }
            // Soft devices and bridges are replaced and sorted but get no LocalUpdatedTime.
            studioSoftDevices.Clear();
            studioSoftDevices.AddRange(softDevices);
            studioSoftDevices.Sort(HomeListSorter);
            homeBridges.Clear();
            homeBridges.AddRange(bridges);
            homeBridges.Sort(HomeListSorter);
            // Notifications go out in this order: soft devices, devices, apps, bridges. Each
            // handler receives the internal list itself, so handlers should copy it rather than
            // change it.
            NotifyCollectionSet(StudioSoftDeviceListHandlers, studioSoftDevices);
            NotifyCollectionSet(HomeDeviceListHandlers, homeDevices);
            NotifyCollectionSet(HomeAppListHandlers, homeApps);
            NotifyCollectionSet(HomeBridgeListHandlers, homeBridges);
            if (!homeMapTCS.Task.IsCompleted || !homeMapTCS.Task.IsCanceled)
            {
                // Completes the home map task and releases any WaitForHomeMapAsync callers;
                // TrySetResult does nothing when the task is already complete.
                homeMapTCS.TrySetResult(true);
            }
        }

        public string DuplicateAppName(string baseName)
        {
            // The name set is built from the current cache, so names added later are not
            // considered.
            HomeNameSet nameSet = new HomeNameSet(this);
            // The copy postfix is a localized string, so the generated names depend on the current
            // language.
            var dupString = I18N.String(I18N.CommonNameCopyPostfix);
            string result = baseName;
            // A name that is not taken is returned unchanged.
            if (nameSet.Contains(result))
            {
                long count = 0;
                bool done = false;
                // Example with base Lamp and postfix P: if Lamp is taken, Lamp P is tried, then
                // Lamp P (0), Lamp P (1) and so on until a free name is found. Numbering starts at
                // 0 because count is formatted before it is incremented.
                result = (baseName + " " + dupString).Trim();
                do
                {
                    if (nameSet.Contains(result))
                    {
                        // Each taken candidate moves to the next number; the loop ends only when
                        // the name set lacks the candidate.
                        result = $"{baseName} {dupString} ({count})";
                        count++;
                    }
                    else
                    {
                        done = true;
                    }
                } while (!done);
            }
            return result;
        }

        public string DetermineUniqueName(string initialName)
        {
            // Example: if Lamp and Lamp 1 are taken, the loop tries Lamp 1, then Lamp 2, and
            // returns Lamp 2. Suffixes start at 1 and have no copy postfix.
            int ndx = 1;
            HomeNameSet nameSet = new HomeNameSet(this);
            string name = initialName;
            bool found = nameSet.Contains(name);
            while (found)
            {
                name = $"{initialName} {ndx}";
                ndx++;
                found = nameSet.Contains(name);
            };
            return name;
        }

        public string CheckNameLocal(string editedName, string originalName = null)
        {
            // Builds a fresh name set from the cache and leaves the check to
            // HomeNameSet.CheckName, passing the original name so the item being edited can be
            // handled.
            HomeNameSet nameSet = new HomeNameSet(this);
            return nameSet.CheckName(editedName, originalName);
        }

        public bool HasSoftDeviceName(string name)
        {
            // If 'softDeviceName' appears in the set, it will return the name, which we cast to bool for you.
            return CheckNameLocal(name, null) != null;
        }

        public HomeNameSet GetNameSet()
        {
            // Each call returns a new set built from the cache at that moment.
            return new HomeNameSet(this);
        }

        public void ActionUpdateHomeApp(string oldName, HomeApp newApp)
        {
            // Matches by the old name and the new app's owner, so this path cannot move an app to
            // another owner.
            var fetches = from nextApp in homeApps where nextApp.Name == oldName && nextApp.Owner.Username == newApp.Owner.Username select nextApp;
            if (fetches.Count() == 0)
            {
                // A new app gets the current time as LocalUpdatedTime before it is inserted.
                newApp.LocalUpdatedTime = DateTime.Now.Ticks;
                // Add new app
                homeApps.Add(newApp);
                // Appends, re-sorts, then asks IndexOf for the sorted position, so handlers get
                // the app's final index.
                homeApps.Sort(HomeListSorter);
                NotifyItemAdded(HomeAppListHandlers, newApp, homeApps.IndexOf(newApp));
            }
            else
            {
                var oldApp = fetches.First();
                // Only the first match is replaced if several apps share the old name and owner.
                var ndx = homeApps.IndexOf(oldApp);
                newApp.LocalUpdatedTime = DateTime.Now.Ticks;
                // Written into the same slot without re-sorting, so ndx stays the item's position
                // for ItemReplaced.
                homeApps[ndx] = newApp;
                // Keyed caches and handler lists move before the notification, so handlers
                // reacting to it already find data under the new name.
                if (oldName != newApp.Name)
                {
                    ActionUpdateAppName(oldName, newApp.Name, newApp.Owner.Username);
                }
                // Replaced app
                NotifyItemReplaced(HomeAppListHandlers, newApp, oldApp, ndx);
            }
        }

        public void ActionDeleteHomeItem(string name, string ownerName)
        {
            // Deletion needs exactly one match; zero or several matching apps fall through to the
            // device search.
            var fetches = from nextApp in homeApps where nextApp.Name == name && nextApp.Owner.Username == ownerName select nextApp;
            if (fetches.Count() == 1)
            {
                var foundApp = fetches.First();
                // The index is taken before removal so ItemRemoved reports where the app was.
                var ndx = homeApps.IndexOf(foundApp);
                homeApps.Remove(foundApp);
                var key = new HomeObjectKey(foundApp.Name, foundApp.Owner.Username);
                // Removes every topic with force set, which also drops the app's listener entry
                // once it is empty.
                if (appListeners.ContainsKey(key))
                {
                    ActionRemoveAppListener(foundApp.Name, foundApp.Owner.Username, appListeners[key].AllTopics, true);
                }
                // The unfollow request is started without being awaited, so this method returns
                // before it finishes.
                AppContext.AsyncClient.UnfollowAppActivityStreamAsync(AppContext.DataModel, foundApp.Name, foundApp.Owner.Username, AppContext.LogoutToken, true, false).FireAndForget();
                // Remove app
                NotifyItemRemoved(HomeAppListHandlers, foundApp, ndx);
            }
            else
            {
                // Devices are searched only when the app search did not find exactly one match.
                var fetches2 = from nextDevice in homeDevices where nextDevice.Name == name && nextDevice.Owner.Username == ownerName select nextDevice;
                if (fetches2.Count() == 1)
                {
                    var foundDevice = fetches2.First();
                    var ndx = homeDevices.IndexOf(foundDevice);
                    homeDevices.Remove(foundDevice);
                    var key = new HomeObjectKey(foundDevice.Name, foundDevice.Owner.Username);
                    if (deviceListeners.ContainsKey(key))
                    {
                        ActionRemoveDeviceListener(foundDevice.Name, foundDevice.Owner.Username, deviceListeners[key].AllTopics, true);
                    }
                    // Like the app branch, this stops following the device's activity stream
                    // without waiting for the request.
                    AppContext.AsyncClient.UnfollowDeviceActivityStreamAsync(AppContext.DataModel, foundDevice.Name, foundDevice.Owner.Username, AppContext.LogoutToken, true).FireAndForget();
                    // Remove device
                    NotifyItemRemoved(HomeDeviceListHandlers, foundDevice, ndx);
                }
                else
                {
                    // Soft devices are matched by name alone and have no listeners or activity
                    // stream to stop.
                    var fetches3 = from nextDevice in studioSoftDevices where nextDevice.Name == name select nextDevice;
                    if (fetches3.Count() == 1)
                    {
                        var foundDevice = fetches3.First();
                        var ndx = studioSoftDevices.IndexOf(foundDevice);
                        studioSoftDevices.Remove(foundDevice);
                        // Remove device
                        NotifyItemRemoved(StudioSoftDeviceListHandlers, foundDevice, ndx);
                    }
                    else
                    {
                        // Reports through DebugAlert.Fail when no list has exactly one match;
                        // nothing is removed.
                        DebugAlert.Fail("Nothing to delete, could not find " + name + " in any home list");
                    }
                }
            }
        }

        public void ActionUpdateStudioSoftDevice(string oldName, StudioSoftDevice newDevice)
        {
            // Soft devices are matched by name only and get no LocalUpdatedTime.
            var fetches = from nextDevice in studioSoftDevices where nextDevice.Name == oldName select nextDevice;
            if (fetches.Count() == 0)
            {
                // Add new device
                studioSoftDevices.Add(newDevice);
                // Appended, re-sorted and announced at the sorted index, as with apps.
                studioSoftDevices.Sort(HomeListSorter);
                NotifyItemAdded(StudioSoftDeviceListHandlers, newDevice, studioSoftDevices.IndexOf(newDevice));
            }
            else
            {
                var oldDevice = fetches.First();
                var ndx = studioSoftDevices.IndexOf(oldDevice);
                // Replaced in place, keeping the slot announced in ItemReplaced.
                studioSoftDevices[ndx] = newDevice;
                // Replaced device
                NotifyItemReplaced(StudioSoftDeviceListHandlers, newDevice, oldDevice, ndx);
            }
        }

        public void ActionUpdateHomeDevice(string oldName, HomeDevice newDevice)
        {
            // Matched by old name and the new device's owner, as for apps.
            var fetches = from nextDevice in homeDevices where nextDevice.Name == oldName && nextDevice.Owner.Username == newDevice.Owner.Username select nextDevice;
            if (fetches.Count() == 0)
            {
                // Add new device
                newDevice.LocalUpdatedTime = DateTime.Now.Ticks;
                homeDevices.Add(newDevice);
                homeDevices.Sort(HomeListSorter);
                NotifyItemAdded(HomeDeviceListHandlers, newDevice, homeDevices.IndexOf(newDevice));
            }
            else
            {
                var oldDevice = fetches.First();
                var ndx = homeDevices.IndexOf(oldDevice);
                // Replacements also get a fresh LocalUpdatedTime.
                newDevice.LocalUpdatedTime = DateTime.Now.Ticks;
                homeDevices[ndx] = newDevice;
                // Called even when the name is unchanged; ActionUpdateDeviceName then returns at
                // once.
                ActionUpdateDeviceName(oldName, newDevice.Name, newDevice.Owner.Username);
                // Replaced device
                NotifyItemReplaced(HomeDeviceListHandlers, newDevice, oldDevice, ndx);
            }
        }

        public void ActionUpdateHomeBridge(string oldName, HomeBridge newBridge)
        {
            // Bridges are matched on the OwnerName string and get no LocalUpdatedTime.
            var fetches = from nextDevice in homeBridges where nextDevice.Name == oldName && nextDevice.OwnerName == newBridge.OwnerName select nextDevice;
            if (fetches.Count() == 0)
            {
                // Add new bridge
                homeBridges.Add(newBridge);
                homeBridges.Sort(HomeListSorter);
                NotifyItemAdded(HomeBridgeListHandlers, newBridge, homeBridges.IndexOf(newBridge));
            }
            else
            {
                var oldBridge = fetches.First();
                var ndx = homeBridges.IndexOf(oldBridge);
                // The replacement keeps the old bridge's slot without re-sorting.
                homeBridges[ndx] = newBridge;
                // Replaced bridge
                NotifyItemReplaced(HomeBridgeListHandlers, newBridge, oldBridge, ndx);
            }
        }

        public void ActionDeleteHomeBridge(string name, string ownerName)
        {
            // Nothing happens unless exactly one bridge matches, and no warning is raised.
            var fetches = from nextDevice in homeBridges where nextDevice.Name == name && nextDevice.OwnerName == ownerName select nextDevice;
            if (fetches.Count() == 1)
            {
                var foundBridge = fetches.First();
                var ndx = homeBridges.IndexOf(foundBridge);
                // The index is read before removal so ItemRemoved reports the old position.
                homeBridges.Remove(foundBridge);
                NotifyItemRemoved(HomeBridgeListHandlers, foundBridge, ndx);
            }
        }

        public bool HasHomeNameConflict(string name)
        {
            // Owners are ignored here. One existing item with the name counts as no conflict,
            // while an app and a device both named X give 2 and report a conflict.
            var appfetches = from nextApp in homeApps where nextApp.Name == name select nextApp;
            var devicefetches = from nextDevice in homeDevices where nextDevice.Name == name select nextDevice;
            // We consider there to be a home name conflict if there's more than just one name already.
            return appfetches.Count() + devicefetches.Count() > 1;
        }

        public void ActionSetActionItems(List<ActionItem> actionItems)
        {
            // Cleared in place, then filled from the list given.
            this.actionItems.Clear();
            foreach (var item in actionItems)
            {
                // Keyed by Timestamp, so two items with the same timestamp leave only the last
                // one.
                this.actionItems[item.Timestamp] = item;
            }
            // Handlers get a fresh list in dictionary enumeration order.
            NotifyCollectionSet(ActionItemListHandlers, this.actionItems.Values.ToList());
        }

        public void ActionAddActionItem(ActionItem actionItem)
        {
            ActionItem oldItem = null;
            // An item whose timestamp is already stored replaces the old one instead of being
            // added.
            if (this.actionItems.ContainsKey(actionItem.Timestamp))
            {
                oldItem = this.actionItems[actionItem.Timestamp];
            }
            this.actionItems[actionItem.Timestamp] = actionItem;
            if (oldItem == null)
            {
                // -1 because the dictionary has no position to report.
                NotifyItemAdded(ActionItemListHandlers, actionItem, -1);
            }
            else
            {
                NotifyItemReplaced(ActionItemListHandlers, actionItem, oldItem, -1);
            }
        }

        public void ActionRemoveActionItem(long timestamp)
        {
            // A timestamp that is not present is ignored without notifying anyone.
            if (actionItems.ContainsKey(timestamp))
            {
                var item = actionItems[timestamp];
                actionItems.Remove(timestamp);
                NotifyItemRemoved(ActionItemListHandlers, item, -1);
            }
        }

        public void ActionSetActivityFeed(List<Activity> activities)
        {
            // Cleared in place and refilled in the caller's order, with no sorting or duplicate
            // check.
            activityFeed.Clear();
            foreach (var activity in activities)
            {
                activityFeed.Add(activity);
            }
            // Handlers get a copy rather than the internal list.
            NotifyCollectionSet(ActivityFeedHandlers, activityFeed.ToList());
        }

        public void ActionNotifyAlertLastSeenUpdated(Activity lastSeenActivity)
        {
            // Sends ItemAdded with index -1 to activity feed handlers without storing anything in
            // activityFeed.
            NotifyItemAdded(ActivityFeedHandlers, lastSeenActivity, -1);
        }

        public int ActionAddActivityFeedItem(Activity activity)
        {
            // InternalAddActivity returns the insertion index, or -1 for a duplicate.
            var order = InternalAddActivity(activityFeed, activity);

            // Duplicates are dropped without a notification, and the -1 is passed back to the
            // caller.
            if (order >= 0)
            {
                NotifyItemAdded(ActivityFeedHandlers, activity, order);
            }
            return order;
        }

        public void ActionSetAlertFeed(List<Activity> activities)
        {
            alertFeed.Clear();
            foreach (var activity in activities)
            {
                alertFeed.Add(activity);
            }
            NotifyCollectionSet(AlertFeedHandlers, alertFeed.ToList());
        }

        public int ActionAddAlertFeedItem(Activity activity)
        {
            var order = InternalAddActivity(alertFeed, activity);

            if (order >= 0)
            {
                NotifyItemAdded(AlertFeedHandlers, activity, order);
            }
            return order;
        }

        /// <summary>
        /// Keeps a list newest first: descending LocalTimestamp, with ties broken by descending
        /// Order. Returns the index used, or -1 when an entry with the same timestamp and order
        /// exists.
        /// </summary>
        int InternalAddActivity(IList<Activity> list, Activity a)
        {
            // An empty list simply takes the item at index 0.
            if (list.Count == 0)
            {
                list.Add(a);
                return 0;
            }
            // Scans from the newest entry. Example: with timestamps 30, 20, 10 and a new item at
            // 25, index 0 is newer, index 1 holds 20, which is older, so the item is inserted at
            // 1.
            for (var i = 0; i < list.Count; ++i)
            {
                // Don't repeat events.
                if (list[i].LocalTimestamp == a.LocalTimestamp && list[i].Order == a.Order)
                {
                    // Because the list is sorted, an exact duplicate is always met before any
                    // older entry, so this check catches it.
                    return -1;
                }
                else if (list[i].LocalTimestamp < a.LocalTimestamp || (list[i].LocalTimestamp == a.LocalTimestamp && list[i].Order < a.Order))
                {
                    // Inserted before the first entry that is older, keeping the descending order.
                    list.Insert(i, a);
                    return i;
                }
            }
            // An item older than everything is appended, and its index is the last position.
            list.Add(a);
            return list.Count - 1;
        }

        public void ActionSetAppActivityStream(string appName, string ownerName, List<Activity> activities)
        {
            // The stream is cleared in place when present, so the collection object stays the
            // same.
            var key = new HomeObjectKey(appName, ownerName);
            if (appActivityStreams.ContainsKey(key))
            {
                this.appActivityStreams[key].Clear();
            }
            else
            {
                this.appActivityStreams[key] = new ObservableCollection<Activity>();
            }
            // Activities are stored in the order given, with no sorting or duplicate removal.
            foreach (var activity in activities)
            {
                this.appActivityStreams[key].Add(activity);
            }
            if (AppActivityStreamHandlers.ContainsKey(key))
            {
                // Handlers get a copy as a full reset.
                NotifyCollectionSet(AppActivityStreamHandlers[key], appActivityStreams[key].ToList());
            }
        }

        public bool ActionAddAppActivity(string name, string ownerName, Activity activity)
        {
            // The stream is created on the first activity, even when nobody is listening.
            var key = new HomeObjectKey(name, ownerName);
            if (!(appActivityStreams.ContainsKey(key)))
            {
                appActivityStreams[key] = new ObservableCollection<Activity>();
            }
            // Kept newest first through InternalAddActivity.
            var order = InternalAddActivity(appActivityStreams[key], activity);

            if (AppActivityStreamHandlers.ContainsKey(key) && order >= 0)
            {
                NotifyItemAdded(AppActivityStreamHandlers[key], activity, order);
            }
            // True only when the activity was inserted, false for a duplicate.
            return order >= 0;
        }

        internal void ActionSetDeviceActivityStream(string deviceName, string ownerName, List<Activity> activities)
        {
            // Same clear-or-create and notify rule as the app activity stream, keyed by device.
            var key = new HomeObjectKey(deviceName, ownerName);
            if (deviceActivityStreams.ContainsKey(key))
            {
                deviceActivityStreams[key].Clear();
            }
            else
            {
                deviceActivityStreams[key] = new ObservableCollection<Activity>();
            }
            foreach (var activity in activities)
            {
                deviceActivityStreams[key].Add(activity);
            }
            if (DeviceActivityStreamHandlers.ContainsKey(key))
            {
                NotifyCollectionSet(DeviceActivityStreamHandlers[key], deviceActivityStreams[key].ToList());
            }
        }

        public bool ActionAddDeviceActivity(string name, string ownerName, Activity activity)
        {
            // Creates the device stream on demand and inserts in newest-first order.
            var key = new HomeObjectKey(name, ownerName);
            if (!(deviceActivityStreams.ContainsKey(key)))
            {
                deviceActivityStreams[key] = new ObservableCollection<Activity>();
            }
            var order = InternalAddActivity(deviceActivityStreams[key], activity);

            if (DeviceActivityStreamHandlers.ContainsKey(key) && order >= 0)
            {
                NotifyItemAdded(DeviceActivityStreamHandlers[key], activity, order);
            }
            // The return value tells the caller whether the activity was new.
            return order >= 0;
        }

        public void ActionSetAppAlertStream(string appName, string ownerName, List<Activity> activities)
        {
            // Alert streams follow the same clear-or-create and notify rule as activity streams.
            var key = new HomeObjectKey(appName, ownerName);
            if (appAlertStreams.ContainsKey(key))
            {
                this.appAlertStreams[key].Clear();
            }
            else
            {
                this.appAlertStreams[key] = new ObservableCollection<Activity>();
            }
            foreach (var activity in activities)
            {
                this.appAlertStreams[key].Add(activity);
            }
            if (AppAlertStreamHandlers.ContainsKey(key))
            {
                NotifyCollectionSet(AppAlertStreamHandlers[key], appAlertStreams[key].ToList());
            }
        }

        public bool ActionAddAppAlert(string name, string ownerName, Activity activity)
        {
            // The alert is inserted newest first; duplicates are skipped without notifying.
            var key = new HomeObjectKey(name, ownerName);
            if (!(appAlertStreams.ContainsKey(key)))
            {
                appAlertStreams[key] = new ObservableCollection<Activity>();
            }
            var order = InternalAddActivity(appAlertStreams[key], activity);

            if (AppAlertStreamHandlers.ContainsKey(key) && order >= 0)
            {
                NotifyItemAdded(AppAlertStreamHandlers[key], activity, order);
            }
            return order >= 0;
        }

        internal void ActionSetDeviceAlertStream(string deviceName, string ownerName, List<Activity> activities)
        {
            // The device alert stream is cleared in place and refilled in the caller's order.
            var key = new HomeObjectKey(deviceName, ownerName);
            if (deviceAlertStreams.ContainsKey(key))
            {
                deviceAlertStreams[key].Clear();
            }
            else
            {
                deviceAlertStreams[key] = new ObservableCollection<Activity>();
            }
            foreach (var activity in activities)
            {
                deviceAlertStreams[key].Add(activity);
            }
            if (DeviceAlertStreamHandlers.ContainsKey(key))
            {
                NotifyCollectionSet(DeviceAlertStreamHandlers[key], deviceAlertStreams[key].ToList());
            }
        }

        public bool ActionAddDeviceAlert(string name, string ownerName, Activity activity)
        {
            // The alert stream is created on demand and kept newest first.
            var key = new HomeObjectKey(name, ownerName);
            if (!(deviceAlertStreams.ContainsKey(key)))
            {
                deviceAlertStreams[key] = new ObservableCollection<Activity>();
            }
            var order = InternalAddActivity(deviceAlertStreams[key], activity);

            if (DeviceAlertStreamHandlers.ContainsKey(key) && order >= 0)
            {
                NotifyItemAdded(DeviceAlertStreamHandlers[key], activity, order);
            }
            return order >= 0;
        }

        public void ActionClearDeviceEvents(string deviceName, string ownerName)
        {
            var key = new HomeObjectKey(deviceName, ownerName);
            // Clears in place without notifying DeviceEventListHandlers, so views mirroring the
            // list keep their entries until they fetch again.
            if (deviceEvents.ContainsKey(key))
            {
                deviceEvents[key].Clear();
            }
        }

        public void ActionSetAppCategoryIcons(JObject icons, JObject activeIcons)
        {
            // Each key in icons is added or replaced; keys absent from icons keep their earlier
            // values. When activeIcons is null or lacks the key, ActiveIcon is null.
            foreach (var icon in icons)
            {
                appDefCategoryIcons.AddOrReplace(icon.Key, new IconHolder { DefaultIcon = ((string)icon.Value), ActiveIcon = (string)activeIcons?[icon.Key] });
            }
        }

        public void ActionSetDeviceCategoryIcons(JObject icons, JObject activeIcons)
        {
            // Same merge rule as the app category icons, for device categories.
            foreach (var icon in icons)
            {
                deviceDefCategoryIcons.AddOrReplace(icon.Key, new IconHolder { DefaultIcon = ((string)icon.Value), ActiveIcon = (string)activeIcons?[icon.Key] });
            }
        }

        public void ActionSetBadgeIcons(JObject icons, JObject activeIcons)
        {
            // Same merge rule, for badge icons.
            foreach (var icon in icons)
            {
                badgeIcons.AddOrReplace(icon.Key, new IconHolder { DefaultIcon = ((string)icon.Value), ActiveIcon = (string)activeIcons?[icon.Key] });
            }
        }

        /// <summary>
        /// The cached circle list; GetCircle returns this object itself, not a copy.
        /// </summary>
        MyCirclesList myCircle = new MyCirclesList();
        /// <summary>
        /// Starts invalid, so callers checking IsCircleInvalid know a fetch is needed before the
        /// first SetCircle.
        /// </summary>
        bool myCircleInvalid = true;

        public void SetCircle(List<CircleUserDetail> circle)
        {
            // Stores a copy of the caller's list and stamps UpdatedAt with the current ticks.
            this.myCircle.Circle = circle.ToList();
            this.myCircle.UpdatedAt = DateTime.Now.Ticks;
            this.myCircleInvalid = false;
        }

        public MyCirclesList GetCircle()
        {
            return myCircle;
        }

        public void InvalidateCircle()
        {
            // Only raises the flag; GetCircle keeps returning the old data until SetCircle
            // replaces it.
            this.myCircleInvalid = true;
        }

        public bool IsCircleInvalid()
        {
            return this.myCircleInvalid;
        }

        /// <summary>
        /// Topic sets for each device and app. An entry exists only while it holds at least one
        /// topic.
        /// </summary>
        Dictionary<HomeObjectKey, ListenerTopics> deviceListeners = new Dictionary<HomeObjectKey, ListenerTopics>();
        Dictionary<HomeObjectKey, ListenerTopics> appListeners = new Dictionary<HomeObjectKey, ListenerTopics>();


        /// <summary>
        /// Event buffers per key. Device and debug buffers are capped at EVENT_SCROLLBACK_LIMIT,
        /// while app event buffers are not.
        /// </summary>
        Dictionary<HomeObjectKey, ObservableCollection<EventMessage>> deviceEvents = new Dictionary<HomeObjectKey, ObservableCollection<EventMessage>>();
        Dictionary<HomeObjectKey, ObservableCollection<BaseAppEventStreamFrame>> appEvents = new Dictionary<HomeObjectKey, ObservableCollection<BaseAppEventStreamFrame>>();
        Dictionary<HomeObjectKey, ObservableCollection<AppEventStreamDataFrame>> appDebugEvents = new Dictionary<HomeObjectKey, ObservableCollection<AppEventStreamDataFrame>>();

        /// <summary>
        /// The four home lists, kept sorted by HomeListSorter and refilled in place by
        /// ActionSetHomeMap.
        /// </summary>
        List<HomeApp> homeApps = new List<HomeApp>();
        List<HomeDevice> homeDevices = new List<HomeDevice>();
        List<HomeBridge> homeBridges = new List<HomeBridge>();
        List<StudioSoftDevice> studioSoftDevices = new List<StudioSoftDevice>();

        /// <summary>
        /// Pending action items keyed by their Timestamp.
        /// </summary>
        Dictionary<long, ActionItem> actionItems = new Dictionary<long, ActionItem>();

        /// <summary>
        /// The global feeds are plain lists kept newest first, while the per-key streams use
        /// ObservableCollection.
        /// </summary>
        List<Activity> activityFeed = new List<Activity>();
        Dictionary<HomeObjectKey, ObservableCollection<Activity>> appActivityStreams = new Dictionary<HomeObjectKey, ObservableCollection<Activity>>();
        Dictionary<HomeObjectKey, ObservableCollection<Activity>> deviceActivityStreams = new Dictionary<HomeObjectKey, ObservableCollection<Activity>>();

        List<Activity> alertFeed = new List<Activity>();
        Dictionary<HomeObjectKey, ObservableCollection<Activity>> appAlertStreams = new Dictionary<HomeObjectKey, ObservableCollection<Activity>>();
        Dictionary<HomeObjectKey, ObservableCollection<Activity>> deviceAlertStreams = new Dictionary<HomeObjectKey, ObservableCollection<Activity>>();

        /// <summary>
        /// Live panels per key. Each panel carries a relay lambda attached on first store, so it
        /// must be updated through UpdateStructure rather than replaced.
        /// </summary>
        Dictionary<HomeObjectKey, SoftPanelData> devicePvars = new Dictionary<HomeObjectKey, SoftPanelData>();
        Dictionary<HomeObjectKey, SoftPanelData> deviceSysVars = new Dictionary<HomeObjectKey, SoftPanelData>();
        Dictionary<HomeObjectKey, SoftPanelData> appPvars = new Dictionary<HomeObjectKey, SoftPanelData>();
        /// <summary>
        /// Mapper messages keyed by app address, deduplicated by the HashSet.
        /// </summary>
        Dictionary<string, HashSet<ParsedMapperMessage>> appMapperMessages = new Dictionary<string, HashSet<ParsedMapperMessage>>();

        /// <summary>
        /// One detector shared by all devices. The constants it reads are compile-time values, so
        /// declaring them after this field is fine.
        /// </summary>
        EventRateDetector devicePvarsDetector = new EventRateDetector(DeviceEventBurstTimespan, DeviceEventBurstCount, DeviceEventSustainedTimespan, DeviceEventSustainedCount);
        /// <summary>
        /// Burst limit: 500 events within a span of 1000, in the units EventRateDetector uses.
        /// </summary>
        private const int DeviceEventBurstTimespan = 1000;
        private const int DeviceEventBurstCount = 500;
        /// <summary>
        /// Sustained limit: 1000 events within a span of 5000.
        /// </summary>
        private const int DeviceEventSustainedTimespan = 5000;
        private const int DeviceEventSustainedCount = 1000;
        /// <summary>
        /// How long the detector stays off after a device debug topic is opened; passed to the
        /// platform timer.
        /// </summary>
        private const int DeviceDebugEventRateIgnoreTimespan = 3000;
    }
}
