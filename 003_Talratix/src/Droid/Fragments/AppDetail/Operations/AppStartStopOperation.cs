/*
 * Puts a start/stop switch in the app detail menu as the action view of a menu item. Two bindings
 * keep the switch's health display and on/off state in step with the view model's Health and
 * AppStatus. Toggling the switch calls back into DAppStartStopToggled, which hands the work to the
 * switch itself. Execute is empty because all interaction goes through the switch.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Interfaces;
using Talratix.Model;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Switch = Android.Support.V7.Widget.SwitchCompat;
using static Talratix.Droid.Common.CloudSwitch;

namespace Talratix.Droid.Fragments.AppDetail.Operations
{
    internal class AppStartStopOperation : BaseOperation, IFragmentControllerOperation
    {
        private readonly AppDetailViewModel _viewModel;
        private DAppStartStopSwitch _startStopDAppSwitch;
        /// <summary>
        /// Comes from the fragment at construction and is passed to every toggle request.
        /// </summary>
        private CancellationToken cancellationToken;

        public override int Id => Resource.Id.menu_appdetail_startstop;
        public override int TitleResource => Resource.String.AdiStartStop;
        public override int IconResource => Resource.Drawable.ic_action_power;
        public override ShowAsAction ShowAsAction => ShowAsAction.Always;
        public override int Order => 1;

        public IFragmentController FragmentController { get; }

        public AppStartStopOperation(AppDetailViewModel viewModel, IFragmentController fragmentController, CancellationToken ctoken)
        {
            _viewModel = viewModel;
            FragmentController = fragmentController;
            cancellationToken = ctoken;
        }

        public override IMenuItem AddToMenu(Context context, IMenu menu)
        {
            IMenuItem menuItem = base.AddToMenu(context, menu);

            // A new switch is created each time the item is added to a menu, and this field holds
            // the most recent one.
            _startStopDAppSwitch = new DAppStartStopSwitch(context)
            {
                ToggleAction = DAppStartStopToggled
            };

            // The bindings fire on changes to Health and AppStatus, so the switch reflects the
            // latest values without polling.
            Bindings.Add(this.SetBinding(() => _viewModel.Health)
                            .WhenSourceChanges(() => SetDappStartStopSwitchHealthState()));

            Bindings.Add(this.SetBinding(() => _viewModel.AppStatus)
                         .WhenSourceChanges(() => SetDappStartStopSwitchState()));

            // The switch replaces the item's default view, so taps reach the switch and not
            // Execute.
            menuItem.SetActionView(_startStopDAppSwitch);

            return menuItem;
        }

        public override void Execute(Context context, CancellationToken ctoken)
        {
        }


        private async Task<AsyncResult> DAppStartStopToggled()
        {
            // Hands the switch its own Context, the view model and the stored token, and returns
            // whatever result the switch produces.
            return await _startStopDAppSwitch.DAppStartStopToggled(_startStopDAppSwitch.Context, _viewModel, cancellationToken);
        }

        private void SetDappStartStopSwitchHealthState()
        {
            _startStopDAppSwitch.UpdateHealthState(_viewModel.Health);
        }

        private void SetDappStartStopSwitchState()
        {
            _startStopDAppSwitch.SetDappStartStopSwitchState(_viewModel.AppStatus);
        }
    }

}
