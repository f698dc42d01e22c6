/*
 * Page element that also reports which widget kind it is.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IWidget 
		: IPageElement
	{
		InterfaceElement.WidgetKind WidgetType { get; }
	}
	#pragma warning restore IDE1006
}
