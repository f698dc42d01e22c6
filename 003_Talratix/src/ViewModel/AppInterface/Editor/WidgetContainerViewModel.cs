/*
 * Keeps one editing view model for the widget of a mapper rule and rebuilds it when the rule gets
 * a different widget or that widget's kind changes. The constructor builds the first element
 * through UpdateWidget. StartObserving and StopObserving attach and detach handlers on the rule,
 * its widget and the current element. Change events from the rule or the widget lead into
 * UpdateWidget, which swaps PageElement and carries the observing state in isObserving over to the
 * new element. The static GetWidget picks the edit view model type from the widget kind.
 */
using Talratix.Model;
using GalaSoft.MvvmLight.Command;
using System;
using System.ComponentModel;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class WidgetContainerViewModel : BaseObservable
    {
        #region properties
        /// <summary>
        /// Backing field for PageElement; it is null when the rule has no widget or when its kind
        /// has no edit view model.
        /// </summary>
        private WidgetEditVM pageElement;
        public WidgetEditVM PageElement
        {
            get
            {
                return pageElement;
            }
            // The setter is private, so only UpdateWidget replaces the element, and each
            // replacement raises PropertyChanged so bindings follow the rebuild.
            private set
            {
                pageElement = value;
                OnPropertyChanged("PageElement");
            }
        }

        public MapperRule Rule { get; }
        #endregion

        #region variables

        /// <summary>
        /// The widget the handler is attached to, kept apart from Rule.Widget so the old instance
        /// can still be unsubscribed after the rule swaps it.
        /// </summary>
        private InterfaceElement Widget;
        private PositionValidator positionValidator;
        /// <summary>
        /// Set only by StartObserving and StopObserving; UpdateWidget reads it to decide whether to
        /// stop the old element and start the new one.
        /// </summary>
        private bool isObserving = false;
        #endregion



        /// <summary>
        /// isObserving is still false here, so the first element is built but not started; a caller
        /// must call StartObserving before the container or its element reacts to model changes.
        /// </summary>
        public WidgetContainerViewModel(MapperRule rule, PositionValidator positionValidationFunc)
        {
            Rule = rule;
            Widget = Rule.Widget;
            positionValidator = positionValidationFunc;

            UpdateWidget();
        }
        /// <summary>
        /// Subscribes to the rule, the current widget and the element, in that order; StopObserving
        /// detaches the same three, so the two calls are meant to be paired.
        /// </summary>
        public void StartObserving()
        {
            Rule.PropertyChanged += Rule_PropertyChanged;
            if (Widget != null)
                Widget.PropertyChanged += Widget_PropertyChanged;
            if (PageElement != null)
                PageElement.StartObserving();
            isObserving = true;
        }

        public void StopObserving()
        {
            Rule.PropertyChanged -= Rule_PropertyChanged;
            if (Widget != null)
                Widget.PropertyChanged -= Widget_PropertyChanged;
            if (PageElement != null)
                PageElement.StopObserving();
            isObserving = false;
        }


        /// <summary>
        /// A null or empty property name counts as every property having changed. After a kind
        /// change, the new element checks its own size, e.g. turning a Button into a JoyStick2D
        /// builds a Joystick2DEditVM and then calls ValidateSize on it.
        /// </summary>
        private void Widget_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName.Equals("WidgetType"))
            {
                UpdateWidget();

                PageElement?.ValidateSize();
            }
        }

        private void Rule_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName.Equals("Widget"))
            {
                // This rewires the subscription even when the container is not observing, and it
                // rebuilds PageElement for the new widget.
                if (Widget != null)
                    Widget.PropertyChanged -= Widget_PropertyChanged;
                Widget = Rule.Widget;
                if (Widget != null)
                    Widget.PropertyChanged += Widget_PropertyChanged;

                UpdateWidget();
            }
        }

        /// <summary>
        /// The old element is stopped first, so a discarded element no longer reacts to model
        /// changes. The new one is started only when the container itself is observing.
        /// </summary>
        private void UpdateWidget()
        {
            if (isObserving && PageElement != null)
                PageElement.StopObserving();

            PageElement = GetWidget(Rule, positionValidator);

            if (isObserving && PageElement != null)
                PageElement.StartObserving();
        }

        /// <summary>
        /// Builds a new edit view model from the rule's widget and action and the shared position
        /// validator. A null widget fails the type pattern and gives null. None, ColorSelector,
        /// EnumWheel and MultiStateIndicator also give null.
        /// </summary>
        public static WidgetEditVM GetWidget(MapperRule Rule, PositionValidator positionValidator)
        {
            WidgetEditVM pageElement = null;
            InterfaceElement widget = Rule.Widget;
            MapperAction action = Rule.Action;
            if (widget is InterfaceElement widgetDescriptor)
            {
                switch (widgetDescriptor.WidgetType)
                {
                    case InterfaceElement.WidgetKind.ToggleButton:
                        pageElement = new ToggleButtonEditVM(widget, action, positionValidator);
                        break;

                    case InterfaceElement.WidgetKind.ToggleSwitch:
                        pageElement = new ToggleSwitchEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.IconToggleButton:
                        pageElement = new IconToggleButtonEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.Button:
                        pageElement = new ButtonEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.IconButton:
                        pageElement = new IconButtonEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.ColorSelector:
                        break;
                    case InterfaceElement.WidgetKind.NumericSlider:
                        pageElement = new SliderEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.EnumWheel:
                        break;
                    case InterfaceElement.WidgetKind.EnumDropdown:
                        pageElement = new EnumDropdownEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.TimeDuration:
                        pageElement = new TimeDurationEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.TimeSelection:
                        pageElement = new TimeSelectorEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.JoyStick2D:
                        pageElement = new Joystick2DEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.JoyStick1D:
                        pageElement = new Joystick1DEditVM(widget, action, positionValidator);
                        break;

                    case InterfaceElement.WidgetKind.TextInput:
                        pageElement = new TextInputEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.StringDisplay:
                        pageElement = new StringDisplayEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.IndicatorLight:
                        pageElement = new IndicatorLightEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.MultiStateIndicator:
                        break;
                    case InterfaceElement.WidgetKind.VideoDisplay:
                        pageElement = new VideoDisplayEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.ImageDisplay:
                        pageElement = new ImageDisplayEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.ProgressBar:
                        pageElement = new ProgressBarEditVM(widget, action, positionValidator);
                        break;
                    case InterfaceElement.WidgetKind.None:
                        pageElement = null;
                        break;
                    // A kind value outside the listed cases throws, whereas WidgetInfo.Get returns
                    // null for such a value.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return pageElement;
        }
    }
}
