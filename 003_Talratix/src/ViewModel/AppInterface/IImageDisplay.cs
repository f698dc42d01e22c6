/*
 * Widget contract exposing a read-only string Value for an image display.
 */
namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IImageDisplay
	   : IWidget
	{
		string Value { get; }
	}
	#pragma warning restore IDE1006
}
