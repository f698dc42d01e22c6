/*
 * Widget contract for a button shown as an icon, with an invokable action.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IIconButton
	   : IWidget
	{
		string Icon { get; }

		void InvokeAction();
	}
	#pragma warning restore IDE1006
}
