/*
 * Supplies the bridge-step menu action in device discovery, with a title and enabled state that
 * follow the view model. When the model can scan, the action reads as select-bridge and is enabled
 * only once a bridge is selected. Running it applies that bridge and launches the discovery or
 * config fragment, depending on the next step. When the model cannot scan, the action is always
 * enabled and running it pops the whole flow back past the start fragment.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Interfaces;
using GalaSoft.MvvmLight.Helpers;
using System.Threading;

namespace Talratix.Droid.Fragments.DeviceDiscovery.Operations
{
    internal class DeviceDiscoverySelectBridgeOperation : BaseOperation, IFragmentControllerOperation
    {
        private readonly DdiSelectBridgeViewModel _viewModel;

        public override int Id => Resource.Id.DeviceDiscoverySelectBridge;
        /// <summary>
        /// For example, CanScan true shows DdiSelectBridge, and CanScan false shows UtilScanAgain.
        /// </summary>
        public override int TitleResource => _viewModel.CanScan ? Resource.String.DdiSelectBridge : Resource.String.UtilScanAgain;
        public override ShowAsAction ShowAsAction => ShowAsAction.Always | ShowAsAction.WithText;
        /// <summary>
        /// With CanScan false this is always true. With CanScan true it is true only when
        /// SelectedBridge is set.
        /// </summary>
        public override bool IsEnabled => !_viewModel.CanScan || _viewModel.SelectedBridge != null;

        public IFragmentController FragmentController { get; }

        public DeviceDiscoverySelectBridgeOperation(DdiSelectBridgeViewModel viewModel, IFragmentController fragmentController)
        {
            _viewModel = viewModel;
            FragmentController = fragmentController;
        }

        public override IMenuItem AddToMenu(Context context, IMenu menu)
        {
            var menuItem = base.AddToMenu(context, menu);

            // The bindings are kept in Bindings, and they refresh the menu item that was created
            // when the view model's properties change. A change to CanScan affects both the title
            // and the enabled state.
            Bindings.Add(
                _viewModel.SetBinding(() => _viewModel.CanScan).WhenSourceChanges(() =>
                {
                    menuItem.SetEnabled(IsEnabled);
                    menuItem.SetTitle(TitleResource);
                }));

            // A change to SelectedBridge affects only the enabled state, because the title depends
            // on CanScan alone.
            Bindings.Add(
                _viewModel.SetBinding(() => _viewModel.SelectedBridge).WhenSourceChanges(() =>
                {
                    menuItem.SetEnabled(IsEnabled);
                }));

            return menuItem;
        }

        public override void Execute(Context context, CancellationToken ctoken)
        {
            if (_viewModel.CanScan)
            {
                // The selected bridge must be applied before NextStep is read, so that the step
                // reflects the choice just made.
                _viewModel.ApplySelectedBridge();
                var nextStep = _viewModel.NextStep;
                // Next steps other than Discover and Config launch nothing.
                if (nextStep == DdiStep.Discover)
                {
                    var fragment = DeviceDiscoveryFragment.NewInstance(_viewModel.State);
                    FragmentController.LaunchFragment(fragment, DeviceDiscoveryFragment.TAG);
                }
                else if (nextStep == DdiStep.Config)
                {
                    var fragment = DeviceDiscoveryConfigFragment.NewInstance(_viewModel.State);
                    FragmentController.LaunchFragment(fragment, DeviceDiscoveryConfigFragment.TAG);
                }
            }
            else
            {
                // When scanning is not possible, the action pops the discovery flow, including
                // DeviceDiscoveryStartFragment.
                FragmentController.PopBackStackHierarchical(DeviceDiscoveryStartFragment.TAG, PopBackStackFlags.Inclusive);
            }
        }
    }
}
