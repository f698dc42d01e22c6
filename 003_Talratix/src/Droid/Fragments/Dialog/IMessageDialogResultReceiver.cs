/*
 * Receives a message dialog's positive, negative or neutral result, each keyed by tag.
 */
namespace Talratix.Droid.Fragments.Dialog
{
	internal interface IMessageDialogResultReceiver
	{
		void OnPositiveResult(string tag);
		void OnNegativeResult(string tag);
		void OnNeutralResult(string tag);
	}
}
