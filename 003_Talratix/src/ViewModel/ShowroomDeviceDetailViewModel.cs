/*
 * Detail view model for a showroom device definition at a requested release status. A refresh
 * fetches the device detail once and picks an early-access or regular reviews list. It runs the
 * base refresh, then builds contributors, version history, soft panel services, related apps,
 * hostnames and attachments. For logged-in users it also refreshes voting eligibility, reads
 * whether a vote exists and fetches account status. Vote tallies are held locally and incremented
 * after a successful vote, so the counts update without refetching.
 */
#nullable enable annotations

namespace Talratix.ViewModel;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Serilog;

using Talratix.Cloud;
using Talratix.Model;

class ShowroomDeviceDetailViewModel : ShowroomItemDetailViewModel
{
    /// <summary>
    /// Release status requested at construction and sent with the detail fetch; the status shown
    /// comes from the returned model instead.
    /// </summary>
    string fetchReleaseStatus;
    private ShowroomDeviceDetail? DeviceModel { get; set; }
    public long NumDevices => DeviceModel?.DeviceCount ?? 0L;
    protected override ShowroomItemDetail? ItemModel => DeviceModel;
    public string? Name => DeviceModel?.Name;
    public string? ProtocolId => DeviceModel?.ProtocolId;
    public bool IsBuiltIn => ProtocolId == "com.dalvadex.builtin";
    public string? Manufacturer => DeviceModel?.Manufacturer;
    public string? Model => DeviceModel?.Model;
    public string? ModelNumber => DeviceModel?.ModelNumber;
    /// <summary>
    /// Android app devices get a fixed localized label, other protocols use the display name from
    /// ProtocolConfig, and a null protocol yields null.
    /// </summary>
    public string? ConnectVia
    {
        get
        {
            if (ProtocolId == "com.dalvadex.app.android")
                return I18N.String(I18N.ShwAndroidAppDeviceConnectsVia);
            return ProtocolId != null ? ProtocolConfig.For(ProtocolId).DisplayName : null;
        }
    }
    public override string? Description => DeviceModel?.KeyFeatures;
    public ObservableCollection<UserPreviewViewModel>? Contributors { get; private set; }
    /// <summary>
    /// True only with two or more contributors; a null collection compares as false.
    /// </summary>
    public bool ViewAllContributorsVisible => Contributors?.Count > 1;
    public bool AutoDiscoverable => DeviceModel?.AutoDiscoverable ?? false;
    /// <summary>
    /// Blank or whitespace-only instructions are reported as null, so the combined flag below
    /// ignores them. Non-blank text is returned untrimmed.
    /// </summary>
    public string? ConnectionInstructions => DeviceModel?.ConnectionInstructions?.Trim() == "" ? null : DeviceModel?.ConnectionInstructions;
    public string? DisconnectionInstructions => DeviceModel?.DisconnectionInstructions?.Trim() == "" ? null : DeviceModel?.DisconnectionInstructions;
    public bool HasConnectionOrDisconnectionInstructions => ConnectionInstructions != null || DisconnectionInstructions != null;
    public ShowroomListViewModel? Apps { get; private set; }
    public ObservableCollection<SoftPanelServiceDefViewModel>? SoftPanelServices { get; private set; }
    public bool IsEarlyAccess => DeviceModel?.ReleaseStatus == "experimental";
    public bool IsProduction => DeviceModel?.ReleaseStatus == "production";
    public string? ReleaseStatus => DeviceModel?.ReleaseStatus;
    public List<string> Hostnames { get; } = new List<string>();
    public List<Attachment> Attachments { get; } = new List<Attachment>();

    protected override string ContentReportType => ContentReportViewModel.CR_TYPE_DEVICE;
    /// <summary>
    /// Example: an experimental device always shows the panel. A production device shows it only
    /// when the model lists more than one available release status.
    /// </summary>
    public bool ShouldShowEaPanel => IsEarlyAccess || IsProdWithEAAvailable;
    public bool HasAlternateVersion => DeviceModel?.AvailableReleaseStatuses.Count > 1;
    public bool IsProdWithEAAvailable => HasAlternateVersion && IsProduction;
    /// <summary>
    /// Experimental maps to production; any other status, including null before loading, maps to
    /// experimental.
    /// </summary>
    public string? AltVersionReleaseStatus => IsEarlyAccess ? "production" : "experimental";
    public string AltVersionButtonText => I18N.String(I18N.ShwDeviceViewAlternateVersion);
    public string AltVersionText => IsEarlyAccess ? I18N.String(I18N.ShwDeviceProductionVersionAvailable) : I18N.String(I18N.ShwDeviceVettingVersionAvailable);

    /// <summary>
    /// Requires Apps to be non-null with TotalNumItems above zero.
    /// </summary>
    public bool ShouldShowAppsPanel => Apps is { TotalNumItems: > 0 };
    public string? SoftPanelJson => DeviceModel?.SoftPanelJson;
    public string? SoftPanelConfigService => DeviceModel?.ConfigServiceName;
    public bool HasVotedVetting { get; private set; }
    public bool CanVoteVetting { get; private set; }
    public string? YesVoteCount => I18N.Format(I18N.VoteYesCount, yesVoteCount);
    public string? NoVoteCount => I18N.Format(I18N.VoteNoCount, noVoteCount);

    /// <summary>
    /// Seeded from the model on the first fetch and incremented by VoteAsync, so later refreshes
    /// keep the local increments.
    /// </summary>
    long yesVoteCount;
    long noVoteCount;

    /// <summary>
    /// Change log of the first history entry whose early-access flag matches the device's current
    /// status. Gives an empty string before version history exists, and null when no entry matches.
    /// </summary>
    public override string WhatsNew
    {
        get
        {
            if (VersionHistory != null)
            {
                return IsEarlyAccess
                    ? VersionHistory.FirstOrDefault((version) => version.VersionIsEarlyAccess == true)?.ChangeLog
                    : VersionHistory.FirstOrDefault((version) => version.VersionIsEarlyAccess == false)?.ChangeLog;
            }
            else
            {
                return String.Empty;
            }
        }
    }

    public string? LatestVersion
    {
        get
        {
            // The first history entry counts as the latest; null or empty history gives an empty
            // string rather than null.
            return VersionHistory is { Count: > 0 } ? VersionHistory[0].RawVersion : String.Empty;
        }
    }

    public string? LatestProductionVersion
    {
        get 
        { 
            // Returns null when history has entries but none with the matching flag, and an empty
            // string when history is null or empty; the vetting lookup below behaves the same.
            return VersionHistory is { Count: > 0 } ? VersionHistory.FirstOrDefault((version) => version.VersionIsEarlyAccess == false)?.RawVersion : String.Empty; 
        }
    }

    public string? LatestVettingVersion { get
        {
            return VersionHistory is { Count: > 0 } ? VersionHistory.FirstOrDefault((version) => version.VersionIsEarlyAccess == true)?.RawVersion : String.Empty;
        }
    }

    public string? AndroidStorePackageName => DeviceModel?.DriverAppId;

    public string? AndroidStoreUrl => DeviceModel?.GetAndroidPlayStoreLink();

    public ShowroomDeviceDetailViewModel(string name, string releaseStatus, string? tag = null)
    {
        fetchName = name;
        fetchReleaseStatus = releaseStatus;
        FetchTag = tag;
    }

    protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
    {
        // The fetch and vote-count seeding run only while no model is cached, whatever force says.
        if (DeviceModel == null)
        {
            var modelResult = await DataBroker.GetDeviceDetailAsync(DefaultErrorHandler, fetchName, 6, fetchReleaseStatus, FetchTag, cancellationToken, force);
            if (!modelResult.Succeeded)
                return false;

            DeviceModel = modelResult.Data;

            yesVoteCount = DeviceModel.YesVotes;
            noVoteCount = DeviceModel.NoVotes;
        }

        // The review list type follows the release status of the cached model and is replaced on
        // each refresh.
        if (IsEarlyAccess)
            PostListViewModel = new EarlyAccessReviewsViewModel(Title, REVIEW_PREVIEW_COUNT);
        else
            PostListViewModel = new DeviceReviewsViewModel(Title, REVIEW_PREVIEW_COUNT);

        if (!await base.RefreshInternalAsync(cancellationToken, force))
            return false;

        // Contributors are initialized in order, and the first failure ends the refresh with
        // false. Contributors stays assigned but only partly initialized.
        Contributors = new ObservableCollection<UserPreviewViewModel>(DeviceModel.Contributors.Select((user) => new UserPreviewViewModel(user)));
        foreach (var userVm in Contributors)
        {
            if (!await userVm.InitAsync(cancellationToken))
                return false;
        }

        VersionHistory = new ObservableCollection<ShowroomVersionSummaryViewModel>(DeviceModel.VersionHistory.Select((version) => new ShowroomVersionSummaryViewModel(version)));

        SoftPanelServices = new ObservableCollection<SoftPanelServiceDefViewModel>();
        foreach (var serviceDef in DeviceModel.SoftPanel.SortedServices)
        {
            // don't show system services, as they are not appropriate for end users
            if (serviceDef.Name.StartsWith(Constants.SYSTEM_SERVICE_INDICATOR) == false)
                SoftPanelServices.Add(new SoftPanelServiceDefViewModel(serviceDef));
        }

        // The latest production or vetting version, chosen by this device's status, is passed to
        // the related-apps list along with force.
        Apps = new ShowroomListViewModel(DeviceModel.RelatedApps, true, false, DeviceModel.Name, IsProduction ? LatestProductionVersion : LatestVettingVersion, null, DefaultErrorHandler, force);
        if (!await Apps.InitAsync(cancellationToken))
            return false;

        // Cleared before refilling so repeated refreshes don't duplicate entries.
        Hostnames.Clear();
        Hostnames.AddRange(DeviceModel.Hostnames);

        Attachments.Clear();
        Attachments.AddRange(DeviceModel.Attachments);

        // Users who are not logged in skip all vote and account work and finish here with true.
        if (!Talratix.AppContext.UserLoggedIn)
        {
            OnAllPropertiesChanged();
            return  true;
        }

        // Its return value is ignored: a failed eligibility check leaves CanVoteVetting at its
        // previous value and the refresh continues.
        await RefreshCanVoteVettingAsync(cancellationToken, true);

        // Read from user misc data for this device's title and latest version.
        HasVotedVetting = UserMisc.HasVettingVote(Title, DeviceModel.LatestVersion);
        // A failed account status fetch returns false before the final change notification is
        // raised.
        var result = await DataBroker.GetAccountStatusAsync(DefaultErrorHandler, cancellationToken);
        if (!result.Succeeded)
            return false;

        var accountStatus = result.Data;

        OnAllPropertiesChanged();
        return true;
    }

    /// <summary>
    /// Needs a loaded model. Sends an up or down vote for the latest version with the feedback
    /// title and text, and an up vote wins if both flags are set. On success the matching tally
    /// goes up and its text property is notified; HasVotedVetting always takes the call's success.
    /// With neither flag set, it returns false without a call.
    /// </summary>
    public async Task<bool> VoteAsync(VettingVoteViewmodel vm, CancellationToken ctoken)
    {
        if (vm.UpVote)
        {
            var voteResult = await DataBroker.UpVoteVettingAsync(DefaultErrorHandler, Title, DeviceModel!.LatestVersion, vm.FeedbackTitle.Value, vm.Feedback.Value, ctoken);
            if (voteResult.Succeeded)
            {
                yesVoteCount++;
                OnPropertyChanged("YesVoteCount");
            }

            return HasVotedVetting = voteResult.Succeeded;
        }
        else if (vm.DownVote)
        {
            var voteResult = await DataBroker.DownVoteVettingAsync(DefaultErrorHandler, Title, DeviceModel!.LatestVersion, vm.FeedbackTitle.Value, vm.Feedback.Value, ctoken);
            if (voteResult.Succeeded)
            {
                noVoteCount++;
                OnPropertyChanged("NoVoteCount");
            }

            return HasVotedVetting = voteResult.Succeeded;
        }
        
        return false;
    }

    /// <summary>
    /// Only early-access devices query the server; any other device returns true without touching
    /// CanVoteVetting. Needs a loaded model for Name, and on failure CanVoteVetting keeps its
    /// previous value.
    /// </summary>
    public async Task<bool> RefreshCanVoteVettingAsync(CancellationToken cancellationToken, bool force = false)
    {
        if (IsEarlyAccess)
        {
            var result = await DataBroker.CanVoteVettingAsync(DefaultErrorHandler, Name!, cancellationToken, force);
            if (result.Succeeded)
            {
                CanVoteVetting = result.Data;
                OnPropertyChanged("CanVoteVetting");
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            // The flag: CanVoteVetting has meaning only when it is set to true, otherwise it should be irrelevant
            return true;
        }
    }
}
