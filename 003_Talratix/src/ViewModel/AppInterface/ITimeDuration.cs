/*
 * Duration widget contract with settable hour, minute and second fields, a text size and
 * HandleUpdate.
 */
namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface ITimeDuration 
	: IWidget
	{
		int CurrentHour { get; set; }
		int CurrentMinute { get; set; }
		int CurrentSecond { get; set; }
		int TextSize { get; }

		void HandleUpdate();
	}
	#pragma warning restore IDE1006
}
