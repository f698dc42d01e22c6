/*
 * Turns the stored local time into a day label (Today, Yesterday or a date) each time Title is
 * read.
 */
using System;

namespace Talratix.ViewModel
{
	internal class ActivityHeaderViewModel : BaseViewModel, IListHeader
	{
		private DateTime localTime;
		public string Title
		{
			get
			{
				return ActivityViewModel.GetDate( localTime );
			}
		}

		public ActivityHeaderViewModel( DateTime localTime )
		{
			this.localTime = localTime;
		}
	}
}
