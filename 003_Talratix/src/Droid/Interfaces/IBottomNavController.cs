/*
 * Shows or hides the bottom navigation bar through one bool.
 */
namespace Talratix.Droid.Interfaces
{
	internal interface IBottomNavController
	{
		void SetBottomNavigationBarVisibility(bool visibility);
	}
}
