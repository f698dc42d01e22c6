/*
 * Builds a text field with a confirm button, both styled from the view model once at construction.
 * No bindings are made, so the field does not follow later view model changes. Typed text reaches
 * the view model only when the button is pressed; HandleUpdate then runs and the soft keyboard is
 * hidden. The bindings list stays empty, so DisposeAndClearBindings has nothing to detach.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Utils;
using static Talratix.Model.InterfaceElement;
using Talratix.ViewModel.AppInterface.ControlPanel;
using GalaSoft.MvvmLight.Helpers;
using Top.Defaults.Drawabletoolbox;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views
{
	class TextInputView : FrameLayout, IBoundView
	{
		private readonly List<Binding> _bindings = new List<Binding>();

		public TextInputView(Context context, TextInputVM viewModel, int pixelUnit) : base(context)
        {
			var view = LayoutInflater.FromContext(context).Inflate(Resource.Layout.element_text_input, this);
			var editText = view.FindViewById<EditText>(Resource.Id.text_entry);
			var button = view.FindViewById<Button>(Resource.Id.confirm_button);

			// The entry field and the button each take their own weight. A weight with no case
			// throws, so a new weight needs a case in both switches.
			switch (viewModel.TextEntryWeight)
			{
				case TextWeightType.Regular:
					editText.SetTextAppearance(Resource.Style.TalratixBody);
					break;
				case TextWeightType.Bold:
					editText.SetTextAppearance(Resource.Style.TalratixBodyBold);
					break;
				case TextWeightType.Italic:
					editText.SetTextAppearance(Resource.Style.TalratixBodyItalic);
					break;
				case TextWeightType.BoldItalic:
					editText.SetTextAppearance(Resource.Style.TalratixBodyBoldItalic);
					break;
				default:
					throw new System.ArgumentOutOfRangeException();
			}

			editText.TextSize = viewModel.TextEntrySize;
			// ParseColor throws on a string it cannot parse, so TextEntryColor must be a valid
			// color string.
			editText.SetTextColor(Color.ParseColor(viewModel.TextEntryColor));
			// The hint shows the placeholder only while the field is empty.
			editText.Hint = viewModel.PlaceholderText;

			// Builds a rounded button filled with the primary color and a white ripple on touch.
			// Its corner radius scales with pixelUnit, like the other controls.
			button.Background = new DrawableBuilder().Rectangle().Ripple( true ).RippleColor( ( int ) Color.White ).SolidColor((int)Color.ParseColor( viewModel.PrimaryColor ) ).CornerRadius( 6 * pixelUnit ).Build();

			switch (viewModel.TextWeight)
			{
				case TextWeightType.Regular:
					button.SetTextAppearance(Resource.Style.TalratixBody);
					break;
				case TextWeightType.Bold:
					button.SetTextAppearance(Resource.Style.TalratixBodyBold);
					break;
				case TextWeightType.Italic:
					button.SetTextAppearance(Resource.Style.TalratixBodyItalic);
					break;
				case TextWeightType.BoldItalic:
					button.SetTextAppearance(Resource.Style.TalratixBodyBoldItalic);
					break;
				default:
					throw new System.ArgumentOutOfRangeException();
			}

			button.TextSize = viewModel.TextSize;
			button.SetTextColor(Color.ParseColor(viewModel.TextColor));
			button.Text = viewModel.ButtonLabel;

			button.Click += (sender, args) =>
			{
				// Value is assigned before HandleUpdate so the update sees the entered text, which
				// may be empty.
				viewModel.Value = editText.Text;
				viewModel.HandleUpdate();
				// The edit text's window token tells the system which window's keyboard to close.
				UiUtil.HideSoftKeyboard(Context, editText.WindowToken);
			};
        }

		public void DisposeAndClearBindings()
		{
			_bindings.DetatchAndClear();
		}

		public int GetUniqueId()
		{
			return GetHashCode();
		}
    }
}
