/*
 * Time selector widget contract with settable hour, minute and period string, a text size and
 * HandleUpdate.
 */
namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface ITimeSelector
		: IWidget
	{
		int CurrentHour { get; set;}
		int CurrentMinute { get; set; }
		string CurrentPeriod { get; set; }
		int TextSize { get; }

		void HandleUpdate();
	}
	#pragma warning restore IDE1006
}
