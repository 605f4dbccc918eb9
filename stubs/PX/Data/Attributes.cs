// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: attributes.
using System;

namespace PX.Data
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public abstract class PXEventSubscriberAttribute : Attribute { }

    /// <summary>Base of the field-type attributes (bound PXDB* and unbound PX*).</summary>
    public abstract class PXFieldAttributeBase : PXEventSubscriberAttribute
    {
        public bool IsKey { get; set; }
        internal virtual bool IsDBFieldAttribute => false;
    }

    public abstract class PXDBFieldAttributeBase : PXFieldAttributeBase
    {
        internal override bool IsDBFieldAttribute => true;
    }

    public class PXDBStringAttribute : PXDBFieldAttributeBase
    {
        public PXDBStringAttribute() { }
        public PXDBStringAttribute(int length) { Length = length; }
        public int Length { get; }
        public bool IsUnicode { get; set; }
        public bool IsFixed { get; set; }
        public string InputMask { get; set; }
    }

    public class PXStringAttribute : PXFieldAttributeBase
    {
        public PXStringAttribute() { }
        public PXStringAttribute(int length) { Length = length; }
        public int Length { get; }
        public bool IsUnicode { get; set; }
        public bool IsFixed { get; set; }
        public string InputMask { get; set; }
    }

    public class PXDBIntAttribute : PXDBFieldAttributeBase { }
    public class PXIntAttribute : PXFieldAttributeBase { }
    public class PXDBShortAttribute : PXDBFieldAttributeBase { }
    public class PXShortAttribute : PXFieldAttributeBase { }
    public class PXDBLongAttribute : PXDBFieldAttributeBase { }
    public class PXLongAttribute : PXFieldAttributeBase { }

    public class PXDBDecimalAttribute : PXDBFieldAttributeBase
    {
        public PXDBDecimalAttribute() { }
        public PXDBDecimalAttribute(int precision) { Precision = precision; }
        public int Precision { get; } = 2;
    }

    public class PXDecimalAttribute : PXFieldAttributeBase
    {
        public PXDecimalAttribute() { }
        public PXDecimalAttribute(int precision) { Precision = precision; }
        public int Precision { get; } = 2;
    }

    public class PXDBBoolAttribute : PXDBFieldAttributeBase { }
    public class PXBoolAttribute : PXFieldAttributeBase { }
    public class PXDBDateAttribute : PXDBFieldAttributeBase { public bool PreserveTime { get; set; } }
    public class PXDateAttribute : PXFieldAttributeBase { }
    public class PXDBGuidAttribute : PXDBFieldAttributeBase
    {
        public PXDBGuidAttribute() { }
        /// <summary>withDefaulting: a new row gets a new Guid.</summary>
        public PXDBGuidAttribute(bool withDefaulting) { WithDefaulting = withDefaulting; }
        public bool WithDefaulting { get; }
    }
    public class PXGuidAttribute : PXFieldAttributeBase { }
    public class PXDBIdentityAttribute : PXDBFieldAttributeBase { }
    public class PXDBLongIdentityAttribute : PXDBFieldAttributeBase { }
    public class PXDBTimestampAttribute : PXDBFieldAttributeBase { }
    public class PXDBCreatedByIDAttribute : PXDBFieldAttributeBase { }
    public class PXDBCreatedByScreenIDAttribute : PXDBFieldAttributeBase { }
    public class PXDBCreatedDateTimeAttribute : PXDBFieldAttributeBase { }
    public class PXDBLastModifiedByIDAttribute : PXDBFieldAttributeBase { }
    public class PXDBLastModifiedByScreenIDAttribute : PXDBFieldAttributeBase { }
    public class PXDBLastModifiedDateTimeAttribute : PXDBFieldAttributeBase { }

    /// <summary>Note id: a new Guid is given to a new row whose note id is empty.</summary>
    public class PXNoteAttribute : PXDBFieldAttributeBase
    {
        /// <summary>Keeps the note text of a row (by its note id).</summary>
        public static void SetNote(PXCache cache, object data, string note)
        {
            if (cache == null || data == null) return;
            Guid? id = cache.EnsureNoteID(data);
            if (id != null) PXDatabase.Notes[id.Value] = note;
        }

        public static string GetNote(PXCache cache, object data)
        {
            Guid? id = cache?.GetNoteID(data);
            return id != null && PXDatabase.Notes.TryGetValue(id.Value, out string n) ? n : null;
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true)]
    public class PXUIFieldAttribute : PXEventSubscriberAttribute
    {
        public string DisplayName { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool IsReadOnly { get; set; }
        public bool Required { get; set; }
        public PXUIVisibility Visibility { get; set; }
        public PXCacheRights MapEnableRights { get; set; }
        public PXCacheRights MapViewRights { get; set; }

        public static void SetError<TField>(PXCache cache, object data, string error) where TField : IBqlField =>
            cache?.SetFieldMessage(data, typeof(TField).Name, error == null ? PXErrorLevel.Undefined : PXErrorLevel.Error, error);

        public static void SetWarning<TField>(PXCache cache, object data, string warning) where TField : IBqlField =>
            cache?.SetFieldMessage(data, typeof(TField).Name, warning == null ? PXErrorLevel.Undefined : PXErrorLevel.Warning, warning);

        public static void SetError(PXCache cache, object data, string name, string error) =>
            cache?.SetFieldMessage(data, name, error == null ? PXErrorLevel.Undefined : PXErrorLevel.Error, error);

        public static void SetWarning(PXCache cache, object data, string name, string warning) =>
            cache?.SetFieldMessage(data, name, warning == null ? PXErrorLevel.Undefined : PXErrorLevel.Warning, warning);

        /// <summary>
        /// These five setters have empty bodies in this stub, so a field's enabled state,
        /// visibility, required flag and display name stay as the attributes declare them. In the
        /// framework, each call changes that state on the cache, or on the row when one is passed.
        /// </summary>
        public static void SetEnabled<TField>(PXCache cache, object data, bool enabled) where TField : IBqlField { }
        public static void SetEnabled(PXCache cache, object data, bool enabled) { }
        public static void SetVisible<TField>(PXCache cache, object data, bool visible) where TField : IBqlField { }
        public static void SetRequired<TField>(PXCache cache, bool required) where TField : IBqlField { }
        public static void SetDisplayName<TField>(PXCache cache, string name) where TField : IBqlField { }
    }

    /// <summary>Default value given on insert (a constant, or the value of a BQL field / Search).</summary>
    public class PXDefaultAttribute : PXEventSubscriberAttribute
    {
        public PXDefaultAttribute() { }
        public PXDefaultAttribute(object constant) { Constant = constant; }
        public PXDefaultAttribute(Type sourceType) { SourceType = sourceType; }
        public PXDefaultAttribute(TypeCode converter, string constant)
        {
            Constant = System.Convert.ChangeType(constant, converter, System.Globalization.CultureInfo.InvariantCulture);
        }
        public object Constant { get; }
        public Type SourceType { get; }
        public PXPersistingCheck PersistingCheck { get; set; } = PXPersistingCheck.Null;

        /// <summary>
        /// Empty in this stub, so the PersistingCheck set on the attribute stays in force for every
        /// row. In the framework, this call changes the check that is applied when the row is
        /// saved.
        /// </summary>
        public static void SetPersistingCheck<TField>(PXCache cache, object data, PXPersistingCheck check) where TField : IBqlField { }
    }

    /// <summary>Child key copied from the parent's field (at insert from the parent's Current, at save after the parent got its key).</summary>
    public class PXDBDefaultAttribute : PXDefaultAttribute
    {
        public PXDBDefaultAttribute(Type sourceType) : base(sourceType) { }
        public Type DefaultForInsert { get; set; }
        public Type DefaultForUpdate { get; set; }
    }

    /// <summary>Unbound default: a Where condition (bool) or a Search (value) evaluated on the row.</summary>
    public class PXUnboundDefaultAttribute : PXDefaultAttribute
    {
        public PXUnboundDefaultAttribute() { }
        public PXUnboundDefaultAttribute(object constant) : base(constant) { }
        public PXUnboundDefaultAttribute(Type sourceType) : base(sourceType) { }
    }

    /// <summary>Links a row to its parent (a Select with Current of the child's fields); children are deleted with the parent.</summary>
    public class PXParentAttribute : PXEventSubscriberAttribute
    {
        public PXParentAttribute(Type selectParent) { ParentSelect = selectParent; }
        public Type ParentSelect { get; }
        public bool LeaveChildren { get; set; }
        public Type ParentType => BqlCommand.MainTableOf(ParentSelect);

        /// <summary>Makes the child's key fields that come from this parent take the parent's values.</summary>
        public static void SetParent(PXCache cache, object row, Type parentType, object parent)
        {
            if (cache == null || row == null || parent == null) return;
            cache.SetParentValues(row, parentType, parent);
        }

        public static object SelectParent(PXCache cache, object row, Type parentType) => cache?.SelectParentRow(row, parentType);
    }

    /// <summary>Numbers a new child row from the parent's counter field (reads Current of the parent, increments the counter).</summary>
    public class PXLineNbrAttribute : PXEventSubscriberAttribute
    {
        public PXLineNbrAttribute(Type counterField) { CounterField = counterField; }
        public Type CounterField { get; }
    }

    public class PXSelectorAttribute : PXEventSubscriberAttribute
    {
        public PXSelectorAttribute(Type type) { Type = type; }
        public PXSelectorAttribute(Type type, params Type[] fieldList) { Type = type; FieldList = fieldList; }
        public Type Type { get; }
        public Type[] FieldList { get; }
        public Type DescriptionField { get; set; }
        public Type SubstituteKey { get; set; }
        public bool ValidateValue { get; set; } = true;
        public bool DirtyRead { get; set; }
    }

    public class PXDimensionSelectorAttribute : PXEventSubscriberAttribute
    {
        public PXDimensionSelectorAttribute(string dimension, Type type, Type substituteKey, params Type[] fieldList)
        {
            Dimension = dimension; Type = type; SubstituteKey = substituteKey; FieldList = fieldList;
        }
        public PXDimensionSelectorAttribute(string dimension, Type type) { Dimension = dimension; Type = type; }
        public string Dimension { get; }
        public Type Type { get; }
        public Type SubstituteKey { get; }
        public Type[] FieldList { get; }
        public Type DescriptionField { get; set; }
    }

    public class PXStringListAttribute : PXEventSubscriberAttribute
    {
        public PXStringListAttribute() { }
        public PXStringListAttribute(string[] allowedValues, string[] allowedLabels) { Values = allowedValues; Labels = allowedLabels; }
        public string[] Values { get; protected set; }
        public string[] Labels { get; protected set; }
        public bool MultiSelect { get; set; }
    }

    public class PXIntListAttribute : PXEventSubscriberAttribute
    {
        public PXIntListAttribute() { }
        public PXIntListAttribute(int[] allowedValues, string[] allowedLabels) { Values = allowedValues; Labels = allowedLabels; }
        public int[] Values { get; protected set; }
        public string[] Labels { get; protected set; }
    }

    /// <summary>Enabled condition (accepted; not evaluated by this stand-in).</summary>
    public class PXUIEnabledAttribute : PXEventSubscriberAttribute
    {
        public PXUIEnabledAttribute(Type conditionType) { ConditionType = conditionType; }
        public Type ConditionType { get; }
    }

    /// <summary>Required condition (accepted; not evaluated by this stand-in).</summary>
    public class PXUIRequiredAttribute : PXEventSubscriberAttribute
    {
        public PXUIRequiredAttribute(Type conditionType) { ConditionType = conditionType; }
        public Type ConditionType { get; }
    }

    public class PXUIVisibleAttribute : PXEventSubscriberAttribute
    {
        public PXUIVisibleAttribute(Type conditionType) { ConditionType = conditionType; }
        public Type ConditionType { get; }
    }

    public class PXFormulaAttribute : PXEventSubscriberAttribute
    {
        public PXFormulaAttribute(Type formula) { Formula = formula; }
        /// <summary>
        /// The aggregate type is ignored in this stub, so no result is rolled up into a parent row.
        /// In the framework, it names how the formula's result is aggregated into the parent's
        /// field.
        /// </summary>
        public PXFormulaAttribute(Type formula, Type aggregate) { Formula = formula; }
        public Type Formula { get; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class PXButtonAttribute : PXEventSubscriberAttribute
    {
        public bool CommitChanges { get; set; }
        public PXSpecialButtonType OnClosingPopup { get; set; }
        public string Tooltip { get; set; }
        public bool DisplayOnMainToolbar { get; set; }
        public PXSpecialButtonType SpecialType { get; set; }
    }

    public class PXProcessButtonAttribute : PXButtonAttribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PXOverrideAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class PXCacheNameAttribute : Attribute
    {
        public PXCacheNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
    public class PXHiddenAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PXPrimaryGraphAttribute : Attribute
    {
        public PXPrimaryGraphAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class)]
    public class PXVirtualDACAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class PXFilterableAttribute : Attribute
    {
        public PXFilterableAttribute() { }
        public PXFilterableAttribute(params Type[] fields) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PXImportAttribute : Attribute
    {
        public PXImportAttribute() { }
        public PXImportAttribute(Type primaryTable) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PXProjectionAttribute : Attribute
    {
        public PXProjectionAttribute(Type select) { Select = select; }
        /// <summary>
        /// The persistent flag is dropped in this stub. In the framework, it lets changes to the
        /// projection be saved to the tables it selects from.
        /// </summary>
        public PXProjectionAttribute(Type select, bool persistent) { Select = select; }
        public Type Select { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PXTableAttribute : Attribute { }
}

namespace PX.Common
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PXLocalizableAttribute : Attribute
    {
        public PXLocalizableAttribute() { }
        public PXLocalizableAttribute(string prefix) { }
    }
}
