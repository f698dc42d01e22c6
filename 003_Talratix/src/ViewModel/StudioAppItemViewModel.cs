/*
 * Shows one studio app as a showroom list item, taking its title, author, images and video from
 * the app model. The constructor records the update time and the device links. It puts up to four
 * links in PreviewDevices and the rest in RemainingDevices. The expand state then decides which
 * count badge and buttons show. DeleteAppAsync removes the app by its title.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Model;

namespace Talratix.ViewModel
{
	internal class StudioAppItemViewModel : ShowroomItemViewModel, IListItem, IDeleteAppInterface
	{
		HomeApp model { get; }
		protected override ShowroomItem ItemModel => ShowroomApp.GetPreview(model);
		readonly long lastUpdatedAt;

		public override string CoverImageUri => model.CoverImageUri;
		public string AuthorUserName => model.Author.Username;
		public override string AuthorDisplayName => model.Author.DisplayName;
		public override string Title => model.Name;
		public override string ShortDescription => model.ShortDescription;
		/// <summary>
		/// Uses the update time captured in the constructor, formatted with the localized short
		/// date format.
		/// </summary>
		public string LastUpdated => Util.ConvertFromCloudTime(lastUpdatedAt).ToString(I18N.String(I18N.CommonShortDateStringFormat));
		public bool HasRemainingDevices => RemainingDevices.Count != 0;

		public int NumDeviceIcons { get; set; }
		/// <summary>
		/// The count badge shows only when there are more than the four devices the preview holds
		/// and the list is collapsed.
		/// </summary>
		public bool ShowNumDeviceIcons => NumDeviceIcons > 4 && !IsExpanded;
		public bool ShowExpandButton => NumDeviceIcons != 0 && !IsExpanded;
		public bool ShowCollapseButton => NumDeviceIcons != 0 && IsExpanded;
		public bool IsPublished => model.Studio.IsPublished;
		public bool HasChanges => model.Studio.HasChanges;

		bool isExpanded = false;
		public bool IsExpanded 
		{
			get => isExpanded;
			set
			{
				isExpanded = value;
				OnPropertyChanged("IsExpanded");
				OnPropertyChanged("ShowExpandButton");
				OnPropertyChanged("ShowCollapseButton");
				// Also raises the three flags that depend on the expand state so their buttons
				// refresh together.
				OnPropertyChanged("ShowNumDeviceIcons");
			}
		}
		public override bool IsBookmarked => false;

		public int ApiVersion { get; }

		public bool IsStudioDefAndPublished => IsPublished;
		
		public string DeleteDialogTitle => I18N.String(I18N.AcrDeleteDialogTitle);
		public string DeleteDialogMessage => I18N.String(I18N.AcrDeleteDialogContent);

		public string UnpublishDialogTitle => I18N.Format(I18N.AcrCantDeletePublishedDialogTitle, Title);
		public string UnpublishDialogMessage => I18N.String(I18N.AcrCantDeletePublishedDialogContent);

		public StudioAppItemViewModel(HomeApp app)
		{
			model = app;
			lastUpdatedAt = app.Studio.UpdatedAt;
			 
			List<HomeDeviceLink> deviceLinks = app.DeviceLinks;
			NumDeviceIcons = deviceLinks.Count;

			this.ApiVersion = app.ApiVersion;

			// For example, six links give a limit of four, so links 0 to 3 go to the preview and
			// links 4 and 5 go to RemainingDevices below.
			int deviceIconsLimit = Math.Min(deviceLinks.Count, 4);
			int ndx = 0;
			while (PreviewDevices.Count < deviceIconsLimit)
			{
                HomeDeviceLink deviceInfo = deviceLinks[ndx++];
				PreviewDevices.Add(new ShowroomDeviceLinkItemViewModel(deviceInfo.SoftDeviceName,deviceInfo.Icon));
			}

			if (NumDeviceIcons > 4)
			{
				ndx = 4;
				while (ndx < deviceLinks.Count)
				{
                    HomeDeviceLink deviceInfo = deviceLinks[ndx++];
					var item = new ShowroomDeviceLinkItemViewModel(deviceInfo.SoftDeviceName, deviceInfo.Icon);
					RemainingDevices.Add(item);
				}
			}
		}

		public async Task<AsyncResult> DeleteAppAsync(CancellationToken ctoken, bool useDefaultErrorHandler = true)
		{
			// The app is identified by its title, which is the model's name, and the result
			// carries an empty message.
			var response = await DataBroker.RemoveAppAsync(Title, DefaultErrorHandler, ctoken);

			return new AsyncResult(response.Succeeded, "");
		}

        public override string VideoUrl => model.VideoUrl;

        public override string VideoThumbUrl => model.VideoThumbUrl;
    }
}
