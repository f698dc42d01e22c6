/*
 * Dropdown widget contract with an observable list of choices, a settable selected Value, a text
 * size and a HandleUpdate hook.
 */
using System.Collections.ObjectModel;
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IEnumDropdown
	   : IWidget
	{
		ObservableCollection<object> Values { get; }

		object Value { get; set; }

		int TextSize { get; }

		void HandleUpdate();
	}
	#pragma warning restore IDE1006
}
