/*
 * Gives callers the activity's base CoordinatorLayout from the Android design support library.
 */
using Android.Support.Design.Widget;

namespace Talratix.Droid.Interfaces
{
	internal interface ICoordinatorBasedActivity
	{
		CoordinatorLayout GetBaseLayout();
	}
}
