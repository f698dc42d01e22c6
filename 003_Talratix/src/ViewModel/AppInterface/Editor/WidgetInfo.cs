/*
 * Holds a fixed catalogue of the widget kinds the editor offers. Each entry gives a localized name
 * and description, an app-package icon URI, the widget kind, whether it is an input or an output
 * interface, and two flags. Entries are public static fields built with object initializers, so
 * their properties are set only here, and the localized strings are fetched once, when the type is
 * first initialized. Get maps a WidgetKind to its entry, and GetAllWidgets returns all entries as
 * one lazily built, cached list. Both cover the same seventeen kinds for which
 * WidgetContainerViewModel.GetWidget builds edit view models.
 */
using Talratix.Model;
using System;
using System.Collections.Generic;
using static Talratix.Model.InterfaceElement;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class WidgetInfo
    {

        /// <summary>
        /// Localized text resolved by I18N.String during static initialization; this class does not
        /// fetch it again later.
        /// </summary>
        public String DisplayName
        {
            get; private set;
        }

        public String Description
        {
            get; private set;
        }

        /// <summary>
        /// Package-relative icon location in the ms-appx scheme, pointing into the app's Assets
        /// folder.
        /// </summary>
        public string IconURI
        {
            get; private set;
        }


        /// <summary>
        /// Key that Get switches on. Each entry has a distinct kind, so Get and the cached list
        /// stay one-to-one over the same entries.
        /// </summary>
        public InterfaceElement.WidgetKind Type
        {
            get; private set;
        }

        /// <summary>
        /// WidgetIn for the twelve input entries (toggles, buttons, slider, pickers, joysticks and
        /// text box) and WidgetOut for the five display entries.
        /// </summary>
        public InterfaceElement.InterfaceKind InterfaceType
        {
            get; private set;
        }

        /// <summary>
        /// True for most entries; false only for the text button, the icon button, both joysticks
        /// and the text box.
        /// </summary>
        public bool NeedsFollow
        {
            get; private set;
        }

        /// <summary>
        /// True for every WidgetIn entry and false for every WidgetOut entry in this catalogue.
        /// </summary>
        public bool NeedsPersist
        {
            get; private set;
        }


        /// <summary>
        /// Entry for WidgetKind.ToggleButton; the field name differs from the kind name, which
        /// matters when searching by kind.
        /// </summary>
        public static WidgetInfo TextToggleButton = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprToggleButtonName),
            Description = I18N.String(I18N.MprToggleButtonDesc),
            IconURI = "ms-appx:///Assets/text-toggle-button.png",
            Type = WidgetKind.ToggleButton,
            InterfaceType = InterfaceKind.WidgetIn,
            NeedsFollow = true,
            NeedsPersist = true,
        };

        public static WidgetInfo IconToggleButton = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprIconToggleButtonName),
            Description = I18N.String(I18N.MprIconToggleButtonDesc),
            IconURI = "ms-appx:///Assets/toggle-icon-button.png",
            Type = WidgetKind.IconToggleButton,
            InterfaceType = InterfaceKind.WidgetIn,
            NeedsFollow = true,
            NeedsPersist = true,
        };

        public static WidgetInfo ToggleSwitch = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprToggleSwitchName),
            Description = I18N.String(I18N.MprToggleSwitchDesc),
            IconURI = "ms-appx:///Assets/toggle-switch.png",
            Type = WidgetKind.ToggleSwitch,
            InterfaceType = InterfaceKind.WidgetIn,
            NeedsFollow = true,
            NeedsPersist = true,
        };

        /// <summary>
        /// Entry for WidgetKind.Button, named TextButton here to set it apart from IconButton.
        /// </summary>
        public static WidgetInfo TextButton = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprTextButtonName),
            Description = I18N.String(I18N.MprTextButtonDesc),
            IconURI = "ms-appx:///Assets/text-button.png",
            Type = WidgetKind.Button,
            InterfaceType = InterfaceKind.WidgetIn,
            NeedsFollow = false,
            NeedsPersist = true,
        };

        public static WidgetInfo IconButton = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprIconButtonName),
            Description = I18N.String(I18N.MprIconButtonDesc),
            IconURI = "ms-appx:///Assets/icon-button.png",
            Type = WidgetKind.IconButton,
            InterfaceType = InterfaceKind.WidgetIn,
            NeedsFollow = false,
            NeedsPersist = true,
        };

        /// <summary>
        /// The next four fields map to NumericSlider, EnumDropdown, TimeDuration and TimeSelection.
        /// Their field names differ from those kind names.
        /// </summary>
        public static WidgetInfo Slider = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprNumericSliderName),
            Description = I18N.String(I18N.MprNumericSliderDesc),
            IconURI = "ms-appx:///Assets/slider.png",
            Type = WidgetKind.NumericSlider,
            InterfaceType = InterfaceKind.WidgetIn,
            NeedsFollow = true,
            NeedsPersist = true,
        };

        public static WidgetInfo Dropdown = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprDropdownName),
            Description = I18N.String(I18N.MprDropdownDesc),
            IconURI = "ms-appx:///Assets/dropdown.png",
            Type = WidgetKind.EnumDropdown,
            InterfaceType = InterfaceKind.WidgetIn,
            NeedsFollow = true,
            NeedsPersist = true,
        };

        public static WidgetInfo DurationPicker = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprDurationPickerName),
            Description = I18N.String(I18N.MprDurationPickerDesc),
            IconURI = "ms-appx:///Assets/duration.png",
            Type = WidgetKind.TimeDuration,
            InterfaceType = InterfaceKind.WidgetIn,
            NeedsFollow = true,
            NeedsPersist = true,
        };

        public static WidgetInfo TimePicker = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprTimePickerName),
            Description = I18N.String(I18N.MprTimePickerDesc),
            IconURI = "ms-appx:///Assets/time.png",
            Type = WidgetKind.TimeSelection,
            InterfaceType = InterfaceKind.WidgetIn,
            NeedsFollow = true,
            NeedsPersist = true,
        };

        public static WidgetInfo Joystick2D = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.Mpr2DJoystickName),
            Description = I18N.String(I18N.Mpr2DJoystickDesc),
            IconURI = "ms-appx:///Assets/joystick.png",
            Type = WidgetKind.JoyStick2D,
            InterfaceType = InterfaceKind.WidgetIn,
            NeedsFollow = false,
            NeedsPersist = true,
        };

        public static WidgetInfo Joystick1D = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.Mpr1DJoystickName),
            Description = I18N.String(I18N.Mpr1DJoystickDesc),
            IconURI = "ms-appx:///Assets/1Djoystick.png",
            Type = WidgetKind.JoyStick1D,
            InterfaceType = InterfaceKind.WidgetIn,
            NeedsFollow = false,
            NeedsPersist = true,
        };

        /// <summary>
        /// Entry for WidgetKind.TextInput. It is the last WidgetIn entry; every entry after it is a
        /// WidgetOut display.
        /// </summary>
        public static WidgetInfo TextBox = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprTextInputName),
            Description = I18N.String(I18N.MprTextInputDesc),
            IconURI = "ms-appx:///Assets/textbox.png",
            Type = WidgetKind.TextInput,
            InterfaceType = InterfaceKind.WidgetIn,
            NeedsFollow = false,
            NeedsPersist = true,
        };

        /// <summary>
        /// Output entries start here. Each has NeedsFollow true and NeedsPersist false, the reverse
        /// of the persist setting on all inputs.
        /// </summary>
        public static WidgetInfo StringDisplay = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprTextDisplayName),
            Description = I18N.String(I18N.MprTextDisplayDesc),
            IconURI = "ms-appx:///Assets/display.png",
            Type = WidgetKind.StringDisplay,
            InterfaceType = InterfaceKind.WidgetOut,
            NeedsFollow = true,
            NeedsPersist = false,
        };

        public static WidgetInfo IndicatorLight = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprIndicatorLightName),
            Description = I18N.String(I18N.MprIndicatorLightDesc),
            IconURI = "ms-appx:///Assets/indicator-light.png",
            Type = WidgetKind.IndicatorLight,
            InterfaceType = InterfaceKind.WidgetOut,
            NeedsFollow = true,
            NeedsPersist = false,
        };

        public static WidgetInfo ProgressBar = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprProgressBarName),
            Description = I18N.String(I18N.MprProgressBarDesc),
            IconURI = "ms-appx:///Assets/progress-bar.png",
            Type = WidgetKind.ProgressBar,
            InterfaceType = InterfaceKind.WidgetOut,
            NeedsFollow = true,
            NeedsPersist = false,
        };


        public static WidgetInfo ImageDisplay = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprImageName),
            Description = I18N.String(I18N.MprImageDesc),
            IconURI = "ms-appx:///Assets/image.png",
            Type = WidgetKind.ImageDisplay,
            InterfaceType = InterfaceKind.WidgetOut,
            NeedsFollow = true,
            NeedsPersist = false,
        };

        public static WidgetInfo VideoDisplay = new WidgetInfo()
        {
            DisplayName = I18N.String(I18N.MprVideoName),
            Description = I18N.String(I18N.MprVideoDesc),
            IconURI = "ms-appx:///Assets/video.png",
            Type = WidgetKind.VideoDisplay,
            InterfaceType = InterfaceKind.WidgetOut,
            NeedsFollow = true,
            NeedsPersist = false,
        };



        /// <summary>
        /// Cache filled on the first GetAllWidgets call; it stays null until then.
        /// </summary>
        private static List<WidgetInfo> allWidgets;
        /// <summary>
        /// Returns the shared entry instance, not a copy. None, ColorSelector, EnumWheel,
        /// MultiStateIndicator and any unlisted value give null, so callers must check for null
        /// before reading the entry's properties.
        /// </summary>
        public static WidgetInfo Get(InterfaceElement.WidgetKind kind)
        {
            switch (kind)
            {
                case WidgetKind.None:
                    return null;
                case WidgetKind.ToggleButton:
                    return TextToggleButton;
                case WidgetKind.ToggleSwitch:
                    return ToggleSwitch;
                case WidgetKind.IconToggleButton:
                    return IconToggleButton;
                case WidgetKind.Button:
                    return TextButton;
                case WidgetKind.IconButton:
                    return IconButton;
                case WidgetKind.ColorSelector:
                    return null;
                case WidgetKind.NumericSlider:
                    return Slider;
                case WidgetKind.EnumWheel:
                    return null;
                case WidgetKind.EnumDropdown:
                    return Dropdown;
                case WidgetKind.TimeDuration:
                    return DurationPicker;
                case WidgetKind.TimeSelection:
                    return TimePicker;
                case WidgetKind.JoyStick2D:
                    return Joystick2D;
                case WidgetKind.JoyStick1D:
                    return Joystick1D;
                case WidgetKind.TextInput:
                    return TextBox;
                case WidgetKind.StringDisplay:
                    return StringDisplay;
                case WidgetKind.IndicatorLight:
                    return IndicatorLight;
                case WidgetKind.MultiStateIndicator:
                    return null;
                case WidgetKind.ProgressBar:
                    return ProgressBar;
                case WidgetKind.VideoDisplay:
                    return VideoDisplay;
                case WidgetKind.ImageDisplay:
                    return ImageDisplay;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds the list once and returns the same instance on every later call, so a caller that
        /// adds or removes items changes what later callers see. The order is the insertion order
        /// below, not the switch order in Get: twelve inputs, then five outputs. For example, index
        /// 0 is TextToggleButton, index 11 is TextBox and index 12 is StringDisplay.
        /// </summary>
        public static List<WidgetInfo> GetAllWidgets()
        {
            if (allWidgets == null)
            {
                allWidgets = new List<WidgetInfo>();
                allWidgets.Add(TextToggleButton);
                allWidgets.Add(IconToggleButton);
                allWidgets.Add(ToggleSwitch);
                allWidgets.Add(TextButton);
                allWidgets.Add(IconButton);
                allWidgets.Add(Slider);
                allWidgets.Add(Dropdown);
                allWidgets.Add(DurationPicker);
                allWidgets.Add(TimePicker);
                allWidgets.Add(Joystick2D);
                allWidgets.Add(Joystick1D);
                allWidgets.Add(TextBox);
                allWidgets.Add(StringDisplay);
                allWidgets.Add(IndicatorLight);
                allWidgets.Add(ProgressBar);
                allWidgets.Add(ImageDisplay);
                allWidgets.Add(VideoDisplay);
            }
            return allWidgets;
        }


    }
}
