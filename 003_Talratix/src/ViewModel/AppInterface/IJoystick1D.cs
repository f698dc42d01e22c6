/*
 * Single-axis joystick widget contract with orientation, min, max and snap values, and a
 * HandleUpdate call that receives the position.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface IJoystick1D
		: IWidget
	{
		InterfaceElement.OrientationType Orientation { get; }
		double Max { get; }
		double Min { get; }
		double Snap { get; }

		void HandleUpdate(double pos);
	}
	#pragma warning restore IDE1006
}
