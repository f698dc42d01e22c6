/*
 * Share-step page listing apps to select. NewInstance stores the app names in the arguments,
 * OnCreate builds an AppDeviceSelectorViewModel from them alone, and GetAdapter binds the view
 * model's AppsList to rows inflated from my_circle_share_item using the inherited BindViewHolder.
 */
using Android.OS;
using Android.Views;
using GalaSoft.MvvmLight.Helpers;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Home
{
    internal class MyCircleShareAppsFragment : BaseMyCircleShareSubFragment<SelectAppViewModel>
    {
        public const string TAG = nameof(MyCircleShareAppsFragment);
        private const string AppNamesKey = "appNames";

        public static MyCircleShareAppsFragment NewInstance(string[] appNames)
        {
            var fragment = new MyCircleShareAppsFragment();
            var args = new Bundle();
            args.PutStringArray(AppNamesKey, appNames);
            fragment.Arguments = args;
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var appNames = Arguments.GetStringArray(AppNamesKey);
            // App names only: the device-id argument is null, so this view model is built for apps
            // alone.
            ViewModel = new AppDeviceSelectorViewModel(null, appNames);
        }

        protected override ObservableRecyclerAdapter<SelectAppViewModel, CachingViewHolder> GetAdapter()
        {
            // Rows are inflated against the parent with attachToRoot false, so each gets
            // RecyclerView layout parameters while the RecyclerView does the attaching.
            return new ObservableRecyclerAdapter<SelectAppViewModel, CachingViewHolder>(ViewModel.AppsList, BindViewHolder)
                .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(
                    LayoutInflater.FromContext(Context).Inflate(Resource.Layout.my_circle_share_item, parent, false)));
        }
    }
}
