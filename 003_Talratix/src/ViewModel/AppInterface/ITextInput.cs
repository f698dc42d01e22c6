/*
 * Text input widget contract with a button label and placeholder, one set of color, weight and
 * size for entered text and another for the widget's own text, a settable Value, and a
 * HandleUpdate hook.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface ITextInput : 
		IWidget
	{
		string ButtonLabel { get; }
		string PlaceholderText { get; }

		string TextEntryColor { get; }
		InterfaceElement.TextWeightType TextEntryWeight { get; }
		int TextEntrySize { get; }

		string PrimaryColor { get; }
		string TextColor { get; }
		int TextSize { get; }
		InterfaceElement.TextWeightType TextWeight { get; }
		string Value { get; set; }

		void HandleUpdate();
	}
	#pragma warning restore IDE1006
}
