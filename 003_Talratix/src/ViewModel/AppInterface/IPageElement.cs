/*
 * Adds placement to an interface element: integer x and y position, width, height and a page
 * number.
 */
namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IPageElement
		: IInterfaceElement
	{
		int XPosition { get; }
		int YPosition { get; }
		int ElementWidth { get; }
		int ElementHeight { get; }
		int PageNumber { get; }
	}
	#pragma warning restore IDE1006
}
