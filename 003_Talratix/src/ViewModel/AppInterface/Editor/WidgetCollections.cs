/*
 * Static lists that group widget kinds by the setting they go with: the action's operation (set,
 * get, execute command), its data type, its constraint type, and the source of its value. A kind
 * can appear in several lists of the same group. The fields are readonly, so the references cannot
 * change, but the lists themselves can still be edited. Some properties return the same list
 * instance as others instead of keeping their own copy.
 */
using System.Collections.Generic;
using Talratix.Model;
namespace Talratix.ViewModel.AppInterface.Editor
{
    class WidgetCollections
    {
        /// <summary>
        /// Fourteen kinds that can set a value; Button and IconButton are also in the
        /// execute-command list.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> OperationSetWidgets = new List<InterfaceElement.WidgetKind>{
            InterfaceElement.WidgetKind.ToggleButton,
            InterfaceElement.WidgetKind.ToggleSwitch,
            InterfaceElement.WidgetKind.IconToggleButton,
            InterfaceElement.WidgetKind.IconButton,
            InterfaceElement.WidgetKind.Button,
            InterfaceElement.WidgetKind.ColorSelector,
            InterfaceElement.WidgetKind.NumericSlider,
            InterfaceElement.WidgetKind.EnumWheel,
            InterfaceElement.WidgetKind.EnumDropdown,
            InterfaceElement.WidgetKind.TimeDuration,
            InterfaceElement.WidgetKind.TimeSelection,
            InterfaceElement.WidgetKind.JoyStick2D,
            InterfaceElement.WidgetKind.JoyStick1D,
            InterfaceElement.WidgetKind.TextInput
        };

        /// <summary>
        /// Six display-only kinds, with none in common with the set list.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> OperationGetWidgets = new List<InterfaceElement.WidgetKind>{
            InterfaceElement.WidgetKind.StringDisplay,
            InterfaceElement.WidgetKind.IndicatorLight,
            InterfaceElement.WidgetKind.MultiStateIndicator,
            InterfaceElement.WidgetKind.ProgressBar,
            InterfaceElement.WidgetKind.VideoDisplay,
            InterfaceElement.WidgetKind.ImageDisplay
        };

        /// <summary>
        /// Both kinds here also appear in the set list.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> OperationExecuteCommandWidgets = new List<InterfaceElement.WidgetKind>{
            InterfaceElement.WidgetKind.Button,
            InterfaceElement.WidgetKind.IconButton
        };

        /// <summary>
        /// Union of the set and get lists, all 20 kinds.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> DataTypeAnyWidgets = new List<InterfaceElement.WidgetKind>{
            InterfaceElement.WidgetKind.ToggleButton,
            InterfaceElement.WidgetKind.ToggleSwitch,
            InterfaceElement.WidgetKind.IconToggleButton,
            InterfaceElement.WidgetKind.IconButton,
            InterfaceElement.WidgetKind.Button,
            InterfaceElement.WidgetKind.ColorSelector,
            InterfaceElement.WidgetKind.NumericSlider,
            InterfaceElement.WidgetKind.EnumWheel,
            InterfaceElement.WidgetKind.EnumDropdown,
            InterfaceElement.WidgetKind.TimeDuration,
            InterfaceElement.WidgetKind.TimeSelection,
            InterfaceElement.WidgetKind.JoyStick1D,
            InterfaceElement.WidgetKind.JoyStick2D,
            InterfaceElement.WidgetKind.TextInput,
            InterfaceElement.WidgetKind.StringDisplay,
            InterfaceElement.WidgetKind.IndicatorLight,
            InterfaceElement.WidgetKind.MultiStateIndicator,
            InterfaceElement.WidgetKind.ProgressBar,
            InterfaceElement.WidgetKind.VideoDisplay,
            InterfaceElement.WidgetKind.ImageDisplay
    };

        /// <summary>
        /// Returns the same instance as DataTypeIntegerSelectionWidgets, so a change made through
        /// one is seen through the other.
        /// </summary>
        public static List<InterfaceElement.WidgetKind> DataTypeIntegerWidgets
        {
            get { return DataTypeIntegerSelectionWidgets; }
        }

        /// <summary>
        /// Fifteen kinds; it leaves out ColorSelector, JoyStick2D, TextInput, VideoDisplay and
        /// ImageDisplay from the full set of 20.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> DataTypeIntegerSelectionWidgets = new List<InterfaceElement.WidgetKind>{
            InterfaceElement.WidgetKind.ToggleButton,
            InterfaceElement.WidgetKind.ToggleSwitch,
            InterfaceElement.WidgetKind.IconToggleButton,
            InterfaceElement.WidgetKind.Button,
            InterfaceElement.WidgetKind.IconButton,
            InterfaceElement.WidgetKind.NumericSlider,
            InterfaceElement.WidgetKind.EnumWheel,
            InterfaceElement.WidgetKind.EnumDropdown,
            InterfaceElement.WidgetKind.TimeDuration,
            InterfaceElement.WidgetKind.TimeSelection,
            InterfaceElement.WidgetKind.JoyStick1D,
            InterfaceElement.WidgetKind.StringDisplay,
            InterfaceElement.WidgetKind.IndicatorLight,
            InterfaceElement.WidgetKind.MultiStateIndicator,
            InterfaceElement.WidgetKind.ProgressBar
        };

        /// <summary>
        /// Goes through DataTypeNumberSelectionWidgets to the integer selection list, so all four
        /// integer and number properties share one list object.
        /// </summary>
        public static List<InterfaceElement.WidgetKind> DataTypeNumberWidgets
        {
            get { return DataTypeNumberSelectionWidgets; }
        }

        /// <summary>
        /// Number and integer selections share the integer list instead of having a list of their
        /// own.
        /// </summary>
        public static List<InterfaceElement.WidgetKind> DataTypeNumberSelectionWidgets
        {
            get { return DataTypeIntegerSelectionWidgets; }
        }

        /// <summary>
        /// Eighteen kinds, all but ColorSelector and JoyStick2D; compared with
        /// DataTypeStringWidgets it adds TimeDuration, TimeSelection, NumericSlider, JoyStick1D and
        /// ProgressBar.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> DataTypeStringSelectionWidgets = new List<InterfaceElement.WidgetKind> {
            InterfaceElement.WidgetKind.ToggleButton,
            InterfaceElement.WidgetKind.ToggleSwitch,
            InterfaceElement.WidgetKind.IconToggleButton,
            InterfaceElement.WidgetKind.Button,
            InterfaceElement.WidgetKind.IconButton,
            InterfaceElement.WidgetKind.EnumWheel,
            InterfaceElement.WidgetKind.EnumDropdown,
            InterfaceElement.WidgetKind.TextInput,
            InterfaceElement.WidgetKind.VideoDisplay,
            InterfaceElement.WidgetKind.ImageDisplay,
            InterfaceElement.WidgetKind.StringDisplay,
            InterfaceElement.WidgetKind.IndicatorLight,
            InterfaceElement.WidgetKind.MultiStateIndicator,
            InterfaceElement.WidgetKind.TimeDuration,
            InterfaceElement.WidgetKind.TimeSelection,
            InterfaceElement.WidgetKind.NumericSlider,
            InterfaceElement.WidgetKind.JoyStick1D,
            InterfaceElement.WidgetKind.ProgressBar,
        };

        /// <summary>
        /// Thirteen kinds, the same as the first thirteen of the string selection list but kept as
        /// a separate instance.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> DataTypeStringWidgets = new List<InterfaceElement.WidgetKind>{
            InterfaceElement.WidgetKind.ToggleButton,
            InterfaceElement.WidgetKind.ToggleSwitch,
            InterfaceElement.WidgetKind.IconToggleButton,
            InterfaceElement.WidgetKind.Button,
            InterfaceElement.WidgetKind.IconButton,
            InterfaceElement.WidgetKind.EnumWheel,
            InterfaceElement.WidgetKind.EnumDropdown,
            InterfaceElement.WidgetKind.TextInput,
            InterfaceElement.WidgetKind.VideoDisplay,
            InterfaceElement.WidgetKind.ImageDisplay,
            InterfaceElement.WidgetKind.StringDisplay,
            InterfaceElement.WidgetKind.IndicatorLight,
            InterfaceElement.WidgetKind.MultiStateIndicator
        };

        /// <summary>
        /// Exactly the two kinds that are left out of both the string selection list and the
        /// integer selection list.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> DataTypeStructWidgets = new List<InterfaceElement.WidgetKind>{
            InterfaceElement.WidgetKind.JoyStick2D,
            InterfaceElement.WidgetKind.ColorSelector
        };

        /// <summary>
        /// Holds the same 20 kinds as DataTypeAnyWidgets, but as a separate instance.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> ConstraintNoneWidgetsForDisplay = new List<InterfaceElement.WidgetKind> {
            InterfaceElement.WidgetKind.ToggleButton,
            InterfaceElement.WidgetKind.ToggleSwitch,
            InterfaceElement.WidgetKind.IconToggleButton,
            InterfaceElement.WidgetKind.IconButton,
            InterfaceElement.WidgetKind.Button,
            InterfaceElement.WidgetKind.ColorSelector,
            InterfaceElement.WidgetKind.NumericSlider,
            InterfaceElement.WidgetKind.EnumWheel,
            InterfaceElement.WidgetKind.EnumDropdown,
            InterfaceElement.WidgetKind.TimeDuration,
            InterfaceElement.WidgetKind.TimeSelection,
            InterfaceElement.WidgetKind.JoyStick1D,
            InterfaceElement.WidgetKind.JoyStick2D,
            InterfaceElement.WidgetKind.TextInput,
            InterfaceElement.WidgetKind.StringDisplay,
            InterfaceElement.WidgetKind.IndicatorLight,
            InterfaceElement.WidgetKind.MultiStateIndicator,
            InterfaceElement.WidgetKind.ProgressBar,
            InterfaceElement.WidgetKind.VideoDisplay,
            InterfaceElement.WidgetKind.ImageDisplay
        };

        /// <summary>
        /// Ten kinds; none of the toggle, enum, slider, joystick-1D, indicator or progress kinds is
        /// included.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> ConstraintNoneWidgets = new List<InterfaceElement.WidgetKind> {
            InterfaceElement.WidgetKind.TextInput,
            InterfaceElement.WidgetKind.StringDisplay,
            InterfaceElement.WidgetKind.Button,
            InterfaceElement.WidgetKind.IconButton,
            InterfaceElement.WidgetKind.TimeDuration,
            InterfaceElement.WidgetKind.TimeSelection,
            InterfaceElement.WidgetKind.JoyStick2D,
            InterfaceElement.WidgetKind.ColorSelector,
            InterfaceElement.WidgetKind.ImageDisplay,
            InterfaceElement.WidgetKind.VideoDisplay
        };

        /// <summary>
        /// StringDisplay, Button and IconButton are listed under all three constraint types: none,
        /// range and enum.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> ConstraintRangeWidgets = new List<InterfaceElement.WidgetKind> {
            InterfaceElement.WidgetKind.NumericSlider,
            InterfaceElement.WidgetKind.JoyStick1D,
            InterfaceElement.WidgetKind.StringDisplay,
            InterfaceElement.WidgetKind.ProgressBar,
            InterfaceElement.WidgetKind.Button,
            InterfaceElement.WidgetKind.IconButton
        };

        /// <summary>
        /// Ten kinds, mostly toggles, enum pickers and indicators, plus the three kinds shared by
        /// every constraint list.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> ConstraintEnumWidgets = new List<InterfaceElement.WidgetKind> {
            InterfaceElement.WidgetKind.ToggleButton,
            InterfaceElement.WidgetKind.ToggleSwitch,
            InterfaceElement.WidgetKind.IconToggleButton,
            InterfaceElement.WidgetKind.EnumWheel,
            InterfaceElement.WidgetKind.EnumDropdown,
            InterfaceElement.WidgetKind.StringDisplay,
            InterfaceElement.WidgetKind.IndicatorLight,
            InterfaceElement.WidgetKind.MultiStateIndicator,
            InterfaceElement.WidgetKind.Button,
            InterfaceElement.WidgetKind.IconButton,
        };

        /// <summary>
        /// The twelve set-list kinds other than Button and IconButton.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> ValueSourceInputWidgets = new List<InterfaceElement.WidgetKind>{
                InterfaceElement.WidgetKind.ToggleButton,
                InterfaceElement.WidgetKind.ToggleSwitch,
                InterfaceElement.WidgetKind.IconToggleButton,
                InterfaceElement.WidgetKind.ColorSelector,
                InterfaceElement.WidgetKind.NumericSlider,
                InterfaceElement.WidgetKind.EnumWheel,
                InterfaceElement.WidgetKind.EnumDropdown,
                InterfaceElement.WidgetKind.TimeDuration,
                InterfaceElement.WidgetKind.TimeSelection,
                InterfaceElement.WidgetKind.JoyStick2D,
                InterfaceElement.WidgetKind.JoyStick1D,
                InterfaceElement.WidgetKind.TextInput
        };

        /// <summary>
        /// The same two kinds as the execute-command list; together with the input list it covers
        /// the whole set list.
        /// </summary>
        public static readonly List<InterfaceElement.WidgetKind> ValueSourceConstantWidgets = new List<InterfaceElement.WidgetKind>{
                InterfaceElement.WidgetKind.IconButton,
                InterfaceElement.WidgetKind.Button
           };
    }

}
