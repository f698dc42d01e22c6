/*
 * Preview toggle with a settable boolean Value, a ShowData flag, and on and off data strings.
 */
namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	internal interface ITogglePreviewControl
	{
		bool Value { get; set; }
		bool ShowData { get; }
		string OnData { get; }
		string OffData { get; }
	}
	#pragma warning restore IDE1006
}
