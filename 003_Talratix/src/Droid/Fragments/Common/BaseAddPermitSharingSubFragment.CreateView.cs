using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using GalaSoft.MvvmLight.Helpers;

using Talratix.Droid.Common;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Common
{
	internal abstract partial class BaseAddPermitSharingSubFragment
	{
		/// <summary>
		/// Offers the circles to share with, or an e-mail address typed in; the info text explains
		/// sharing.
		/// </summary>
		private void CreateView(View view)
		{
			var shareInfoText = view.FindViewById<TextView>(Resource.Id.share_info_txt);
			shareInfoText.Text = ViewModel.MoreInfo;
			// Removing first means a repeated call on the same view leaves exactly one handler
			// attached.
			shareInfoText.Click -= ShareInfoClicked;
			shareInfoText.Click += ShareInfoClicked;

			view.FindViewById<ValidatedEditText>(Resource.Id.email_input)
				.SetUpBindings(ViewModel.ShareToEmail, Bindings);

			var circleList = view.FindViewById<RecyclerView>(Resource.Id.circle_rv);
			circleList.SetLayoutManager(new LinearLayoutManager(Context));
			// A new adapter replaces _adapter on every call, and CircleClicked is hooked only to
			// the new one.
			_adapter = new ObservableRecyclerAdapter<CircleViewModel, CachingViewHolder>(ViewModel.AvailableShares, BindViewHolder)
				.SetViewHolderFactory((parent, viewType) => new CachingViewHolder(
					LayoutInflater.FromContext(Context).Inflate(Resource.Layout.my_circles_item, parent, false)));
			_adapter.ItemClick += CircleClicked;
			circleList.SetAdapter(_adapter);
		}
	}
}
