/*
 * Abstract base for editor view models of widgets that holds the widget's MapperAction and
 * refreshes all bound properties when the action, its value constraint or that constraint's enum
 * constants change. Subscribing is explicit: StartObserving attaches the handlers and
 * StopObserving removes them, so the two calls have to be paired over the view model's life.
 */
using Talratix.Cloud;
using System;
using System.Collections.Specialized;
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.Editor
{
    /// <summary>
    /// Base class for all showcase views used by the editor.
    /// </summary>
    abstract class WidgetEditVM : PageElementEditVM
    {
        /// <summary>
        /// Assigned once in the constructor and not replaced afterwards.
        /// </summary>
        public readonly MapperAction Action;
        public InterfaceElement.WidgetKind WidgetType
        {
            get { return element.WidgetType; }
        }

        public int MappingId
        {
            get { return element.MappingId; }
        }

        /// <summary>
        /// Only actions that target an AppVar show the target edit button.
        /// </summary>
        public bool ShowTargetEditButton
        {
            get
            {
                return Action.Target.TargetType == ActionTarget.Type.AppVar;
            }
        }

        /// <summary>
        /// The constructor does not subscribe to anything; StartObserving must be called for
        /// changes to be seen.
        /// </summary>
        public WidgetEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc) :  base(element, positionValidationFunc)
        {
            Action = action;
        }

        /// <summary>
        /// A Widget's view model must call this when it is constructed.
        /// </summary>
        public void StartObserving()
        {
            Action.PropertyChanged += Action_PropertyChanged;
            // With no value constraint, only the action itself is observed.
            if (Action.ValueConstraint != null)
            {
                Action.ValueConstraint.PropertyChanged += ValueConstraint_PropertyChanged;
                Action.ValueConstraint.EnumConstants.CollectionChanged += EnumConstants_CollectionChanged;
            }
        }

        /// <summary>
        /// A Widget's view model must call this when it is destructed.
        /// </summary>
        public void StopObserving()
        {
            // Removes only the handlers from the ValueConstraint that is current at the time of
            // this call.
            Action.PropertyChanged -= Action_PropertyChanged;
            if (Action.ValueConstraint != null)
            {
                Action.ValueConstraint.PropertyChanged -= ValueConstraint_PropertyChanged;
                Action.ValueConstraint.EnumConstants.CollectionChanged -= EnumConstants_CollectionChanged;
            }
        }

        private void EnumConstants_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnAllPropertiesChanged();
        }

        private void ValueConstraint_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnAllPropertiesChanged();
        }

        private void Action_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change to the action may have replaced its constraint, so the handlers are
            // attached to the current one; removing them first keeps a constraint from being
            // subscribed twice, and removing an absent handler does nothing.
            if (Action.ValueConstraint != null)
            {
                Action.ValueConstraint.PropertyChanged -= ValueConstraint_PropertyChanged;
                Action.ValueConstraint.PropertyChanged += ValueConstraint_PropertyChanged;

                Action.ValueConstraint.EnumConstants.CollectionChanged -= EnumConstants_CollectionChanged;
                Action.ValueConstraint.EnumConstants.CollectionChanged += EnumConstants_CollectionChanged;
            }
            // Any change to the action refreshes every bound property, whatever the property name
            // was.
            OnAllPropertiesChanged();
        }
    }
}
