/*
 * Exposes a variable definition with a settable object Value, an enabled flag and a settable
 * ErrorMessage.
 */
using Talratix.Model;

namespace Talratix.ViewModel
{
	#pragma warning disable IDE1006

	internal interface ISoftPanelValueProvider
	{
		VariableDef VariableDef { get; }
		object Value { get; set; }
		bool IsEnabled { get; }
		object ErrorMessage { get; set; }
	}

	#pragma warning restore IDE1006
}
