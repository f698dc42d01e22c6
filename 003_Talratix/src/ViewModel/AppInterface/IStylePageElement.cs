/*
 * Editable style settings for a page element: Show flags for each selector, settable primary and
 * secondary colors, style, primary and secondary icons and line weight, the lists of available
 * styles and icons, and a label for each setting.
 */
using System.Collections.Generic;
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IStylePageElement
	{
		bool ShowPrimaryStyleColor { get; }
		bool ShowSecondaryStyleColor { get; }
		bool ShowStyleSelector { get; }
		bool ShowIconSelector { get; }
		bool ShowSecondaryIconSelector { get; }
		bool ShowLineWeightSelector { get; }

		string PrimaryColor { get; set; }
		string SecondaryColor { get; set; }
		StyleHolder SelectedStyle { get; set; }
		List<StyleHolder> Styles { get; }
		string SelectedIcon { get; set; }
		List<string> Icons { get; }
		string SelectedSecondaryIcon { get; set; }
		int LineWeight { get; set; }

		string PrimaryColorLabel { get; }
		string SecondaryColorLabel { get; }
		string StyleLabel { get; }
		string IconLabel { get; }
		string SecondaryIconLabel { get; }
		string LineWeightLabel { get; }
	}
	#pragma warning restore IDE1006
}
