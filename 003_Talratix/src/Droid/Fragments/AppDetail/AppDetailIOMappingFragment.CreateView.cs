using Android.Support.V7.Widget;
using Android.Views;

using Talratix.Droid.Adapters;
using Talratix.ViewModel.AppInterface.Editor;

namespace Talratix.Droid.Fragments.AppDetail
{
    internal partial class AppDetailIOMappingFragment
    {
        /// <summary>
        /// Lists the app's mappings under a header row.
        /// </summary>
        private void CreateView(View view)
        {
            var mappingList = view.FindViewById<RecyclerView>(Resource.Id.recyclerview);
            mappingList.SetLayoutManager(new LinearLayoutManager(Context));
            mappingList.SetAdapter(new ViewTypeRecyclerAdapter<RowVM>(_viewModel.Mappings, BindAppViewHolder, CreateAppHolder, GetAppViewType));
        }
    }
}
