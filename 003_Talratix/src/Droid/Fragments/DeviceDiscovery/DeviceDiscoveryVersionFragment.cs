/*
 * Lets the user choose the software version in the device discovery flow. The discovery state
 * arrives as a string argument and seeds DdiVersionViewModel. Once the model loads, CreateView
 * fills up to three fixed rows (public, private, vetting) from its Versions, and each row selects
 * its version when tapped. UpdateSelection mirrors SelectedVersion onto the three radio buttons.
 * The toolbar Next item asks the model for the next step and moves on to the link fragment only
 * when that step is Add.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Interfaces;
using System;
using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    internal class DeviceDiscoveryVersionFragment : BaseDeviceDiscoveryChildFragment
    {
        public const string TAG = "DeviceDiscoveryVersionFragment";
        private const string DdiStateKey = "DdiState";

        private DdiVersionViewModel _viewModel;
        private RadioButton _publicBtn;
        private RadioButton _privateBtn;
        private RadioButton _vettingBtn;

        public static DeviceDiscoveryVersionFragment NewInstance(DdiState state)
        {
            var version = new DeviceDiscoveryVersionFragment();
            var args = new Bundle();
            // The state is passed as its ToString form, and OnCreate hands that string unchanged
            // to the view model constructor.
            args.PutString(DdiStateKey, state.ToString());
            version.Arguments = args;
            return version;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var state = Arguments.GetString(DdiStateKey);
            _viewModel = new DdiVersionViewModel(state);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.DeviceDiscoveryVersionLayout);
            // A recreated view is filled right away. On a first view, filling waits for
            // BeginLoadingAsync.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.DdiVersionPageTitle);
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                // The model may finish loading after the view is destroyed. The view is then
                // filled by OnCreateView on its next creation.
                if (View != null)
                {
                    CreateView(View);
                }
            }
        }

        /// <summary>
        /// The three rows share one child layout, so each control is found inside its own parent by
        /// the same id.
        /// </summary>
        protected void CreateView(View v)
        {
            var publicParent = v.FindViewById<RelativeLayout>(Resource.Id.deviceDiscoveryVersionPublicParent);
            var privateParent = v.FindViewById<RelativeLayout>(Resource.Id.deviceDiscoveryVersionPrivateParent);
            var vettingParent = v.FindViewById<RelativeLayout>(Resource.Id.deviceDiscoveryVersionVettingParent);

            var publicLabelTxt = publicParent.FindViewById<TextView>(Resource.Id.widgetTextView1);
            var privateLabelTxt = privateParent.FindViewById<TextView>(Resource.Id.widgetTextView1);
            var vettingLabelTxt = vettingParent.FindViewById<TextView>(Resource.Id.widgetTextView1);

            var publicDescText = publicParent.FindViewById<TextView>(Resource.Id.deviceDiscoveryVersionDesc);
            var privateDescText = privateParent.FindViewById<TextView>(Resource.Id.deviceDiscoveryVersionDesc);
            var vettingDescText = vettingParent.FindViewById<TextView>(Resource.Id.deviceDiscoveryVersionDesc);

            var publicToggleImg = publicParent.FindViewById<ImageView>(Resource.Id.deviceDiscoveryVersionToggle);
            var privateToggleImg = privateParent.FindViewById<ImageView>(Resource.Id.deviceDiscoveryVersionToggle);
            var vettingToggleImg = vettingParent.FindViewById<ImageView>(Resource.Id.deviceDiscoveryVersionToggle);

            _publicBtn = publicParent.FindViewById<RadioButton>(Resource.Id.deviceDiscoveryVersionBtn);
            _privateBtn = privateParent.FindViewById<RadioButton>(Resource.Id.deviceDiscoveryVersionBtn);
            _vettingBtn = vettingParent.FindViewById<RadioButton>(Resource.Id.deviceDiscoveryVersionBtn);

            // A version fills every row whose flag it has. If two versions share a flag, the later
            // one overwrites that row's label and text and adds a second click handler. Rows that
            // no version matches keep the visibility they have in the layout.
            foreach (var version in _viewModel.Versions)
            {
                if (version.IsProduction)
                {
                    publicParent.Visibility = ViewStates.Visible;
                    publicLabelTxt.Text = I18N.Format(I18N.DdiVersionStatus, version.Version, I18N.String(I18N.DdiDeviceVersionPublic));

                    if (version.HasChangeLog)
                    {
                        publicDescText.Text = version.ChangeLog;
                        publicDescText.Visibility = ViewStates.Visible;
                        publicToggleImg.Visibility = ViewStates.Visible;
                        // In the public row, the toggle handler is attached only when there is a
                        // change log. In the other two rows it is attached in every case.
                        publicToggleImg.Click += (sender, args) => { DescToggleClicked(publicToggleImg, publicDescText); };
                    }

                    publicParent.Click += (sender, args) => { VersionClicked(version); };
                }

                if (version.IsDevelopment)
                {
                    privateParent.Visibility = ViewStates.Visible;
                    // The private row label shows no version number, unlike the public and vetting
                    // rows.
                    privateLabelTxt.Text = I18N.String(I18N.DdiDeviceVersionPrivate);

                    if (version.HasChangeLog)
                    {
                        privateDescText.Text = version.ChangeLog;
                        privateDescText.Visibility = ViewStates.Visible;
                        privateToggleImg.Visibility = ViewStates.Visible;
                    }

                    privateParent.Click += (sender, args) => { VersionClicked(version); };
                    privateToggleImg.Click += (sender, args) => { DescToggleClicked(privateToggleImg, privateDescText); };
                }

                if (version.IsExperimental)
                {
                    vettingParent.Visibility = ViewStates.Visible;
                    vettingLabelTxt.Text = I18N.Format(I18N.DdiVersionStatus, version.Version, I18N.String(I18N.DdiDeviceVersionVetting));

                    if (version.HasChangeLog)
                    {
                        vettingDescText.Text = version.ChangeLog;
                        vettingDescText.Visibility = ViewStates.Visible;
                        vettingToggleImg.Visibility = ViewStates.Visible;
                    }

                    vettingParent.Click += (sender, args) => { VersionClicked(version); };
                    vettingToggleImg.Click += (sender, args) => { DescToggleClicked(vettingToggleImg, vettingDescText); };
                }
            }
            // The radio buttons are set only after all rows are built, because UpdateSelection
            // reads all three buttons.
            UpdateSelection();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            // Adds the progress toolbar menu, whose Next item is handled in OnOptionsItemSelected.
            inflater.Inflate(Resource.Menu.toolbar_menu_progress, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.progressNext)
            {
                NextClicked();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        private void NextClicked()
        {
            var nextStep = _viewModel.GetNextStep();
            // Any step other than Add keeps the user on this page with a generic error snackbar.
            if (nextStep == DdiStep.Add)
            {
                var fragment = DeviceDiscoveryLinkFragment.NewInstance(_viewModel.State);
                // The link fragment gets the model's State, which carries the chosen version
                // forward.
                FragmentController.LaunchFragment(fragment, DeviceDiscoveryLinkFragment.TAG);
            }
            else
            {
                BuildSnackbar(I18N.String(I18N.ErrorDefault)).Show();
            }
        }

        private void VersionClicked(DdiSoftDeviceVersion version)
        {
            // The row that was tapped sets the selection, and the radio buttons are then redrawn
            // from the model instead of being toggled in place.
            _viewModel.SelectedVersion = version;
            UpdateSelection();
        }

        private void DescToggleClicked(ImageView toggleImg, TextView descText)
        {
            const string COLLAPSED = "collapsed";
            const string EXPANDED = "expanded";
            // The state lives in the image's Tag. A tag that is not "collapsed", including an
            // unset one, counts as expanded. For example, a null tag makes the first tap collapse
            // the text to 2 lines and the second tap expand it to int.MaxValue lines.
            if (((string)toggleImg.Tag) == COLLAPSED)
            {
                toggleImg.Tag = EXPANDED;
                descText.SetMaxLines(int.MaxValue);
                toggleImg.SetImageResource(Resource.Drawable.control_carets_up);
            }
            else
            {
                toggleImg.Tag = COLLAPSED;
                descText.SetMaxLines(2);
                toggleImg.SetImageResource(Resource.Drawable.control_carets_down);
            }
        }

        /// <summary>
        /// Each radio button is set from the selected version's own flag, so a version with two
        /// flags checks two buttons.
        /// </summary>
        private void UpdateSelection()
        {
            _publicBtn.Checked = _viewModel.SelectedVersion.IsProduction;
            _privateBtn.Checked = _viewModel.SelectedVersion.IsDevelopment;
            _vettingBtn.Checked = _viewModel.SelectedVersion.IsExperimental;
        }
    }
}
