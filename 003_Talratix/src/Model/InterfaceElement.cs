/*
 * Models one mapping element (a widget, a static component or a message) with observable kind, id
 * and property fields, and converts it to and from JSON. The JSON constructor parses the kind
 * strings without regard to case, then uses the interface kind to choose which properties object
 * to build. ToJson writes the kinds back, plus only the parts that are set. Other constructors
 * deep-copy an element or create defaults for a given static, widget or message kind. Each
 * property setter raises a change notification through BaseObservable, including the setters that
 * run inside constructors.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp.Extensions;
using System.Globalization;

namespace Talratix.Model
{
    /* Interface Elements are the heart of the control panel mapping.  An interface element is a widget
     * (interactive component), a static component or a message.
     *
     * JSON format:
     * <interface_element> ::= {"interfaceType" : <InterfaceKind>, "enabled" : <boolean>,
     *                          "widgetType" : <WidgetKind>,                       (only when set)
     *                          "messageType" : <MessageKind>,                     (only when set)
     *                          "staticComponentType" : <StaticComponentKind>,     (only when set)
     *                          "elementProperties" : <element_properties>,        widgets and static components
     *                          "messageProperties" : <message_properties>}        messages
     */
    internal class InterfaceElement : BaseObservable
    {

        public enum InterfaceKind
        {
            WidgetIn,
            WidgetOut,
            StaticComponent,
            MessageIn,
            MessageOut,
            VoiceIn,
            VoiceOut,
            MotionIn,
            MotionOut
        };

        public enum StaticComponentKind
        {
            None,
            StaticText,
            ExpandableText,
            StaticLine,
            StaticRectangle,
            StaticCircle,
            StaticIcon,
            PageBackground
        };

        public enum WidgetKind
        {
            None,
            ToggleButton,
            ToggleSwitch,
            IconToggleButton,
            Button,
            IconButton,
            ColorSelector,
            NumericSlider,
            EnumWheel,
            EnumDropdown,
            TimeDuration,
            TimeSelection,
            JoyStick2D,
            JoyStick1D,
            TextInput,
            StringDisplay,
            IndicatorLight,
            MultiStateIndicator,
            ProgressBar,
            VideoDisplay,
            ImageDisplay
        };

        public enum TextWeightType { Regular, Bold, Italic, BoldItalic };

        public enum OrientationType { Vertical, Horizontal };

        public enum HorizTextAlignment { Left, Center, Right }

        public enum VertTextAlignment { Top, Center, Bottom }


        public enum MessageKind
        {
            None,
            AndroidNotificationIn,
            EmailOut,
            SmsOut,
        };

       
        /* Json Keys for Interface Elements */
        public const string InterfaceTypeKey = "interfaceType";        
        public const string WidgetTypeKey = "widgetType";         
        public const string MessageTypeKey = "messageType";
        public const string StaticComponentTypeKey = "staticComponentType";      
        public const string EnabledKey = "enabled";
        public const string ElementPropertiesKey = "elementProperties";        
        public const string MessagePropertiesKey = "messageProperties";

        /// <summary>
        /// Enabled is a plain field, so changing it raises no notification.
        /// </summary>
        public bool Enabled = true;

        private InterfaceKind interfaceType;
        public InterfaceKind InterfaceType
        {
            get => interfaceType;
            set
            {
                interfaceType = value;
                OnPropertyChanged(nameof(InterfaceType));
            }
        }

        private WidgetKind widgetType;
        public WidgetKind WidgetType
        {
            get => widgetType;
            set
            {
                widgetType = value;
                OnPropertyChanged(nameof(WidgetType));
            }
        }


        private MessageKind messageType;
        public MessageKind MessageType
        {
            get => messageType;
            set
            {
                messageType = value;
                OnPropertyChanged(nameof(MessageType));
            }
        }

        private StaticComponentKind staticComponentType;
        public StaticComponentKind StaticComponentType
        {
            get => staticComponentType;
            set
            {
                staticComponentType = value;
                OnPropertyChanged(nameof(StaticComponentType));
            }
        }


        private int mappingId;
        public int MappingId
        {
            get => mappingId;
            set
            {
                mappingId = value;
                OnPropertyChanged(nameof(MappingId));
            }
        }
            
        private ElementProperties elementProperties;
        public ElementProperties ElementProperties
        {
            get => elementProperties;
            set
            {
                elementProperties = value;
                OnPropertyChanged(nameof(ElementProperties));
            }
        }

        private MapperMessageProperties messageProperties;
        public MapperMessageProperties MessageProperties
        {
            get => messageProperties;
            set
            {
                messageProperties = value;
                OnPropertyChanged(nameof(MessageProperties));
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this means a static component, or a widget
        /// whose widget kind is not None. Message, voice and motion kinds are excluded.
        /// </summary>
        public bool IsControlPanelElement =>
            InterfaceType == InterfaceKind.StaticComponent || IsWidget && WidgetType != WidgetKind.None;

        public bool IsWidget => InterfaceType == InterfaceKind.WidgetIn || InterfaceType == InterfaceKind.WidgetOut;

        public bool IsStaticComponent => InterfaceType == InterfaceKind.StaticComponent;

        public bool IsMessage => InterfaceType == InterfaceKind.MessageIn || InterfaceType == InterfaceKind.MessageOut;

        /// <summary>
        /// A control-panel element must have ElementProperties for this to work; every other
        /// element reports -1.
        /// </summary>
        public int PageNumber => IsControlPanelElement ? ElementProperties.PageNumber : -1;

        public InterfaceElement(JObject json, int mappingId)
        {
            // With null JSON the element keeps its defaults: interface kind WidgetIn, every other
            // kind None, mapping id 0, no properties and Enabled true.
            if (json == null)
            {
                return;
            }

            MappingId = mappingId;

            // Each failed parse leaves the enum's first member: WidgetIn for the interface kind
            // and None for the others. "widgetin" and "WidgetIn" both parse.
            Enum.TryParse(json.StringOrEmpty(InterfaceTypeKey), true, out InterfaceKind intType);
            InterfaceType = intType;
            Enum.TryParse(json.StringOrEmpty(WidgetTypeKey), true, out WidgetKind widType);
            WidgetType = widType;
            Enum.TryParse(json.StringOrEmpty(MessageTypeKey), true, out MessageKind msgType);
            MessageType = msgType;
            Enum.TryParse(json.StringOrEmpty(StaticComponentTypeKey), true, out StaticComponentKind comType);
            StaticComponentType = comType;

            // A widget whose widget kind is None skips this branch and falls through to the last
            // one.
            if (IsWidget && WidgetType != WidgetKind.None)
            {
                ElementProperties = ElementProperties.Build(WidgetType, (JObject)json[ElementPropertiesKey]);
            }
            else if (IsStaticComponent)
            {
                // A static component is built even when its StaticComponentType is None.
                ElementProperties = ElementProperties.Build(StaticComponentType, (JObject)json[ElementPropertiesKey]);
            }
            else if (IsMessage)
            {
                // Messages get MessageProperties only, and ElementProperties stays null.
                MessageProperties = MapperMessageProperties.Build(MessageType, (JObject)json[MessagePropertiesKey]);
            }
            else
            {
                // Voice and motion kinds, and widgets without a widget kind, end up here. The
                // properties are deserialized as the base ElementProperties type, or left null
                // when the key is absent.
                ElementProperties = json[ElementPropertiesKey]?.ToObject<ElementProperties>();
            }
            // Enabled defaults to true when the key is missing.
            Enabled = json.BoolOrDefault(EnabledKey, true);           
        }

        /* Deep copy constructor */
        public InterfaceElement(InterfaceElement other)
        {
            // The interface kind, widget kind, static component kind, mapping id, enabled flag and
            // a duplicate of the properties are copied. MessageType and MessageProperties keep
            // their defaults, and ElementProperties must not be null.
            InterfaceType = other.InterfaceType;
            // Duplicate is called without a null check, so this copy works only for elements that
            // have properties.
            WidgetType = other.WidgetType;
            MappingId = other.MappingId;
            Enabled = other.Enabled;
            StaticComponentType = other.StaticComponentType;
            ElementProperties = other.ElementProperties.Duplicate();
        }

        /* Construct a static component */
        public InterfaceElement(StaticComponentKind cType)
        {
            // WidgetType stays None and MappingId stays 0.
            InterfaceType = InterfaceKind.StaticComponent;
            StaticComponentType = cType;
            ElementProperties = ElementProperties.GetDefault(cType);
        }

        public InterfaceElement(InterfaceKind iType, WidgetKind wType, int mappingId)
        {
            InterfaceType = iType;
            WidgetType = wType;
            MappingId = mappingId;
            // The default properties come from the widget kind. iType should be WidgetIn or
            // WidgetOut for IsWidget to hold.
            ElementProperties = ElementProperties.GetDefault(wType);
        }

        public InterfaceElement(InterfaceKind iType, MessageKind mType, int mappingId)
        {
            InterfaceType = iType;
            MessageType = mType;
            MappingId = mappingId;
            // ElementProperties stays null, so this element is never a control-panel element.
            MessageProperties = MapperMessageProperties.GetDefault(mType);
        }

        public JObject ToJson()
        {
            var json = new JObject();

            // The interface and message kinds pass through ToCamelCase, while the widget and
            // static kinds keep their enum names as they are. Since the constructor parses without
            // regard to case, either form reads back to the same member.
            json[InterfaceTypeKey] = InterfaceType.ToString().ToCamelCase(CultureInfo.CurrentCulture);
            json[EnabledKey] = Enabled;
            // Kinds left at None are omitted, which matches the value the parser falls back to
            // when a key is missing.
            if (WidgetType != WidgetKind.None)
            {
                json[WidgetTypeKey] = WidgetType.ToString();
            }
            if (MessageType != MessageKind.None)
            {
                json[MessageTypeKey] = MessageType.ToString().ToCamelCase(CultureInfo.CurrentCulture);
            }
            if (StaticComponentType != StaticComponentKind.None)
            {
                json[StaticComponentTypeKey] = StaticComponentType.ToString();
            }
            if (ElementProperties != null)
            {
                // Both property objects are serialized from their runtime type, so subclass fields
                // are included.
                json[ElementPropertiesKey] = JObject.FromObject(ElementProperties);
            }
            if (MessageProperties != null)
            {
                json[MessagePropertiesKey] = JObject.FromObject(MessageProperties);
            }
            return json;
        }
    }
}
