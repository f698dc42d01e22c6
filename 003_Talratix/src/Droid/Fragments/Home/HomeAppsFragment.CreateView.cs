using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Talratix.Droid.Adapters;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Home
{
    internal partial class HomeAppsFragment
    {
        /// <summary>
        /// Builds the list once the view model has loaded; the view type of each row picks its
        /// layout.
        /// </summary>
        private void CreateView(View view)
        {
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerview);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.SetAdapter(new ViewTypeRecyclerAdapter<BaseViewModel>(_viewModel.AppList, BindAppViewHolder, CreateAppHolder, GetAppViewType));

            // An empty list offers the showroom instead.
            var searchButton = view.FindViewById<Button>(Resource.Id.search_apps_btn);
            searchButton.Visibility = BindingHelpers.ConvertBoolToViewState(_viewModel.AppList.Count == 0);
            searchButton.Click -= SearchClicked;
            searchButton.Click += SearchClicked;
        }
    }
}
