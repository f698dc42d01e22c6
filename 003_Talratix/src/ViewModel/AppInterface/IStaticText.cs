/*
 * Static text page element exposing read-only text, color, size, weight and vertical and
 * horizontal alignment.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IStaticText
		: IPageElement
	{
		string Text { get; }
		string TextColor { get; }
		int TextSize { get; }
		InterfaceElement.TextWeightType TextWeight { get; }
		InterfaceElement.VertTextAlignment VerticalTextAlignment { get; }
		InterfaceElement.HorizTextAlignment HorizontalTextAlignment { get; }
	}
	#pragma warning restore IDE1006
}
