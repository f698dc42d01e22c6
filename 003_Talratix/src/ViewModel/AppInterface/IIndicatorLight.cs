/*
 * Indicator light widget contract with a label, primary, secondary and text colors, and text size,
 * weight and vertical and horizontal alignment, all read-only.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IIndicatorLight
		: IWidget
	{
		string Label { get; }
		string PrimaryColor { get; }
		string SecondaryColor { get; }
		string TextColor { get; }
		int TextSize { get; }
		InterfaceElement.TextWeightType TextWeight { get; }
		InterfaceElement.VertTextAlignment VerticalTextAlignment { get; }
		InterfaceElement.HorizTextAlignment HorizontalTextAlignment { get; }
	}
	#pragma warning restore IDE1006
}
