/*
 * Shows an app's soft panel of custom values, with a reset button. The shared soft-panel base
 * class does the layout and panel work, using the layout and container ids and the ViewModel this
 * class supplies. OnCreate builds that view model from the app and owner names in the arguments.
 * OnViewCreated then wires the reset button, whose enabled state follows the model.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.DeviceDetail;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.AppDetail
{
    class AppSoftPanelControlFragment : SoftPanelControlFragment
    {
        /// <summary>
        /// Declared with new, so it hides the base class's TAG and gives this screen its own tag.
        /// </summary>
        public new const string TAG = "AppSoftPanelControlFragment";

        private const string AppNameKey = "AppName";
        private const string OwnerNameKey = "OwnerName";

        private string _ownerName;

        AppDetailCustomValsViewModel vm;

        protected override int LayoutId => Resource.Layout.FragmentAppSoftPanelControl;

        protected override int SoftPanelContainerId => Resource.Id.customValsSoftpanelContainer;

        protected override int EmptyStateId => 0;

        public string AppName { get; set; }

        /// <summary>
        /// Gives the base class the view model built in OnCreate. It is null before OnCreate runs.
        /// </summary>
        protected override BaseSoftPanelViewModel ViewModel => vm;

        // returns a new instance of this fragment
        public static AppSoftPanelControlFragment NewInstance(string appName, string ownerName)
        {
            var bundle = new Bundle();
            bundle.PutString(AppNameKey, appName);
            bundle.PutString(OwnerNameKey, ownerName);
            return new AppSoftPanelControlFragment()
            {
                Arguments = bundle
            };
        }

        // called when the fragment is first created
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AppName = Arguments.GetString(AppNameKey);
            _ownerName = Arguments.GetString(OwnerNameKey);
            vm = new AppDetailCustomValsViewModel(AppName, _ownerName);
        }

        // called after the view is created
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            //Set the reset button click listener
            var resetBtn = view.FindViewById<Button>(Resource.Id.resetBtn);
            // The click handler is added once per created view.
            resetBtn.Click += ResetClicked;

            //Initialize buttons state
            var enablementBinding = new Binding<bool, bool>(vm, () => vm.SoftPanelEnabled, 
                                                            resetBtn, () => resetBtn.Enabled, 
                                                            BindingMode.Default, false, false);
            // This is a one-way binding from SoftPanelEnabled to the button's Enabled state. Its
            // fallback and null values are false, so the button stays disabled when the source
            // value cannot be read.
            Bindings.Add(enablementBinding);
        }

        // resets the app's custom values
        void ResetClicked(object sender, System.EventArgs e)
        {
            // Taps before the view model has loaded are ignored.
            if (IsViewModelInitialized(vm))
            {
                var dialog = new FullscreenProgressDialog(Context, CancellationToken);
                // The reset gets the progress dialog's cancellation token. Its task is not awaited
                // here, so the click handler returns at once.
                dialog.Show(vm.ResetCustomValuesAsync(dialog.CancellationToken)).FireAndForget();
            }
        }
    }
}
