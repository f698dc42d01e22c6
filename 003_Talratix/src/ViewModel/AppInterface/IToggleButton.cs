/*
 * Toggle button widget contract with content, on and off labels, style, a settable boolean Value
 * and HandleUpdate. It carries three separate text size and weight pairs, for main, secondary and
 * content text, plus primary, secondary, text and secondary text colors and alignment.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IToggleButton
		: IWidget
	{
		string Content { get; }
		string OnLabel { get; }
		string OffLabel { get; }
		int TextSize { get; }
		InterfaceElement.TextWeightType TextWeight { get; }
		int SecondaryTextSize { get; }
		InterfaceElement.TextWeightType SecondaryTextWeight { get; }
		string PrimaryColor { get; }
		string SecondaryColor { get; }
		string TextColor { get; }
		int ContentTextSize { get; }
		InterfaceElement.TextWeightType ContentTextWeight { get; }
		string SecondaryTextColor { get; }
		ToggleButtonElementProperties.Style Style { get; }
		bool Value { get; set; }
		InterfaceElement.VertTextAlignment VerticalTextAlignment { get; }
		InterfaceElement.HorizTextAlignment HorizontalTextAlignment { get; }

		void HandleUpdate();
	}
	#pragma warning restore IDE1006
}
