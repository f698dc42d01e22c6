/*
 * Shows one studio soft device as a showroom list item with its images, name, publish status and
 * last update date. The author name comes from the caller, and whether the current user shares the
 * device is looked up once at construction.
 */
using System;
using Talratix.Model;

namespace Talratix.ViewModel
{
	internal class StudioDeviceItemViewModel : ShowroomItemViewModel, IListItem
	{
		public StudioSoftDevice model { get; }
		protected override ShowroomItem ItemModel => ShowroomDevice.GetPreview(model, null);
		
		public override string CoverImageUri => model.CoverImageUri;
		public override string IconUri => model.IconUri;
		public override string AuthorDisplayName { get; }
		public override string Title => model.Name;
		public override string ShortDescription => model.ShortDescription;
		
		public bool IsPublished => model.IsPublished;
		public bool HasChanges => model.HasChanges;

		/// <summary>
		/// Studio items report no app or device counts.
		/// </summary>
		public override long NumApps => 0;
		public override long NumDevices => 0 ;
		public override bool IsBookmarked => false;
		public bool SharedByMe {get; }

		public string LastUpdated
		{
			get
			{
				var formatted = Util.ConvertFromCloudTime(model.LastUpdatedAt).ToString(I18N.String(I18N.CommonShortDateStringFormat));
				return I18N.Format(I18N.DcpLastUpdatedLabel, formatted);
			}
		}

		/// <summary>
		/// True only for the exact release status string "production".
		/// </summary>
		public bool IsProduction => model.ReleaseStatus == "production";

		public StudioDeviceItemViewModel(StudioSoftDevice softDevice, string authorName)
		{
			model = softDevice;
			AuthorDisplayName = authorName;
			SharedByMe = AppContext.DataModel.IsSoftDeviceShared(model.Name);
		}
	}
}
