/*
 * Loads a home app's control panel definition and keeps a list of page view models, plus the
 * current page index and navigation flags, ready for binding. Both init and refresh go through
 * FetchAsync. FetchAsync reads the cached app and fetches its details. When the app has a mapper
 * control panel, it swaps in a new Mapper and rebuilds Pages through SetDefinition. Starting and
 * stopping observation cascades to the pages (unless page registration is skipped), the mapper,
 * and this object's registration as a CloudCache home-app-list listener. That registration is what
 * delivers ItemReplaced, which refetches when the app's UpdatedAt changes and then raises Refresh.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using static Talratix.DataModel;
using GalaSoft.MvvmLight.Views;
using Newtonsoft.Json;
using Serilog;
using JObject = Newtonsoft.Json.Linq.JObject;
using Application = Android.App.Application;
using System.Collections.ObjectModel;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class ControlPanelViewModel : ConnectedViewModel,
        IDataCollectionChangedHandler<HomeApp>, IControlPanelProvider
    {
        private HomeApp _homeApp;

        /// <summary>
        /// The setter raises PanelEnabled because that flag is computed from this app's status.
        /// </summary>
        private HomeApp homeApp
        {
            get => _homeApp;
            set { _homeApp = value; OnPropertyChanged(nameof(PanelEnabled)); }
        }

        private string AppName { get; set; }
        private string Username { get; }

        private int currentPageIndex;

        private Mapper Mapper;
        private readonly bool SkipPageRegistration;

        public event ControlPanelRefreshEventHandler Refresh;

        public string AppAddress => Mapper?.DAppAddress;


        public ObservableCollection<IPageProvider> Pages { get; private set; } = new ObservableCollection<IPageProvider>();


        /// <summary>
        /// The setter also raises every property derived from the index, so navigation buttons and
        /// width stay in step with it.
        /// </summary>
        public int CurrentPageIndex
        {
            get => currentPageIndex;
            set
            {
                currentPageIndex = value;
                OnPropertyChanged(nameof(CurrentPageIndex));
                OnPropertyChanged(nameof(NextPageEnabled));
                OnPropertyChanged(nameof(PreviousPageEnabled));
                OnPropertyChanged(nameof(SelectedPageWidth));
            }
        }

        /// <summary>
        /// With 3 pages, index 2 disables Next. With no pages, Count - 1 is -1, so Next is disabled
        /// too.
        /// </summary>
        public bool NextPageEnabled => CurrentPageIndex < Pages.Count - 1;
        public bool PreviousPageEnabled => CurrentPageIndex > 0;
        /// <summary>
        /// This relies on the index being in range. SetDefinition resets it to 0 when a rebuilt
        /// page list is shorter.
        /// </summary>
        public int SelectedPageWidth => Pages.Count == 0 ? 0 : Pages[CurrentPageIndex].PageWidth;

        public bool HasPages => Pages.Count > 0;

        /// <summary>
        /// False while no home app is known.
        /// </summary>
        public bool PanelEnabled => homeApp?.Status == AppStatus.Started;

        /// <summary>
        /// When skipPageRegistration is true, starting and stopping page observation become no-ops
        /// returning true.
        /// </summary>
        public ControlPanelViewModel(string appName, string userName, bool skipPageRegistration = false)
        {
            AppName = appName;
            Username = userName;
            SkipPageRegistration = skipPageRegistration;
        }

        /// <summary>
        /// Pages are started first, then the mapper, then the cache listener. Only the pages'
        /// result is returned.
        /// </summary>
        protected override async Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            bool ret = await StartObservingPagesAsync(cancellationToken);
            Mapper?.StartObserving();
            CloudCache.StartListenHomeAppList(this);
            return ret;
        }

        private async Task<bool> StartObservingPagesAsync(CancellationToken cancellationToken)
        {
            if (SkipPageRegistration)
            {
                return true;
            }
            bool res = true;
            foreach (var page in Pages)
            {
                // The &= still awaits every page after a failure, so the result is false if any
                // page failed.
                res &= await page.StartObservingAsync(cancellationToken);
            }

            return res;
        }

        /// <summary>
        /// Stops the same three things in the same order as the start method.
        /// </summary>
        protected override async Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            bool ret = await StopObservingPagesAsync(ctoken);
            Mapper?.StopObserving();
            CloudCache.StopListenHomeAppList(this);
            return ret;
        }
        private async Task<bool> StopObservingPagesAsync(CancellationToken cancellationToken)
        {
            if (SkipPageRegistration)
            {
                return true;
            }
            bool res = true;
            foreach (var page in Pages)
            {
                res &= await page.StopObservingAsync(cancellationToken);
            }

            return res;
        }


        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            return await FetchAsync(cancellationToken, force);
        }


        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return await FetchAsync(cancellationToken, force: false);
        }

        private async Task<bool> FetchAsync(CancellationToken ctoken, bool force)
        {
            try
            {
                // The cached app is assigned before the fetch, so PanelEnabled reflects the cached
                // status even if the fetch fails.
                homeApp = CloudCache.GetHomeApp(AppName, Username);

                // A forced refresh invalidates the broker's cached detail instead of reusing it.
                var result = await DataBroker.GetHomeAppDetailAsync(AppName, Username, onError: DefaultErrorHandler,
                    ctoken: ctoken, invalidate: force);
                if (!result.Succeeded)
                {
                    // Failure returns false, but the finally block still raises property changes.
                    return false;
                }

                // Without a mapper control panel, the method returns true and leaves the existing
                // Mapper and Pages untouched.
                if (result.Data.HasMapperControlPanel)
                {
                    MapperDef mapperDef = result.Data.MapperDef;
                    HomeApp homeApp = CloudCache.GetHomeApp(AppName, Username);
                    
                    // The old mapper and pages stop observing before the new Mapper replaces the
                    // old one, so nothing stays registered with it.
                    if (Mapper != null)
                    {
                        Mapper.StopObserving();
                    }

                    if (isObserving)
                    {
                        await StopObservingPagesAsync(ctoken);
                    }
                    Mapper = Mapper.Get(mapperDef, homeApp.Addr);
                    
                    // SetDefinition builds widgets against the new mapper and replaces Pages. A
                    // false result returns without restarting observation.
                    bool success = await SetDefinition(mapperDef.Presentation.ControlPanel, Mapper, ctoken);
                    if (!success)
                    {
                        return false;
                    }

                    // Observation restarts on the rebuilt pages and the new mapper only if it was
                    // active. The start result is not checked.
                    if (isObserving)
                    {
                        await StartObservingPagesAsync(ctoken);
                        Mapper.StartObserving();
                    }

                    return success;
                }

                return true;
            }
            finally
            {
                // Runs on every exit path, including failures and exceptions, so bindings re-read
                // all properties.
                OnAllPropertiesChanged();
            }
        }

        private async Task<bool> SetDefinition(ControlPanelDef controlPanelDef, Mapper mapper, CancellationToken ctoken)
        {
            // Page numbers index these arrays directly, so every static element, widget and
            // descriptor must have a page number from 0 to NumPages - 1 or this throws. A page
            // with no descriptor is left out of Pages.
            List<InterfaceElement>[] pageElements = new List<InterfaceElement>[controlPanelDef.NumPages];
            for(int i = 0; i < pageElements.Length; i++)
            {
                pageElements[i] = new List<InterfaceElement>();
            }

            // Static elements are added before widgets, so on each page they come first in element
            // order.
            foreach(var staticElement in controlPanelDef.StaticElements)
            {
                pageElements[staticElement.PageNumber].Add(staticElement);
            }

            foreach(var mapperRule in mapper.MapperTable)
            {
                if(mapperRule.Widget != null && mapperRule.Widget.WidgetType != InterfaceElement.WidgetKind.None)
                {
                    pageElements[mapperRule.Widget.PageNumber].Add(mapperRule.Widget);
                }
            }

            // The array is indexed by page number, which keeps Pages in page-number order. A
            // second descriptor with the same number overwrites the first.
            PageVM[] pages = new PageVM[controlPanelDef.NumPages];
            foreach(var pageDescriptor in controlPanelDef.PageDescriptors)
            {
                PageVM pageVM = new PageVM(pageDescriptor);
                pages[pageVM.PageNumber] = pageVM;
                var elementsOnPage = pageElements[pageVM.PageNumber];
                pageVM.AddElements(elementsOnPage, mapper);
            }

            // The outgoing pages stop observing before Pages is cleared and they are dropped.
            if (isObserving)
            {
                await StopObservingPagesAsync(ctoken);
            }

            Pages.Clear();
            foreach (var pageVM in pages)
            {
                if (pageVM != null)
                {
                    Pages.Add(pageVM);
                }
            }

            // Example: the index was 3 and the new definition yields 2 pages, so the index becomes
            // 0. With no pages, 0 >= 0 also sets 0.
            if (CurrentPageIndex >= Pages.Count)
            {
                CurrentPageIndex = 0;
            }

            bool ret = true;
            foreach (var page in Pages)
            {
                // Every page is initialised even if an earlier one failed.
                ret &= await page.InitAsync(ctoken);
            }


            if (isObserving)
            {
                ret &= await StartObservingPagesAsync(ctoken);
            }

            OnAllPropertiesChanged();
            return ret;
        }


        /// <summary>
        /// Only replacements of the matching app are acted on. Additions, removals and whole-list
        /// sets are ignored.
        /// </summary>
        public void ItemAdded(HomeApp item, int index)
        {
        }

        public void ItemRemoved(HomeApp item, int index)
        {
        }

        /// <summary>
        /// An async void handler. Any exception from the refetch is caught and logged here, because
        /// a caller cannot observe it.
        /// </summary>
        public async void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
        {
            // The match uses the old item's name and owner username, the same key FetchAsync uses
            // for lookup.
            if (oldItem.Name == AppName && oldItem.Owner.Username == Username)
            {
                // Assigned for any match, so PanelEnabled updates even when UpdatedAt is
                // unchanged.
                homeApp = newItem;
                if (oldItem.UpdatedAt != newItem.UpdatedAt)
                {
                    // AppName takes the new name before refetching, so the fetch and later matches
                    // use the renamed app.
                    AppName = newItem.Name;
                    try
                    {
                        await FetchAsync(EventToken, force: false);
                        Refresh?.Invoke(this);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Control panel update after app replacement did not complete");
                    }
                }
            }
        }

        public void CollectionSet(List<HomeApp> items)
        {
        }
    }
}
