/*
 * Sizing contract with integer height and width, ratio lock and link flags, Show flags for each
 * dimension, and setters taking double values.
 */
namespace Talratix.ViewModel.AppInterface
{
	#pragma warning disable IDE1006
	interface ISizeable
	{
		int Height { get; }
		int Width { get; }

		bool RatioLocked { get; }
		bool SizeRatioLinked { get; set; }

		bool ShowHeight { get; }
		bool ShowWidth { get; }

		void SetHeight( double val );
		void SetWidth( double val );
	}
	#pragma warning restore IDE1006
}
