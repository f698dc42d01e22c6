/*
 * Where an app came from: none, home, bookmark or studio.
 */
namespace Talratix.Model
{
	internal enum AppOrigin
	{
		None,
		Home,
		Bookmark,
		Studio
	}
}
