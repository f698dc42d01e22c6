/*
 * Shows the screen for an unrecognized device, offering two paths. One button opens the
 * make-and-link step with the same state. The other opens a maker-request form filled from the
 * view model's device fields. OnCreate rebuilds a DdiMakeViewModel from the state string in the
 * arguments, and OnCreateView wires both buttons and hands a message key to NumService.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Showroom;

namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    class DeviceDiscoveryMakeFragment : BaseDeviceDiscoveryChildFragment
    {
        public const string TAG = "DeviceDiscoveryMakeFragment";

        /// <summary>
        /// Argument key shared by NewInstance and OnCreate for the serialized state.
        /// </summary>
        private const string DdiStateKey = "DdiState";

        private DdiMakeViewModel _viewModel;

        public static DeviceDiscoveryMakeFragment NewInstance(DdiState state)
        {
            var frag = new DeviceDiscoveryMakeFragment();
            var args = new Bundle();
            args.PutString(DdiStateKey, state.ToString());
            frag.Arguments = args;
            return frag;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var stateString = Arguments.GetString(DdiStateKey);
            // The view model is built from the state string, and its Device and State feed both
            // click handlers.
            _viewModel = new DdiMakeViewModel(stateString);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.DeviceDiscoveryMake);

            var openLinkButton = view.FindViewById<Button>(Resource.Id.btn_make_device);
            // This button is btn_make_device and leads to the make-and-link step.
            openLinkButton.Click += MakeClicked;

            var askMakerButton = view.FindViewById<Button>(Resource.Id.btn_ask_maker);
            askMakerButton.Click += AskMakerClicked;

            // Runs every time the view is created, not once per fragment instance.
            NumService.Handle(NewUserMessage.Key.MakerWanted1);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.DdiUnknownTitle);
        }

        private void AskMakerClicked(object sender, System.EventArgs e)
        {
            // Passes the section root's back-stack tag followed by the device's manufacturer,
            // model, model number, null and protocol id. HwId is converted with ToString, so it
            // must be non-null.
            var fragment =
                MakerWantedRequestCreateFragment.NewInstance(SectionRootFragmentInstance.BackstackTag,
                    _viewModel.Device.Manufacturer, _viewModel.Device.Model, _viewModel.Device.ModelNumber,
                    null, _viewModel.Device.ProtocolId, _viewModel.Device.HwId.ToString());
            FragmentController.LaunchFragment(fragment, "MakerWantedRequestCreateFragment");
        }

        private void MakeClicked(object sender, System.EventArgs e)
        {
            // Passes the state on unchanged so the next step rebuilds the same device context.
            var fragment = DeviceDiscoveryMakeAndLinkFragment.NewInstance(_viewModel.State);
            FragmentController.LaunchFragment(fragment, "DeviceDiscoveryMakeAndLinkFragment");
        }
    }
}
