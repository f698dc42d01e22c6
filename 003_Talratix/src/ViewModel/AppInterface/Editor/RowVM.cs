/*
 * Wraps one MapperRule as a bindable editor row. It exposes the rule's action, widget and message,
 * and keeps the lists of offered widget kinds and message kinds consistent with the operation
 * type, value source, data type and constraint. Changing the operation type or value source
 * rebuilds those lists. The current widget is kept only if its kind is still offered, and is
 * otherwise reset. The constructor prepares one MessageVM per message kind, reusing the model's
 * own message for its kind, and then runs the refresh steps. MapperEnum edits one enum constant
 * and pushes the change to rows through a callback supplied by its creator.
 */
using Talratix.Model;
using Talratix.ViewModel.AppInterface.ControlPanel;
using Talratix.ViewModel.AppInterface.Message;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Talratix.ViewModel.AppInterface.Editor
{
    /// <summary>
    /// All reads and writes go through the single MapperRule held in model, so the row view model
    /// and the rule it edits always describe the same state.
    /// </summary>
    internal class RowVM : BaseViewModel
    {
        /// <summary>
        /// Each of these three MessageVMs exists for the row's whole lifetime. At most one of them
        /// wraps the model's existing message, and RefreshAvailableMessageTypes chooses which ones
        /// are offered.
        /// </summary>
        private readonly MessageVM MessageOutEmail;
        private readonly MessageVM MessageOutSMS;
        private readonly MessageVM MessageInAndroidNotification;

        public bool IsDeprecated => model.IsDeprecated;
        public MapperAction EditableAction => model.Action;   // Intended for the only "real" editing operations; not copying.
        public int MappingId => model.MappingId; 
        public MapperAction.OperationType OperationType
        {
            get { return model.Action.Operation; }
            // Writes to the model first, so that the refreshes below filter against the new
            // operation. RefreshAvailableWidgetTypes can reset SelectedWidget when the current
            // kind is no longer allowed.
            set
            {
                model.Action.Operation = value;
                OnAllPropertiesChanged();
                RefreshAvailableWidgetTypes();
                RefreshAvailableMessageTypes();
            }
        }
        public bool OperationTypeSetSelected => OperationType == MapperAction.OperationType.Set;
        public bool OperationTypeGetSelected => OperationType == MapperAction.OperationType.Get;
        public bool OperationTypeExecSelected => OperationType == MapperAction.OperationType.ExecuteCommand;

        /// <summary>
        /// Set and ExecuteCommand rows point left and Get rows point right, so exactly one of these
        /// two is true for those three operations.
        /// </summary>
        public bool OperationDirectionLeft => OperationTypeExecSelected || OperationTypeSetSelected;
        public bool OperationDirectionRight => OperationTypeGetSelected;

        public MapperAction.ValueDataType RowDataType => EditableAction.GetDataType();
        /// <summary>
        /// A missing ValueConstraint is reported as None. RefreshValidation relies on this to skip
        /// constraint handling when there is no constraint.
        /// </summary>
        public MapperAction.ConstraintType RowConstraintType => EditableAction.ValueConstraint?.ConstraintType ?? MapperAction.ConstraintType.None;
        public ActionTarget.Type RowTargetType => EditableAction.Target.TargetType;

        public bool TargetIsAppVar => RowTargetType == ActionTarget.Type.AppVar;
        public bool TargetIsPVar => RowTargetType == ActionTarget.Type.DevicePVar;
        public bool TargetIsCommand => RowTargetType == ActionTarget.Type.DeviceCommand;

        


        public string ActionDisplayString
        {
            get
            {
                // For Set the label names the value source, so it changes whenever
                // SelectedValueSource changes. Its setter raises ActionDisplayString for that
                // reason.
                if (OperationTypeSetSelected)
                    return SelectedValueSource.DisplayName;

                if (OperationTypeGetSelected)
                    return I18N.String(I18N.MprActionDisplayValueTitle);

                if (OperationTypeExecSelected)
                    return I18N.String(I18N.MprActionExecCommandTitle);

                // Any other operation value raises a debug alert and falls through to an empty
                // label instead of throwing.
                DebugAlert.Fail("Missing Operation Type: " + OperationType);

                return string.Empty;
            }
        }

        public WidgetInfo SelectedWidget
        {
            // A row with no widget maps to whatever WidgetInfo.Get returns for WidgetKind.None.
            get { return WidgetInfo.Get(model.Widget?.WidgetType ?? InterfaceElement.WidgetKind.None); }
            set
            {
                // Re-selecting the current kind returns early, so the widget's position and
                // properties are not reset.
                if (value == SelectedWidget)
                    return;

                // With no widget yet, one is created from the chosen kind. A null value yields
                // kind None with interface WidgetIn.
                if (model.Widget == null)
                {
                    model.Widget = new InterfaceElement(value?.InterfaceType ?? InterfaceElement.InterfaceKind.WidgetIn,
                                                        value?.Type ?? InterfaceElement.WidgetKind.None,
                                                        MappingId);
                }
                else
                {
                    var newWidgetKind = value?.Type ?? InterfaceElement.WidgetKind.None;
                    var newInterfaceType = value?.InterfaceType ?? InterfaceElement.InterfaceKind.WidgetIn;
                    // Changing kind replaces the properties with the new kind's defaults. Position
                    // and page are carried over so the widget stays where it was placed. For
                    // example, moving from one kind at X 10, Y 20 on page 2 keeps 10, 20 and 2.
                    var newProperties = ElementProperties.GetDefault(newWidgetKind);
                    var oldProperties = model.Widget.ElementProperties;
                    if (oldProperties != null && newProperties != null)
                    {
                        newProperties.XPosition = oldProperties.XPosition;
                        newProperties.YPosition = oldProperties.YPosition;
                        newProperties.PageNumber = oldProperties.PageNumber;
                    }
                    // When GetDefault gives nothing for the new kind, the old properties stay
                    // attached and only the kind and interface type change.
                    if (newProperties != null)
                    {
                        model.Widget.ElementProperties = newProperties;
                    }

                    model.Widget.WidgetType = newWidgetKind;
                    model.Widget.InterfaceType = newInterfaceType;
                }

                // IsActive depends on SelectedWidget, so it is raised as well.
                OnPropertyChanged("SelectedWidget");
                OnPropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// Keeps the IsSelected flag on at most one MessageVM and mirrors the choice into
        /// model.Message. A null choice removes the model's message.
        /// </summary>
        public MessageVM SelectedMessage
        {
            get { return selectedMessage; }
            set
            {
                if (value == null)
                {
                    if (selectedMessage != null)
                        selectedMessage.IsSelected = false;
                    selectedMessage = null;
                    model.Message = null;
                }
                else
                {
                    // Re-assigning the same MessageVM must not deselect it, because it is set
                    // selected again just below.
                    if (selectedMessage != null && selectedMessage != value)
                        selectedMessage.IsSelected = false;
                    selectedMessage = value;
                    selectedMessage.IsSelected = true;
                    model.Message = value.GetModel();
                }
                OnPropertyChanged("SelectedMessage");
                OnPropertyChanged("IsActive");
            }
        }

        public bool SelectedInputSourceFixed
        {
            get { return SelectedValueSource == ValueSourceType.Fixed; }
        }

        public ValueSourceType SelectedValueSource
        {
            // Maps the model's enum onto one of the three shared ValueSourceType instances, so
            // callers can compare with ==.
            get { return ValueSourceType.Get(model.Action.ValSource); }
            set
            {
                // Null and unchanged values are ignored, so the clearing and refreshing below run
                // only on a real change.
                if (value == null || value == SelectedValueSource)
                    return;

                model.Action.ValSource = value.Type;

                // NoSelection clears both the expression and the widget. Input clears only the
                // expression, since the value then comes from the widget. Fixed keeps the
                // expression as the constant.
                if (model.Action.ValSource == MapperAction.ValueSource.NoSelection)
                {
                    ValuationExpression = null;
                    SelectedWidget = null;
                }
                else if (model.Action.ValSource == MapperAction.ValueSource.Input)
                {
                    ValuationExpression = null;
                }

                OnPropertyChanged("SelectedValueSource");
                OnPropertyChanged("SelectedInputSourceFixed");
                OnPropertyChanged("ActionDisplayString");
                // For Set rows the value source narrows the widget list, so the list must be
                // rebuilt after every change.
                RefreshAvailableWidgetTypes();
            }
        }

        /// <summary>
        /// A closed set of three instances with a private constructor. Equality throughout RowVM is
        /// by reference against these static fields. Display names are looked up through I18N once,
        /// when the class is initialised.
        /// </summary>
        public class ValueSourceType
        {
            public string DisplayName { get; }
            public readonly MapperAction.ValueSource Type;

            private ValueSourceType(string displayName, MapperAction.ValueSource type)
            {
                DisplayName = displayName;
                Type = type;
            }

            public static readonly ValueSourceType NoSelection =
                new ValueSourceType(I18N.String(I18N.MprValueFromSelectASource),
                                    MapperAction.ValueSource.NoSelection);
            public static readonly ValueSourceType Input =
                new ValueSourceType(I18N.String(I18N.MprActionSetFromInput),
                                    MapperAction.ValueSource.Input);
            public static readonly ValueSourceType Fixed =
                new ValueSourceType(I18N.String(I18N.MprActionSetFromFixed),
                                    MapperAction.ValueSource.Fixed);

            /// <summary>
            /// Any source value other than these three yields null. SelectedValueSource and
            /// SelectedInputSourceFixed pass that null on or compare against it.
            /// </summary>
            public static ValueSourceType Get(MapperAction.ValueSource type)
            {
                if (type == MapperAction.ValueSource.Input)
                    return Input;
                if (type == MapperAction.ValueSource.Fixed)
                    return Fixed;
                if (type == MapperAction.ValueSource.NoSelection)
                    return NoSelection;
                return null;
            }
        }

        /// <summary>
        /// Created lazily by the first RefreshValidation and then reused, so bindings to it keep
        /// the same object.
        /// </summary>
        public TypedValueVM ValuationExprValidator { get; set; }

        public string ValuationExpression
        {
            get { return model.Action.ValuationExpression; }
            set
            {
                // Writing the expression does not run validation by itself. RefreshValidation
                // validates the current expression only when the validator already existed.
                model.Action.ValuationExpression = value;
                OnPropertyChanged("ValuationExpression");
            }
        }

        public PreClearResetObservableCollection<ActionCommandArgument> ActionCommandArgs
        {
            get
            {
                var action = model.Action.Target;

                // Only ExecuteCommand rows that target a device command have arguments. Every
                // other row gets null.
                if (OperationType != MapperAction.OperationType.ExecuteCommand
                    || action.TargetType != ActionTarget.Type.DeviceCommand)
                    return null;

                // The getter creates and stores an empty argument collection on the model the
                // first time it is read for a command row.
                if (action.CommandArgs == null)
                    action.CommandArgs = new PreClearResetObservableCollection<ActionCommandArgument>();

                return model.Action.Target.CommandArgs;
            }
        }
        public string RowDescription
        {
            get
            {
                return model.Action.RowDescription;
            }
            set
            {
                model.Action.RowDescription = value;

                OnPropertyChanged("RowDescription");
                OnPropertyChanged("RowDescriptionEmpty");
            }
        }
        public string DescriptionPlaceholderText
        {
            get
            {
                // Get and ExecuteCommand rows use the output placeholder. Only Set rows use the
                // input placeholder.
                if (!OperationTypeSetSelected)
                    return I18N.String(I18N.MprActionSetDescriptionPlaceholderOutput);

                return I18N.String(I18N.MprActionSetDescriptionPlaceholderInput);
            }
        }

        public bool RowDescriptionEmpty => string.IsNullOrEmpty(RowDescription);

        /// <summary>
        /// Passes straight through to the model.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return model.Enabled;
            }
            set
            {
                model.Enabled = value;
            }
        }

        public event Action<bool> EditingChanged;
        private bool isEditing;
        public bool IsEditing
        {
            get
            {
                return isEditing;
            }
            // Every assignment raises EditingChanged and then PropertyChanged, even when the value
            // is unchanged.
            set
            {
                isEditing = value;
                EditingChanged?.Invoke(value);
                OnPropertyChanged("IsEditing");
            }
        }

        /// <summary>
        /// Command rows never show enum choices, whatever their constraint.
        /// </summary>
        public bool HasEnums => !OperationTypeExecSelected && RowConstraintType == MapperAction.ConstraintType.Enum;
        /// <summary>
        /// Returns the constraint's own collection, so edits made through it change the model
        /// directly. The result is null when there is no constraint.
        /// </summary>
        public ObservableCollection<string> Enums => EditableAction.ValueConstraint?.EnumConstants;

        public bool HasMessageOutEmail => SelectedMessage != null && SelectedMessage.IsTypeEmailOut;       // Don't use this in code to find out what the current message type is. Use SelectedMessage.Is*.
        public bool HasMessageOutSMS => SelectedMessage != null && SelectedMessage.IsTypeSMSOut;
        public bool HasMessageInAndroidNotif => SelectedMessage != null && SelectedMessage.IsTypeAndroidNotifIn;

        /// <summary>
        /// Email and SMS keep separate targets, and this reads or writes the one for the selected
        /// kind. Any other message kind reads as null. Writing null is ignored.
        /// </summary>
        public MessageVM.MessageTarget MessageSendTo
        {
            get
            {
                if (HasMessageOutEmail)
                    return SelectedMessage.EmailTarget;

                if (HasMessageOutSMS)
                    return SelectedMessage.SMSTarget;

                return null;
            }
            set
            {
                if (value == null)
                    return;

                if (HasMessageOutEmail)
                    SelectedMessage.EmailTarget = value;

                else if (HasMessageOutSMS)
                    SelectedMessage.SMSTarget = value;
            }
        }
        /// <summary>
        /// Only email messages have a subject. Other kinds read as empty, and writes to them are
        /// dropped.
        /// </summary>
        public string MessageSubject
        {
            get
            {
                if (!HasMessageOutEmail)
                    return string.Empty;

                return SelectedMessage.EmailSubject;
            }
            set
            {
                if (HasMessageOutEmail)
                    SelectedMessage.EmailSubject = value;
            }
        }
        /// <summary>
        /// The body is shared by email and SMS, routed to the field for the selected kind. Other
        /// kinds read as empty and drop writes.
        /// </summary>
        public string MessageBody
        {
            get
            {
                if (HasMessageOutEmail)
                    return SelectedMessage.EmailBody;

                if (HasMessageOutSMS)
                    return SelectedMessage.SMSBody;

                return string.Empty;
            }
            set
            {
                if (HasMessageOutEmail)
                    SelectedMessage.EmailBody = value;

                else if (HasMessageOutSMS)
                    SelectedMessage.SMSBody = value;
            }
        }
                
        /// <summary>
        /// These three notification fields are only live while an Android notification is selected.
        /// Otherwise they read as empty and ignore writes.
        /// </summary>
        public string NotifAppName
        {
            get { return HasMessageInAndroidNotif ? SelectedMessage.AppName : string.Empty; }
            set { if (HasMessageInAndroidNotif) SelectedMessage.AppName = value; }
        }
        public string NotifTitle
        {
            get { return HasMessageInAndroidNotif ? SelectedMessage.NotifTitle : string.Empty; }
            set { if (HasMessageInAndroidNotif) SelectedMessage.NotifTitle = value; }
        }
        public string NotifContent
        {
            get { return HasMessageInAndroidNotif ? SelectedMessage.NotifBody : string.Empty; }
            set { if (HasMessageInAndroidNotif) SelectedMessage.NotifBody = value; }
        }

        /// <summary>
        /// A row counts as active once it has either a widget or a message.
        /// </summary>
        public bool IsActive => SelectedWidget != null || SelectedMessage != null;
        /// <summary>
        /// Both lists are cleared and refilled in place rather than replaced. The refresh methods
        /// invoke WidgetsRefreshed and MessagesRefreshed so that listeners can react.
        /// </summary>
        public List<WidgetInfo> AvailableWidgetTypes { get; } = new List<WidgetInfo>();
        public List<MessageVM> AvailableMessageTypes { get; } = new List<MessageVM>();
        public List<ValueSourceType> ValueSourceOptions { get; } = new List<ValueSourceType>
                                                                        {
                                                                            ValueSourceType.NoSelection,
                                                                            ValueSourceType.Input,
                                                                            ValueSourceType.Fixed
                                                                        };
        /// <summary>
        /// Filled in the constructor with None and DAppOwner, then handed to all three MessageVMs.
        /// </summary>
        public List<MessageVM.MessageTarget> AvailableMessageTargets { get; set; } = new List<MessageVM.MessageTarget>();

        public Action<RowVM> MessagesRefreshed = row => { };  // Parameter unnecessary, but conveys intent.
        /// <summary>
        /// Both callbacks start as no-op delegates and can be replaced by the owner to hear about
        /// list rebuilds. The constructor's first refresh runs before any owner can replace them.
        /// </summary>
        public Action<RowVM> WidgetsRefreshed = row => { };

        /// <summary>
        /// GetModel returns this same reference, so callers that change it must then call
        /// NotifyActionChanged.
        /// </summary>
        private readonly MapperRule model;
        /// <summary>
        /// Set to true only while RefreshAvailableWidgetTypes raises SelectedWidget after restoring
        /// the unchanged widget. Listeners can check it to tell that refresh apart from a new
        /// choice by the user.
        /// </summary>
        public bool IgnoreSelectedWidgetChanged;
        private MessageVM selectedMessage;

        public RowVM(MapperRule rowDef)
        {
            model = rowDef;

            // The targets must be in the list before SetMessageTargets hands it to the message
            // view models below.
            AvailableMessageTargets.Add(MessageVM.MessageTarget.None);
            AvailableMessageTargets.Add(MessageVM.MessageTarget.DAppOwner);

            if (model.Message != null)
            {
                // The model's existing message is wrapped by the MessageVM of its kind and
                // selected. The SelectedMessage setter then stores that MessageVM's model back
                // into model.Message.
                switch (model.Message.MessageType)
                {
                    case InterfaceElement.MessageKind.None:
                        break;
                    case InterfaceElement.MessageKind.AndroidNotificationIn:
                        MessageInAndroidNotification = new MessageVM(model.Message);
                        MessageInAndroidNotification.IsSelected = true;
                        SelectedMessage = MessageInAndroidNotification;
                        break;
                    case InterfaceElement.MessageKind.EmailOut:
                        MessageOutEmail = new MessageVM(model.Message);
                        MessageOutEmail.IsSelected = true;
                        SelectedMessage = MessageOutEmail;
                        break;
                    case InterfaceElement.MessageKind.SmsOut:
                        MessageOutSMS = new MessageVM(model.Message);
                        MessageOutSMS.IsSelected = true;
                        SelectedMessage = MessageOutSMS;
                        break;
                    default:
                        // An unknown message kind stops construction with an exception.
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Kinds not taken from the model get a fresh, unselected message carrying this row's
            // MappingId, so all three fields are non-null from here on.
            if (MessageInAndroidNotification == null)
                MessageInAndroidNotification = new MessageVM(new InterfaceElement(InterfaceElement.InterfaceKind.MessageIn, InterfaceElement.MessageKind.AndroidNotificationIn, MappingId));
            if (MessageOutEmail == null)
                MessageOutEmail = new MessageVM(new InterfaceElement(InterfaceElement.InterfaceKind.MessageOut, InterfaceElement.MessageKind.EmailOut, MappingId));
            if (MessageOutSMS == null)
                MessageOutSMS = new MessageVM(new InterfaceElement(InterfaceElement.InterfaceKind.MessageOut, InterfaceElement.MessageKind.SmsOut, MappingId));
            MessageInAndroidNotification.SetMessageTargets(AvailableMessageTargets);
            MessageOutEmail.SetMessageTargets(AvailableMessageTargets);
            MessageOutSMS.SetMessageTargets(AvailableMessageTargets);
            // Runs only after all three MessageVMs exist, because it adds them to
            // AvailableMessageTypes.
            RefreshAvailableMessageTypes();

            // This may rebuild model.Widget from its JSON, or reset the widget when its kind is
            // not allowed for the loaded action.
            RefreshAvailableWidgetTypes();
            // On this first call the validator is created without validating, so a freshly loaded
            // row reports no validation result yet.
            RefreshValidation();
            OnAllPropertiesChanged();
        }

        /// <summary>
        /// Call this after the action has been changed from outside, for example through
        /// EditableAction. It re-raises all properties and re-runs the three refresh steps in the
        /// same order the constructor uses.
        /// </summary>
        public void NotifyActionChanged()
        {
            OnAllPropertiesChanged();
            RefreshAvailableWidgetTypes();
            RefreshAvailableMessageTypes();
            RefreshValidation();
        }

        public MapperRule GetModel()
        {
            return model;
        }

        /// <summary>
        /// Builds the allowed widget kinds by successive intersections: the operation's base set,
        /// then for Set the value source, then the data type, then the constraint. For example, a
        /// Set row with a Fixed source, an Integer PVar target and a Range constraint gets
        /// OperationSetWidgets ∩ ValueSourceConstantWidgets ∩ DataTypeIntegerWidgets ∩
        /// ConstraintRangeWidgets.
        /// </summary>
        private void RefreshAvailableWidgetTypes()
        {
            var applicableWidgets = new List<InterfaceElement.WidgetKind>();

            switch (OperationType)
            {
                case MapperAction.OperationType.Get:
                    applicableWidgets.AddRange(WidgetCollections.OperationGetWidgets);
                    break;
                case MapperAction.OperationType.Set:
                    applicableWidgets.AddRange(WidgetCollections.OperationSetWidgets);
                    // A Set row with source NoSelection keeps the whole Set base list.
                    if (SelectedValueSource == ValueSourceType.Input)
                        applicableWidgets = applicableWidgets.Intersect(WidgetCollections.ValueSourceInputWidgets).ToList();
                    else if (SelectedValueSource == ValueSourceType.Fixed)
                        applicableWidgets = applicableWidgets.Intersect(WidgetCollections.ValueSourceConstantWidgets).ToList();
                    break;
                case MapperAction.OperationType.ExecuteCommand:
                    applicableWidgets.AddRange(WidgetCollections.OperationExecuteCommandWidgets);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Without a constraint this filter is skipped. PVar targets use the plain data-type
            // sets, and other targets use the Selection variants.
            switch (EditableAction.ValueConstraint?.ValueDataType)
            {
                case null:
                    break;
                case MapperAction.ValueDataType.NoSelection:
                    applicableWidgets = applicableWidgets.Intersect(WidgetCollections.DataTypeAnyWidgets).ToList();
                    break;
                case MapperAction.ValueDataType.Integer:
                    if (TargetIsPVar)
                        applicableWidgets = applicableWidgets.Intersect(WidgetCollections.DataTypeIntegerWidgets).ToList();
                    else
                        applicableWidgets = applicableWidgets.Intersect(WidgetCollections.DataTypeIntegerSelectionWidgets).ToList();
                    break;
                case MapperAction.ValueDataType.Number:
                    if (TargetIsPVar)
                        applicableWidgets = applicableWidgets.Intersect(WidgetCollections.DataTypeNumberWidgets).ToList();
                    else
                        applicableWidgets = applicableWidgets.Intersect(WidgetCollections.DataTypeNumberSelectionWidgets).ToList();
                    break;
                case MapperAction.ValueDataType.String:
                    if (TargetIsPVar)
                        applicableWidgets = applicableWidgets.Intersect(WidgetCollections.DataTypeStringWidgets).ToList();
                    else
                        applicableWidgets = applicableWidgets.Intersect(WidgetCollections.DataTypeStringSelectionWidgets).ToList();
                    break;
                case MapperAction.ValueDataType.Structure:
                    applicableWidgets = applicableWidgets.Intersect(WidgetCollections.DataTypeStructWidgets).ToList();
                    break;
                default:
                    break;
            }

            // Skipped when there is no constraint. For None, PVar targets use
            // ConstraintNoneWidgets and other targets use the display variant.
            switch (EditableAction.ValueConstraint?.ConstraintType)
            {
                case null:
                    break;
                case MapperAction.ConstraintType.None:
                    if (TargetIsPVar)
                        applicableWidgets = applicableWidgets.Intersect(WidgetCollections.ConstraintNoneWidgets).ToList();
                    else
                        applicableWidgets = applicableWidgets.Intersect(WidgetCollections.ConstraintNoneWidgetsForDisplay).ToList();
                    break;
                case MapperAction.ConstraintType.Range:
                    applicableWidgets = applicableWidgets.Intersect(WidgetCollections.ConstraintRangeWidgets).ToList();
                    break;
                case MapperAction.ConstraintType.Enum:
                    applicableWidgets = applicableWidgets.Intersect(WidgetCollections.ConstraintEnumWidgets).ToList();
                    break;
                default:
                    break;
            }

            // The old kind and a JSON snapshot of the widget are taken before the list is cleared,
            // so the widget can be restored afterwards.
            WidgetInfo oldWidget = SelectedWidget;
            var oldWidgetProperties = model.Widget?.ToJson();

            AvailableWidgetTypes.Clear();
            foreach (var widget in applicableWidgets)
            {
                var widgetInfo = WidgetInfo.Get(widget);
                if (widgetInfo != null)
                {
                    AvailableWidgetTypes.Add(widgetInfo);
                }
            }
            // Listeners are told before the selection is restored or reset, so at that point they
            // see the new list while the old widget is still in the model.
            WidgetsRefreshed?.Invoke(this);

            // If the old kind is still offered, the widget is rebuilt from its JSON snapshot as a
            // new InterfaceElement with the same content. The property is re-raised under
            // IgnoreSelectedWidgetChanged.
            if (AvailableWidgetTypes.Contains(oldWidget) && oldWidgetProperties != null)
            {
                model.Widget = new InterfaceElement(oldWidgetProperties, MappingId);

                IgnoreSelectedWidgetChanged = true;
                OnPropertyChanged("SelectedWidget");
                IgnoreSelectedWidgetChanged = false;

                OnPropertyChanged("IsActive");
            }
            else
            {
                // Otherwise the widget goes through the SelectedWidget setter with null. That
                // keeps an InterfaceElement but gives it kind None and interface WidgetIn, unless
                // the current value already equals null.
                SelectedWidget = null;
            }
        }

        /// <summary>
        /// Get rows are offered email and SMS output. Set and ExecuteCommand rows are offered only
        /// the Android notification input. SelectedMessage is left as it is.
        /// </summary>
        private void RefreshAvailableMessageTypes()
        {
            AvailableMessageTypes.Clear();

            switch (OperationType)
            {
                case MapperAction.OperationType.Get:
                    AvailableMessageTypes.Add(MessageOutEmail);
                    AvailableMessageTypes.Add(MessageOutSMS);
                    break;
                case MapperAction.OperationType.Set:
                    AvailableMessageTypes.Add(MessageInAndroidNotification);
                    break;
                case MapperAction.OperationType.ExecuteCommand:
                    AvailableMessageTypes.Add(MessageInAndroidNotification);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            MessagesRefreshed?.Invoke(this);
        }

        /// <summary>
        /// Points the shared validator at the row's current data type and constraint. NoSelection
        /// and None map to null, and Range rows also receive their Min and Max. Command rows are
        /// skipped entirely.
        /// </summary>
        public void RefreshValidation()
        {
            if (EditableAction.Operation == MapperAction.OperationType.ExecuteCommand)
                return;

            bool validatorAlreadyExisted = true;

            var dataType = (RowDataType == MapperAction.ValueDataType.NoSelection)
                            ? null
                            : RowGroupVM.DataType.Get(RowDataType);

            var constraintType = (RowConstraintType == MapperAction.ConstraintType.None)
                                    ? null
                                    : RowGroupVM.DataConstraintType.Get(RowConstraintType);

            if (ValuationExprValidator == null)
            {
                validatorAlreadyExisted = false;
                ValuationExprValidator = new TypedValueVM();
            }

            ValuationExprValidator.DataType = dataType;
            ValuationExprValidator.ConstraintType = constraintType;

            // ValueConstraint is non-null here, because a null constraint maps to None and None
            // maps to a null constraintType.
            if (constraintType == RowGroupVM.DataConstraintType.Range)
            {
                ValuationExprValidator.MinimumValue = EditableAction.ValueConstraint.Min;
                ValuationExprValidator.MaximumValue = EditableAction.ValueConstraint.Max;
            }

            // Only an existing validator re-checks the current expression. A newly created one is
            // set up but not run.
            if (validatorAlreadyExisted)
                ValuationExprValidator.Validate(ValuationExpression);
        }

        public RowVM Copy()
        {
            // Makes a deep copy by round-tripping the rule through JSON. The new row builds its
            // own MessageVMs and validator and starts with no-op callbacks.
            return new RowVM(new MapperRule(model.ToJson()));
        }
    }

    /// <summary>
    /// Edits a single entry of an enum constant list. Reads come from the source collection, and
    /// writes are applied to rows through the SetAllRows callback.
    /// </summary>
    internal class MapperEnum : TypedValueVM
    {
        private readonly ObservableCollection<string> EnumSource;
        /// <summary>
        /// Index is a public field. Value reads and writes at whatever Index holds at the time of
        /// the call.
        /// </summary>
        public int Index;

        public string Value
        {
            get => EnumSource[Index];
            set
            {
                // The new text is validated against DataType, and then the same index of each
                // row's EnumConstants is overwritten through the callback.
                Validate(value);
                SetAllRows(row => row.EditableAction.ValueConstraint.EnumConstants[Index] = value);
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Supplied by the creator. It receives a per-row action and decides which rows that action
        /// runs on.
        /// </summary>
        private readonly Action<Action<RowVM>> SetAllRows;

        public MapperEnum(ObservableCollection<string> source, int index, RowGroupVM.DataType dataType, Action<Action<RowVM>> setAllRows)
        {
            DataType = dataType;
            EnumSource = source;
            Index = index;
            SetAllRows = setAllRows;
        }
    }
}
