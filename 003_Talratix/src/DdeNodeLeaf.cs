using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Talratix.ViewModel;

namespace Talratix {

// DdeNodeLeaf can represent one of several entities, as identified by Target:
//     Target = DDE_TARGET_CMD = command
//     Target = DDE_TARGET_PVAR = persistent variable (pvar)
//     Target = DDE_TARGET_CMDPARAM = command parameter
//     Target = DDE_TARGET_CMDRESULT = command result
//     Target = DDE_TARGET_ELEM = object element (element of a persistent variable or command result)
//  
// The methods and properties of this class are mainly focused on managing operation of the UI,
// with tasks such as: Controlling how a node is displayed in a list. Choosing what entry fields to show.
// Enforcing validations. So the methods and properties most often serve the editor UI, although
// some of them are for managing I/O with the DDE file itself.
//
// Note regarding apply/revert: All edits made in the editing UI update everything (such as the
// DDE model), and then from the main menu the user can choose Save to save to file, or Revert to
// reload from file.  This avoids having separate "Apply" and "Revert" buttons on each screen.

// Currently a DdeNodeLeaf is used to represent all of these types of entities.  An alternative way that
// it could be implemented is to create separate classes - DdeCmd, DdeCmdParam, DdePvar, DdeCmdResult,
// all implementing an IDdeNodeLeaf interface, and with these existing as properties in a DdeNodeLeaf class.  This
// would've more completely partitioned management of the types in the DDE File, but at the expense
// of having to manage this class/interface coordination.  It is easier to manage them with a single
// class and enums.

internal class DdeNodeLeaf : DdeNode, IValidatedParent
{
    //=============================================================================
    // DDE model
    //=============================================================================

    // The DDE model, which is represented as a tree of DdeNode instances, is created at startup when the
    // app reads in the DDE file.  Almost immediately, the explorer screen is then built to show the entire
    // DDE interface to the user.  Then, as the user navigates through the UI and makes edits, the
    // DDE model gets updated.  At a later time, usually via action from the main menu, the user can
    // have it saved to file. Sometimes this is called "manual save".
    //
    // Manual save is the only way file changes get written. Other than when the file is initially opened,
    // all reads/writes are IN MEMORY ONLY.  There are no reads/writes directly
    // to the file on the file system, other than at file open (read) and save time (write).

    //=============================================================================
    // Validity
    //=============================================================================

    // The combination of Name, DescHolder, and Params.IsValid determine the validity of
    // the instance to which they are attached.
    public bool IsValid {
        get {
            if (IsCommand)
                return IsNameValid && DescHolder.IsValid && AreChildrenValid && IsCommandResultValid;
            else {
                return IsNameValid && AreChildrenValid &&
                    DescHolder.IsValid &&
                    IsMinimumValid &&
                    IsMaximumValid &&
                    IsMinLengthValid &&
                    IsMaxLengthValid &&
                    IsEnumValid &&
                    IsDefaultValueValid;
            }
        }
    }

    public bool AreChildrenValid {
        get {
            if (IsCommand)
                return Params.IsValid;
            else
                return AreElementsValid;
        }
    }

    //=============================================================================
    // Common
    //=============================================================================
    public SdeDescViewModel DescHolder { get; private set; }

    // Advanced controls whether an item, or subitem, will be shown in the explorer screen.
    // When advanced is false, the items that have Advanced set to True will NOT be shown
    // in the UI.
    public override bool Advanced {
        get {
            return advanced;
        }
        set {
            advanced = value;
            OnPropertyChanged("Advanced");
        }
    }

    bool advanced;

    // ShowAdvanced determines (for a given node) whether the UI displays a checkbox allowing the
    // user to set the Advanced flag for items of any type. (Most types have it, but not command param.)
    public bool ShowAdvanced { get; protected set; }

    // ContextName is the name of the entire DDE interface that this node (or ancestor) belongs to.
    public string ContextName
    {
        get { return Context.InterfaceName; }
    }

    // The Context property is used by most instances of DdeNode as a way to hold global values
    // belonging with that file.
    public DdeContext Context { get; private set; }

    //=============================================================================
    // Explorer screen
    //=============================================================================
    public bool ShowSelection {
        get {
            return showSelection;
        }
        set {
            showSelection = value;
            OnPropertyChanged("ShowSelection");
        }
    }
    bool showSelection;

    // 'Selected' is a UI concept referring to use of radio buttons on some
    // screens. (E.g. select default in param editor, select union in union editor.)
    public bool IsSelected {
        get {
            return isSelected;
        }
        set {
            isSelected = value;
            OnPropertyChanged("IsSelected");
        }
    }
    bool isSelected;

    public override bool HasChildren {
        get {
            if (IsCommand) {
                return Params.HasParams;
            }
            else {
                // A command result reports children whenever it holds elements, even after its
                // type stops being "object". Validity and saving only consider elements for the
                // "object" type.
                if ((IsObjectPvar || IsCommandResult) && Elements.HasElements) {
                    return true;
                }
                else {
                    return false;
                }
            }
        }
    }

    //=============================================================================
    // Type selector and editor
    //=============================================================================
    public List<string> TypeValues {
        get {
            return typeValues;
        }
        set {
            typeValues = value;
            OnPropertyChanged("TypeValues");
        }
    }
    List<string> typeValues = new List<string>();

    public int SelectedTypeIndex {
        get {
            return selectedTypeIndex;
        }
        set {
            // Negative indexes are ignored outright, so selectedTypeIndex never drops below zero.
            // Any non-negative value reruns the whole sequence below, even the current index.
            // CommonFromJson relies on this to revalidate limits it loaded under the previous
            // type.
            if (value >= 0) {
                // Detect whether this is an actual change before updating
                bool typeChanged = selectedTypeIndex != value;
                // if value is somehow negative set to 0
                selectedTypeIndex = value < 0 ? 0 : value;
                // ConfigureEditor runs first because the Show* flags it sets decide what the
                // validators below look at. IsMinimumValid ignores its stored result while
                // ShowMinMax is false, and RevalidateEnum returns early while ShowEnum is false.
                ConfigureEditor(typeChanged);
                // Enum is given the new type before RevalidateEnum runs below.
                Enum.CurrentType = CurrentType;

                OnPropertyChanged("CurrentType"); // Update any UI elements related to type
                OnPropertyChanged("DisplayType");
                OnPropertyChanged("TypeSummary");
                OnPropertyChanged("SelectedTypeIndex");
                // Revalidation comes after the type change so each check uses the new type. For
                // example, a Minimum of "1.5" accepted under "number" is checked again when the
                // type becomes "integer". The final ValidityChanged lets the context react to the
                // result.
                RevalidateEnum();
                ValidateDefaultValue();
                Elements.DetermineElementValidity();
                RevalidateMinMax(); // Datatype changed; min/max may be fine for new type
                ValidityChanged(); // Allow control of file save
            }
        }
    }
    int selectedTypeIndex;

    public string CurrentType {
        get {
            // Throws if TypeValues is empty or has fewer than selectedTypeIndex + 1 entries.
            // Assigning TypeValues does not reset the index, so a new list must be followed by a
            // SelectedTypeIndex assignment, as ConfigureTypes does.
            return typeValues[selectedTypeIndex];
        }
    }

    public string DisplayType {
        get {
            return CurrentType;
        }
    }

    /// <summary>
    /// Is this type an enum
    /// </summary>
    public bool IsEnumType {
        get {
            return CurrentType == "integer enum" || CurrentType == "number enum" || CurrentType == "string enum";
        }
    }

    //=============================================================================
    // Accesors to Target property
    //=============================================================================
    public bool IsPvar {
        get {
            return Target == NodeLeafTarget.PVar;
        }
    }
    public bool IsCommand {
        get {
            return Target == NodeLeafTarget.Command;
        }
    }
    public bool IsCommandParam {
        get {
            return Target == NodeLeafTarget.CommandParam;
        }
    }
    public bool IsCommandResult {
        get {
            return Target == NodeLeafTarget.CommandResult;
        }
    }
    public bool IsObjectCommandResult {
        get { return IsCommandResult && CurrentType == "object"; }
    }
    public bool IsObjectPvar {
        get {
            return IsPvar && CurrentType == "object";
        }
    }
    public bool IsObjectElement {
        get {
            return Target == NodeLeafTarget.ObjectElement;
        }
    }

    //=============================================================================
    // Minimum
    //=============================================================================
    public string Minimum {
        get {
            return minimum;
        }
        set {
            minimum = value;
            OnPropertyChanged("Minimum");
        }
    }
    string minimum = "";

    public bool UseMinimum {
        get {
            return useMinimum;
        }
        set {
            // Acts only on a real change. The text is revalidated on enabling and on disabling, so
            // the field's error state follows the switch.
            if (useMinimum != value) {
                useMinimum = value;
                OnPropertyChanged("UseMinimum");
                ValidateMinimum(Minimum);
                ValidityChanged(); // So error on the entry field is cleared
            }
        }
    }
    bool useMinimum;

    /// <summary>
    /// The stored flag is ignored while the limit is off or hidden for the type, so a stale false
    /// from an earlier type never blocks saving. The setter raises ValidityChanged on every
    /// assignment, so each validator call notifies the context.
    /// </summary>
    public bool IsMinimumValid {
        get {
            if (!UseMinimum || !ShowMinMax) {
                return true;
            }
            return isMinimumValid;
        }
        set {
            isMinimumValid = value;
            OnPropertyChanged("IsMinimumValid");
            ValidityChanged();
        }
    }
    bool isMinimumValid;

    public string MinimumErrorText {
        get {
            return minimumErrorText;
        }
        set {
            minimumErrorText = value;
            OnPropertyChanged("MinimumErrorText");
        }
    }
    string minimumErrorText;

    // Method to pass to entry fields for their owner to call to validate new text
    public Action<string> MinimumValidator {
        get {
            return ValidateMinimum;
        }
    }

    //=============================================================================
    // Maximum
    //=============================================================================
    public string Maximum {
        get {
            return maximum;
        }
        set {
            maximum = value;
            OnPropertyChanged("Maximum");
        }
    }
    string maximum = "";

    public bool UseMaximum {
        get {
            return useMaximum;
        }
        set {
            if (useMaximum != value) {
                useMaximum = value;
                OnPropertyChanged("UseMaximum");
                ValidateMaximum(Maximum);
                ValidityChanged(); // So error on the entry field is cleared
            }
        }
    }
    bool useMaximum;

    public bool IsMaximumValid {
        get {
            if (!UseMaximum || !ShowMinMax) {
                return true;
            }
            return isMaximumValid;
        }
        set {
            isMaximumValid = value;
            OnPropertyChanged("IsMaximumValid");
            ValidityChanged();
        }
    }
    bool isMaximumValid;

    public string MaximumErrorText {
        get {
            return maximumErrorText;
        }
        set {
            maximumErrorText = value;
            OnPropertyChanged("MaximumErrorText");
        }
    }
    string maximumErrorText;

    public Action<string> MaximumValidator {
        get {
            return ValidateMaximum;
        }
    }

    //=============================================================================
    // MaxLength
    //=============================================================================
    public string MaxLength {
        get {
            return maxLength;
        }
        set {
            maxLength = value;
            OnPropertyChanged("MaxLength");
        }
    }
    string maxLength = "";

    public bool UseMaxLength {
        get {
            return useMaxLength;
        }
        set {
            if (useMaxLength != value) {
                useMaxLength = value;
                OnPropertyChanged("UseMaxLength");
                ValidateMaxLength(MaxLength);
                ValidityChanged(); // So error on the entry field is cleared
            }
        }
    }
    bool useMaxLength;

    public bool IsMaxLengthValid {
        get {
            if (!UseMaxLength || !ShowMinMaxLen) {
                return true;
            }
            return isMaxLengthValid;
        }
        set {
            isMaxLengthValid = value;
            OnPropertyChanged("IsMaxLengthValid");
            ValidityChanged();
        }
    }
    bool isMaxLengthValid;

    public string MaxLengthErrorText {
        get {
            return maxLengthErrorText;
        }
        set {
            maxLengthErrorText = value;
            OnPropertyChanged("MaxLengthErrorText");
        }
    }
    string maxLengthErrorText;

    public Action<string> MaxLengthValidator {
        get {
            return ValidateMaxLength;
        }
    }

    //=============================================================================
    // MinLength
    //=============================================================================
    public string MinLength {
        get {
            return minLength;
        }
        set {
            minLength = value;
            OnPropertyChanged("MinLength");
        }
    }
    string minLength = "";

    public bool UseMinLength {
        get {
            return useMinLength;
        }
        set {
            if (useMinLength != value) {
                useMinLength = value;
                OnPropertyChanged("UseMinLength");
                ValidateMinLength(MinLength);
                ValidityChanged(); // So error on the entry field is cleared
            }
        }
    }
    bool useMinLength;

    public bool IsMinLengthValid {
        get {
            if (!UseMinLength || !ShowMinMaxLen) {
                return true;
            }
            return isMinLengthValid;
        }
        set {
            isMinLengthValid = value;
            OnPropertyChanged("IsMinLengthValid");
            ValidityChanged();
        }
    }
    bool isMinLengthValid;

    public string MinLengthErrorText {
        get {
            return minLengthErrorText;
        }
        set {
            minLengthErrorText = value;
            OnPropertyChanged("MinLengthErrorText");
        }
    }
    string minLengthErrorText;

    public Action<string> MinLengthValidator {
        get {
            return ValidateMinLength;
        }
    }

    //=============================================================================
    // Enum and enum values
    //=============================================================================
    public bool IsEnum {
        get {
            return isEnum;
        }
        private set {
            isEnum = value;
            OnPropertyChanged("IsEnum");
        }
    }
    bool isEnum;

    public DdeEnum Enum { get; private set; }

    public bool IsEnumValid {
        get {
            if (!ShowEnum) {
                return true;
            }
            return Enum.IsValid;
        }
    }

    //=============================================================================
    // Units
    //=============================================================================
    public string Unit {
        get {
            return unit;
        }
        set {
            unit = value;
            OnPropertyChanged("Unit");
        }
    }
    string unit = "";

    //=============================================================================
    // Show/hide various entry display items
    //=============================================================================
    public bool ShowEnum {
        get {
            return showEnum;
        }
        set {
            showEnum = value;
            OnPropertyChanged("ShowEnum");
        }
    }
    bool showEnum = false;

    public bool ShowMinMax {
        get {
            return showMinMax;
        }
        set {
            showMinMax = value;
            OnPropertyChanged("ShowMinMax");
        }
    }
    bool showMinMax = false;

    public bool ShowMinMaxLen {
        get {
            return showMinMaxLen;
        }
        set {
            showMinMaxLen = value;
            OnPropertyChanged("ShowMinMaxLen");
        }
    }
    bool showMinMaxLen = false;

    public bool ShowElements {
        get {
            return showElements;
        }
        set {
            showElements = value;
            OnPropertyChanged("ShowElements");
        }
    }
    bool showElements = false;

    public bool ShowUnit {
        get {
            return showUnit;
        }
        set {
            showUnit = value;
            OnPropertyChanged("ShowUnit");
        }
    }
    bool showUnit = false;

    /// <summary>
    /// Indicates whether node should have access/mode drop-down shown
    /// </summary>
    public bool ShowAccess {
        get {
            return IsPvar;
        }
    }

    //=============================================================================
    // Show/hide children
    //=============================================================================
    public bool IsExpanded {
        get {
            return isExpanded;
        }
        set {
            isExpanded = value;
            OnPropertyChanged("IsExpanded");
        }
    }
    bool isExpanded;

    //=============================================================================
    // Type summary
    //=============================================================================
    public string TypeSummary {
        get {
            if (IsCommand) {
                // Command results fall through to the last branch and use the pvar summary text.
                return I18N.String(I18N.DdeTypeSummaryCommand);
            }
            else if (IsObjectElement) {
                return I18N.Format(I18N.DdeTypeSummaryElementOfType, DisplayType);
            }
            else if (IsCommandParam) {
                return I18N.Format(I18N.DdeTypeSummaryParameterOfType, DisplayType);
            }
            else {
                return I18N.Format(I18N.DdeTypeSummaryPvarOfType, DisplayType);
            }
        }
    }

    //=============================================================================
    // Access/mode
    //=============================================================================
    public bool IsReadOnly {
        get {
            return isReadOnly;
        }
        set {
            isReadOnly = value;
            OnPropertyChanged("IsReadOnly");
            // Keep radio buttons exclusive
            if (value) {
                IsReadWrite = false;
                IsWriteOnly = false;
            }
        }
    }
    bool isReadOnly;

    public bool IsReadWrite {
        get {
            return isReadWrite;
        }
        set {
            isReadWrite = value;
            OnPropertyChanged("IsReadWrite");
            if (value) {
                IsReadOnly = false;
                IsWriteOnly = false;
            }
        }
    }
    bool isReadWrite;

    public bool IsWriteOnly {
        get {
            return isWriteOnly;
        }
        set {
            isWriteOnly = value;
            OnPropertyChanged("IsWriteOnly");
            if (value) {
                IsReadOnly = false;
                IsReadWrite = false;
            }
        }
    }
    bool isWriteOnly;

    /// <summary>
    /// Convert form IsReadOnly IsReadWrite etc. to (just) CurrentAccess for writing to file
    /// </summary>
    public string CurrentAccess {
        // One of the three flags is expected to be true. If none is, reading this throws
        // NotSupportedException. Turning one flag on clears the other two, but turning one off
        // sets nothing else.
        get {
            if (IsReadOnly) {
                return "r";
            }
            else if (IsReadWrite) {
                return "rw";
            }
            else if (IsWriteOnly) {
                return "w";
            }
            else {
                throw new System.NotSupportedException();
            }
        }
        // "wr" is accepted as a spelling of "rw", and the getter writes it back as "rw". Any other
        // text, including empty, throws NotSupportedException, so an unknown "access" value throws
        // out of VariableFromJson.
        set {
            if (value == "r") {
                IsReadOnly = true;
            }
            else if (value == "rw" || value == "wr") {
                IsReadWrite = true;
            }
            else if (value == "w") {
                IsWriteOnly = true;
            }
            else {
                throw new System.NotSupportedException();
            }
        }
    }

    //=============================================================================
    // Elements and Params (lists owned by this class)
    //=============================================================================

    /// <value>Property <c>Elements</c> is of type <c>DdeElements</c> is used to list the elements
    /// of an object (pvar, command result, element). It holds the elements, and manages
    /// items like creating the child IDs.</value>
    public DdeElements Elements { get; private set; }
    /// <summary>
    /// AreElementsValid only cares about Elements-related validity when the target
    /// is an object pvar or object command result.
    /// </summary>
    public bool AreElementsValid
    {
        get {
            // && binds tighter than ||, so this reads (!IsObjectPvar && !IsObjectCommandResult) ||
            // Elements.AreElementsValid. Elements count toward validity only for object pvars and
            // object command results.
            return
                !IsObjectPvar && !IsObjectCommandResult ||
                Elements.AreElementsValid;
            }
    }

    // Parameters of a command
    public DdeParams Params { get; private set; }

    //=============================================================================
    // Command result
    //=============================================================================
    public bool UseCommandResult {
        get {
            return useCommandResult;
        }
        set {
            // The result node is created lazily, named "result", the first time the option is
            // turned on. Turning the option off keeps the object, so turning it back on restores
            // the earlier edits. Only HasCommandResult, IsCommandResultValid and CommandToJson
            // honour the switch.
            if (value && CommandResult == null) {
                CommandResult = Context.CreateCommandResult(Id);
                CommandResult.Name = "result";
            }
            if (useCommandResult != value) {
                useCommandResult = value;
                OnPropertyChanged("UseCommandResult");
                ValidityChanged();
            }
        }
    }
    bool useCommandResult;

    public DdeNodeLeaf CommandResult {
        get {
            return commandResult;
        }
        private set {
            commandResult = value;
            OnPropertyChanged("CommandResult");
        }
    }
    DdeNodeLeaf commandResult;

    public bool HasCommandResult {
        get {
            return UseCommandResult && CommandResult != null;
        }
    }

    public bool IsCommandResultValid {
        get {
            if (!HasCommandResult)
                return true;
            return CommandResult.IsValid;
        }
    }

    //=============================================================================
    // Default value managers for command params
    //=============================================================================
    public bool UseDefault {
        get {
            return useDefault;
        }
        set {
            // Validation runs only when the default is turned on. While it is off,
            // IsDefaultValueValid reports true whatever was stored.
            if (useDefault != value) {
                useDefault = value;
                if (useDefault)
                    ValidateDefaultValue();
                OnPropertyChanged("UseDefault");
                ValidityChanged();
            }
        }
    }
    bool useDefault;

    public string DefaultValue
    {
        get {
            return defaultValue;
        }
        set {
            defaultValue = value;
            OnPropertyChanged("DefaultValue");
        }
    }
    string defaultValue = "";

    //=============================================================================
    // Optional flag (for command param)
    //=============================================================================
    public bool IsOptional {
        get {
            return isOptional;
        }
        set {
            isOptional = value;
            OnPropertyChanged("IsOptional");
        }
    }
    bool isOptional;

    public bool IsDefaultValueValid {
        get {
            if (!IsCommandParam || !UseDefault)
                return true;
            return isDefaultValueValid;
        }
        set {
            isDefaultValueValid = value;
            OnPropertyChanged("IsDefaultValueValid");
            ValidityChanged();
        }
    }
    bool isDefaultValueValid;

    public string DefaultValueErrorText {
        get {
            return defaultValueErrorText;
        }
        set {
            defaultValueErrorText = value;
            OnPropertyChanged("DefaultValueErrorText");
        }
    }
    string defaultValueErrorText;

    // For cmd param validity
    public Action<string> DefaultValueValidator {
        // The Action<string> conversion binds the string overload, so entry fields validate the
        // text as typed, which may differ from DefaultValue.
        get {
            return ValidateDefaultValue;
        }
    }

    //=============================================================================
    // Target accessors
    //=============================================================================
    public NodeLeafTarget Target { get; private set; }

    public bool CanChangeTarget {
        get {
            return !IsConfigLeaf;
        }
    }

    //=============================================================================
    // IsConfigLeaf Handling
    //=============================================================================
    public bool IsConfigLeaf {
        get {
            return isConfigLeaf;
        }
        private set {
            isConfigLeaf = value;
            // Also set it to RW if this is a config leaf
            if (IsConfigLeaf && IsReadOnly)
                IsReadWrite = true;
        }
    }

    bool isConfigLeaf;

    bool IsCommandResultLeaf;

    // Set flag to apply to children of leaf
    public static DdeCreationFlags CreationFlagsFromConfig(bool isConfig)
    {
        if (isConfig)
            return DdeCreationFlags.IsConfigLeaf;
        else
            return DdeCreationFlags.None;
    }

    public static DdeCreationFlags CreationFlagsFromParent(DdeNodeLeaf parent)
    {
        // For example, a parent that is a command result under config gives IsConfigLeaf |
        // IsCommandResultLeaf to its children.
        return DdeCreationFlags.None |
                (parent.IsConfigLeaf ? DdeCreationFlags.IsConfigLeaf : DdeCreationFlags.None) |
                (parent.IsCommandResult ? DdeCreationFlags.IsCommandResultLeaf : DdeCreationFlags.None);
    }

    //=============================================================================
    // Init and methods
    //=============================================================================

    public DdeNodeLeaf(string id, string parentId, DdeContext context, NodeLeafTarget target, DdeCreationFlags flags)
        : base(id, parentId)
    {
        // Context, Enum, Params, Elements and DescHolder must exist before ConfigureTypes. The
        // SelectedTypeIndex setter it triggers writes Enum.CurrentType, calls
        // Elements.DetermineElementValidity and reaches Context through ValidityChanged. Listeners
        // reading IsValid then touch DescHolder and Params.
        Context = context;
        Enum = new DdeEnum(this);
        Params = new DdeParams();
        Elements = new DdeElements(this);

        // IsConfigLeaf is set while all three access flags are still false, so its read-only
        // promotion does nothing here. ConfigureTypes then makes the leaf read-write.
        IsConfigLeaf = (flags & DdeCreationFlags.IsConfigLeaf) != DdeCreationFlags.None;
        IsCommandResultLeaf = (flags & DdeCreationFlags.IsCommandResultLeaf) != DdeCreationFlags.None;

        DescHolder = new SdeDescViewModel(ValidityChanged);

        // Target must be in place before ConfigureTypes, which picks the type list by target.
        Target = target;
        ConfigureTypes();
    }

    void ConfigureTypes() {
        TypeValues = VariableConfig.GetTypeValues(Context, Target);
        // Every new or retargeted leaf starts read-write, so CurrentAccess has a flag to report
        // until JSON or the user changes it.
        IsReadWrite = true;
        // The starting type is "string" when the target offers it, otherwise the first entry of
        // the list.
        if (TypeValues.Contains("string")) {
            SelectedTypeIndex = TypeValues.IndexOf("string");
        }
        else {
            SelectedTypeIndex = 0;
        }
    }

    /// <summary>
    /// In situations where the type doesn't come from a read we need to configure the editor, such as when the user toggles the expander
    /// and the lazy-loaded (already allocated) pvar type UI elements need to be revealed
    /// </summary>
    public void SetNew() {
        // Recomputes the Show* flags from the current type without revalidating anything.
        ConfigureEditor(false);
    }

    public void SetTarget(NodeLeafTarget target) {
        Target = target;
        ConfigureTypes();
        ConfigureEditor(true);
        // The leaf's type is reset to "string" or the first entry and its access to read-write, so
        // the previous type is discarded. The empty property name asks bindings to refresh every
        // property.
        OnPropertyChanged(string.Empty);
    }

    void ConfigureEditor(bool typeChanged) {
        string type = CurrentType;
        var tsi = VariableConfig.TypeConfig[type];
        ShowEnum = tsi.showEnum;
        ShowMinMax = tsi.showMinMax;
        ShowMinMaxLen = tsi.showMinMaxLen;
        ShowUnit = tsi.showUnit;
        // Commands and params never show elements, whatever the type configuration says. Params
        // and command results hide the Advanced checkbox.
        if (IsCommand) {
            ShowElements = false;
            ShowAdvanced = true;
        }
        else if (IsCommandParam) {
            ShowElements = false;
            ShowAdvanced = false;
        }
        else if (IsCommandResult) {
            ShowElements = tsi.showElements;
            ShowAdvanced = false;
        }
        else if (IsObjectElement) {
            ShowElements = false;
            ShowAdvanced = true;
        }
        else {
            ShowElements = tsi.showElements;
            ShowAdvanced = true;
        }
    }

    int FindEnumValue(string value) {
        return Enum.FindValue(value);
    }

    public void AddEnumValue(string value) {
        Enum.AddValue(value);
    }

    public void RemoveEnumValue(EnumerationValue value) {
        Enum.RemoveValue(value);
        RevalidateEnum();
    }
    
    public void AddElement(DdeNodeLeaf model) {
        Elements.Add(model);
    }

    public void RemoveElement(DdeNodeLeaf leaf) {
        Elements.Remove(leaf);
    }

    // Return the set of enum values except for the value passed in.
    public HashSet<string> EnumSet(string ignoredValue) {
        return Enum.ValueSet(ignoredValue);
    }

    /// <summary>
    /// Method is called by DdeNode after BuildFromJson completes in order to get the IDs of the
    /// created children. This is so the DdeNode code can recurse into them.
    /// </summary>
    /// <returns>List of string node IDs</returns>
    public override List<string> GetChildIds() {
        var childIds = new List<string>();
        if (IsCommand) {
            Params.AddChildIds(childIds);
        }
        else if (IsObjectPvar || IsCommandResult) {
            Elements.AddChildIds(childIds);
        }
        return childIds;
    }

    public void AddParam(DdeNodeLeaf model) {
        Params.Add(model);
    }

    public void RemoveParam(DdeNodeLeaf model) {
        Params.Remove(model);
    }

    public void ChildValidityChanged() {
        ValidityChanged();
    }

    //=============================================================================
    // Methods that control setting and unsetting iface:config trees
    //=============================================================================

    // Recurse down through the DDE model that I own, and mark my leaves as
    // being under a config leaf.  This means things like:
    //   * Something under iface:config is allowed to be RO (since config is
    //     allowed to be changed by something other than itself)
    //   * Something under iface:config is not allowed to be a command (because
    //     commands are not allowed to be under config)
    public void SetAsConfigLeaf() {
        IsConfigLeaf = true;
        Elements.SetAsConfigLeaf();
    }

    public void ClearAsConfigLeaf() {
        IsConfigLeaf = false;
        Elements.ClearAsConfigLeaf();
    }


    //=============================================================================
    // Methods to set command results (valid for commands only)
    //=============================================================================
    public void SetCommandResult(DdeNodeLeaf result) {
        CommandResult = result;
    }


    // This is called when the validity of the node (this node and/or children) has changed,
    // so the listeners of the signal can respond. this is used for the UI to decide whether
    // to turn on/off the buttons that allow moving up/down list, and it is used to alert
    // the UI that the validity of this item may have changed, so it can enable or disable
    // the UI items that change the save/don't save buttons.
    protected override void ValidityChanged(bool propagate = true) {
        // IsValid is always re-announced locally. propagate controls only whether the context
        // hears about the change.
        OnPropertyChanged("IsValid");
        if (propagate) {
            Context.NodeValidityChanged(Id);
        }
    }

    //=============================================================================
    // Save/Load Methods
    //=============================================================================

    public override string ToString() {
        // Serializes the full node on every call, without indentation. For a command this includes
        // its params and result.
        return JsonConvert.SerializeObject(ToJson(), Newtonsoft.Json.Formatting.None);
    }

    /// <summary>
    /// Called when any node's tree or arrow node is clicked.  Extended for commands.
    /// </summary>
    /// <param name="leaf"></param>
    public void ToggleNode(DdeNodeLeaf leaf) {
        // Only elements and params toggle. Any other leaf passed in is ignored.
        if (leaf.IsObjectElement) {
            Elements.Toggle(leaf);
        }
        else if (leaf.IsCommandParam) {
            Params.Toggle(leaf);
        }
    }

    //=============================================================================
    // Load from JSON
    //=============================================================================
    private void CommonFromJson(string name, JObject json, string defaultValue) {
        // A file type of "boolean" loads as the "string" editor type. A missing "type" also means
        // "string".
        string typeString = null;
        if (json["type"] != null) {
            string xmlType = (string)json["type"];
            if (xmlType == "boolean") {
                typeString = "string";
            }
            else {
                typeString = xmlType;
            }
        }
        else {
            typeString = "string";
        }

        // Min
        if (json["minimum"] != null) {
            // Each limit's text is assigned before its Use flag because the Use setter validates
            // the current text. The Use setters act only on a change, and the checks here run
            // under the type chosen before loading. The SelectedTypeIndex assignment below
            // revalidates everything under the loaded type.
            Minimum = json["minimum"].ToString();
            UseMinimum = true;
        }
        else {
            Minimum = "";
            UseMinimum = false;
        }

        // Max
        if (json["maximum"] != null) {
            Maximum = json["maximum"].ToString();
            UseMaximum = true;
        }
        else {
            Maximum = "";
            UseMaximum = false;
        }

        // Min length
        if (json["minLength"] != null) {
            MinLength = json["minLength"].ToString();
            UseMinLength = true;
        }
        else {
            MinLength = "";
            UseMinLength = false;
        }

        // Max length
        if (json["maxLength"] != null) {
            MaxLength = json["maxLength"].ToString();
            UseMaxLength = true;
        }
        else {
            MaxLength = "";
            UseMaxLength = false;
        }

        // Enum
        if (json["enum"] != null) {
            // Enum.FromJson receives the param's already-loaded suggest value, so
            // CommandParamFromJson must run before this method. Variables pass null. A non-array
            // "enum" throws InvalidCastException from the cast.
            IsEnum = true;
            Enum.FromJson(defaultValue, (JArray)json["enum"]);
        }
        else {
            IsEnum = false;
        }

        // Compute type
        string actualType = typeString + (IsEnum ? " enum" : "");
        // For example, "type": "integer" with an "enum" array becomes "integer enum". A
        // combination missing from TypeValues for this target silently falls back to index 0.
        int index = TypeValues.IndexOf(actualType);
        SelectedTypeIndex = index != -1 ? index : 0;

        // Unit
        Unit = json.StringOrEmpty("unit");
    }

    void VariableFromJson(JObject json) {
        //   Pvar-specific stuff: access, advanced, elements (for object type)
        CurrentAccess = json.StringOrDefault("access", "rw");
        Advanced = json.BoolOrDefault("advanced", false);
        
        // JSON config leaves / object elements
        JObject jelements = (JObject)json["elements"];
        if (jelements != null) {
            // Children get their creation flags from this leaf, so config and command-result
            // status passes to the elements. A present "elements" that is not a JSON object throws
            // InvalidCastException from the cast above.
            DdeCreationFlags flags = CreationFlagsFromParent(this);
            Elements.FromJson(Id, jelements, Context, flags);
        }
    }

    void CommandFromJson(string name, JObject json) {
        Advanced = json.BoolOrDefault("advanced", false);

        // Params
        if (json["params"] != null) {
            Params.FromJson(Id, (JObject)json["params"], Context);
        }

        // Command result
        if (json["result"] != null) {
            // CommandResult is assigned before UseCommandResult is turned on, so the setter finds
            // it non-null and does not create a second, empty result. A "result" that is not a
            // JSON object throws InvalidCastException from the cast.
            CommandResult = Context.CreateCommandResult(Id);
            CommandResult.FromJson("result", (JObject)json["result"]);
            // Enable UseCommandResult if the command result is defined
            UseCommandResult = true;
        }
        else {
            // On a reload without "result", the previous result object is dropped, not merely
            // disabled.
            UseCommandResult = false;
            CommandResult = null;
        }
    }

    private void CommandParamFromJson(JObject json) {
        if (json["suggest"] != null) {
            // The suggest value is kept as text, so a JSON number 5 becomes "5" here. It is
            // converted back by DefaultValueToJson on save.
            DefaultValue = json["suggest"].ToString();
            UseDefault = true;
        }
        else {
            DefaultValue = "";
            UseDefault = false;
        }
        IsOptional = json.BoolOrDefault("optional", false);
    }

    void BaseFromJson(string name, JObject json) {
        Name = name;
        DescHolder.Value = json.StringOrDefault("desc", "");
        // A missing sortOrder loads as 0.
        SortOrder = json.LongOrZero("sortOrder");
    }

    /// <summary>
    /// Reads this leaf's data from a JSON block as the DDE is being loaded at startup.
    /// (This code doesn't recurse; that is done by the DdeNode and DdeNodeList classes, which
    /// call this method as they go.)
    /// </summary>
    public void FromJson(string name, JObject json) {
        // Commands skip the enum and element clearing. Their params and result are rebuilt by
        // CommandFromJson.
        if (IsCommand) {
            BaseFromJson(name, json);
            CommandFromJson(name, json);
        }
        else {
            // Because this class is also used for when the PVar interface owning this leaf is changed we need to clear the enums and the elements here:
            Enum.Clear();
            Elements.Clear();
            BaseFromJson(name, json);
            if (IsCommandParam) {
                // The suggest value is loaded before CommonFromJson so Enum.FromJson can use it as
                // the enum default.
                CommandParamFromJson(json);
                CommonFromJson(name, json, DefaultValue);
            }
            else {
                // Elements load before CommonFromJson selects the type, so the
                // DetermineElementValidity call in the SelectedTypeIndex setter sees the loaded
                // elements.
                VariableFromJson(json);
                CommonFromJson(name, json, null);
            }
            ConfigureEditor(false);
        }

        // Because our default model values can be "illegal" with respect, for example, to default min and max values we need to revalidate
        if (!IsValid)
            UpdateValidity(false);
    }

    //=============================================================================
    // Save to JSON
    //=============================================================================
    JObject BaseToJson() {
        var json = new JObject();
        json.AddOptionalString("desc", DescHolder.Value); // Optional (won't save it if empty/null/whitespace)
        // Command results are left out, so their JSON never carries sortOrder.
        if (IsCommand ||
            IsPvar ||
            IsObjectElement ||
            IsCommandParam) {
            json["sortOrder"] = new JValue(SortOrder);
        }
        return json;
    }

    JObject CommandToJson() {
        var json = BaseToJson();

        if (Advanced) {
            json["advanced"] = new JValue(Advanced); // Optional (won't save it unless it's true)
        }

        if (Params.Count > 0) {
            json["params"] = Params.ToJson();
        }


        // Both the switch and the object are required. A disabled result is kept in memory but not
        // saved.
        if (UseCommandResult && CommandResult != null) {
            json["result"] = CommandResult.ToJson();
        }

        return json;

    }

    void CommandParamToJson(JObject json) {

        if (UseDefault)
            {
            // Careful case, need to write number instead of string if its numeric
            JValue defaultValue = DefaultValueToJson();
            if (defaultValue != null)
                json["suggest"] = defaultValue;
            }
        // "optional" is written only when true, and a missing value loads as false.
        if (IsOptional) {
            json["optional"] = new JValue(true);
        }
    }

    void VariableToJson(JObject json) {
        // Only pvars write "access". Elements and command results keep it in memory only.
        if (IsPvar) {
                json["access"] = new JValue(CurrentAccess);
        }

        // ShowAdvanced is false for command params and command results, so those never write
        // "advanced".
        if (ShowAdvanced && Advanced) {
            json["advanced"] = new JValue(Advanced);
            // Optional (won't save it unless it's true)

        }
    }

    void TypeToJson(JObject json) {

        // Only fields known for the current type are written. Limits whose text fails to parse are
        // left out, so integer Minimum "2.5" writes no "minimum". Enum types write "enum" but no
        // limits, and "boolean" writes nothing here.
        switch (CurrentType) {
            case "boolean":
                break;
            case "integer":
                {
                    long longValue;
                    if (UseMinimum && long.TryParse(Minimum, out longValue))
                            json["minimum"] = new JValue(longValue);
                    if (UseMaximum && long.TryParse(Maximum, out longValue))
                            json["maximum"] = new JValue(longValue);
                    break;
                }
            case "integer enum":
                json["enum"] = Enum.IntToJson();
                break;
            case "number":
                {
                    // double.TryParse follows the current culture's number format, as do the other
                    // double parses in this class.
                    double doubleValue;
                    if (UseMinimum && double.TryParse(Minimum, out doubleValue))
                            json["minimum"] = new JValue(doubleValue);
                    if (UseMaximum && double.TryParse(Maximum, out doubleValue))
                            json["maximum"] = new JValue(doubleValue);
                    break;
                }
            case "number enum":
                json["enum"] = Enum.NumToJson();
                break;
            case "object":
                json["elements"] = Elements.ToJson();
                break;
            case "string":
                    {
                    long longValue;
                    if (UseMinLength && long.TryParse(MinLength, out longValue))
                            json["minLength"] = new JValue(longValue);
                    if (UseMaxLength && long.TryParse(MaxLength, out longValue))
                            json["maxLength"] = new JValue(longValue);
                    break;
                }
            case "string enum":
                json["enum"] = Enum.StringToJson();
                break;
            case "bytearray":
                    {
                    long longValue;
                    if (UseMinLength && long.TryParse(MinLength, out longValue))
                            json["minLength"] = new JValue(longValue);
                    if (UseMaxLength && long.TryParse(MaxLength, out longValue))
                            json["maxLength"] = new JValue(longValue);
                    break;
                }
        }
    }

    public JObject ToJson() {
        if (IsCommand) {
            return CommandToJson();
        }

        var json = BaseToJson();

        json["type"] = new JValue(VariableConfig.ToSchemaType(CurrentType));

        // Unit
        // Limited checking of string value for whitespace/empty but should handle the most common cases: Null/empty/whitespace
        if (ShowUnit && !string.IsNullOrWhiteSpace(Unit))
            json["unit"] = new JValue(Unit);

        if (IsCommandParam) {
            CommandParamToJson(json);
        }
        else {
            VariableToJson(json);
        }

        // Note: We check each type's known fields explicitly instead of doing a blind copy of all objects from the model to the file
        //       in order to protect against misfortunate circumstances of extraneous fields coming home.
        TypeToJson(json);
        return json;
    }

    /// <summary>
    /// Returns null, so no "suggest" is written, for types without a JSON default and for text that
    /// does not parse. For example, integer "3.5" is dropped and " 7 " is written as the number 7.
    /// Enum types take the value from Enum.DefaultValue instead of DefaultValue.
    /// </summary>
    JValue DefaultValueToJson() {
        if (!UseDefault)
            return null;

        switch (CurrentType)
        {
            case "boolean":
                return null;
            case "integer":
                int i;
                if (int.TryParse(DefaultValue.Trim(), out i))
                    return new JValue(i);
                else
                    return null;
            case "integer enum":
                int ie;
                if (int.TryParse(Enum.DefaultValue.Trim(), out ie))
                    return new JValue(ie);
                else
                    return null;
            case "number":
                double d;
                if (double.TryParse(DefaultValue.Trim(), out d))
                    return new JValue(d);
                else
                    return null;
            case "number enum":
                double de;
                if (double.TryParse(Enum.DefaultValue.Trim(), out de))
                    return new JValue(de);
                else
                    return null;
            case "object":
                return null;
            case "string":
                return new JValue(DefaultValue.Trim());
            case "string enum":
                return new JValue(Enum.DefaultValue.Trim());
            case "bytearray":
                return null;
        }

        return null;
    }

    //=============================================================================
    // Validation: Tree name validity and Identifier (Name) tree validity
    //=============================================================================
    /// <summary>
    /// Method is called externally to determine name tree validity (of this node and
    /// optional subnodes).  Node must determine whether it has subnodes (which are then
    /// validated as a group).
    /// </summary>
    public void DetermineNameTreeValidity() {
        // NOTE: This method doesn't add AreChildrenValid into the NodeIsValid calculated value
        // since that would make duplicate names in a container invalidate the container, and
        // we don't want that because the duplicate-named entry is required for transfer to
        // target machine.
        if (IsCommand)
        {
            DdeUtil.MarkDuplicates(Params.Params);
        }
        else if (IsObjectPvar || IsObjectCommandResult)
        {
            DdeUtil.MarkDuplicates(Elements.Elements);
        }
        // else do nothing
    }

    /// <summary>
    /// Reruns every enabled validator. The final ValidityChanged fires only if the overall IsValid
    /// flipped, and propagate decides whether that change reaches Context.NodeValidityChanged. The
    /// individual Is*Valid setters still notify the context themselves.
    /// </summary>
    private void UpdateValidity(bool propagate) {
        var oldValue = IsValid;

        if (UseDefault)
            ValidateDefaultValue();
        if (UseMinimum)
            ValidateMinimum(Minimum);
        if (UseMaximum)
            ValidateMaximum(Maximum);
        if (UseMinLength)
            ValidateMinLength(MinLength);
        if (UseMaxLength)
            ValidateMaxLength(MaxLength);

        if (oldValue != IsValid)
            ValidityChanged(propagate);
    }

    //=============================================================================
    // Validation: Min/max
    //=============================================================================
    // Note: Min/max validation applies to values AND to strings
    
    // Validate is called when minimum changes in UI
    public void ValidateMinimum(string token) {
        ValidateMinimumOnly(token);
        if (UseMaximum) {
            // Need to re-evaluate maximum because min and max
            // are not independent.
            ValidateMaximumOnly(Maximum);
        }
        // A changed limit can move the default in or out of range. For example, raising the
        // minimum to 10 rejects a default of 5.
        ValidateDefaultValue();
    }

    // Validate the minimum value only (see comment in  ValidateMinimum())
    private void ValidateMinimumOnly(string token) {
        // Only "integer" and "number" are range-checked. Every other type is valid with empty
        // error text. On success the validator's null message is stored as the error text.
        if (CurrentType == "integer") {
            string msg = Validation.ValidateMinimumInt(token, Maximum, UseMaximum);
            IsMinimumValid = msg == null;
            MinimumErrorText = msg;
        }
        else if (CurrentType == "number") {
            string msg = Validation.ValidateMinimumNum(token, Maximum, UseMaximum);
            IsMinimumValid = msg == null;
            MinimumErrorText = msg;
        }
        else {
            IsMinimumValid = true;
            MinimumErrorText = "";
        }
    }

    // ValidateMaximum is called when maximum changes in UI
    public void ValidateMaximum(string token) {
        ValidateMaximumOnly(token);
        if (UseMinimum) {
            // Need to re-evaluate minimum because min and max
            // are not independent.
            ValidateMinimumOnly(Minimum);
        }
        ValidateDefaultValue();
    }

    // Validate the maximum value only (see comment in  ValidateMaximum())
    private void ValidateMaximumOnly(string token) {
        if (CurrentType == "integer") {
            string msg = Validation.ValidateMaximumInt(token, Minimum, UseMinimum);
            IsMaximumValid = msg == null;
            MaximumErrorText = msg;
        }
        else if (CurrentType == "number") {
            string msg = Validation.ValidateMaximumNum(token, Minimum, UseMinimum);
            IsMaximumValid = msg == null;
            MaximumErrorText = msg;
        }
        else {
            IsMaximumValid = true;
            MaximumErrorText = "";
        }
    }

    // Validate is called when minimum length changes in UI
    public void ValidateMinLength(string token) {
        ValidateMinLengthOnly(token);
        if (UseMaxLength) {
            // Need to re-evaluate maximum because min and max
            // are not independent.
            ValidateMaxLengthOnly(MaxLength);
        }
        ValidateDefaultValue();
    }

    // Validate the minimum length value only (see comment in ValidateMinLength())
    private void ValidateMinLengthOnly(string token) {
        // Only "string" lengths are checked, so "bytearray" lengths are never flagged even though
        // TypeToJson writes them.
        if (CurrentType == "string")
        {
            string msg = Validation.ValidateMinLength(token, MaxLength, UseMaxLength);
            IsMinLengthValid = msg == null;
            MinLengthErrorText = msg;
        }
        else {
            IsMinLengthValid = true;
            MinLengthErrorText = "";
        }
    }

    // ValidateMaxLength is called when maximum length changes in UI
    public void ValidateMaxLength(string token) {
        ValidateMaxLengthOnly(token);
        if (UseMinLength) {
            // Need to re-evaluate minimum because min and max
            // are not independent.
            ValidateMinLengthOnly(MinLength);
        }
        ValidateDefaultValue();
    }

    // Validate the maximum length value only (see comment in  ValidateMaxLength())
    private void ValidateMaxLengthOnly(string token) {
        if (CurrentType == "string")
        {
            string msg = Validation.ValidateMaxLength(token, MinLength, UseMinLength);
            IsMaxLengthValid = msg == null;
            MaxLengthErrorText = msg;
        }
        else {
            IsMaxLengthValid = true;
            MaxLengthErrorText = "";
        }
    }


    //=============================================================================
    // Validation: Enum
    //=============================================================================
    public void RevalidateEnum() {
        // Hidden enums are skipped, matching IsEnumValid, which ignores Enum while ShowEnum is
        // false.
        if (!ShowEnum)
            return;
        Enum.Revalidate();
    }

    //=============================================================================
    // Validation when min and max values have CHANGED (but not when they are just revalidated)
    //=============================================================================
    public void RevalidateMinMax() {

        // Use the "xOnly" versions that skip revalidation of the partner value - otherwise we'll have a recursive loop
        if (UseMaximum)
            ValidateMaximumOnly(Maximum);
        if (UseMinimum)
            ValidateMinimumOnly(Minimum);
        if (UseMaxLength)
            ValidateMaxLengthOnly(MaxLength);
        if (UseMinLength)
            ValidateMinLengthOnly(MinLength);
        ValidateDefaultValue();
    }

    //=============================================================================
    // Validation: Command default parameter values
    //=============================================================================
    void ValidateDefaultValue(string s) {
        if (IsCommandParam && UseDefault) {
            string errorText;
            if (IsValidParamDefaultValue(s)) {
                IsDefaultValueValid = true;
                errorText = "";
            }
            else {
                IsDefaultValueValid = false;
                errorText = I18N.String(I18N.DdeValidationDefaultValueNotValid);
            }
            DefaultValueErrorText = errorText;
        }
        else {
            IsDefaultValueValid = true;
            DefaultValueErrorText = "";
        }
    }

    // Validates the model's current default value
    public void ValidateDefaultValue() {
        // Leaves the stored flag and error text untouched when the node is not a param or has no
        // default. IsDefaultValueValid's getter reports true in that case regardless.
        if (IsCommandParam && UseDefault) {
            if (!IsValidParamDefaultValue(DefaultValue)) {
                IsDefaultValueValid = false;
                DefaultValueErrorText = I18N.String(I18N.DdeValidationDefaultValueNotValid);
                return;
            }
            IsDefaultValueValid = true;
            DefaultValueErrorText = "";
        }
    }

    // Checks the default value against the type and its min/max ranges
    public bool IsValidParamDefaultValue(string text) {
        // Throws on null text. For an integer with minimum "1" and maximum "10", " 5 " passes
        // while "11" and "5.0" fail. A limit whose text does not parse is ignored rather than
        // failing the default.
        string trimmedText = text.Trim();

        switch (CurrentType)
        {
            case "integer":
                int value_int;
                if (int.TryParse(trimmedText, out value_int)) {
                    int min_int;
                    if (UseMinimum && int.TryParse(Minimum.Trim(), out min_int)) {
                        if (value_int < min_int)
                            return false;
                    }
                    int max_int;
                    if (UseMaximum && int.TryParse(Maximum.Trim(), out max_int)) {
                        if (max_int < value_int)
                            return false;
                    }
                    return true;
                }
                else {
                    return false;
                }
            // Enum defaults are accepted here without checking against the enum values or limits.
            case "integer enum":
                return true;
            case "number":
                double value_num;
                if (double.TryParse(trimmedText, out value_num)) {
                    double min_num;
                    if (UseMinimum && double.TryParse(Minimum.Trim(), out min_num)) {
                        if (value_num < min_num)
                            return false;
                    }
                    double max_num;
                    if (UseMaximum && double.TryParse(Maximum.Trim(), out max_num)) {
                        if (max_num < value_num)
                            return false;
                    }
                    return true;
                }
                else {
                    return false;
                }
            case "number enum":
                return true;
            case "object":
                return false; // This can't be specified as a default
            // Length is measured after trimming. For example, "  ab  " has length 2, so a
            // MinLength of "3" rejects it.
            case "string":
                int min_length;
                if (UseMinLength && int.TryParse(MinLength.Trim(), out min_length)) {
                    if (trimmedText.Length < min_length)
                        return false;
                }
                int max_length;
                if (UseMaxLength && int.TryParse(MaxLength.Trim(), out max_length)) {
                    if (max_length < trimmedText.Length)
                        return false;
                }
                return true;
            case "string enum":
                return true;
            case "bytearray":
                return false; // This can't be specified as a default
        }

        // "boolean" has no case above, so a boolean default always reaches this false.
        return false;
    }
    }
}
