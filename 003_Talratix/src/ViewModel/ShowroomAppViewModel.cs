/*
 * Summarises a showroom app for list display. The first four linked devices become preview icons,
 * and any links past the fourth go to RemainingDevices. The expand, collapse and count-badge flags
 * are derived from the link count together with IsExpanded.
 */
#nullable enable annotations

namespace Talratix.ViewModel;

using System;

using Serilog;

using Talratix.Cloud;
using Talratix.Model;

class ShowroomAppViewModel : ShowroomItemViewModel
{

    private ShowroomApp AppModel { get; set; }

    bool isExpanded;

    protected override ShowroomItem? ItemModel => AppModel;

    public bool AuthorIsViewer => AuthorUsername == Talratix.AppContext.CurrentUserUsername;

    public String AuthorIconUri => AppModel.Author.IconURI!;

    public bool HasRemainingDevices => RemainingDevices.Count != 0;

    public int NumDeviceIcons { get; set; }
    /// <summary>
    /// Example: with 6 links NumDeviceIcons is 6, so the badge shows while collapsed; with 3 links
    /// it never shows.
    /// </summary>
    public bool ShowNumDeviceIcons => NumDeviceIcons > 4 && !IsExpanded;
    public bool ShowExpandButton => NumDeviceIcons != 0 && !IsExpanded;
    public bool ShowCollapseButton => NumDeviceIcons != 0 && IsExpanded;

    public int ApiVersion => AppModel.ApiVersion;
    public override string? VideoUrl => AppModel.VideoUrl;
    public override string? VideoThumbUrl => AppModel.VideoThumbUrl;
    
    /// <summary>
    /// The setter also notifies the three flags that read IsExpanded, so their bindings update with
    /// it.
    /// </summary>
    public bool IsExpanded
    {
        get { return isExpanded;  }
        set
        {
            isExpanded = value;
            OnPropertyChanged("IsExpanded");
            OnPropertyChanged("ShowExpandButton");
            OnPropertyChanged("ShowCollapseButton");
            OnPropertyChanged("ShowNumDeviceIcons");
        }
    }
    
    public ShowroomAppViewModel(ShowroomApp model)
    {
        AppModel = model;

        var links = AppModel.DeviceLinks;
        NumDeviceIcons = links.Count;

        var iconCount = Math.Min(links.Count, 4);
        var i = 0;
        // Fills PreviewDevices from the start of the link list until it holds min(count, 4) items.
        // With 6 links, links 0–3 land here and links 4–5 go to RemainingDevices below.
        while (PreviewDevices.Count < iconCount)
        {
            var link = links[i++];
            PreviewDevices.Add(new ShowroomDeviceLinkItemViewModel(link.SoftDeviceName, link.SoftDeviceIconURI));
        }

        // The overflow collection is filled only when there are more than four links; otherwise it
        // stays as it was.
        if (NumDeviceIcons > 4)
        {
            i = 4;
            while (i < links.Count)
            {
                var device = new ShowroomDeviceLinkItemViewModel(links[i].SoftDeviceName, links[i].SoftDeviceIconURI);
                RemainingDevices.Add(device);
                i++;
            }
        }
    }
    
}
