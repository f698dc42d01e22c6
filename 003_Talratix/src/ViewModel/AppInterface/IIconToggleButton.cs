/*
 * Toggle icon button widget with two icons, a settable boolean Value, and InvokeAction.
 */
namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IIconToggleButton
		: IWidget
	{
		string PrimaryIcon { get; }
		string SecondaryIcon { get; }
		bool Value { get; set; }

		void InvokeAction();
	}

	#pragma warning restore IDE1006
}
