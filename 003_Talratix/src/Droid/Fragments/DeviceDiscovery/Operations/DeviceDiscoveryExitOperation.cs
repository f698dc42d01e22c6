/*
 * Puts a Cancel menu action on the device discovery pages that, when run, pops the controller back
 * past DeviceDiscoveryStartFragment, leaving the discovery flow.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Interfaces;
using System.Threading;

namespace Talratix.Droid.Fragments.DeviceDiscovery.Operations
{
    internal class DeviceDiscoveryExitOperation : BaseOperation, IFragmentControllerOperation
    {
        public override int Id => Resource.Id.DeviceDiscoveryExit;
        public override int TitleResource => Resource.String.UtilCancel;
        public override ShowAsAction ShowAsAction => ShowAsAction.Always | ShowAsAction.WithText;

        public IFragmentController FragmentController { get; }

        public DeviceDiscoveryExitOperation(IFragmentController fragmentController)
        {
            FragmentController = fragmentController;
        }

        public override void Execute(Context context, CancellationToken ctoken)
        {
            // With the Inclusive flag the start fragment is popped along with every fragment above
            // it.
            FragmentController.PopBackStackHierarchical(DeviceDiscoveryStartFragment.TAG, PopBackStackFlags.Inclusive);
        }
    }
}
