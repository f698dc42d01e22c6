/*
 * Slider widget contract with a min and max range, interval, orientation plus horizontal and
 * vertical flags, primary color, a settable Value, a HandleUpdate hook and a PropertyChanged
 * event.
 */
using Talratix.Model;
using System.ComponentModel;

namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface ISlider :
		 IWidget
	{
		double Max { get; }
		double Min { get; }
		double Interval { get; }
		InterfaceElement.OrientationType Orientation { get; }
		bool IsHorizontal { get; }
		bool IsVertical { get; }
		string PrimaryColor { get; }
		double Value { get; set; }

		void HandleUpdate();

		event PropertyChangedEventHandler PropertyChanged;
	}
	#pragma warning restore IDE1006
}
