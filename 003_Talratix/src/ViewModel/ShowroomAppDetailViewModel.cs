/*
 * Detail view model for a showroom app. A refresh fetches the app detail once, installs a new
 * reviews list and runs the base refresh. It then builds, from the cached model, the version
 * history, device bindings, similar apps, video links and control panel images. Any failing step
 * returns false at once, so properties set by later steps keep their previous values.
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

class ShowroomAppDetailViewModel : ShowroomItemDetailViewModel
{
    /// <summary>
    /// Filled by the first successful fetch and reused on every later refresh, so force only
    /// affects that first load.
    /// </summary>
    ShowroomAppDetail? AppModel { get; set; }
    protected override ShowroomItemDetail? ItemModel => AppModel;
    public override string? Description => AppModel?.Description;

    public ShowroomListViewModel? SimilarApps { get; private set; }

    public string? VisualCodeImageUrl => AppModel?.PreviewImageURI;
    public ObservableCollection<Attachment> ControlPanelImages { get; } = new ObservableCollection<Attachment>();

    public List<ShowroomDeviceLinkViewModel>? Bindings { get; private set; }

    /// <summary>
    /// True only when a preview image URI exists and the source is marked available; a null model
    /// gives false.
    /// </summary>
    public bool HasDevicescript => AppModel?.PreviewImageURI != null && AppModel?.SourceAvailable == true;

    public int ApiVersion => AppModel?.ApiVersion ?? 0;
    
    public bool HasVideo => !String.IsNullOrEmpty(VideoUrl);
    public string? VideoUrl { get; private set; }
    public string? VideoThumbUrl { get; private set; }

    public bool HasControlPanel => ControlPanelImages.Count > 0;
    
    protected override string ContentReportType => ContentReportViewModel.CR_TYPE_APP;

    /// <summary>
    /// Change log of the first version history entry, or null when the history is empty or no model
    /// is loaded.
    /// </summary>
    public override string? WhatsNew => ItemModel?.VersionHistory.FirstOrDefault()?.ChangeLog;

    public ShowroomAppDetailViewModel(string name, string? tag = null)
    {
        fetchName = name;
        FetchTag = tag;
    }

    protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
    {
        if (AppModel == null)
        {
            var modelResult = await DataBroker.GetAppDetailAsync(DefaultErrorHandler, fetchName, 6, FetchTag, cancellationToken, force);
            if (!modelResult.Succeeded)
                return false;

            AppModel = modelResult.Data;
        }

        // A new reviews list replaces any earlier one on every refresh, even when the model came
        // from cache.
        PostListViewModel = new AppReviewsViewModel(Title, REVIEW_PREVIEW_COUNT);
        
        if (!await base.RefreshInternalAsync(cancellationToken, force))
            return false;
        
        VersionHistory = new ObservableCollection<ShowroomVersionSummaryViewModel>(AppModel.VersionHistory.Select((version) => new ShowroomVersionSummaryViewModel(version)));
        
        var bindingsLoadResult = await ShowroomDeviceLinkViewModel.GetBindingInfoListAsync(AppModel.DeviceLinks, DataBroker, DefaultErrorHandler, cancellationToken);
        // Both a null result (a null device link list) and an unsuccessful one end the refresh
        // with false.
        if (bindingsLoadResult?.Success != true)
            return false;

        Bindings = bindingsLoadResult.Data;
        if (Bindings == null)
            return false;

        // Similar apps get the app's name passed in, and the list must initialize before the video
        // and image steps run.
        SimilarApps = new ShowroomListViewModel(AppModel.SimilarApps, true, false, AppModel.Name, null, null, DefaultErrorHandler);
        if (!await SimilarApps.InitAsync(cancellationToken))
            return false;

        VideoUrl = AppModel.VideoUrl;
        VideoThumbUrl = AppModel.VideoThumbUrl;

        // Cleared first so repeated refreshes don't pile up duplicates. Only attachments typed as
        // control panel previews are kept, and their download URI is passed through
        // Util.GetLocalUrl.
        ControlPanelImages.Clear();
        foreach (var attachment in AppModel.Attachments)
        {
            if (attachment.Type == "controlPanelPreview")
                ControlPanelImages.Add(new Attachment(attachment.Name, attachment.Type, Util.GetLocalUrl(attachment.DownloadURI)));
        }

        OnAllPropertiesChanged();
        return true;
    }

}
