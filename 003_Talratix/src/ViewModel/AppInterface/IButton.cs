/*
 * Button widget contract with read-only style, primary and text colors, text, weight and alignment
 * for rendering, plus a parameterless InvokeAction call.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IButton
		: IWidget
	{
		ButtonElementProperties.Style Style { get; }
		string PrimaryColor { get; }
		string TextColor { get; }
		InterfaceElement.TextWeightType TextWeight { get; }
		string Text { get; }
		InterfaceElement.VertTextAlignment VerticalTextAlignment { get; }
		InterfaceElement.HorizTextAlignment HorizontalTextAlignment { get; }

		void InvokeAction();
	}

	#pragma warning restore IDE1006
}
