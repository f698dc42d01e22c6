/*
 * Editable primary text settings for a page element: a label, Show flags for the text and its
 * color, size, weight and alignment, and settable text with those styling values.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006

	interface ITextPageElement
	{
		string TextLabel { get; }

		bool ShowText { get; }
		bool ShowTextColor { get; }
		bool ShowTextSize { get; }
		bool ShowTextWeight { get; }
		bool ShowTextAlignment { get; }

		string Text { get; set; }
		string TextColor { get; set; }
		InterfaceElement.TextWeightType TextWeight { get; set; }
		int TextSize { get; set; }
		InterfaceElement.VertTextAlignment VerticalTextAlignment { get; set; }
		InterfaceElement.HorizTextAlignment HorizontalTextAlignment { get; set; }
	}

	#pragma warning restore IDE1006
}
