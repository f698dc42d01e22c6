/*
 * Wraps a ShowroomDevice model for display in showroom lists. Most properties read straight
 * through to the model, and a few are display values derived from it.
 */
using Talratix.Model;

namespace Talratix.ViewModel
{
    class ShowroomDeviceViewModel : ShowroomItemViewModel
    {
        ShowroomDevice DeviceModel { get; set; }
        protected override ShowroomItem ItemModel { get { return DeviceModel; } }
        public override string IconUri => DeviceModel.IconURI;

        public ShowroomDeviceViewModel(ShowroomDevice model)
        {
            DeviceModel = model;
        }

        public override long NumDevices => DeviceModel.DeviceCount;

        public bool IsMakerWanted => DeviceModel.IsMakerWanted;
        public bool IsEarlyAccess => DeviceModel.IsEarlyAccess;
        public bool IsProduction => DeviceModel.IsProduction;
        public string ReleaseStatus => DeviceModel.ReleaseStatus;
        public string ProtocolId => DeviceModel.ProtocolId;
        public string ConnectVia => ProtocolId != null ? ProtocolConfig.For(ProtocolId).DisplayName : null;

        /// <summary>
        /// Gives the number of contributors after the first. Three contributors yield "(+2)", while
        /// a null list or one with zero or one entry yields null, so no badge is shown.
        /// </summary>
        public override string NumAdditionalContributorsString =>
            (DeviceModel.Contributors != null && DeviceModel.Contributors.Count > 1)
            ? $"(+{DeviceModel.Contributors.Count - 1})"
            : null;
    }
}
