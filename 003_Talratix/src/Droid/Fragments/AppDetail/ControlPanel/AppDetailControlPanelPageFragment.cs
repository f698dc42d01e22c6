/*
 * Builds one control-panel page as Android views, placing and sizing each element from a page view
 * model on an absolute layout. NewInstance stores the page view model as JSON, plus an app
 * address, in the fragment arguments, and OnCreate rebuilds the view model from them. The view is
 * built in OnCreateView when the view model is already initialized; otherwise OnResume starts a
 * load and builds once it succeeds. CreateView sets the shared pixel unit from the screen width,
 * then adds the background, the static elements and the widgets in that order, converting each
 * element's page units to pixels. Widgets reach the view model through click handlers,
 * checked-change handlers and MvvmLight bindings kept in the inherited Bindings list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.Annotation;
using Android.Util;
using Android.Views;
using Android.Widget;

using Top.Defaults.Drawabletoolbox;

using Com.Bumptech.Glide;

using GalaSoft.MvvmLight.Helpers;

using Talratix.Droid.Fragments.AppDetail.ControlPanel.Views;
using Talratix.Droid.Fragments.AppDetail.ControlPanel.Views.Joysticks;
using Talratix.Droid.Fragments.AppDetail.ControlPanel.Views.VideoDisplay;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;
using Talratix.Model;
using static Talratix.Model.InterfaceElement;
using Talratix.ViewModel;
using Talratix.ViewModel.AppInterface;
using Talratix.ViewModel.AppInterface.ControlPanel;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel
{
    /// <summary>
    /// Also listens for clicks on the page's content layout, so that tapping empty page space hides
    /// the soft keyboard.
    /// </summary>
    class AppDetailControlPanelPageFragment : BaseFragment, View.IOnClickListener
    {
        /// <summary>
        /// Public so other code can refer to this fragment by a fixed tag string.
        /// </summary>
        public const string TAG = "AppDetailControlPanelFragment";

        /// <summary>
        /// Argument keys shared by NewInstance, which writes them, and OnCreate, which reads them
        /// back; both sides must use the same keys.
        /// </summary>
        private const string PageVMJsonKey = "pageVmJson";
        private const string AppAddressKey = "appAddress";

        /// <summary>
        /// Sizes measured in page units, multiplied by _pixelUnit when used; with a pixel unit of
        /// 3, the corner radius becomes 18 px and the icon padding 24 px.
        /// </summary>
        private const int ToggleButtonCornerRadiusUnits = 6;
        private const int IconButtonPaddingUnits = 8;

        /// <summary>
        /// Rebuilt in OnCreate from the JSON in the arguments; every build step reads page size,
        /// colours and elements from it.
        /// </summary>
        private PageVM _viewModel;

        /// <summary>
        /// Screen pixels per page unit, set by CreateView before any view is made. Every Create*
        /// helper and every bound view reads it, so none of them may run before CreateView has
        /// computed it; until then it holds 0.
        /// </summary>
        private int _pixelUnit;

        /// <summary>
        /// Passes the view model as a JSON string because a Bundle carries only simple values, and
        /// arguments survive when Android recreates the fragment. The app address travels beside it
        /// and is resolved again in OnCreate.
        /// </summary>
        public static AppDetailControlPanelPageFragment NewInstance(PageVM pageVm, string appAddress)
        {
            var bundle = new Bundle();
            bundle.PutString(PageVMJsonKey, pageVm.Serialize());
            bundle.PutString(AppAddressKey, appAddress);
            var fragment = new AppDetailControlPanelPageFragment { Arguments = bundle };
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Reads back the two strings that NewInstance stored; the view model is always rebuilt
            // from the JSON captured at creation time, not from a live object.
            var vmJson = Arguments.GetString(PageVMJsonKey);
            var appAddress = Arguments.GetString(AppAddressKey);
            // The app address is turned into the second constructor argument through
            // Mapper.GetCached, so the lookup happens again each time the fragment is created.
            _viewModel = new PageVM(vmJson, Mapper.GetCached(appAddress));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The inflated page starts without element views; they are added only by CreateView.
            var view = WrapView(inflater, container, Resource.Layout.FragmentAppDetailControlPanelPager);

            // Builds right away when the view model is already usable; otherwise an empty page is
            // returned and OnResume starts loading.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Only an uninitialized view model triggers a load, so a resume after a successful
            // build does nothing here.
            if (!IsViewModelInitialized(_viewModel))
            {
                // kick off a load
                BeginLoadingAsync().FireAndForget();
            }
        }

        /// <summary>
        /// Awaits view-model initialization and builds the page only when it reports success; a
        /// false result leaves the page empty.
        /// </summary>
        private async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                // The view can be gone by the time the await finishes, for example after the
                // fragment's view is destroyed, so building is skipped when View is null.
                if (View != null)
                {
                    CreateView(View);
                }
            }
        }

        /// <summary>
        /// Builds every child view from the view model. Steps run in a fixed order: pixel unit
        /// first, since all sizes depend on it, then background, then static elements, then
        /// widgets, so that later views draw on top of earlier ones in the absolute layout.
        /// </summary>
        private void CreateView(View view)
        {
            var metrics = new DisplayMetrics();
            Activity.WindowManager.DefaultDisplay.GetMetrics(metrics);
            // Integer division maps page units to pixels: a 1080 px wide screen and a PageWidth of
            // 360 give a pixel unit of 3. A PageWidth wider than the screen in pixels gives 0 and
            // collapses every size to nothing, and a PageWidth of 0 throws DivideByZeroException.
            _pixelUnit = metrics.WidthPixels / _viewModel.PageWidth;

            var abslayout = view.FindViewById<AbsoluteLayout>(Resource.Id.content_layout);
            // Registers this fragment's OnClick on the content layout so taps on empty page space
            // hide the keyboard.
            abslayout.SetOnClickListener(this);
            var p = abslayout.LayoutParameters;
            // Height is set explicitly from the page height so the layout matches the scaled page;
            // with PageHeight 600 and a unit of 3 it is 1800 px.
            p.Height = _viewModel.PageHeight * _pixelUnit;
            abslayout.LayoutParameters = p;

            // A background image takes precedence over a background colour; when an image URI is
            // present, BackgroundColor is not read at all.
            if (_viewModel.BackgroundImageUri != null)
            {
                // The image view covers the whole page at the top-left corner and is added first,
                // so it lies beneath every element.
                var backgroundView = new ImageView(Context)
                {
                    LayoutParameters = new AbsoluteLayout.LayoutParams(
                        _viewModel.PageWidth * _pixelUnit,
                        _viewModel.PageHeight * _pixelUnit,
                        0 * _pixelUnit, 0),
                };

                // Loading the image into the view is left to BindingHelpers.ApplyIconUrl, with no
                // further argument beyond the URI.
                BindingHelpers.ApplyIconUrl(backgroundView, Context,
                    _viewModel.BackgroundImageUri, null);

                abslayout.AddView(backgroundView);
            }
            else
            {
                // Without an image, an empty view still spans the full page, taking the first
                // child slot that the image view would otherwise have.
                abslayout.AddView(
                    new View(Context)
                    {
                        LayoutParameters = new AbsoluteLayout.LayoutParams(
                            _viewModel.PageWidth * _pixelUnit,
                            _viewModel.PageHeight * _pixelUnit,
                            0 * _pixelUnit, 0),
                    });

                // BackgroundColor must be a colour string that Color.ParseColor accepts, such as
                // "#RRGGBB"; other strings make the parse throw.
                abslayout.Background = new ColorDrawable(Color.ParseColor(_viewModel.BackgroundColor));
            }

            // add static controls first
            foreach (var element in _viewModel.InterfaceElements
                         .Where(element => element.IsStaticComponent))
            {
                // Position and size are both page units times the pixel unit; an element at (10,
                // 20) sized 50x30 with a unit of 3 lands at (30, 60) sized 150x90.
                var layoutParams = new AbsoluteLayout.LayoutParams(element.ElementWidth * _pixelUnit,
                    element.ElementHeight * _pixelUnit,
                    element.XPosition * _pixelUnit, element.YPosition * _pixelUnit);

                View childView = null;

                // The cast in each case relies on StaticComponentType matching the element's
                // runtime type; a mismatch throws InvalidCastException. Kind None adds an empty
                // placeholder view, the four listed kinds add nothing, and any unknown kind
                // throws.
                switch (element.StaticComponentType)
                {
                    case Model.InterfaceElement.StaticComponentKind.None:
                        childView = new View(Context);
                        break;
                    case Model.InterfaceElement.StaticComponentKind.StaticText:
                        childView = CreateStaticTextView((StaticTextVM) element);
                        break;
                    case Model.InterfaceElement.StaticComponentKind.StaticLine:
                        childView = CreateStaticLineView((StaticLineVM) element);
                        break;
                    case Model.InterfaceElement.StaticComponentKind.StaticRectangle:
                        childView = CreateStaticRectangleView((StaticRectangleVM) element);
                        break;
                    case Model.InterfaceElement.StaticComponentKind.ExpandableText:
                    case Model.InterfaceElement.StaticComponentKind.StaticCircle:
                    case Model.InterfaceElement.StaticComponentKind.StaticIcon:
                    case Model.InterfaceElement.StaticComponentKind.PageBackground:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Skipped kinds leave childView null, so they take no space in the layout.
                if (childView != null)
                {
                    childView.LayoutParameters = layoutParams;
                    abslayout.AddView(childView);
                }
            }

            // now do widgets
            foreach (var element in _viewModel.InterfaceElements.Where(element => element.IsWidget))
            {
                // Widgets come from the same element list, filtered by IsWidget, and each one must
                // implement IWidget for this cast to succeed.
                var widget = (IWidget) element;
                View childView = null;
                // Only the 2D joystick changes scaleFactor, to 1.5. For a 40x40 element at (100,
                // 50) with a unit of 3, the view becomes 180x180 placed at (270, 120): the box
                // grows by 60 px and moves back by 30 px on each axis, so its centre stays at
                // (360, 210). With a factor of 1.0 the offset is 0 and the box matches the
                // element.
                var scaleFactor = 1.0;
                AbsoluteLayout.LayoutParams layoutParams;

                // Kinds built by custom view classes receive the pixel unit and are handed to
                // AddBoundView; the two joysticks are built without either. The kinds built by
                // helpers wire up their own handlers and bindings. Kind None adds a placeholder,
                // the three listed kinds add nothing, and any unknown kind throws.
                switch (widget.WidgetType)
                {
                    case WidgetKind.None:
                        childView = new View(Context);
                        break;
                    case WidgetKind.ToggleButton:
                        childView = CreateToggleButtonView((ToggleButtonVM) element);
                        break;
                    case WidgetKind.ToggleSwitch:
                        var toggleSwitch = new ToggleSwitchView(Context, (ToggleSwitchVM) element, _pixelUnit);
                        AddBoundView(toggleSwitch);
                        childView = toggleSwitch;
                        break;
                    case WidgetKind.IconToggleButton:
                        childView = CreateIconToggleButtonView((IconToggleButtonVM) element);
                        break;
                    case WidgetKind.Button:
                        childView = CreateButtonView((ButtonVM) element);
                        break;
                    case WidgetKind.IconButton:
                        childView = CreateIconButtonView((IconButtonVM) element);
                        break;
                    case WidgetKind.NumericSlider:
                        var sliderView = new SliderView(Context, (SliderVM) element, _pixelUnit);
                        AddBoundView(sliderView);
                        childView = sliderView;
                        break;
                    case WidgetKind.EnumDropdown:
                        var enumDropdown = new EnumDropdownView(Context, (EnumDropdownVM) element, _pixelUnit);
                        AddBoundView(enumDropdown);
                        childView = enumDropdown;
                        break;
                    case WidgetKind.TimeDuration:
                        var durationTimeView = new DurationPickerView(Context, (TimeDurationVM) element, _pixelUnit);
                        AddBoundView(durationTimeView);
                        childView = durationTimeView;
                        break;
                    case WidgetKind.TimeSelection:
                        var timePickerView = new TimePickerView(Context, (TimeSelectorVM) element, _pixelUnit);
                        AddBoundView(timePickerView);
                        childView = timePickerView;
                        break;
                    case WidgetKind.JoyStick2D:
                        scaleFactor = 1.5;
                        childView = new TwoDJoystickView(Context, (Joystick2DVM) element);
                        break;
                    case WidgetKind.JoyStick1D:
                        childView = new OneDJoystickView(Context, (Joystick1DVM) element);
                        break;
                    case WidgetKind.TextInput:
                        var textInputView = new TextInputView(Context, (TextInputVM) element, _pixelUnit);
                        AddBoundView(textInputView);
                        childView = textInputView;
                        break;
                    case WidgetKind.StringDisplay:
                        childView = CreateTextDisplayView((StringDisplayVM) element);
                        break;
                    case WidgetKind.IndicatorLight:
                        var indicatorLightView = new IndicatorLightView(Context, (IndicatorLightVM) element, _pixelUnit);
                        AddBoundView(indicatorLightView);
                        childView = indicatorLightView;
                        break;
                    case WidgetKind.ProgressBar:
                        var progressBarView = new ProgressBarView(Context, (ProgressBarVM) element, _pixelUnit);
                        AddBoundView(progressBarView);
                        childView = progressBarView;
                        break;
                    case WidgetKind.VideoDisplay:
                        childView = CreateVideoDisplayView((VideoDisplayVM) element);
                        break;
                    case WidgetKind.ImageDisplay:
                        childView = CreateImageDisplay((ImageDisplayVM) element);
                        break;

                    case WidgetKind.ColorSelector:
                    case WidgetKind.EnumWheel:
                    case WidgetKind.MultiStateIndicator:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // to scale the view, we create room for it to take up the full scale factor that is applied, and
                // then reduce the size of its containing absolute layout. here we re-center the view after scaling
                layoutParams = new AbsoluteLayout.LayoutParams(
                    (int) (element.ElementWidth * _pixelUnit * scaleFactor),
                    (int) (element.ElementHeight * _pixelUnit * scaleFactor),
                    (element.XPosition * _pixelUnit) -
                    (int) (element.ElementWidth * _pixelUnit * (scaleFactor - 1) / 2.0),
                    (element.YPosition * _pixelUnit) - (int) (element.ElementHeight *
                                                              _pixelUnit * (scaleFactor - 1) / 2.0));

                // Widget kinds that build no view are skipped here, so their computed layout
                // parameters go unused.
                if (childView != null)
                {
                    childView.LayoutParameters = layoutParams;
                    abslayout.AddView(childView);
                }
            }
        }

        /// <summary>
        /// Builds a fixed, unbound label; its text is set once from the view model and never
        /// updated.
        /// </summary>
        private TextView CreateStaticTextView(StaticTextVM element)
        {
            var textView = new TextView(Context)
            {
                Text = element.Text,
            };

            // The text appearance is applied before size and colour because applying a style
            // resets those attributes; reversing the order would let the style override the
            // element's settings. Any weight outside the four listed throws.
            switch (element.TextWeight)
            {
                case TextWeightType.Regular:
                    textView.SetTextAppearance(Resource.Style.CpTextPanelRegular);
                    break;
                case TextWeightType.Bold:
                    textView.SetTextAppearance(Resource.Style.CpTextPanelBold);
                    break;
                case TextWeightType.Italic:
                    textView.SetTextAppearance(Resource.Style.CpTextPanelItalic);
                    break;
                case TextWeightType.BoldItalic:
                    textView.SetTextAppearance(Resource.Style.CpTextPanelBoldItalic);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            textView.Gravity = GetGravity(element.HorizontalTextAlignment, element.VerticalTextAlignment);
            // The TextView.TextSize setter takes scaled-pixel units, so text size follows the
            // element's value and the system font scale rather than _pixelUnit.
            textView.TextSize = element.TextSize;
            textView.SetTextColor(Color.ParseColor(element.TextColor));

            return textView;
        }

        /// <summary>
        /// A line is a view filled with PrimaryColor; its thickness and length come only from the
        /// layout parameters that the caller assigns.
        /// </summary>
        private View CreateStaticLineView(StaticLineVM element)
        {
            var line = new View(Context);
            line.SetBackgroundColor(Color.ParseColor(element.PrimaryColor));

            return line;
        }

        /// <summary>
        /// Draws only an outline in PrimaryColor, with no fill set; the stroke width scales with
        /// the page, so a LineWeight of 2 and a unit of 3 give a 6 px border.
        /// </summary>
        private View CreateStaticRectangleView(StaticRectangleVM element)
        {
            var rectView = new View(Context);
            var background = new DrawableBuilder()
                .Rectangle()
                .StrokeColor((int) Color.ParseColor(element.PrimaryColor))
                .StrokeWidth(element.LineWeight * _pixelUnit)
                .Build();

            rectView.Background = background;

            return rectView;
        }

        /// <summary>
        /// Builds a two-way toggle. User taps write Value back and call HandleUpdate, a binding
        /// pushes Value into the button's checked state, and a second binding reapplies text
        /// styling each time Value changes.
        /// </summary>
        private ToggleButton CreateToggleButtonView(ToggleButtonVM element)
        {
            var toggleButtonView = new ToggleButton(Context);

            // State lists match their first fitting entry; a negative attribute means the state is
            // absent. Here the unchecked state takes PrimaryColor and the checked state
            // SecondaryColor, and the text colours follow the same pairing.
            int[][] states =
            {
                new[] {-global::Android.Resource.Attribute.StateChecked},
                new[] {global::Android.Resource.Attribute.StateChecked},
            };
            int[] colors = {Color.ParseColor(element.PrimaryColor), Color.ParseColor(element.SecondaryColor)};
            var rippleColor = new ColorStateList(states, colors);
            Drawable background;

            // Rectangle gets rounded corners of 6 page units; Circle is drawn as an oval that
            // fills the button's bounds. Any other style throws.
            switch (element.Style)
            {
                case ToggleButtonElementProperties.Style.Rectangle:
                    background = new DrawableBuilder()
                        .Rectangle()
                        .Ripple(true)
                        .RippleColor((int) Color.White)
                        .SolidColorStateList(rippleColor)
                        .CornerRadius((int) (ToggleButtonCornerRadiusUnits * _pixelUnit))
                        .Build();
                    break;
                case ToggleButtonElementProperties.Style.Circle:
                    background = new DrawableBuilder()
                        .Oval()
                        .Ripple(true)
                        .RippleColor((int) Color.White)
                        .SolidColorStateList(rippleColor)
                        .Build();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            toggleButtonView.Background = background;
            int[] textColors = {Color.ParseColor(element.TextColor), Color.ParseColor(element.SecondaryTextColor)};


            // Each change of the checked state, from a tap or from code, is copied into the view
            // model, and HandleUpdate is called afterwards.
            toggleButtonView.CheckedChange += (sender, args) =>
            {
                element.Value = args.IsChecked;
                element.HandleUpdate();
            };
            // One-way binding from the view model: a change in Value sets the button's Checked
            // property.
            Bindings.Add(element.SetBinding(() => element.Value, toggleButtonView, () => toggleButtonView.Checked));
            // Runs on every change of Value and restyles the button from the content text
            // properties. Text appearance is applied first because it resets size and colour,
            // which are set after it.
            Bindings.Add(element.SetBinding(() => element.Value).WhenSourceChanges(
                () =>
                {
                    switch (element.ContentTextWeight)
                    {
                        case TextWeightType.Regular:
                            toggleButtonView.SetTextAppearance(Resource.Style.CpTextPanelRegular);
                            break;
                        case TextWeightType.Bold:
                            toggleButtonView.SetTextAppearance(Resource.Style.CpTextPanelBold);
                            break;
                        case TextWeightType.Italic:
                            toggleButtonView.SetTextAppearance(Resource.Style.CpTextPanelItalic);
                            break;
                        case TextWeightType.BoldItalic:
                            toggleButtonView.SetTextAppearance(Resource.Style.CpTextPanelBoldItalic);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    toggleButtonView.TextSize = element.ContentTextSize;
                    // The unchecked state takes TextColor and the checked state takes
                    // SecondaryTextColor, in the same order as the states array.
                    toggleButtonView.SetTextColor(new ColorStateList(states, textColors));
                    toggleButtonView.Gravity = GetGravity(element.HorizontalTextAlignment, element.VerticalTextAlignment);
                }));

            // ToggleButton replaces its text with TextOn or TextOff when its checked state
            // changes, so Content is shown only until the next change.
            toggleButtonView.TextOn = element.OnLabel;
            toggleButtonView.TextOff = element.OffLabel;
            toggleButtonView.Text = element.Content;

            return toggleButtonView;
        }

        /// <summary>
        /// Tapping only calls InvokeAction; the icon changes only when the view model's Value
        /// changes through the binding below, not directly from the tap.
        /// </summary>
        private ImageButton CreateIconToggleButtonView(IconToggleButtonVM element)
        {
            var imageButtonView = new ImageButton(Context);

            // A transparent circle with a one-unit border in a resource colour, shared in style
            // with the plain icon button.
            var background = new DrawableBuilder()
                .Oval()
                .Ripple(true)
                .RippleColor((int) Color.White)
                .SolidColor((int) Color.Transparent)
                .StrokeColor(Context.GetColor(Resource.Color.cpToggleButtonCircleBorderColor))
                .StrokeWidth(_pixelUnit)
                .Build();

            imageButtonView.Background = background;

            imageButtonView.SetScaleType(ImageView.ScaleType.FitCenter);
            // Equal padding of eight page units on each side shrinks the area the icon is fitted
            // into, for example 24 px per side at a unit of 3.
            var padding = IconButtonPaddingUnits * _pixelUnit;
            imageButtonView.SetPadding(padding, padding, padding, padding);

            imageButtonView.Click += (sender, args) =>
            {
                element.InvokeAction();
            };

            // Shows PrimaryIcon when Value is true and SecondaryIcon when it is false,
            // re-evaluated on every change of Value.
            Bindings.Add(element.SetBinding(() => element.Value).WhenSourceChanges(() =>
            {
                var iconName = element.Value ? element.PrimaryIcon : element.SecondaryIcon;
                imageButtonView.SetImageResource(GetIconResourceIdFromName(iconName));
            }));

            return imageButtonView;
        }

        /// <summary>
        /// Builds a one-shot action button styled from the view model; nothing here binds it, so
        /// text and colours are fixed at build time.
        /// </summary>
        private Button CreateButtonView(ButtonVM element)
        {
            var buttonView = new Button(Context);

            Drawable background;
            // Same shape rules as the toggle button, but with a single solid PrimaryColor fill
            // instead of a per-state colour list; an unknown style throws.
            switch (element.Style)
            {
                case ButtonElementProperties.Style.Rectangle:
                    background = new DrawableBuilder()
                        .Rectangle()
                        .Ripple(true)
                        .RippleColor((int) Color.White)
                        .SolidColor((int) Color.ParseColor(element.PrimaryColor))
                        .CornerRadius((int) (ToggleButtonCornerRadiusUnits * _pixelUnit))
                        .Build();
                    break;
                case ButtonElementProperties.Style.Circle:
                    background = new DrawableBuilder()
                        .Oval()
                        .Ripple(true)
                        .RippleColor((int) Color.White)
                        .SolidColor((int) Color.ParseColor(element.PrimaryColor))
                        .Build();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            buttonView.Background = background;

            // Style first, then size and colour, because applying the text appearance would
            // otherwise override them.
            switch (element.TextWeight)
            {
                case TextWeightType.Regular:
                    buttonView.SetTextAppearance(Resource.Style.CpTextPanelRegular);
                    break;
                case TextWeightType.Bold:
                    buttonView.SetTextAppearance(Resource.Style.CpTextPanelBold);
                    break;
                case TextWeightType.Italic:
                    buttonView.SetTextAppearance(Resource.Style.CpTextPanelItalic);
                    break;
                case TextWeightType.BoldItalic:
                    buttonView.SetTextAppearance(Resource.Style.CpTextPanelBoldItalic);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            buttonView.TextSize = element.TextSize;
            buttonView.SetTextColor(Color.ParseColor(element.TextColor));
            buttonView.Text = element.Text;

            // Each tap calls InvokeAction on the view model and nothing more.
            buttonView.Click += (sender, args) =>
            {
                element.InvokeAction();
            };
            buttonView.Gravity = GetGravity(element.HorizontalTextAlignment, element.VerticalTextAlignment);

            return buttonView;
        }

        /// <summary>
        /// Like the icon toggle button but with one fixed icon, set once from element.Icon and
        /// never rebound.
        /// </summary>
        private ImageButton CreateIconButtonView(IconButtonVM element)
        {
            var buttonView = new ImageButton(Context);

            var background = new DrawableBuilder()
                .Oval()
                .SolidColor((int) Color.Transparent)
                .Ripple(true)
                .RippleColor((int) Color.White)
                .StrokeColor(Context.GetColor(Resource.Color.cpToggleButtonCircleBorderColor))
                .StrokeWidth(_pixelUnit)
                .Build();

            buttonView.Background = background;
            buttonView.SetScaleType(ImageView.ScaleType.FitCenter);
            var padding = IconButtonPaddingUnits * _pixelUnit;
            buttonView.SetPadding(padding, padding, padding, padding);

            buttonView.SetImageResource(GetIconResourceIdFromName(element.Icon));
            buttonView.Click += (sender, args) =>
            {
                element.InvokeAction();
            };

            return buttonView;
        }

        /// <summary>
        /// Shows an image from the URL held in Value, reloaded through BindingHelpers.ApplyIconUrl
        /// every time Value changes; FitCenter keeps the whole image visible inside the element's
        /// box.
        /// </summary>
        private ImageView CreateImageDisplay(ImageDisplayVM element)
        {
            var imageView = new ImageView(Context)
            {
                Background = new DrawableBuilder()
                    .Rectangle()
                    .SolidColor((int) Color.Transparent)
                    .Build()
            };
            imageView.SetScaleType(ImageView.ScaleType.FitCenter);

            Bindings.Add(element.SetBinding(() => element.Value).WhenSourceChanges(() =>
            {
                // Unlike the page background call, this one also passes Resource.Drawable.image as
                // an extra argument.
                BindingHelpers.ApplyIconUrl(imageView, Context, element.Value, null, Resource.Drawable.image);
            }));

            return imageView;
        }

        /// <summary>
        /// Builds a read-only text display that updates whenever the view model's Value changes.
        /// </summary>
        private TextView CreateTextDisplayView(StringDisplayVM element)
        {
            var textView = new TextView(Context);
            switch (element.TextWeight)
            {
                case TextWeightType.Regular:
                    textView.SetTextAppearance(Resource.Style.CpTextPanelRegular);
                    break;
                case TextWeightType.Bold:
                    textView.SetTextAppearance(Resource.Style.CpTextPanelBold);
                    break;
                case TextWeightType.Italic:
                    textView.SetTextAppearance(Resource.Style.CpTextPanelItalic);
                    break;
                case TextWeightType.BoldItalic:
                    textView.SetTextAppearance(Resource.Style.CpTextPanelBoldItalic);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Allows wrapping onto several lines, so long values grow downward inside the fixed
            // box instead of staying on one line.
            textView.SetSingleLine(false);
            textView.TextSize = element.TextSize;
            textView.SetTextColor(Color.ParseColor(element.TextColor));

            // The trigger is a change of Value, but the text shown is DisplayValue, so
            // DisplayValue must already reflect the new Value when the change is raised.
            Bindings.Add(element.SetBinding(() => element.Value).WhenSourceChanges(() =>
            {
                textView.Text = element.DisplayValue;
            }));

            textView.Gravity = GetGravity(element.HorizontalTextAlignment, element.VerticalTextAlignment);

            return textView;
        }

        /// <summary>
        /// Initialize is called before the view model is assigned; the view is not passed to
        /// AddBoundView and adds no bindings here.
        /// </summary>
        private View CreateVideoDisplayView(VideoDisplayVM element)
        {
            var videoComponent = new VideoDisplayView(Context);
            videoComponent.Initialize();

            videoComponent.ViewModel = element;

            return videoComponent;
        }

        /// <summary>
        /// Combines one horizontal and one vertical flag with a bitwise OR; Center with Bottom, for
        /// example, gives CenterHorizontal | Bottom. It is public and static, so other views can
        /// share it, and any alignment value outside the three listed on either axis throws.
        /// </summary>
        public static GravityFlags GetGravity(Model.InterfaceElement.HorizTextAlignment horizontalTextAlignment,
            Model.InterfaceElement.VertTextAlignment verticalTextAlignment)
        {
            GravityFlags hFlag;
            switch (horizontalTextAlignment)
            {
                case Model.InterfaceElement.HorizTextAlignment.Left:
                    hFlag = GravityFlags.Left;
                    break;
                case Model.InterfaceElement.HorizTextAlignment.Center:
                    hFlag = GravityFlags.CenterHorizontal;
                    break;
                case Model.InterfaceElement.HorizTextAlignment.Right:
                    hFlag = GravityFlags.Right;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch (verticalTextAlignment)
            {
                case Model.InterfaceElement.VertTextAlignment.Top:
                    hFlag |= GravityFlags.Top;
                    break;
                case Model.InterfaceElement.VertTextAlignment.Center:
                    hFlag |= GravityFlags.CenterVertical;
                    break;
                case Model.InterfaceElement.VertTextAlignment.Bottom:
                    hFlag |= GravityFlags.Bottom;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return hFlag;
        }

        /// <summary>
        /// Maps an icon name from the view model to a drawable resource id by exact, case-sensitive
        /// string match, so every icon offered by a page needs a case here.
        /// </summary>
        private int GetIconResourceIdFromName(string iconName)
        {
            switch (iconName)
            {
                case "cp-icon-add":
                    return Resource.Drawable.cp_icon_add;
                case "cp-icon-apps":
                    return Resource.Drawable.cp_icon_apps;
                case "cp-icon-arrow-back-ios":
                    return Resource.Drawable.cp_icon_arrow_back_ios;
                case "cp-icon-arrow-down-left":
                    return Resource.Drawable.cp_icon_arrow_down_left;
                case "cp-icon-arrow-down-right":
                    return Resource.Drawable.cp_icon_arrow_down_right;
                case "cp-icon-arrow-forward-ios":
                    return Resource.Drawable.cp_icon_arrow_forward_ios;
                case "cp-icon-arrow-large-back":
                    return Resource.Drawable.cp_icon_arrow_large_back;
                case "cp-icon-arrow-large-down":
                    return Resource.Drawable.cp_icon_arrow_large_down;
                case "cp-icon-arrow-large-forward":
                    return Resource.Drawable.cp_icon_arrow_large_forward;
                case "cp-icon-arrow-small-down":
                    return Resource.Drawable.cp_icon_arrow_small_down;
                case "cp-icon-arrow-small-left":
                    return Resource.Drawable.cp_icon_arrow_small_left;
                case "cp-icon-arrow-small-right":
                    return Resource.Drawable.cp_icon_arrow_small_right;
                case "cp-icon-arrow-small-up":
                    return Resource.Drawable.cp_icon_arrow_small_up;
                case "cp-icon-arrow-up-left":
                    return Resource.Drawable.cp_icon_arrow_up_left;
                case "cp-icon-arrow-up-right":
                    return Resource.Drawable.cp_icon_arrow_up_right;
                case "cp-icon-arrow-upward":
                    return Resource.Drawable.cp_icon_arrow_upward;
                case "cp-icon-attachment":
                    return Resource.Drawable.cp_icon_attachment;
                case "cp-icon-bookmark":
                    return Resource.Drawable.cp_icon_bookmark;
                case "cp-icon-camera":
                    return Resource.Drawable.cp_icon_camera;
                case "cp-icon-chat-bubble-outline":
                    return Resource.Drawable.cp_icon_chat_bubble_outline;
                case "cp-icon-check":
                    return Resource.Drawable.cp_icon_check;
                case "cp-icon-clear":
                    return Resource.Drawable.cp_icon_clear;
                case "cp-icon-cloud":
                    return Resource.Drawable.cp_icon_cloud;
                case "cp-icon-create":
                    return Resource.Drawable.cp_icon_create;
                case "cp-icon-crop":
                    return Resource.Drawable.cp_icon_crop;
                case "cp-icon-fast-forward":
                    return Resource.Drawable.cp_icon_fast_forward;
                case "cp-icon-fast-rewind":
                    return Resource.Drawable.cp_icon_fast_rewind;
                case "cp-icon-favorite":
                    return Resource.Drawable.cp_icon_favorite;
                case "cp-icon-folder":
                    return Resource.Drawable.cp_icon_folder;
                case "cp-icon-forward-5":
                    return Resource.Drawable.cp_icon_forward_5;
                case "cp-icon-fullscreen":
                    return Resource.Drawable.cp_icon_fullscreen;
                case "cp-icon-link":
                    return Resource.Drawable.cp_icon_link;
                case "cp-icon-location":
                    return Resource.Drawable.cp_icon_location;
                case "cp-icon-mail":
                    return Resource.Drawable.cp_icon_mail;
                case "cp-icon-menu":
                    return Resource.Drawable.cp_icon_menu;
                case "cp-icon-mic":
                    return Resource.Drawable.cp_icon_mic;
                case "cp-icon-mic-off":
                    return Resource.Drawable.cp_icon_mic_off;
                case "cp-icon-mood-bad":
                    return Resource.Drawable.cp_icon_mood_bad;
                case "cp-icon-mood-good":
                    return Resource.Drawable.cp_icon_mood_good;
                case "cp-icon-more-horiz":
                    return Resource.Drawable.cp_icon_more_horiz;
                case "cp-icon-more-vert":
                    return Resource.Drawable.cp_icon_more_vert;
                case "cp-icon-my-location":
                    return Resource.Drawable.cp_icon_my_location;
                case "cp-icon-notifications":
                    return Resource.Drawable.cp_icon_notifications;
                case "cp-icon-notifications_off":
                    return Resource.Drawable.cp_icon_notifications_off;
                case "cp-icon-person":
                    return Resource.Drawable.cp_icon_person;
                case "cp-icon-person-add":
                    return Resource.Drawable.cp_icon_person_add;
                case "cp-icon-personal-video":
                    return Resource.Drawable.cp_icon_personal_video;
                case "cp-icon-photo":
                    return Resource.Drawable.cp_icon_photo;
                case "cp-icon-play-arrow":
                    return Resource.Drawable.cp_icon_play_arrow;
                case "cp-icon-portrait":
                    return Resource.Drawable.cp_icon_portrait;
                case "cp-icon-power-settings":
                    return Resource.Drawable.cp_icon_power_settings;
                case "cp-icon-refresh":
                    return Resource.Drawable.cp_icon_refresh;
                case "cp-icon-replay-5":
                    return Resource.Drawable.cp_icon_replay_5;
                case "cp-icon-save":
                    return Resource.Drawable.cp_icon_save;
                case "cp-icon-schedule":
                    return Resource.Drawable.cp_icon_schedule;
                case "cp-icon-search":
                    return Resource.Drawable.cp_icon_search;
                case "cp-icon-send":
                    return Resource.Drawable.cp_icon_send;
                case "cp-icon-settings":
                    return Resource.Drawable.cp_icon_settings;
                case "cp-icon-share":
                    return Resource.Drawable.cp_icon_share;
                case "cp-icon-skip-next":
                    return Resource.Drawable.cp_icon_skip_next;
                case "cp-icon-skip-previous":
                    return Resource.Drawable.cp_icon_skip_previous;
                case "cp-icon-star":
                    return Resource.Drawable.cp_icon_star;
                case "cp-icon-star-border":
                    return Resource.Drawable.cp_icon_star_border;
                case "cp-icon-stop":
                    return Resource.Drawable.cp_icon_stop;
                case "cp-icon-sync":
                    return Resource.Drawable.cp_icon_sync;
                case "cp-icon-thumb-down":
                    return Resource.Drawable.cp_icon_thumb_down;
                case "cp-icon-thumb-up":
                    return Resource.Drawable.cp_icon_thumb_up;
                case "cp-icon-timer":
                    return Resource.Drawable.cp_icon_timer;
                case "cp-icon-timer-off":
                    return Resource.Drawable.cp_icon_timer_off;
                case "cp-icon-visibility":
                    return Resource.Drawable.cp_icon_visibility;
                case "cp-icon-visibility-off":
                    return Resource.Drawable.cp_icon_visibility_off;
                case "cp-icon-wifi":
                    return Resource.Drawable.cp_icon_wifi;
                case "cp-icon-world":
                    return Resource.Drawable.cp_icon_world;
                case "cp-icon-zoom-in":
                    return Resource.Drawable.cp_icon_zoom_in;
                case "cp-icon-zoom-out":
                    return Resource.Drawable.cp_icon_zoom_out;
                case "cp-icon-zoom-out-map":
                    return Resource.Drawable.cp_icon_zoom_out_map;
            }

            // An unknown or null name reaches this point, raises a debug alert and returns 0,
            // which is never a valid Android resource id.
            DebugAlert.Fail("Invalid control panel icon name: " + iconName);
            return 0;
        }

        /// <summary>
        /// Called only for taps on the content layout itself, as registered in CreateView; the
        /// tapped view supplies the window token needed to hide the keyboard.
        /// </summary>
        public void OnClick(View view)
        {
            // close an open keyboards
            UiUtil.HideSoftKeyboard(Context, view.WindowToken);
        }
    }
}
