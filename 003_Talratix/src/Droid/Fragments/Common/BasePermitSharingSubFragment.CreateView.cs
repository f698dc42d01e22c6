using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using GalaSoft.MvvmLight.Helpers;

using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Common
{
	internal abstract partial class BasePermitSharingSubFragment
	{
		/// <summary>
		/// Shows the current shares; a tap on one opens its user, and the add button starts a new
		/// share.
		/// </summary>
		private void CreateView(View view)
		{
			view.FindViewById<TextView>(Resource.Id.page_subtitle).Text = PageSubtitle;
			view.FindViewById<TextView>(Resource.Id.current_share_title).Text = CurrentShareTitle;

			var shareList = view.FindViewById<RecyclerView>(Resource.Id.permit_rv);
			shareList.SetLayoutManager(new LinearLayoutManager(Context));
			var adapter = new ObservableRecyclerAdapter<ShareViewModel, CachingViewHolder>(ViewModel.Shares, BindViewHolder)
				.SetViewHolderFactory((parent, viewType) => new CachingViewHolder(
					LayoutInflater.FromContext(Context).Inflate(Resource.Layout.permit_share_item, parent, false)));
			// The tapped row is newPosition. The old position and view are ignored, and the lambda
			// reads from this adapter, not from a field.
			adapter.ItemClick += (oldPosition, oldView, newPosition, newView) => UserClicked(adapter.GetItem(newPosition));
			shareList.SetAdapter(adapter);

			var addShareButton = view.FindViewById<Button>(Resource.Id.add_share_btn);
			// Removing first means a repeated call leaves exactly one AddShareClicked attached.
			addShareButton.Click -= AddShareClicked;
			addShareButton.Click += AddShareClicked;
		}
	}
}
