/*
 * Like the message dialog receiver, except that a positive result also carries the chosen
 * RadioButtonItem.
 */
namespace Talratix.Droid.Fragments.Dialog
{
	internal interface IRadioButtonDialogResultReceiver
	{
		void OnPositiveResult(RadioButtonItem result, string tag);
		void OnNegativeResult(string tag);
		void OnNeutralResult(string tag);
	}
}
