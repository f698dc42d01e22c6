/*
 * Widget contract exposing a read-only string Value for a video display.
 */
namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IVideoDisplay
		: IWidget
	{
		string Value { get; }
	}
	#pragma warning restore IDE1006
}
