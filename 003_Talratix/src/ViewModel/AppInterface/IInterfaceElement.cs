/*
 * Root contract, extended by IPageElement, giving an element's interface kind and static component
 * kind and flags for widget, message or static component.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IInterfaceElement
	{
		InterfaceElement.InterfaceKind InterfaceType { get; }
		InterfaceElement.StaticComponentKind StaticComponentType { get; }

		bool IsWidget { get; }
		bool IsMessage { get; }
		bool IsStaticComponent { get; }
	}

	#pragma warning restore IDE1006
}
