/*
 * Loads one home app's mapper definition and exposes the rows marked for home editing as RowVM
 * items, each offered the circle users as message targets. SaveAsync writes the chosen messages
 * back as an interface customization. FetchAsync reads the cached HomeApp and then fetches the
 * detail. Only when the app has a mapper control panel does it fetch circle users and rebuild
 * Mappings; otherwise it clears both. List notifications keep homeApp, and so Enabled, current,
 * and a changed UpdatedAt triggers a refetch. SaveAsync reads MapperDef directly, so it needs a
 * fetch that found a mapper.
 */
using Talratix.Cloud;
using Talratix.Model;
using static Talratix.ViewModel.AppInterface.Message.MessageVM;
using Talratix.ViewModel.AppInterface.Editor;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Home - Mapper Editor 
    /// Used for methods specific to app editing on Home
    /// compared to the HomeInterfaceViewModel used for interracting to apps on home. 
    /// </summary>
    class HomeMapperEditorVM : ConnectedViewModel,
        DataModel.IDataCollectionChangedHandler<HomeApp>
    {
        public string AppName { get; private set; }
        public string Username { get;  }
        HomeApp _homeApp;
        MapperDef MapperDef;
        HomeApp homeApp
        {
            // Enabled is derived from homeApp, so every assignment raises its change.
            get => _homeApp; set { _homeApp = value; OnPropertyChanged(nameof(Enabled)); }
        }

        /// <summary>
        /// False while homeApp is null, which can happen before the first fetch or when
        /// the cache has no entry.
        /// </summary>
        public bool Enabled => homeApp?.Status == AppStatus.Started;
        /// <summary>
        /// True only when a mapper was loaded and at least one of its rows is shown in the editor.
        /// </summary>
        public bool HasMapper => MapperDef != null && Mappings.Count != 0;

        public ObservableCollection<RowVM> Mappings { get; set; } = new ObservableCollection<RowVM>();


        public HomeMapperEditorVM(string dAppName, string ownerUsername)
        {
            AppName = dAppName;
            Username = ownerUsername;
        }

        //IDataCollectionChangedHandler
        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenHomeAppList(this);
            return Task.FromResult(true);
        }
        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeAppList(this);
            return Task.FromResult(true);
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return await FetchAsync(cancellationToken, false);
        }


        private async Task<bool> FetchAsync(CancellationToken ctoken, bool force)
        {
            try
            {

                // Read from the cache before the network call, so Enabled is refreshed even when
                // the detail fetch fails.
                homeApp = CloudCache.GetHomeApp(AppName, Username);
                var appResult = await DataBroker.GetHomeAppDetailAsync(AppName, Username, DefaultErrorHandler, ctoken, force);
                if (!appResult.Succeeded)
                    return false;

                if (appResult.Data.HasMapperControlPanel)
                {
                    MapperDef = appResult.Data.MapperDef;
                    var circleUsesResult = await DataBroker.GetCircleUsersAsync(DefaultErrorHandler, ctoken, force);
                    if (!circleUsesResult.Succeeded)
                        return false;

                    List<MessageTarget> messageTargets = GetMessageTargetList(circleUsesResult.Data);

                    BuildRelevantMappings(MapperDef, messageTargets);
                }
                else
                {
                    MapperDef = null;
                    Mappings.Clear();
                }

                return true;
            }
            finally
            {
                // Runs on every exit, including failures and exceptions, so bindings such as
                // HasMapper and Mappings re-read whatever state was reached.
                OnAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Returns false for a null definition and skips null rows; true as soon as one row is
        /// flagged for the home editor.
        /// </summary>
        public static bool HasEditableMappings(MapperDef mapperDef)
        {
            return mapperDef?.Mappings.Any((row) =>
            {
                return row?.ShowInHomeMapperEditor == true;
            }) == true;
        }

        void BuildRelevantMappings(MapperDef def, List<MessageTarget> targets)
        {
            Mappings.Clear();

            foreach (var row in def.Mappings)
            {
                if (!row.ShowInHomeMapperEditor)
                    continue;

                var vm = new RowVM(row);
                // Every row is offered the same set of circle-user targets.
                vm.AvailableMessageTargets.AddRange(targets);

                Mappings.Add(vm);                
            }
        }
        List<MessageTarget> GetMessageTargetList(List<CircleUser> circleUsers)
        {
            List<MessageTarget> result = new List<MessageTarget>();
            foreach (var v in circleUsers)
            {
                // Users missing a username or display name are not offered as targets.
                if (String.IsNullOrEmpty(v.User.Username) || String.IsNullOrEmpty(v.User.DisplayName))
                    continue;

                result.Add(new MessageTarget(v));
            }

            return result;
        }

        public void ItemAdded(HomeApp item, int index)
        {
        }

        public void ItemRemoved(HomeApp item, int index)
        {
        }

        /// <summary>
        /// homeApp is replaced on every update of this app so Enabled follows its status. A refetch
        /// happens only when UpdatedAt differs, taking the new name first.
        /// </summary>
        public async void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
        {
            if (oldItem.Name == AppName &&
                oldItem.Owner.Username == Username)
            {
                homeApp = newItem;
                if (oldItem.UpdatedAt != newItem.UpdatedAt)
                {
                    AppName = newItem.Name;
                    await FetchAsync(EventToken, false);
                }
            }
        }
        public void CollectionSet(List<HomeApp> items)
        {
        }


        /// <summary>
        /// Only rows with a Message are sent. For example, with two rows of which one has a
        /// message, the array holds a single object with mappingId and message. SchemaVersion is
        /// passed through unchanged.
        /// </summary>
        public async Task<bool>  SaveAsync(CancellationToken loadCancellationToken)
        {
            JArray mappings = new JArray();
            foreach(var row in MapperDef.Mappings)
            {
                if (row.Message != null)
                {
                    var mapping = new JObject()
                    {
                        ["mappingId"] = row.MappingId,
                        ["message"] = row.Message.ToJson()
                    };

                    mappings.Add(mapping);
                }
            }

            JObject p = new JObject()
            {
                ["interfaceIdentifier"] = "mapper-interface",
                ["mapperDef"] = new JObject()
                {
                    ["mappings"] = mappings,
                    ["schemaVersion"] = MapperDef.SchemaVersion
                }
            };

            // Uses the cached entry's name, so homeApp must be non-null when saving.
            var result = await DataBroker.CustomizeAppInterfaceAsync(homeApp.Name, p, Username, DefaultErrorHandler, loadCancellationToken);
            return result.Succeeded;
        }
    }

}
