/*
 * Lets the user pick the account's time zone from a spinner. After the view model loads, the
 * spinner lists every time zone's display name and starts on the current selection. Each selection
 * writes the matching time zone back into SelectedTimeZone. The Next item submits whatever is
 * selected, with no local check, behind a progress dialog, and leaves the screen on success or
 * shows ErrorSummary on failure.
 */
using Android.OS;
using Android.Widget;
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Support.Design.Widget;
using Android.Views;
using Talratix.ViewModel;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;

namespace Talratix.Droid.Fragments.Settings
{
    internal class ChangeTimezoneFragment : BaseSettingsChildFragment
    {
        public const string TAG = nameof(ChangeTimezoneFragment);

        private ChangeAccountInfoViewModel _viewModel;
        /// <summary>
        /// Both are rebuilt on every CreateView call; the ItemSelected handler reads the spinner's
        /// current item.
        /// </summary>
        private Spinner _inputSpinner;
        private ArrayAdapter<string> _spinnerAdapter;


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _viewModel = new ChangeAccountInfoViewModel(ChangeAccountInfoViewModel.Types.ChangeTimeZone);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = WrapView(inflater, container, Resource.Layout.FlChangeTimezone);

            if (IsViewModelInitialized(_viewModel))
                CreateView(view);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.ChangeTZTitle);

            if (!IsViewModelInitialized(_viewModel))
                BeginLoadingAsync().FireAndForget();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_next, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_item_next)
            {
                NextStepAsync().FireAndForget();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }


        private async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                // Sometimes the fragment gets dismissed while loading the Init. In that case, no point in recreating the view that will basically get vanished.
                if (View != null)
                    CreateView(View);
            }
        }

        private void CreateView(View v)
        {
            // The content panel is shown only after the spinner is filled and preselected.
            LinearLayout content = v.FindViewById<LinearLayout>(Resource.Id.fclt_content);

            // Create spinner
            _spinnerAdapter = new ArrayAdapter<string>(Context, Resource.Layout.custom_spinner_simple_text, _viewModel.TimeZones.Select(t => t.DisplayName).ToList());
            _inputSpinner = v.FindViewById<Spinner>(Resource.Id.fclt_spinner);
            _inputSpinner.Adapter = _spinnerAdapter;
            // Preselects by display name; ArrayAdapter.GetPosition returns the first match, so if
            // two zones share a name the first one is chosen.
            _inputSpinner.SetSelection(_spinnerAdapter.GetPosition(_viewModel.SelectedTimeZone.DisplayName));
            _inputSpinner.ItemSelected += (sender, args) =>
            {
                // Maps the chosen string back to a time zone through its display name.
                // FirstOrDefault yields the first zone with that name, or null if none matches.
                _viewModel.SelectedTimeZone = _viewModel.TimeZones.FirstOrDefault(t => t.DisplayName == _inputSpinner.SelectedItem.ToString());
            };

            content.Show();
        }

        private async Task NextStepAsync()
        {
            // No validation happens first: the request always runs and sends the current
            // SelectedTimeZone.
            var progress = new FullscreenProgressDialog<bool>(Context, CancellationToken);

            bool changeTimeZoneSuccess = await progress.Show(_viewModel.ChangeTimeZoneAsync(progress.CancellationToken));

            if (changeTimeZoneSuccess)
            {
                // The fragment is popped before the success snackbar is built.
                FragmentController.PopBackStack();
                BuildSnackbar(I18N.String(I18N.ChangeTZSuccess), BaseTransientBottomBar.LengthShort).Show();
            }
            else
            {
                BuildSnackbar(_viewModel.ErrorSummary, BaseTransientBottomBar.LengthLong).Show();
            }
        }
    }
}
