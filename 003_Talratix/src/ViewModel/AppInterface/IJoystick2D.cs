/*
 * Two-axis joystick widget contract whose HandleUpdate receives integer x and y positions.
 */
namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IJoystick2D
		: IWidget
	{
		void HandleUpdate(int x, int y);
	}
	#pragma warning restore IDE1006
}
