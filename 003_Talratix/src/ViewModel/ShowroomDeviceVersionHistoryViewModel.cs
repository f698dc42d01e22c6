/*
 * Loads and presents the public and early-access release history of a showroom soft device. The
 * constructor takes the name, release status and fetch tag from Args. InitInternalAsync then
 * fetches the device detail and fills VersionHistory. It decides which of the two tracks exist,
 * and for each one it fetches the history record, builds and initialises a public-info view model,
 * and keeps the soft panel and adapter. The status and date strings read fields that init fills,
 * so they are meaningful only after a successful init.
 */
#nullable enable

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Talratix.ViewModel
{
    internal class ShowroomDeviceVersionHistoryViewModel : ConnectedViewModel
    {
        public string ProductionStatus
        {
            get { return $"V {productionVersion} ({I18N.String(I18N.DdeStatusPublic)})"; }
        }

        public string VettingVersionStatus
        {
            get { return $"V {vettingVersion} ({I18N.String(I18N.DdeStatusEarlyAccess)})"; }
        }

        public string ProductionPublishDate
        {
            get
            {
                var dateStr = Util.ConvertFromCloudTime(productionReleaseDate).ToString(I18N.String(I18N.CommonShortDateStringFormat));
                return I18N.Format(I18N.DdePublishedOn, dateStr);
            }
        }

        public string VettingPublishDate
        {
            get
            {
                var dateStr = Util.ConvertFromCloudTime(vettingReleaseDate).ToString(I18N.String(I18N.CommonShortDateStringFormat));
                return I18N.Format(I18N.DdePublishedOn, dateStr);
            }
        }

        /// <summary>
        /// Abandoned and IsEarlyAccessVersion test the release status passed in Args, not the
        /// status returned by the server.
        /// </summary>
        public bool Abandoned { get { return ReleaseStatus == "abandoned"; } }

        public bool IsEarlyAccessVersion
        {
            get { return ReleaseStatus == "experimental"; }
        }

        public StudioDevicePublicInfoViewModel ProductionPublicInfoViewModel { get; private set; }

        public StudioDevicePublicInfoViewModel VettingPublicInfoViewModel { get; private set; }

        public JObject? ProductionSoftPanel { get; private set; }
        public JObject? ProductionAdapter { get; private set; }

        public JObject? VettingSoftPanel { get; private set; }
        public JObject? VettingAdapter { get; private set; }

        public string? ProtocolId
        {
            get { return softDevice?.ProtocolId; }
        }

        public string? Name
        {
            get { return softDevice?.Name; }
        }

        public string SoftDeviceName { get; }

        public string ReleaseStatus { get; }

        public bool HasProductionVersion { get; set; }

        public bool HasVettingVersion { get; set; }

        public bool ShowCopyToStudio
        {
            // True only when a production version exists and the protocol config for the device
            // allows editing; AddToStudio forks that production version.
            get { return HasProductionVersion && ProtocolConfig.For(ProtocolId).Editor.CanEdit; }
        }

        public ObservableCollection<ShowroomVersionSummaryViewModel> VersionHistory { get; }
            = new ObservableCollection<ShowroomVersionSummaryViewModel>();

        private long productionReleaseDate;

        private string productionVersion = "";

        private long vettingReleaseDate;

        private string vettingVersion = "";

        /// <summary>
        /// Set by InitInternalAsync; until then ProtocolId and Name return null.
        /// </summary>
        private Model.ShowroomDeviceDetail? softDevice;

        /// <summary>
        /// Passed as the tag argument of GetDeviceDetailAsync and may be null.
        /// </summary>
        private string? fetchTag;

        public ShowroomDeviceVersionHistoryViewModel(ShowroomDeviceVersionHistoryViewModel.Args args)
        {
            ReleaseStatus = args.ReleaseStatus;
            SoftDeviceName = args.Name;
            fetchTag = args.Tag;
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            var deviceDetail = await DataBroker.GetDeviceDetailAsync(
                DefaultErrorHandler, SoftDeviceName, 6, ReleaseStatus, tag: fetchTag, ctoken: cancellationToken);
            if (!deviceDetail.Succeeded)
                return false;

            softDevice = deviceDetail.Data!;
            VersionHistory.Clear();
            foreach (var version in softDevice.VersionHistory) 
                VersionHistory.Add(new ShowroomVersionSummaryViewModel(version));
            
            // The count of available release statuses decides which tracks exist. A count of 2
            // sets both flags. A count of 1 with status "experimental" sets only
            // HasVettingVersion, and any other single status sets only HasProductionVersion.
            if (softDevice.AvailableReleaseStatuses.Count > 1)
                HasProductionVersion = HasVettingVersion = true;
            else if (softDevice.ReleaseStatus == "experimental")
                HasVettingVersion = true;
            else
                HasProductionVersion = true;
            
            Model.StudioDeviceHistory history;

            if (HasProductionVersion)
            {
                // Takes the first non-early-access entry, in server order, as the production
                // version; First throws InvalidOperationException if there is no such entry.
                productionVersion = VersionHistory.First(v => v.VersionIsEarlyAccess == false).RawVersion;
                var getHistoryRes = await DataBroker.GetStudioSoftDeviceHistoryAsync(
                    SoftDeviceName, productionVersion, DefaultErrorHandler, cancellationToken);
                // Any failed fetch or init returns false at once, and fields set by earlier steps
                // stay as they are.
                if (!getHistoryRes.Succeeded)
                    return false;

                history = getHistoryRes.Data!;
                productionReleaseDate = history.PublishedDate;
                var args = new StudioDevicePublicInfoArgs(
                    new StudioNameHolder(SoftDeviceName),
                    softDevice.ProtocolId!, true, false,
                    history.PublicInfo!);
                // Built from the public info in the history record, so each track shows the info
                // that was published with that version.
                ProductionPublicInfoViewModel = new StudioDevicePublicInfoViewModel(args);
                if (!await ProductionPublicInfoViewModel.InitAsync(cancellationToken))
                    return false;

                ProductionSoftPanel = history.SoftPanel;
                ProductionAdapter = history.Adapter;
            }

            if (HasVettingVersion)
            {
                // Same flow as the production block, but using the first early-access entry in
                // VersionHistory.
                vettingVersion = VersionHistory.First(v => v.VersionIsEarlyAccess == true).RawVersion;
                var getHistoryRes = await DataBroker.GetStudioSoftDeviceHistoryAsync(
                    SoftDeviceName, vettingVersion, DefaultErrorHandler, cancellationToken);
                if (!getHistoryRes.Succeeded)
                    return false;

                history = getHistoryRes.Data!;
                vettingReleaseDate = history.PublishedDate;
                var args = new StudioDevicePublicInfoArgs(
                    new StudioNameHolder(SoftDeviceName),
                    softDevice.ProtocolId!, true, false,
                    history.PublicInfo!);
                VettingPublicInfoViewModel = new StudioDevicePublicInfoViewModel(args);
                if (!await VettingPublicInfoViewModel.InitAsync(cancellationToken))
                    return false;

                VettingSoftPanel = history.SoftPanel;
                VettingAdapter = history.Adapter;
            }

            // Raised once at the end, so bindings pick up the computed strings and both
            // public-info view models together.
            OnAllPropertiesChanged();
            return true;
        }

        public async Task<AsyncResult> AddToStudio(CancellationToken ctoken)
        {
            // Refuses when a device with this name is already in the cached studio list, and
            // returns the localized message without calling the server.
            if (CloudCache.HasSoftDeviceName(Name!))
                return new AsyncResult(false, I18N.String(I18N.DcrCantCopyToStudioContent));

            string errMsg = "";
            // The error handler logs the exception and stores its extracted summary in errMsg. The
            // result therefore carries an empty message on success and the extracted message on
            // failure.
            var res = await DataBroker.ForkPublicSoftDeviceAsync(Name!, productionVersion, err =>
            {
                Util.LogEx(err.Ex);
                var tuple = Util.ExtractError(err.Ex, DefaultErrorSummary);
                errMsg = tuple.Item1;
                return true;
            }, ctoken);

            return new AsyncResult(res.Succeeded, errMsg);
        }

        /// <summary>
        /// Carries the constructor inputs: the device name, the release status used both for
        /// fetching and for Abandoned and IsEarlyAccessVersion, and an optional fetch tag.
        /// </summary>
        internal class Args
        {
            public Args()
            {
            }

            public string? Name;
            public string? ReleaseStatus;
            public string? Tag;
        }
    }
}
