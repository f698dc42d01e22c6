/*
 * Anything exposing a long SortOrder to order by.
 */
namespace Talratix.Model
{
	internal interface ISortable
	{
		long SortOrder { get; }
	}
}
