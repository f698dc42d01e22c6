using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Talratix.Droid.Adapters;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Studio
{
    internal partial class StudioAppsFragment
    {
        /// <summary>
        /// Builds the list once the view model has loaded; the view type of each row picks its
        /// layout.
        /// </summary>
        private void CreateView(View view)
        {
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerview);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.SetAdapter(new ViewTypeRecyclerAdapter<BaseViewModel>(_viewModel.Apps, BindAppViewHolder, CreateAppHolder, GetAppViewType));
        }
    }
}
