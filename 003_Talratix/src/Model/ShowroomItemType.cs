/*
 * Showroom entries are apps, devices, or maker-wanted items.
 */
namespace Talratix.Model
{
	internal enum ShowroomItemType
	{
		App,
		Device,
		MakerWanted
	}
}
