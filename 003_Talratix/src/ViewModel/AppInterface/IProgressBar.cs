/*
 * Progress bar widget contract exposing a read-only min and max range, current Value, style,
 * primary color and line weight.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IProgressBar
		:IWidget
	{
		double Max { get; }
		double Min { get;  }
		ProgressBarElementProperties.Style WidgetStyle { get; }
		double Value { get; }
		string PrimaryColor { get; }
		int LineWeight { get; }
	}
	#pragma warning restore IDE1006
}
