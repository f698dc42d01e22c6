/*
 * Keeps one editor group of mapping rows in step: every rule in the mapper definition whose action
 * target equals that of a reference rule gets a RowVM here. The group's data type, constraint,
 * range and enum settings are read from the reference rule's action and written to every row's
 * editable action. The group listens to the definition's mapping collection to add and drop rows
 * as rules come and go, and to each row's property and editing events. When a row picks a widget,
 * the group narrows data type, constraint and value source to choices whose widget lists still
 * contain that widget. Detach releases the collection and row subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.Editor
{
    internal class RowGroupVM : BaseObservable
    {
        #region Types

        /// <summary>
        /// A closed set of five shared instances, since the constructor is private. Code here
        /// compares them with ==, which is a reference check, so obtain them through the static
        /// fields or Get. Display names are read from I18N once, when the type is first
        /// initialized.
        /// </summary>
        public class DataType
        {
            public static readonly DataType Any = new DataType(I18N.String(I18N.MprDataTypeObject), MapperAction.ValueDataType.NoSelection);
            public static readonly DataType Integer = new DataType(I18N.String(I18N.MprDataTypeInteger), MapperAction.ValueDataType.Integer);
            public static readonly DataType Number = new DataType(I18N.String(I18N.MprDataTypeNumber), MapperAction.ValueDataType.Number);
            public static readonly DataType String = new DataType(I18N.String(I18N.MprDataTypeString), MapperAction.ValueDataType.String);
            public static readonly DataType Struct = new DataType(I18N.String(I18N.MprDataTypeStructure), MapperAction.ValueDataType.Structure);
            /// <summary>
            /// Maps a model data type to its shared instance; an unlisted value throws, unlike
            /// DataConstraintType.Get, which returns null.
            /// </summary>
            public static DataType Get(Talratix.Model.MapperAction.ValueDataType type)
            {
                switch (type)
                {
                    case MapperAction.ValueDataType.Integer:
                        return Integer;
                    case MapperAction.ValueDataType.Number:
                        return Number;
                    case MapperAction.ValueDataType.String:
                        return String;
                    case MapperAction.ValueDataType.Structure:
                        return Struct;
                    case MapperAction.ValueDataType.NoSelection:
                        return Any;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
            }
            public readonly MapperAction.ValueDataType Type;
            public string DisplayName { get; }

            private DataType(string displayName, MapperAction.ValueDataType type)
            {
                DisplayName = displayName;
                Type = type;
            }
        }

        /// <summary>
        /// Same closed-set pattern as DataType for the three constraint kinds, likewise compared by
        /// reference.
        /// </summary>
        public class DataConstraintType
        {
            public static readonly DataConstraintType None = 
                new DataConstraintType(I18N.String(I18N.MapperNoneButton), MapperAction.ConstraintType.None);
            public static readonly DataConstraintType Range =
                new DataConstraintType(I18N.String(I18N.MapperRangeButton), MapperAction.ConstraintType.Range);
            public static readonly DataConstraintType Enum = 
                new DataConstraintType(I18N.String(I18N.MapperEnumButton), MapperAction.ConstraintType.Enum);

            /// <summary>
            /// Returns null for an unlisted value; the SelectedConstraint setter ignores null, and
            /// the display string falls through to empty for it.
            /// </summary>
            public static DataConstraintType Get(MapperAction.ConstraintType type)
            {
                switch (type)
                {
                    case MapperAction.ConstraintType.None:
                        return None;
                    case MapperAction.ConstraintType.Range:
                        return Range;
                    case MapperAction.ConstraintType.Enum:
                        return Enum;
                    default:
                        return null;
                }
            }
            public readonly MapperAction.ConstraintType Type;
            public string DisplayName { get; }

            private DataConstraintType(string displayName, MapperAction.ConstraintType type)
            {
                DisplayName = displayName;
                Type = type;
            }
        }

        #endregion
        #region Public Interface: Properties & Events

        /// <summary>
        /// The order here is the order offered to the user, with Any first and Struct last.
        /// </summary>
        public List<DataType> DataTypeOptions { get; } =
            new List<DataType>{ DataType.Any, DataType.String, DataType.Number, DataType.Integer, DataType.Struct };
        /// <summary>
        /// Starts empty and is filled and trimmed by DetermineAvailableConstraints.
        /// </summary>
        public ObservableCollection<DataConstraintType> ConstraintTypeOptions { get; set; } =
            new ObservableCollection<DataConstraintType>();

        public List<RowVM> Rows { get; } = new List<RowVM>();
        /// <summary>
        /// A public field preset to a no-op so it can be invoked without a subscriber. It is raised
        /// after rows are added, or removed while at least one row remains; RowsEmpty is raised
        /// instead once Rows is empty.
        /// </summary>
        public Action<RowGroupVM> RowsRefreshed = _ => { };

        public event Action<RowGroupVM> RowsEmpty;

        public string AccessLevel => ReferenceRow.AccessLevel;
        /// <summary>
        /// Access is read from the reference rule only. A null level yields false for both flags,
        /// and a level containing r or w anywhere enables the matching operation.
        /// </summary>
        public bool AccessReadAvailable => AccessLevel?.Contains("r") ?? false;
        public bool AccessWriteAvailable => AccessLevel?.Contains("w") ?? false;

        public ActionTarget Target => ReferenceAction.Target;
        /// <summary>
        /// Picks the name field that matches the target kind and throws for any other kind.
        /// </summary>
        public string TargetDisplayName
        {
            get
            {
                switch (Target.TargetType)
                {
                    case ActionTarget.Type.AppVar:
                        return Target.AppVarName;
                    case ActionTarget.Type.DevicePVar:
                        return Target.PVarName;
                    case ActionTarget.Type.DeviceCommand:
                        return Target.CommandName;
                    default:
                        throw new ArgumentOutOfRangeException("Unknown Action Target Type in RowGroupVM: " + Target.TargetType);
                }
            }
        }
        /// <summary>
        /// Any target that is neither an app variable nor a command gets the process-variable
        /// title.
        /// </summary>
        public string TargetDisplayNameLabel =>
            TargetIsAppVar ? I18N.String(I18N.MprActionVariableNameTitle) :
            (TargetIsCommand ? I18N.String(I18N.MprActionCmdNameTitle) : I18N.String(I18N.MprActionPVarNameTitle));

        /// <summary>
        /// Get and Set need a non-command target plus the matching access letter; command execution
        /// depends on the target kind alone.
        /// </summary>
        public bool OperationGetAvailable => !TargetIsCommand && AccessReadAvailable;
        public bool OperationSetAvailable => !TargetIsCommand && AccessWriteAvailable;
        public bool OperationExecDeviceCmdAvailable => TargetIsCommand;

        public bool TargetIsAppVar => Target.TargetType == ActionTarget.Type.AppVar;
        public bool TargetIsPVar => Target.TargetType == ActionTarget.Type.DevicePVar;
        public bool TargetIsCommand => Target.TargetType == ActionTarget.Type.DeviceCommand;

        public string OperationSetButtonText => TargetIsAppVar ?
            I18N.Format(I18N.MprAddRowSetButton, new [] { I18N.String(I18N.MprAddRowAppVariable) }) :
            I18N.Format(I18N.MprAddRowSetButton, new [] { I18N.String(I18N.MprAddRowDevicePVar) });
        public string OperationGetButtonText => TargetIsAppVar ?
            I18N.Format(I18N.MprAddRowGetButton, new[] { I18N.String(I18N.MprAddRowAppVariable) }) :
            I18N.Format(I18N.MprAddRowGetButton, new[] { I18N.String(I18N.MprAddRowDevicePVar) });

        /// <summary>
        /// True as soon as one row is active; an empty group is inactive.
        /// </summary>
        public bool IsActive
        {
            get
            {
                foreach (var row in Rows)
                {
                    if (row.IsActive)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Hidden for commands and while the type is Struct or Any, which are the types the data
        /// type setter forces back to no constraint.
        /// </summary>
        public bool ShowConstraintSection => (TargetIsAppVar || TargetIsPVar) && !TypeStructSelected && !TypeAnySelected;

        public DataType SelectedActionDataType
        {
            get
            {
                // An action without a value constraint counts as Any.
                if (ReferenceAction.ValueConstraint == null)
                    return DataType.Any;
                return DataType.Get(ReferenceAction.ValueConstraint.ValueDataType);
            }
            set
            {
                // Reassigning the current type does nothing, so none of the resets below run for
                // it.
                if (value == null || value == SelectedActionDataType)
                    return;

                ExecForAllRows(row =>
                {
                    // Choosing Any also drops each row's widget. Every row's EditableAction must
                    // already have a ValueConstraint, since it is dereferenced here without a
                    // check.
                    if (value == DataType.Any)
                        row.SelectedWidget = null;

                    row.EditableAction.ValueConstraint.ValueDataType = 
                        value?.Type ?? MapperAction.ValueDataType.NoSelection;
                });
                // The options are recomputed before the Range check below, because that check
                // reads ConstraintRangeAvailable.
                DetermineAvailableConstraints();
                if (SelectedConstraint == DataConstraintType.Range && !ConstraintRangeAvailable)
                    SelectedConstraint = DataConstraintType.None;

                // We don't actually set range / enum constraints, but if they were previously set and the
                // user changes their mind back to a type that doesn't support constraints, we reset it.
                if (TypeStructSelected || TypeAnySelected)
                    SelectedConstraint = DataConstraintType.None;

                ExecForAllRows(row => row.NotifyActionChanged());
                // Validators are rebuilt for the new type and the cached enum wrappers dropped
                // before ValidateAllEnums, so that call works on wrappers rebuilt with the type
                // SelectedActionDataType reports at that point.
                ConfigureValidators();
                ValidateAllEnums();
                OnAllPropertiesChanged();
            }
        }
        public bool TypeStructSelected => SelectedActionDataType == DataType.Struct;
        public bool TypeAnySelected => SelectedActionDataType == DataType.Any;

        public bool ConstraintNoneAvailable => ConstraintTypeOptions.Contains(DataConstraintType.None);
        public bool ConstraintRangeAvailable => ConstraintTypeOptions.Contains(DataConstraintType.Range);
        public bool ConstraintEnumAvailable => ConstraintTypeOptions.Contains(DataConstraintType.Enum);

        public bool ConstraintRangeSelected => SelectedConstraint == DataConstraintType.Range;
        public bool ConstraintEnumSelected => SelectedConstraint == DataConstraintType.Enum;

        public DataConstraintType SelectedConstraint
        {
            get
            {
                // A missing value constraint reads as None.
                return DataConstraintType.Get(ReferenceAction.ValueConstraint?.ConstraintType ?? MapperAction.ConstraintType.None);
            }
            set
            {
                // Null and command targets are ignored. Reassigning the same constraint is not
                // ignored and runs the row updates again.
                if (value == null || ReferenceAction.IsCommand)
                    return;

                // Leaving Enum empties the enum lists of every row before the new type is written;
                // switching to Enum keeps whatever lists exist.
                if (SelectedConstraint == DataConstraintType.Enum && value != DataConstraintType.Enum)
                    ClearEnums();
                
                ExecForAllRows(row =>
                {
                    // Clearing the constraint also clears each row's widget.
                    if (value == DataConstraintType.None)
                        row.SelectedWidget = null;

                    row.EditableAction.ValueConstraint.ConstraintType =
                        value.Type;
                    row.NotifyActionChanged();
                });
                OnAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Builds the constraint summary: the bare display name for None, the name with a bracketed
        /// interval for Range, the name followed by comma-separated values for Enum, and an empty
        /// string for an unknown constraint.
        /// </summary>
        public string SelectedConstraintDisplayString
        {
            get
            {
                if (SelectedConstraint == DataConstraintType.None)
                    return SelectedConstraint.DisplayName;

                if (SelectedConstraint == DataConstraintType.Range)
                {
                    string min = "-∞", max = "∞";
                    // Number ranges treat the double limits as unbounded, while every other type
                    // uses the long limits. Example: an Integer range with Min equal to
                    // long.MinValue and Max 100 shows the Range name followed by [-∞, 100].
                    if (SelectedActionDataType == DataType.Number)
                    {
                        min = DataRangeMin == Double.MinValue ? "-∞" : DataRangeMin.ToString();
                        max = DataRangeMax == Double.MaxValue ? "∞" : DataRangeMax.ToString();
                    }
                    else
                    {
                        min = DataRangeMin == long.MinValue ? "-∞" : DataRangeMin.ToString();
                        max = DataRangeMax == long.MaxValue ? "∞" : DataRangeMax.ToString();
                    }
                    return SelectedConstraint.DisplayName + " [" + min + ", " + max + "]";
                }

                if (SelectedConstraint == DataConstraintType.Enum)
                {
                    string str = SelectedConstraint.DisplayName + ": ";
                    foreach (var actionDataEnum in ActionDataEnums)
                    {
                        str += actionDataEnum.Value;
                        // The comparison with the last wrapper leaves out the trailing separator,
                        // so values 1, 2 and 3 give the Enum name, a colon, then 1, 2, 3.
                        if (actionDataEnum != ActionDataEnums[ActionDataEnums.Count - 1])
                            str += ", ";
                    }
                    return str;
                }
                return string.Empty;
            }
        }

        public string DataRangeErrorText => I18N.String(I18N.MapperValidRangeError);

        /// <summary>
        /// A separate validation model from the TypedValueVM, which is used for validating the overall valuation
        /// expression on a mapping row. We will not use this for that, because each row needs its own copy.
        /// </summary>
        public TypedValueVM DataRangeMinValidator { get; private set; }
        public TypedValueVM DataRangeMaxValidator { get; private set; }


        public double DataRangeMin
        {
            get
            {
                // Reads the reference action's minimum, or 0 when there is no constraint.
                return ReferenceAction.ValueConstraint?.Min ?? 0;
            }
            set
            {
                // Ignored for commands and for types other than Integer and Number, the only types
                // ConfigureValidators builds validators for.
                if (ReferenceAction.IsCommand)
                    return;
                if (SelectedActionDataType != DataType.Integer && SelectedActionDataType != DataType.Number)
                    return;

                // The value is validated as text, and its order against the current maximum is
                // checked separately. For example, a minimum of 10 with a maximum of 5 marks every
                // row's range invalid even when 10 itself validates.
                DataRangeMinValidator.Validate(value + "");
                var rangeValid = value <= DataRangeMax;
                ExecForAllRows(row =>
                {
                    // Each row's model receives both flags and the new minimum, then the row
                    // refreshes its own validation.
                    row.GetModel().DataRangeMinValid = DataRangeMinValidator.IsValid;
                    row.GetModel().DataRangeValid = rangeValid;
                    row.EditableAction.ValueConstraint.Min = value;
                    row.RefreshValidation();
                });
                // DataRangeValid and the display string both depend on the minimum, so they are
                // raised as well.
                OnPropertyChanged(nameof(DataRangeMin));
                OnPropertyChanged(nameof(DataRangeValid));
                OnPropertyChanged(nameof(SelectedConstraintDisplayString));
            }
        }

        /// <summary>
        /// Mirror of DataRangeMin for the upper limit, with validity computed against the current
        /// minimum.
        /// </summary>
        public double DataRangeMax
        {
            get
            {
                return ReferenceAction.ValueConstraint?.Max ?? 0;
            }
            set
            {
                if (ReferenceAction.IsCommand)
                    return;
                if (SelectedActionDataType != DataType.Integer && SelectedActionDataType != DataType.Number)
                    return;

                DataRangeMaxValidator.Validate(value + "");
                var rangeValid = DataRangeMin <= value;
                ExecForAllRows(row =>
                {
                    row.GetModel().DataRangeMaxValid = DataRangeMaxValidator.IsValid;
                    row.GetModel().DataRangeValid = rangeValid;
                    row.EditableAction.ValueConstraint.Max = value;
                    row.RefreshValidation();
                });
                OnPropertyChanged(nameof(DataRangeMax));
                OnPropertyChanged(nameof(DataRangeValid));
                OnPropertyChanged(nameof(SelectedConstraintDisplayString));
            }
        }

        /// <summary>
        /// Group-level check against the reference action; rows get their own copy of this result
        /// from the range setters.
        /// </summary>
        public bool DataRangeValid => DataRangeMin <= DataRangeMax;


        /// <summary>
        /// Built lazily from the reference action's enum constants, with one wrapper per index,
        /// each subscribed so value edits refresh the display string. ConfigureValidators nulls the
        /// cache, so the next read rebuilds the wrappers with the current data type.
        /// </summary>
        public ObservableCollection<MapperEnum> ActionDataEnums
        {
            get
            {
                if (actionDataEnums == null)
                {
                    actionDataEnums = new ObservableCollection<MapperEnum>();
                    var constants = ReferenceAction.ValueConstraint?.EnumConstants;
                    if (constants != null)
                    {
                        for (var i = 0; i < constants.Count; i++)
                        {
                            // Each wrapper gets the shared constants list, its own index, the
                            // current data type and this group's ExecForAllRows.
                            var x = new MapperEnum(constants, i, SelectedActionDataType, ExecForAllRows);
                            x.PropertyChanged += Enum_PropertyChanged;
                            actionDataEnums.Add(x);
                        }
                    }
                }
                return actionDataEnums;
            }
        }

        #endregion
        #region RowGroupVM Private Members

        private readonly MapperDef MapperDef;
        /// <summary>
        /// The rule that the group-level getters read from. RemoveRow moves it to another row's
        /// rule when its own row is removed.
        /// </summary>
        private MapperRule ReferenceRow;
        private MapperAction ReferenceAction => ReferenceRow.Action;
        private ObservableCollection<MapperEnum> actionDataEnums;
        private bool isEditing;

        /// <summary>
        /// Set from whichever row last raised EditingChanged, so it reflects the most recent row
        /// event rather than whether any row is editing.
        /// </summary>
        public bool IsEditing
        {
            get => isEditing;
            set
            {
                isEditing = value;
                OnPropertyChanged(nameof(IsEditing));
            }
        }

        /// <summary>
        /// Subscribes before scanning the existing rules, then adds a row for every rule whose
        /// target equals the reference target. Constraint options, validators and initial
        /// validation follow in that order, because initial validation calls the range setters,
        /// which use the validators.
        /// </summary>
        public RowGroupVM(MapperRule rowDef, MapperDef mapperDef)
        {
            MapperDef = mapperDef;
            ReferenceRow = rowDef;
            MapperDef.Mappings.CollectionChanged += ModelMappingsOnCollectionChanged;

            foreach (var existingRule in mapperDef.Mappings)
            {
                if (!existingRule.Action.Target.Equals(Target))
                    continue;
                AddRowVM(existingRule);
            }
            DetermineAvailableConstraints();
            ConfigureValidators();
            InitialValidation();
        }

        /// <summary>
        /// Undoes every subscription the group made but leaves Rows as it is.
        /// </summary>
        public void Detach()
        {
            MapperDef.Mappings.CollectionChanged -= ModelMappingsOnCollectionChanged;
            foreach (var row in Rows)
            {
                row.PropertyChanged -= RowVmOnPropertyChanged;
                row.EditingChanged -= RowVmEditingChanged;
            }
        }

        /// <summary>
        /// Wraps the model rule in a RowVM and listens for its widget, activity and editing
        /// changes.
        /// </summary>
        private void AddRowVM(MapperRule rule)
        {
            var row = new RowVM(rule);
            Rows.Add(row);
            row.PropertyChanged += RowVmOnPropertyChanged;
            row.EditingChanged += RowVmEditingChanged;
        }

        /// <summary>
        /// Unsubscribes before removal so a dropped row can no longer drive the group.
        /// </summary>
        private void RemoveRowVM(RowVM row)
        {
            row.PropertyChanged -= RowVmOnPropertyChanged;
            row.EditingChanged -= RowVmEditingChanged;
            Rows.Remove(row);
        }

        private void RowVmEditingChanged(bool editing)
        {
            IsEditing = editing;
        }

        /// <summary>
        /// Keeps Rows aligned with the definition's mappings for the reference target.
        /// </summary>
        private void ModelMappingsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var rowWasAdded = false;
                    // Only new rules with this group's target become rows; others belong to other
                    // groups. RowsRefreshed fires once per change, and only if at least one row
                    // was added.
                    foreach (var rule in e.NewItems)
                    {
                        if (!((rule as MapperRule).Action.Target.Equals(ReferenceAction.Target)))
                            continue;

                        AddRowVM(rule as MapperRule);
                        rowWasAdded = true;
                    }
                    if (rowWasAdded)
                        RowsRefreshed?.Invoke(this);
                    break;

                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    var rowWasRemoved = false;
                    // A Reset carries no OldItems, so the removed rules are taken to be the rows
                    // whose MappingId no longer appears in the mappings. ToList materializes that
                    // list before rows are removed from Rows below.
                    var removedRules = e.OldItems?.Cast<MapperRule>() ??
                        Rows.Where(r => !MapperDef.Mappings.Any(m => m.MappingId == r.MappingId)).Select(r => r.GetModel()).ToList();
                    foreach (var rule in removedRules)
                    {
                        foreach (var row in Rows)
                        {
                            // The inner loop breaks right after removing, because continuing to
                            // enumerate Rows after changing it would throw.
                            if (row.MappingId == rule.MappingId) 
                            {
                                RemoveRowVM(row);
                                rowWasRemoved = true;
                                break;
                            }
                        }
                    }
                    // An empty group reports RowsEmpty even if this change removed nothing from
                    // it; otherwise RowsRefreshed fires only when a row was removed.
                    if (Rows.Count == 0)
                    {
                        RowsEmpty?.Invoke(this);
                    }
                    else if (rowWasRemoved)
                    {
                        RowsRefreshed?.Invoke(this);
                    }
                    break;

                // Replacements and moves leave the group unchanged.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    
        /// <summary>
        /// A widget change re-runs the widget fit unless the row asks for it to be ignored. An
        /// IsActive change is forwarded as the group's IsActive.
        /// </summary>
        private void RowVmOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var rowVm = sender as RowVM;
            if (e.PropertyName == nameof(RowVM.SelectedWidget))
            {
                if (rowVm.IgnoreSelectedWidgetChanged)
                    return;
                SetMinimumConstraints(rowVm);
            }
            if (e.PropertyName == nameof(RowVM.IsActive))
            {
                OnPropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// Only Value changes matter here, because the display string lists the values.
        /// </summary>
        private void Enum_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName?.Equals(nameof(MapperEnum.Value)) ?? false)
                OnPropertyChanged(nameof(SelectedConstraintDisplayString));
        }

        /// <summary>
        /// Appends an empty constant to every row's list first, so the wrapper created afterwards
        /// points at Count − 1, the last entry of the reference action's list.
        /// </summary>
        public void AddEnum()
        {
            ExecForAllRows(row =>
            {
                row.EditableAction.ValueConstraint.EnumConstants.Add(string.Empty);
                row.NotifyActionChanged();
            });

            var enums = ReferenceAction.ValueConstraint.EnumConstants;
            var maprObj = new MapperEnum(enums, enums.Count - 1, SelectedActionDataType, ExecForAllRows);
            maprObj.PropertyChanged += Enum_PropertyChanged;
            ActionDataEnums.Add(maprObj);
        }

        /// <summary>
        /// Removes the entry at the wrapper's index from every row, then shifts later wrappers down
        /// so their indexes match list positions. Example: with wrappers at 0, 1 and 2, removing 1
        /// leaves the former 2 at index 1.
        /// </summary>
        public void RemoveEnum(MapperEnum value)
        {
            ExecForAllRows(row =>
            {
                row.EditableAction.ValueConstraint.EnumConstants.RemoveAt(value.Index);
                row.NotifyActionChanged();
            });

            foreach (var maprObj in ActionDataEnums)
            {
                if (maprObj.Index <= value.Index)
                    continue;
                maprObj.Index--;
            }
            ActionDataEnums.Remove(value);
        }

        /// <summary>
        /// Drops the wrappers and empties every row's enum list.
        /// </summary>
        public void ClearEnums()
        {
            ActionDataEnums.Clear();
            ExecForAllRows(row =>
            {
                row.EditableAction.ValueConstraint.EnumConstants.Clear();
                row.NotifyActionChanged();
            });
        }

        /// <summary>
        /// Runs only under an Enum constraint. Each wrapper re-validates its current value, which
        /// matters after the data type changes.
        /// </summary>
        public void ValidateAllEnums()
        {
            if (SelectedConstraint == DataConstraintType.Enum)
            {
                foreach (var maprObj in ActionDataEnums)
                {
                    maprObj.Validate(maprObj.Value);
                }
            }
        }

        // Creates a separate mapping rule (and thus a new row, which is added to this group when that mapping
        // rule is added to the mapper definition). The new row is a copy of the first row in this group, with
        // its "Operation" field set to Set, Get or Execute Command.
        public void AddSetRow()
        {
            var row = CreateFreshRow();
            row.OperationType = MapperAction.OperationType.Set;
            AddRow(row);
        }

        public void AddGetRow()
        {
            var row = CreateFreshRow();
            row.OperationType = MapperAction.OperationType.Get;
            AddRow(row);
        }
        public void AddExecuteDeviceCmdRow()
        {
            var row = CreateFreshRow();
            row.OperationType = MapperAction.OperationType.ExecuteCommand;
            AddRow(row);
        }

        /// <summary>
        /// Copies Rows[0], so the group needs at least one row, since indexing an empty list
        /// throws. The copy keeps Rows[0]'s settings but has its message, widget, description,
        /// expression and value source cleared.
        /// </summary>
        private RowVM CreateFreshRow()
        {
            var row = Rows[0].Copy();
            row.SelectedMessage = null;
            row.SelectedWidget = null;
            row.RowDescription = String.Empty;
            row.ValuationExpression = null;
            row.SelectedValueSource = null;
            if (row.ActionCommandArgs != null)
            {
                // Command arguments are re-initialized by position from Rows[0]'s argument models,
                // and their values are cleared.
                for (var i = 0; i < row.ActionCommandArgs.Count; i++)
                {
                    var arg = row.ActionCommandArgs[i];
                    arg.Init(Rows[0].ActionCommandArgs[i].Model);
                    arg.Value = null;
                }
            }
            return row;
        }

        /// <summary>
        /// Only the model goes to the definition; the RowVM passed in is never put into Rows.
        /// </summary>
        private void AddRow(RowVM row)
        {
            MapperDef.AddRow(row.GetModel());
        }

        /// <summary>
        /// Applies an edit to every row in Rows order; group-level settings are written through
        /// this so that all rows share them.
        /// </summary>
        private void ExecForAllRows(Action<RowVM> set)
        {
            foreach (var row in Rows)
            {
                set(row);
            }
        }

        private void SetMinimumConstraints(RowVM rowVm)
        {
            // There is nothing to fit when the row has no widget, and command targets are not
            // adjusted.
            if (rowVm.SelectedWidget == null)
                return;

            if (Target.TargetType == ActionTarget.Type.DevicePVar)
            {
                SetMinimumConstraintsPVarHelper(rowVm);
            }
            else if (Target.TargetType == ActionTarget.Type.AppVar)
            {
                SetMinimumConstraintsAppVarHelper(rowVm);
            }
        }

        /// <summary>
        /// Fits the data type, then the constraint, then, for Set rows only, the value source,
        /// narrowing the allowed widget list after each step.
        /// </summary>
        private void SetMinimumConstraintsAppVarHelper(RowVM rowVm)
        {
            // AppVars do not deal with commands
            var operationType = rowVm.OperationType;
            var widgetKind = rowVm.SelectedWidget.Type;

            var workingWidgets = GetOperationTypeWidgetList(operationType);

            // Make sure datatype works for widget type.
            var dataTypeForWidgetKind = GetDataTypeWidgetList(SelectedActionDataType);
            // A null list, as for Any, makes the ?. chain null and != true true, so the type is
            // adjusted. Example: an Any group whose row picks a widget switches to the first of
            // String, Number, Integer and Struct whose list and the operation's list both contain
            // that widget.
            if (dataTypeForWidgetKind?.Intersect(workingWidgets).Contains(widgetKind) != true)
                AdjustDataTypeToFit(workingWidgets, widgetKind);

            // Get new working widget list that respects previous valid action types.
            workingWidgets = workingWidgets
                .Intersect(GetDataTypeWidgetList(SelectedActionDataType)).ToList();


            // Make sure constraint works for widget type.
            var constraintForWidgetKind = GetConstraintTypeWidgetList(SelectedConstraint);
            // Same test for the constraint, made against the list already narrowed by the data
            // type.
            if (constraintForWidgetKind?.Intersect(workingWidgets).Contains(widgetKind) != true)
                AdjustConstraintToFit(workingWidgets, widgetKind);

            // Only Set rows have a value source to fit.
            if (!rowVm.OperationTypeSetSelected)
                return;

            // Do it again.
            workingWidgets = workingWidgets.Intersect(GetConstraintTypeWidgetList(SelectedConstraint)).ToList();
            var inputSourceForWidgetKind = GetValueSourceWidgetList(rowVm.SelectedValueSource);
            if (inputSourceForWidgetKind?.Intersect(workingWidgets).Contains(widgetKind) != true)
                AdjustValueSourceToFit(workingWidgets, widgetKind, rowVm);
        }

        /// <summary>
        /// Process variables adjust only the value source of Set rows; data type and constraint
        /// narrow the widget list but are never changed here.
        /// </summary>
        private void SetMinimumConstraintsPVarHelper(RowVM rowVm)
        {
            if (!rowVm.OperationTypeSetSelected)
                return;

            var operationType = rowVm.OperationType;
            var widgetKind = rowVm.SelectedWidget.Type;

            var workingWidgets = GetOperationTypeWidgetList(operationType);
            workingWidgets = workingWidgets.Intersect(GetDataTypeWidgetList(SelectedActionDataType)).ToList();
            workingWidgets = workingWidgets.Intersect(GetConstraintTypeWidgetList(SelectedConstraint)).ToList();

            var inputSourceForWidgetKind = GetValueSourceWidgetList(rowVm.SelectedValueSource);
            if (inputSourceForWidgetKind?.Intersect(workingWidgets).Contains(widgetKind) != true)
                AdjustValueSourceToFit(workingWidgets, widgetKind, rowVm);
        }

        /// <summary>
        /// Tries types in a fixed preference order and selects the first whose widgets, within the
        /// available set, include the widget. The assignment runs the full SelectedActionDataType
        /// setter. If none fits, a debug alert is raised and the type is left as it was.
        /// </summary>
        private void AdjustDataTypeToFit(List<InterfaceElement.WidgetKind> availableWidgets, InterfaceElement.WidgetKind wKind)
        {
            var adjustOrder = new List<DataType> { DataType.String, DataType.Number, DataType.Integer, DataType.Struct };
            foreach (var dataType in adjustOrder)
            {
                if (GetDataTypeWidgetList(dataType).Intersect(availableWidgets).Contains(wKind))
                {
                    SelectedActionDataType = dataType;
                    return;
                }
            }

            DebugAlert.Fail("A widget could not work with any data type for the given operation type. Something is off.");
        }

        /// <summary>
        /// Same search over None, Range and Enum. Assigning goes through the SelectedConstraint
        /// setter, so leaving Enum clears the enum lists.
        /// </summary>
        private void AdjustConstraintToFit(List<InterfaceElement.WidgetKind> availableWidgets, InterfaceElement.WidgetKind wKind)
        {
            var adjustOrder = new List<DataConstraintType> { DataConstraintType.None, DataConstraintType.Range, DataConstraintType.Enum };
            foreach (var constraintType in adjustOrder)
            {
                if (GetConstraintTypeWidgetList(constraintType).Intersect(availableWidgets).Contains(wKind))
                {
                    SelectedConstraint = constraintType;
                    return;
                }
            }

            DebugAlert.Fail("A widget could not work with any constraint type for the given operation type and data " +
                            "type. Something is off.");
        }

        /// <summary>
        /// Prefers Input over Fixed and sets the source on this row only, unlike the group-wide
        /// adjustments.
        /// </summary>
        private void AdjustValueSourceToFit(List<InterfaceElement.WidgetKind> availableWidgets, InterfaceElement.WidgetKind wKind, RowVM rowVm)
        {
            var adjustOrder = new List<RowVM.ValueSourceType> { RowVM.ValueSourceType.Input, RowVM.ValueSourceType.Fixed };
            foreach (var sourceKind in adjustOrder)
            {
                if (GetValueSourceWidgetList(sourceKind).Intersect(availableWidgets).Contains(wKind))
                {
                    rowVm.SelectedValueSource = sourceKind;
                    return;
                }
            }

            DebugAlert.Fail("A widget could not work with any constraint type for the given operation type and data " +
                            "type. Something is off.");

        }

        /// <summary>
        /// The first call seeds None and Enum. Range is added for every type except String and
        /// removed for String, and a selected Range is reset to None first. Example: switching from
        /// Integer to String with Range selected leaves None selected and the options None and
        /// Enum.
        /// </summary>
        private void DetermineAvailableConstraints()
        {
            if (ConstraintTypeOptions.Count == 0)
            {
                ConstraintTypeOptions.Add(DataConstraintType.None);
                ConstraintTypeOptions.Add(DataConstraintType.Enum);
            }

            if (SelectedActionDataType != DataType.String && !ConstraintTypeOptions.Contains(DataConstraintType.Range))
            {
                ConstraintTypeOptions.Add(DataConstraintType.Range);
            }
            if (SelectedActionDataType == DataType.String && ConstraintTypeOptions.Contains(DataConstraintType.Range))
            {
                if (SelectedConstraint == DataConstraintType.Range)
                {
                    SelectedConstraint = DataConstraintType.None;
                    OnPropertyChanged(nameof(SelectedConstraint));
                }
                ConstraintTypeOptions.Remove(DataConstraintType.Range);
            }

            OnPropertyChanged(nameof(ConstraintTypeOptions));
        }

        /// <summary>
        /// Unknown operation types raise a debug alert and return an empty list, so no widget fits.
        /// </summary>
        private static List<InterfaceElement.WidgetKind> GetOperationTypeWidgetList(MapperAction.OperationType oType)
        {
            switch (oType)
            {
                case MapperAction.OperationType.Set:
                    return WidgetCollections.OperationSetWidgets;
                case MapperAction.OperationType.Get:
                    return WidgetCollections.OperationGetWidgets;
                case MapperAction.OperationType.ExecuteCommand:
                    return WidgetCollections.OperationExecuteCommandWidgets;
                default:
                    DebugAlert.Fail("Unknown Operation Type. Did you forget to add a case?");
                    return new List<InterfaceElement.WidgetKind>();
            }
        }

        /// <summary>
        /// Null and NoSelection return null, which callers treat as no match rather than as no
        /// restriction.
        /// </summary>
        private static List<InterfaceElement.WidgetKind> GetDataTypeWidgetList(DataType dType)
        {
            if (dType == null)
                return null;

            switch (dType.Type)
            {
                case MapperAction.ValueDataType.NoSelection:
                    return null;
                case MapperAction.ValueDataType.Integer:
                    return WidgetCollections.DataTypeIntegerWidgets;
                case MapperAction.ValueDataType.Number:
                    return WidgetCollections.DataTypeNumberWidgets;
                case MapperAction.ValueDataType.String:
                    return WidgetCollections.DataTypeStringWidgets;
                case MapperAction.ValueDataType.Structure:
                    return WidgetCollections.DataTypeStructWidgets;
                default:
                    DebugAlert.Fail("Unknown Data Type. Did you forget to add a case?");
                    return new List<InterfaceElement.WidgetKind>();
            }
        }

        private static List<InterfaceElement.WidgetKind> GetConstraintTypeWidgetList(DataConstraintType cType)
        {
            if (cType == null)
                return null;

            switch (cType.Type)
            {
                case MapperAction.ConstraintType.None:
                    return WidgetCollections.ConstraintNoneWidgets;
                case MapperAction.ConstraintType.Range:
                    return WidgetCollections.ConstraintRangeWidgets;
                case MapperAction.ConstraintType.Enum:
                    return WidgetCollections.ConstraintEnumWidgets;
                default:
                    DebugAlert.Fail("Unknown Constraint Type. Did you forget to add a case?");
                    return new List<InterfaceElement.WidgetKind>();
            }
        }

        /// <summary>
        /// NoSelection returns null, as an unset source does, so a row with no source selected
        /// always goes through AdjustValueSourceToFit.
        /// </summary>
        private static List<InterfaceElement.WidgetKind> GetValueSourceWidgetList(RowVM.ValueSourceType iType)
        {
            if (iType == null)
                return null;

            switch (iType.Type)
            {
                case MapperAction.ValueSource.Input:
                    return WidgetCollections.ValueSourceInputWidgets;
                case MapperAction.ValueSource.Fixed:
                    return WidgetCollections.ValueSourceConstantWidgets;
                case MapperAction.ValueSource.NoSelection:
                    return null;
                default:
                    DebugAlert.Fail("Unknown Input Source Type. Did you forget to add a case?");
                    return new List<InterfaceElement.WidgetKind>();
            }
        }

        /// <summary>
        /// Only Integer and Number get new validators; other types keep the existing ones. The enum
        /// cache is dropped in every case.
        /// </summary>
        private void ConfigureValidators()
        {
            if (SelectedActionDataType == DataType.Integer)
            {
                DataRangeMinValidator = TypedValueVM.CreateIntegerValidator();
                DataRangeMaxValidator = TypedValueVM.CreateIntegerValidator();
            }
            else if (SelectedActionDataType == DataType.Number)
            {
                DataRangeMinValidator = TypedValueVM.CreateNumberValidator();
                DataRangeMaxValidator = TypedValueVM.CreateNumberValidator();
            }
            actionDataEnums = null;
        }

        /// <summary>
        /// Assigns each range value and each row's valuation expression to itself, so their setters
        /// run once on the loaded values. The range setters do nothing unless the type is Integer
        /// or Number.
        /// </summary>
        private void InitialValidation()
        {
            DataRangeMin = DataRangeMin;
            DataRangeMax = DataRangeMax;
            ExecForAllRows(row => { row.ValuationExpression = row.ValuationExpression; });
        }

        /// <summary>
        /// Returns false if the deletion could not/did not occur.
        /// </summary>
        public bool RemoveRow(RowVM toRemove)
        {
            // Refuses only when toRemove is the sole non-deprecated row, so a deprecated row can
            // always be removed. Example: with live row A and deprecated row B, removing A returns
            // false and removing B returns true.
            if ((Rows.Where(row => !row.IsDeprecated).Count() == 1) && !toRemove.IsDeprecated)
                return false;   // silently do nothing if it's the last row.

            // Handle the special case where we're removing the first row.
            if (toRemove.MappingId == ReferenceRow.MappingId)
            {
                // The reference moves to the first other row in Rows, so the group getters keep
                // reading from a rule that stays.
                foreach (var row in Rows)
                {
                    if (row.MappingId != ReferenceRow.MappingId)
                    {
                        ReferenceRow = row.GetModel();
                        break;
                    }
                }
            }

            // Rows is not changed here; within this class only ModelMappingsOnCollectionChanged
            // removes RowVMs.
            MapperDef.RemoveRow(toRemove.GetModel());
            return true;
        }

        /// <summary>
        /// Returns the RowVM attached to this group that corresponds to the given MappingID, or null.
        /// </summary>
        public RowVM GetRowVM(int mappingId)
        {
            // Linear search in which the first row with the matching id wins.
            foreach (var row in Rows)
            {
                if (row.MappingId == mappingId)
                    return row;
            }
            return null;
        }

        #endregion

    }
}
