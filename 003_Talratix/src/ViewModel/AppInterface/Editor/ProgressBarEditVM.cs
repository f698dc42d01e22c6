/*
 * View model for editing a progress bar widget in the layout editor. Style, primary color and line
 * weight are read from and written to the element's progress bar properties, and each change
 * raises a property-changed notification. Picking a style from Styles resizes the element to suit
 * its orientation and then writes the style back. The constructor fixes the preview Value at the
 * middle of the action's value range and selects the Styles entry that matches the stored style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using Talratix.Model;
using static Talratix.Util;
using Style = Talratix.Model.ProgressBarElementProperties.Style;

namespace Talratix.ViewModel.AppInterface.Editor
{
	internal class ProgressBarEditVM : WidgetEditVM, IProgressBar
	{
		private StyleHolder selectedStyle;

		/// <summary>
		/// A horizontal bar may be as short as 10 but keeps its length at 20 or more; WidgetInfo
		/// below applies the same rule with the axes swapped.
		/// </summary>
		protected override double MinHeight => WidgetStyle switch
		{
			Style.Horizontal => 10,
			Style.Vertical => 20,
			Style.Ring => 20,
			_ => 20
		};

		protected override double MinWidth => WidgetStyle switch
		{
			Style.Horizontal => 20,
			Style.Vertical => 10,
			Style.Ring => 20,
			_ => 20
		};

		public override string FriendlyTypeName => WidgetInfo.ProgressBar.DisplayName;

		public override string Description => WidgetInfo.ProgressBar.Description;

		/// <summary>
		/// The explicit cast throws InvalidCastException if the element holds a different
		/// properties type.
		/// </summary>
		private ProgressBarElementProperties CastElementProperties => (ProgressBarElementProperties) element.ElementProperties;

		public double Max => Action.ValueConstraint.Max;
		public double Min => Action.ValueConstraint.Min;

		public Style WidgetStyle
		{
			get => CastElementProperties.WidgetStyle;
			set
			{
				CastElementProperties.WidgetStyle = value;
				OnPropertyChanged(nameof(WidgetStyle));
			}
		}

		public double Value { get; }

		public string PrimaryColor
		{
			get => CastElementProperties.PrimaryColor;
			set
			{
				CastElementProperties.PrimaryColor = value;
				OnPropertyChanged(nameof(PrimaryColor));
			}
		}

		public int LineWeight
		{
			get => CastElementProperties.LineWeight;
			set
			{
				CastElementProperties.LineWeight = value;
				OnPropertyChanged(nameof(LineWeight));
			}
		}

		public bool ShowPrimaryStyleColor => true;
		public bool ShowSecondaryStyleColor => false;
		public bool ShowStyleSelector => true;
		public bool ShowIconSelector => false;
		public bool ShowSecondaryIconSelector => false;

		public string SecondaryColor { get; set; } = "";

		public StyleHolder SelectedStyle
		{
			get => selectedStyle;
			set
			{
				// A null selection is ignored, so the current style and size stay unchanged.
				if (value == null) return;
				var prevStyle = selectedStyle;
				selectedStyle = value;
				// Reselecting the same instance skips resizing but still raises the notification
				// and rewrites WidgetStyle.
				if (!ReferenceEquals(prevStyle, selectedStyle))
				{
					var prevStyleOrientation = (Style)prevStyle.Style;
					var newStyleOrientation = (Style)selectedStyle.Style;
					// Switching between horizontal and vertical swaps the two sides, so a 200 by
					// 20 horizontal bar becomes a 20 by 200 vertical one.
					if ((prevStyleOrientation == Style.Horizontal || prevStyleOrientation == Style.Vertical) &&
					    (newStyleOrientation == Style.Horizontal || newStyleOrientation == Style.Vertical))
					{
						var newWidth = ElementHeight;
						ElementHeight = ElementWidth;
						ElementWidth = newWidth;
					}
					else if (newStyleOrientation == Style.Ring)
					{
						// A ring always gets a 100 by 100 square, whatever its previous size.
						ElementHeight = 100;
						ElementWidth = 100;
					}
					else if (newStyleOrientation == Style.Horizontal)
					{
						ElementWidth = 200;
						ElementHeight = 20;
					}
					else
					{
						ElementWidth = 20;
						ElementHeight = 200;
					}
				}
				
				OnPropertyChanged(nameof(SelectedStyle));
				
				WidgetStyle = (Style)selectedStyle.Style;
			}
		}

		public string SelectedIcon { get; set; }

		public List<string> Icons => null;

		public string SelectedSecondaryIcon { get; set; }

		public string PrimaryColorLabel => I18N.String(I18N.LayoutEditorToolboxColorLabel);

		public string SecondaryColorLabel => "";

		public string StyleLabel => I18N.String(I18N.LayoutEditorToolboxStyleLabel);

		public string IconLabel => "";
		public string SecondaryIconLabel => "";

		/// <summary>
		/// Holds one entry per orientation, which the constructor's lookup depends on.
		/// </summary>
		public List<StyleHolder> Styles { get; } = new List<StyleHolder>
		{
			new StyleHolder
			{
				DisplayName = I18N.String(I18N.LayoutEditorProgressBarStyleHorizontalLabel),
				Style = Style.Horizontal
			},
			new StyleHolder
			{
				DisplayName = I18N.String(I18N.LayoutEditorProgressBarStyleVerticalLabel),
				Style = Style.Vertical
			},
			new StyleHolder
			{
				DisplayName = I18N.String(I18N.LayoutEditorProgressBarStyleRingLabel),
				Style = Style.Ring
			}
		};

		public bool ShowLineWeightSelector => true;

		public string LineWeightLabel => I18N.String(I18N.LayoutEditorLineWeightLabel);

		public ProgressBarEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc) : base(element, action, positionValidationFunc)
		{
			// Value is the midpoint of the range, for example 50 when Min is 0 and Max is 100.
			Value = Min + (Max - Min) / 2;
    		// Single throws InvalidOperationException if the stored style matches no entry in
    		// Styles.
    		selectedStyle = Styles.Single<StyleHolder>(s => (Style)s.Style == WidgetStyle);
		}
	}
}
