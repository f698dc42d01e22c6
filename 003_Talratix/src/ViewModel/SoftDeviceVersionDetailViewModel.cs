/*
 * Shows one version of a soft device. It provides the status and publish-date lines, flags for
 * whether the version can be abandoned or opened in the showroom, and the version's panel, adapter
 * and public info. Constructor values come from the caller. InitInternalAsync fetches the
 * version's history entry and stores its data, then builds and initializes a nested public info
 * view model before announcing that all properties changed.
 */
using Talratix.Model;
using Talratix.Cloud;
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Talratix.ViewModel
{
    class SoftDeviceVersionDetailViewModel : ConnectedViewModel
    {
        public readonly string Version;

        private bool isPublished;
        private long releaseDate;

        public string Status
        {
            get
            {
                var key = (object)null;

                // Only early-access and abandoned statuses add a label: version "1.4" with
                // "abandoned" gives "V 1.4 (label)", and any other status gives "V 1.4".
                switch (ReleaseStatus)
                {
                    case "experimental":    key = I18N.DdeStatusEarlyAccess;    break;
                    case "abandoned":       key = I18N.DdeStatusAbandoned;      break;
                }

                return key == null ? $"V {Version}" : $"V {Version} ({I18N.String(key)})";
            }
        }

        public string PublishDate
        {
            get
            {
                // releaseDate stays 0 until initialization succeeds, so reading this earlier
                // formats the converted zero value.
                var dateStr = Util.ConvertFromCloudTime(releaseDate).ToString(I18N.String(I18N.CommonShortDateStringFormat));
                return I18N.Format(I18N.DdePublishedOn, dateStr);
            }
        }

        /// <summary>
        /// Abandoning is offered only outside the showroom, and only for an early-access version
        /// that is not already abandoned.
        /// </summary>
        public bool CanAbandon => !CameFromShowroom && IsEarlyAccessVersion && !Abandoned;

        public bool Abandoned => ReleaseStatus == "abandoned";

        public bool IsEarlyAccessVersion => ReleaseStatus == "experimental";

        public bool CameFromShowroom { get; }

        public bool CanViewInShowroom => !CameFromShowroom && isPublished;

        public StudioDevicePublicInfoViewModel PublicInfoViewModel { get; private set; }

        public string SoftDeviceName { get; }
        public string ReleaseStatus { get; }
        public JObject SoftPanel { get; private set; }
        public JObject Adapter { get; private set; }
        public StudioSoftDevicePublicInfo PublicInfo { get; private set; }
        public string ProtocolId { get; }

        public SoftDeviceVersionDetailViewModel(bool cameFromShowroom, bool isPublished, string protocolId, string version, string releaseStatus, string softDeviceName) 
        {
            CameFromShowroom = cameFromShowroom;
            this.isPublished = isPublished;
            ProtocolId = protocolId;
            Version = version;
            ReleaseStatus = releaseStatus;
            SoftDeviceName = softDeviceName;
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            var res = await DataBroker.GetStudioSoftDeviceHistoryAsync(SoftDeviceName, Version, DefaultErrorHandler, cancellationToken);
            if (!res.Succeeded)
            {
                return false;
            }
            var serviceRes = res.Data;
            releaseDate = serviceRes.PublishedDate;

            SoftPanel = serviceRes.SoftPanel;
            Adapter = serviceRes.Adapter;
            PublicInfo = serviceRes.PublicInfo;

            // Built after the fetch because it receives the freshly fetched PublicInfo.
            var publicInfoArgs = new StudioDevicePublicInfoArgs(new StudioNameHolder(SoftDeviceName), ProtocolId, isPublished, false, PublicInfo);
            PublicInfoViewModel = new StudioDevicePublicInfoViewModel(publicInfoArgs);
            // A failed nested initialization fails this one too, after the fetched fields have
            // already been stored.
            if (!await PublicInfoViewModel.InitAsync(cancellationToken))
            {
                return false;
            }

            // A single notification covers every property, since Status, PublishDate and the
            // fetched objects may all have changed.
            OnAllPropertiesChanged();
            return true;
        }

        public async Task<bool> AbandonVersionAsync(CancellationToken ctoken)
        {
            // Sends only the device name and reports only success; ReleaseStatus is read-only, so
            // this view model keeps its old status afterwards.
            var res = await DataBroker.AbandonSoftDeviceAsync(SoftDeviceName, DefaultErrorHandler, ctoken);
            return res.Succeeded;
        }
    }
}
