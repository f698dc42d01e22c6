using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Talratix.Droid.Adapters;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Home
{
    internal partial class HomeCirclesFragment
    {
        /// <summary>
        /// Builds the list once the view model has loaded; the view type of each row picks its
        /// layout.
        /// </summary>
        private void CreateView(View view)
        {
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerview);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.SetAdapter(new ViewTypeRecyclerAdapter<MyCircleListItemViewModel>(_viewModel.MyCircles, BindCircleViewHolder, CreateCircleHolder, GetCircleViewType));

            var addButton = view.FindViewById<Button>(Resource.Id.add_circle_btn);
            addButton.Click -= AddCircleClicked;
            addButton.Click += AddCircleClicked;
        }
    }
}
