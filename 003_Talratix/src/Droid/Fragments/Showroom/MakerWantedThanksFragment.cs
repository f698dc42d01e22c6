/*
 * Shows the full-screen thank-you dialog after a maker-wanted request is submitted, built from the
 * request name passed in its arguments. The view model is created in OnCreate and loaded on resume
 * if needed. The title and content are applied once it is initialized. When the view model allows
 * it, a button opens the wanted-device detail screen for the same name.
 */
using Android.OS;

using Android.Views;
using Android.Widget;

using Talratix.Droid.Fragments.Common.Abstract;

using Talratix.ViewModel;

using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.Showroom
{
    internal class MakerWantedThanksFragment : BaseFullScreenDialogFragment
    {
        public const string TAG = "MakerWantedThanksFragment";

        public const string NameKey = "Name";

        private string _name;

        private MakerWantedThankYouViewModel _viewModel;

        public static MakerWantedThanksFragment NewInstance(string name)
        {
            var instance = new MakerWantedThanksFragment();
            var bundle = new Bundle();
            bundle.PutString(NameKey, name);
            instance.Arguments = bundle;

            return instance;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _name = Arguments.GetString(NameKey);
            // Fixed to the submitted type; the name is the only per-instance input.
            _viewModel = new MakerWantedThankYouViewModel(MakerWantedThankYouViewModel.ThankYouType.MakerWantedSubmitted, _name, null);
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.view_spr_thank_you);
            if (_viewModel.Initialized)
            {
                CreateView(view);
            }
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
            else
            {
                // When the view model is already initialized, the title is set here. Otherwise
                // BeginLoadingAsync sets it once loading succeeds.
                ActionBarTitle = _viewModel.Title;
            }
        }

        private async Task BeginLoadingAsync()
        {
            var success = await InitializeFragmentViewModelAsync(_viewModel);
            if (success && View != null)
            {
                ActionBarTitle = _viewModel.Title;
                CreateView(View);
            }
        }

        private void CreateView(View v)
        {
            v.FindViewById<TextView>(Resource.Id.thankYouText).Text = _viewModel.ThanksRequestContent;

            Button viewButton = v.FindViewById<Button>(Resource.Id.viewButton);
            if (_viewModel.ShowViewInShowroom)
            {
                // CreateView can run from both OnCreateView and BeginLoadingAsync on the same
                // button. Removing the handler first keeps one click from launching two fragments.
                viewButton.Click -= ViewClicked;
                viewButton.Click += ViewClicked;
                viewButton.Show();
            }
            else
            {
                viewButton.Hide();
            }
        }

        private void ViewClicked(object sender, System.EventArgs e)
        {
            // Reuses the name this dialog was created with to open the matching wanted-device
            // detail page.
            var fragment = StoreWantedDeviceDetailFragment.NewInstance(_name);
            FragmentController.LaunchFragment(fragment);
        }
    }
}
