/*
 * Editable secondary text settings for a page element: a label, Show flags for color, size, weight
 * and alignment, and settable secondary text, color, weight, size and vertical and horizontal
 * alignment.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006

	interface ISecondaryTextPageElement
	{
		string SecondaryTextLabel { get; }

		bool ShowSecondaryTextColor { get; }
		bool ShowSecondaryTextSize { get; }
		bool ShowSecondaryTextWeight { get; }
		bool ShowSecondaryTextAlignment { get; }

		string SecondaryText { get; set; }
		string SecondaryTextColor { get; set; }
		InterfaceElement.TextWeightType SecondaryTextWeight { get; set; }
		int SecondaryTextSize { get; set; }
		InterfaceElement.VertTextAlignment SecondaryVerticalTextAlignment { get; set; }
		InterfaceElement.HorizTextAlignment SecondaryHorizontalTextAlignment { get; set; }
	}

	#pragma warning restore IDE1006
}
