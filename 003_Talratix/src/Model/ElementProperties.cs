/*
 * Defines the layout fields every interface element shares (width, height, page and x/y position)
 * plus the JSON key names that all element property types use. It also picks the concrete property
 * type for a given element kind. The two Build overloads turn a JObject into the subclass that
 * matches a widget or static-component kind, and the two GetDefault overloads return that
 * subclass's preset values for a new element. Each setter raises a change notification through
 * BaseObservable, so edits made after loading or defaulting reach bound listeners. Kinds with no
 * matching case fall back to a plain ElementProperties that carries only the layout fields.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    //order of properties dedicates the order of attributes in the file
    [Obfuscation(Feature = "renaming", Exclude = true)]
    internal class ElementProperties : BaseObservable
    {
        public const int DUPLICATE_XOFFSET = 20; //pixel offset to apply to elements when you duplicate them
        /// <summary>
        /// Vertical counterpart of DUPLICATE_XOFFSET, with the same value of 20.
        /// </summary>
        public const int DUPLICATE_YOFFSET = 20;

        /// <summary>
        /// JSON key names shared by this class and its subclasses, each referenced by a
        /// JsonProperty attribute. Changing a value changes the key written to files, and JSON
        /// saved under the old key would no longer fill that property.
        /// </summary>
        public const string WidthKey = "width";
        public const string HeightKey = "height";
        public const string PageNumberKey = "pageNumber";
        public const string XPositionKey = "xPosition";
        public const string YPositionKey = "yPosition";
        public const string PrimaryColorKey = "primaryColor";
        public const string TextColorKey = "textColor";
        public const string TextSizeKey = "textSize";
        public const string TextWeightKey = "textWeight";
        public const string VertTextAlignmentKey = "verticalTextAlignment";
        public const string HorizTextAlignmentKey = "horizontalTextAlignment";
        public const string ElementOrientationKey = "elementOrientation";
        public const string WidgetStyleKey = "widgetStyle";
        public const string PrimaryIconNameKey = "primaryIconName";
        public const string SecondaryIconNameKey = "secondaryIconName";
        /// <summary>
        /// PrimaryLabelKey and SecondaryLabelKey are not top-level properties. The label-carrying
        /// subclasses use them as keys inside their userStrings object.
        /// </summary>
        public const string PrimaryLabelKey = "primaryLabel";
        public const string SecondaryLabelKey = "secondaryLabel";
        public const string LineWeightKey = "lineWeight";
        public const string SecondaryColorKey = "secondaryColor";
        public const string UserStringsKey = "userStrings";
        public const string UserIconsKey = "userIcons";
        public const string SecondaryTextColorKey = "secondaryTextColor";
        public const string SecondaryTextSizeKey = "secondaryTextSize";
        public const string SecondaryTextWeightKey = "secondaryTextWeight";
        public const string SecondaryVertTextAlignmentKey = "secondaryVerticalTextAlignment";
        public const string SecondaryHorizTextAlignmentKey = "secondaryHorizontalTextAlignment";
        public const string SnapValueKey = "snapValue";

        /// <summary>
        /// Every setter in this class stores the value and then calls OnPropertyChanged with the
        /// property name. It does not compare against the old value, so assigning the same value
        /// still notifies.
        /// </summary>
        private int width; 
        [JsonProperty(WidthKey)]
        public int Width
        {
            get { return width; }
            set
            {
                width = value;
                OnPropertyChanged(nameof(Width));
            }
        }

        private int height; 
        [JsonProperty(HeightKey)]
        public int Height
        {
            get { return height; }
            set
            {
                height = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        private int pageNumber; 
        [JsonProperty(PageNumberKey)]
        public int PageNumber
        {
            get { return pageNumber; }
            set
            {
                pageNumber = value;
                OnPropertyChanged(nameof(PageNumber));
            }
        }

        /// <summary>
        /// The base defaults and the GetDefaultProperties methods of the button, slider,
        /// string-display and toggle-button types all set both coordinates to -1 rather than 0.
        /// </summary>
        private int xPosition;
        [JsonProperty(XPositionKey)]
        public int XPosition
        {
            get { return xPosition; }
            set
            {
                xPosition = value;
                OnPropertyChanged(nameof(XPosition));
            }
        }

        private int yPosition;
        [JsonProperty(YPositionKey)]
        public int YPosition
        {
            get { return yPosition; }
            set
            {
                yPosition = value;
                OnPropertyChanged(nameof(YPosition));
            }
        }
        
        /// <summary>
        /// Json.NET uses this parameterless constructor when it creates a plain ElementProperties,
        /// as in the fallback branches of Build.
        /// </summary>
        [JsonConstructor]
        public ElementProperties()
        {
        }

    

        //Doesnt duplicate id, just where it falls on the page and what page it is on
        public virtual ElementProperties Duplicate()
        {
            // The result is always a plain ElementProperties holding copies of the five layout
            // values. No subclass fields are copied here, so a type that needs its own fields
            // carried over has to override this virtual method.
            return new ElementProperties()
            {
                Height = Height,
                Width = Width,
                XPosition = XPosition,
                YPosition = YPosition,
                PageNumber = PageNumber
            };
        }

        /// <summary>
        /// Maps a widget kind to the ElementProperties subclass the JSON is read into and lets
        /// Json.NET's ToObject fill it. Callers can then cast the result back to that subclass. For
        /// example, WidgetKind.Button with {"width":160,"widgetStyle":"Circle"} yields a
        /// ButtonElementProperties with Width 160 and WidgetStyle Circle, the string turned back
        /// into the enum by StringEnumConverter. Keys absent from data leave the field at its C#
        /// default.
        /// </summary>
        public static ElementProperties Build(InterfaceElement.WidgetKind type, JObject data)
        {
            // A null JObject is rejected here with a named argument, instead of surfacing as a
            // null reference at the ToObject call.
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            switch (type)
            {
                // None is not a buildable element, so it throws here, whereas GetDefault returns
                // null for the same kind.
                case InterfaceElement.WidgetKind.None:
                    throw new ArgumentException("'None' Is an invalid input for Build(WidgetKind, JObject)");
                case InterfaceElement.WidgetKind.ToggleButton:
                    return data.ToObject<ToggleButtonElementProperties>();
                case InterfaceElement.WidgetKind.ToggleSwitch:
                    return data.ToObject<ToggleSwitchElementProperties>();
                case InterfaceElement.WidgetKind.IconToggleButton:
                    return data.ToObject<IconToggleButtonElementProperties>();
                case InterfaceElement.WidgetKind.Button:
                    return data.ToObject<ButtonElementProperties>();
                case InterfaceElement.WidgetKind.IconButton:
                    return data.ToObject<IconButtonElementProperties>();
                case InterfaceElement.WidgetKind.ColorSelector:
                    throw new NotImplementedException();
                case InterfaceElement.WidgetKind.NumericSlider:
                    return data.ToObject<SliderElementProperties>();
                case InterfaceElement.WidgetKind.EnumWheel:
                    throw new NotImplementedException();
                case InterfaceElement.WidgetKind.EnumDropdown:
                    return data.ToObject<EnumDropdownElementProperties>();
                case InterfaceElement.WidgetKind.TimeDuration:
                    return data.ToObject<TimeDurationElementProperties>();
                case InterfaceElement.WidgetKind.TimeSelection:
                    return data.ToObject<TimeSelectorElementProperties>();
                case InterfaceElement.WidgetKind.JoyStick2D:
                    return data.ToObject<Joystick2DElementProperties>();
                case InterfaceElement.WidgetKind.JoyStick1D:
                    return data.ToObject<Joystick1DElementProperties>();
                case InterfaceElement.WidgetKind.TextInput:
                    return data.ToObject<TextInputElementProperties>();
                case InterfaceElement.WidgetKind.StringDisplay:
                    return data.ToObject<StringDisplayElementProperties>();
                case InterfaceElement.WidgetKind.IndicatorLight:
                    return data.ToObject<IndicatorLightElementProperties>();
                case InterfaceElement.WidgetKind.MultiStateIndicator:
                    throw new NotImplementedException();
                case InterfaceElement.WidgetKind.ProgressBar:
                    return data.ToObject<ProgressBarElementProperties>();
                case InterfaceElement.WidgetKind.VideoDisplay:
                    return data.ToObject<VideoDisplayElementProperties>();
                case InterfaceElement.WidgetKind.ImageDisplay:
                    return data.ToObject<ImageDisplayElementProperties>();
                default: //Fallback to basic element props to avoid crashing out
                    return data.ToObject<ElementProperties>();
            }
           
        }

        /// <summary>
        /// Returns the preset for a new widget of the given kind by delegating to the static
        /// GetDefaultProperties of the matching subclass, so the preset values live with each type.
        /// </summary>
        public static ElementProperties GetDefault(InterfaceElement.WidgetKind type)
        {
            switch (type)
            {
                // Unlike Build, None is not an error here. Callers get null and must check for it
                // before using the result.
                case InterfaceElement.WidgetKind.None:
                    return null;
                case InterfaceElement.WidgetKind.ToggleButton:
                    return ToggleButtonElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.ToggleSwitch:
                    return ToggleSwitchElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.IconToggleButton:
                    return IconToggleButtonElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.Button:
                    return ButtonElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.IconButton:
                    return IconButtonElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.ColorSelector:
                    throw new NotImplementedException();
                case InterfaceElement.WidgetKind.NumericSlider:
                    return SliderElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.EnumWheel:
                    throw new NotImplementedException();
                case InterfaceElement.WidgetKind.EnumDropdown:
                    return EnumDropdownElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.TimeDuration:
                    return TimeDurationElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.TimeSelection:
                    return TimeSelectorElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.JoyStick2D:
                    return Joystick2DElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.JoyStick1D:
                    return Joystick1DElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.TextInput:
                    return TextInputElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.StringDisplay:
                    return StringDisplayElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.IndicatorLight:
                    return IndicatorLightElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.MultiStateIndicator:
                    throw new NotImplementedException();
                case InterfaceElement.WidgetKind.ProgressBar:
                    return ProgressBarElementProperties.GetDefaultProperties();
                // Media Types
                case InterfaceElement.WidgetKind.VideoDisplay:
                    return VideoDisplayElementProperties.GetDefaultProperties();
                case InterfaceElement.WidgetKind.ImageDisplay:
                    return ImageDisplayElementProperties.GetDefaultProperties();
                // Any unmatched kind gets the base layout of 150 by 50 from the private
                // GetDefaultProperties below.
                default:
                    return GetDefaultProperties();
            }
        }

        /// <summary>
        /// Preset for a bare element: 150 wide, 50 high, page 0, position (-1, -1). Because it is
        /// declared in this class, unqualified GetDefaultProperties calls inside ElementProperties
        /// resolve here and not to the subclasses' public static methods of the same name.
        /// </summary>
        private static ElementProperties GetDefaultProperties()
        {
            return new ElementProperties
            {
                XPosition = -1,
                YPosition = -1,
                Height = 50,
                Width = 150,
                PageNumber = 0
            };
        }
        
        /// <summary>
        /// Static-component counterpart of the widget Build. It uses the same null check, the same
        /// ToObject dispatch to the matching subclass and the same fallback to a plain
        /// ElementProperties for unmatched kinds.
        /// </summary>
        public static ElementProperties Build(InterfaceElement.StaticComponentKind type, JObject data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            switch (type)
            {
                // None throws here as well, while the static-component GetDefault gives None the
                // base layout.
                case InterfaceElement.StaticComponentKind.None:
                    throw new ArgumentException("'None' Is an invalid input for Build(WidgetKind, JObject)");
                case InterfaceElement.StaticComponentKind.StaticText:
                    return data.ToObject<StaticTextElementProperties>();
                case InterfaceElement.StaticComponentKind.ExpandableText:
                    throw new NotImplementedException();
                case InterfaceElement.StaticComponentKind.StaticLine:
                    return data.ToObject<StaticLineElementProperties>();
                case InterfaceElement.StaticComponentKind.StaticRectangle:
                    return data.ToObject<StaticRectangleElementProperties>();
                case InterfaceElement.StaticComponentKind.StaticCircle:
                    throw new NotImplementedException();
                case InterfaceElement.StaticComponentKind.StaticIcon:
                    throw new NotImplementedException();
                case InterfaceElement.StaticComponentKind.PageBackground:
                    throw new NotImplementedException();
                default: //Fallback to basic element props to avoid crashing out
                    return data.ToObject<ElementProperties>();
            }
        }

        /// <summary>
        /// Preset lookup for static components. Unlike the widget overload, its None case returns
        /// the base 150 by 50 defaults rather than null.
        /// </summary>
        public static ElementProperties GetDefault(InterfaceElement.StaticComponentKind type)
        {
            switch (type)
            {
                case InterfaceElement.StaticComponentKind.None:
                    return GetDefaultProperties();
                case InterfaceElement.StaticComponentKind.StaticText:
                    return StaticTextElementProperties.GetDefaultProperties();
                case InterfaceElement.StaticComponentKind.ExpandableText:
                    throw new NotImplementedException();
                case InterfaceElement.StaticComponentKind.StaticLine:
                    return StaticLineElementProperties.GetDefaultProperties();
                case InterfaceElement.StaticComponentKind.StaticRectangle:
                    return StaticRectangleElementProperties.GetDefaultProperties();
                case InterfaceElement.StaticComponentKind.StaticCircle:
                    throw new NotImplementedException();
                case InterfaceElement.StaticComponentKind.StaticIcon:
                    throw new NotImplementedException();
                case InterfaceElement.StaticComponentKind.PageBackground:
                    throw new NotImplementedException();
                default:
                    return GetDefaultProperties();
            }
        }
    }

    

    
}
