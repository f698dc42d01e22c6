/*
 * Hosts the flag screen for an app, a device or a maker-wanted item. Each NewInstance overload
 * stores the item's title and its kind, as an enum name, in the arguments. A device also stores
 * its release status. OnCreate parses the kind back and builds the matching detail view model from
 * the title. That one object becomes both DataSourceViewModel and ContentReporter of the base flag
 * fragment.
 */
using System;
using Android.Content;
using Android.OS;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Showroom
{
    /// <inheritdoc />
    /// <summary>
    /// Fragment used to display a device, app or maker wanted when they have been flagged by the user
    /// </summary>
    internal class ShowroomFlagItemFragment : BaseShowroomFlagFragment
    {
        public const string TAG = "ShowroomFlagItemFragment";
        /// <summary>
        /// This key is filled only by the device overload; the other kinds leave it unset.
        /// </summary>
        private const string NameKey = "name";
        private const string ReleaseStatusKey = "releaseStatus";
        private const string TypeKey = "type";

        public static ShowroomFlagItemFragment NewInstance(ShowroomAppDetailViewModel appDetailViewModel)
        {
            Bundle arguments = new Bundle();

            arguments.PutString(NameKey, appDetailViewModel.Title);
            // The kind is stored as its enum name, for example "App", so that Enum.TryParse in
            // OnCreate can turn it back into ItemType.
            arguments.PutString(TypeKey, ItemType.App.ToString());
            var fragment = new ShowroomFlagItemFragment {Arguments = arguments};
            return fragment;
        }

        public static ShowroomFlagItemFragment NewInstance(ShowroomDeviceDetailViewModel deviceDetailViewModel)
        {
            Bundle arguments = new Bundle();

            arguments.PutString(NameKey, deviceDetailViewModel.Title);
            arguments.PutString(ReleaseStatusKey, deviceDetailViewModel.ReleaseStatus);
            arguments.PutString(TypeKey, ItemType.Device.ToString());
            var fragment = new ShowroomFlagItemFragment {Arguments = arguments};
            return fragment;
        }

        public static ShowroomFlagItemFragment NewInstance(ShowroomMakerWantedDetailViewModel makerWantedDetailViewModel)
        {
            Bundle arguments = new Bundle();

            arguments.PutString(NameKey, makerWantedDetailViewModel.Title);
            arguments.PutString(TypeKey, ItemType.MakerWanted.ToString());
            var fragment = new ShowroomFlagItemFragment {Arguments = arguments};
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var itemKey = Arguments.GetString(NameKey);
            // If the kind is missing or not a valid name, no branch runs and neither
            // DataSourceViewModel nor ContentReporter is set.
            if (Enum.TryParse(Arguments.GetString(TypeKey), out ItemType itemType))
            {
                // Enum.TryParse also accepts numeric strings, so a stored "7" parses to
                // (ItemType)7 and reaches the default branch, which throws.
                switch (itemType)
                {
                    case ItemType.App:
                        // The item is rebuilt from its title alone; the second argument is passed
                        // as null.
                        var appDetailViewModel = new ShowroomAppDetailViewModel(itemKey, null);
                        DataSourceViewModel = appDetailViewModel;
                        // The same instance fills both roles, so whatever is loaded into the data
                        // source is also what gets reported.
                        ContentReporter = appDetailViewModel;
                        break;
                    case ItemType.Device:
                        var releaseStatus = Arguments.GetString(ReleaseStatusKey);
                        var deviceDetailViewModel =
                            new ShowroomDeviceDetailViewModel(itemKey, releaseStatus, null);
                        DataSourceViewModel = deviceDetailViewModel;
                        ContentReporter = deviceDetailViewModel;
                        break;
                    case ItemType.MakerWanted:
                        var makerWantedDetailViewModel = new ShowroomMakerWantedDetailViewModel(itemKey, null);
                        DataSourceViewModel = makerWantedDetailViewModel;
                        ContentReporter = makerWantedDetailViewModel;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private enum ItemType
        {
            App,
            Device,
            MakerWanted
        }
    }
}
