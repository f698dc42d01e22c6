/*
 * What a list config dialog needs from its host: a Context, a fragment controller, showroom list
 * data, a cancellation token, and a callback for the filter string.
 */
using System.Threading;
using Android.Content;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Showroom.Dialogs
{
    internal interface IListConfigDialogHost
    {
        Context Context { get; }
        IFragmentController FragmentController { get; }
        ShowroomListViewModel DataSource { get; }
        CancellationToken CancellationToken { get; }

        void OnListFilteredResult(string filterString);
    }
}
