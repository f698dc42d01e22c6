/*
 * String display widget contract exposing a DisplayValue together with a prefix, postfix and
 * string Value, plus text color, size, weight and alignment.
 */
using Talratix.Model;
namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IStringDisplay
	   : IWidget
	{
		string DisplayValue { get; }
		string Prefix { get; }
		string Postfix { get; }
		new string Value { get; }
		string TextColor { get; }
		int TextSize { get; }
		InterfaceElement.TextWeightType TextWeight { get; }
		InterfaceElement.VertTextAlignment VerticalTextAlignment { get; }
		InterfaceElement.HorizTextAlignment HorizontalTextAlignment { get; }
	}
	#pragma warning restore IDE1006
}
