/*
 * Static line page element with a line weight and primary color.
 */
namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IStaticLine
	   : IPageElement
	{
		int LineWeight { get; }
		string PrimaryColor { get; }
	}
	#pragma warning restore IDE1006
}
