/*
 * Loads the bookmarks screen. User misc data is fetched first, then a bookmarks feed of up to
 * FEED_COUNT items. Each list in the feed is wrapped in a list view model, placed in the app slot
 * or the device slot by its item type, and initialized in feed order.
 */
#nullable enable annotations

namespace Talratix.ViewModel;

using System;
using System.Threading;
using System.Threading.Tasks;

using Serilog;

using Talratix.Cloud;
using Talratix.Model;

class BookmarksViewModel : ConnectedViewModel
{
    const int FEED_COUNT = 20;

    public ShowroomListViewModel? AppList { get; private set; }
    public ShowroomListViewModel? DeviceList { get; private set; }
    

    
    protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
    {
        // A failed misc fetch ends init with false before the feed is requested.
        if (!(await DataBroker.GetUserMiscAsync(DefaultErrorHandler, cancellationToken)).Succeeded)
            return false;

        var feedResult = await DataBroker.GetBookmarksFeedAsync(DefaultErrorHandler, FEED_COUNT, cancellationToken);
        // A failed feed fetch is not treated as failure: init still returns true and both lists
        // stay null.
        if (feedResult.Succeeded)
        {
            var feed = feedResult.Data!;
            foreach (var list in feed.Lists)
            {
                var vm = new ShowroomListViewModel(list, false, true, null, null, null, DefaultErrorHandler);
                // A second list of the same type overwrites the first. A list of any other type is
                // still initialized below but is kept in neither property.
                switch (vm.ItemType)
                {
                    case "showroomApp":
                        AppList = vm;
                        break;

                    case "showroomDevice":
                        DeviceList = vm;
                        break;

                    default:
                        DebugAlert.Fail("unexpected bookmarks list item type");
                        break;
                }

                if (!await vm.InitAsync(cancellationToken))
                    return false;
            }
        }

        // An empty property name tells bindings that every property may have changed.
        OnPropertyChanged(String.Empty);
        return true;
    }
}
