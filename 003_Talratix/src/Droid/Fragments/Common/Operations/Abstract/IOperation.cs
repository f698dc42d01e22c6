/*
 * Describes a menu operation by ids, resources, placement, state and order, and lets callers run
 * it, clear its bindings or add it to an IMenu.
 */
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;

namespace Talratix.Droid.Fragments.Common.Operations.Abstract
{
	internal interface IOperation
	{
		int Id { get; }
		int GroupId { get; }
		int IconResource { get; }
		int TitleResource { get; }
		ShowAsAction ShowAsAction { get; }
		bool IsEnabled { get; }
		bool IsVisible { get; }
		int Order { get; }

		void Execute(Context context, CancellationToken ctoken);
		void ClearBindings();
		IMenuItem AddToMenu(Context context, IMenu menu);
	}
}
