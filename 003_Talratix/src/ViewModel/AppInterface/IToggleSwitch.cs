/*
 * Toggle switch widget contract with a primary color, a settable boolean Value, HandleUpdate and a
 * PropertyChanged event.
 */
using System.ComponentModel;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IToggleSwitch
		: IWidget
	{
		string PrimaryColor { get; }
		bool Value { get; set; }

		void HandleUpdate();

		event PropertyChangedEventHandler PropertyChanged;
	}
	#pragma warning restore IDE1006
}
