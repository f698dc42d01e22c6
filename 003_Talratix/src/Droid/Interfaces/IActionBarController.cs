/*
 * Setters for the action bar's title, home-as-up button and icon, status view, scroll flags and
 * visibility.
 */
using Android.Views;

namespace Talratix.Droid.Interfaces
{
	internal interface IActionBarController
	{
		void SetTitle(string title);
		void SetHomeAsUpEnabled(bool enabled);
		void SetHomeAsUpIcon(int iconId);
		void SetStatusViewEnabled(bool enabled);
		void SetStatusView(View view);
		void SetScrollFlags(int scrollFlags);
		void SetActionBarVisible(bool actionBarVisible);
	}
}
