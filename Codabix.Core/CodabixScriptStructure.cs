/*
 * Describes a script as a set of optional properties, each backed by a Property<T> that records
 * whether a value was ever assigned. Every public property has a matching IsSet flag. These flags
 * let callers tell an explicit null, false or default strictness level apart from a value that was
 * never provided. NormalizedString is only an alias for string, and the text setters call
 * IsNormalized on the value before storing it.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Codabix;

using NormalizedString = System.String;

public class CodabixScriptStructure
{
    #region Fields

    /// <summary>
    /// These Property&lt;T&gt; fields are mutable struct fields, not readonly, so SetValue changes
    /// the field in place. On a readonly field, each call would act on a temporary copy, and both
    /// the value and isSet would be lost.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Property<NormalizedString?> nameProperty;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Property<NormalizedString?> descriptionProperty;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Property<CodabixScriptStrictnessLevel> strictnessLevelProperty;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Property<bool> enabledProperty;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Property<NormalizedString?> sourceScriptProperty;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Property<NormalizedString?> compiledScriptProperty;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Property<NormalizedString?> compiledScriptSourceMapProperty;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Property<NormalizedString?> compiledScriptDeclarationProperty;

    #endregion

    #region Properties

    public NormalizedString? Name
    {
        // MaybeNull tells callers the getter can return null; before any assignment it yields
        // default, which is null for strings.
        [return: MaybeNull]
        get => nameProperty.GetValue();
        set
        {
            value!.IsNormalized(); nameProperty.SetValue(value);
        }
    }

    /// <summary>
    /// Becomes true after any assignment to Name, including null.
    /// </summary>
    public bool NameIsSet => nameProperty.IsSet();

    public NormalizedString? Description
    {
        get => descriptionProperty.GetValue();
        set
        {
            value?.IsNormalized();
            descriptionProperty.SetValue(value);
        }
    }

    public bool DescriptionIsSet => descriptionProperty.IsSet();

    public CodabixScriptStrictnessLevel StrictnessLevel
    {
        get => strictnessLevelProperty.GetValue();
        set { strictnessLevelProperty.SetValue(value); }
    }

    public bool StrictnessLevelIsSet => strictnessLevelProperty.IsSet();

    /// <summary>
    /// Reads false until assigned, so EnabledIsSet is the only way to tell an unset state from an
    /// explicit false.
    /// </summary>
    public bool Enabled
    {
        get => enabledProperty.GetValue();
        set { enabledProperty.SetValue(value); }
    }

    public bool EnabledIsSet => enabledProperty.IsSet();

    public NormalizedString? SourceScript
    {
        [return: MaybeNull]
        get => sourceScriptProperty.GetValue();
        set
        {
            value!.IsNormalized(); sourceScriptProperty.SetValue(value);
        }
    }

    public bool SourceScriptIsSet => sourceScriptProperty.IsSet();

    public NormalizedString? CompiledScript
    {
        get => compiledScriptProperty.GetValue();
        set
        {
            value?.IsNormalized();
            compiledScriptProperty.SetValue(value);
        }
    }

    public bool CompiledScriptIsSet => compiledScriptProperty.IsSet();

    public NormalizedString? CompiledScriptSourceMap
    {
        get => compiledScriptSourceMapProperty.GetValue();
        set
        {
            value?.IsNormalized();
            compiledScriptSourceMapProperty.SetValue(value);
        }
    }

    public bool CompiledScriptSourceMapIsSet => compiledScriptSourceMapProperty.IsSet();

    public NormalizedString? CompiledScriptDeclaration
    {
        get => compiledScriptDeclarationProperty.GetValue();
        set
        {
            value?.IsNormalized();
            compiledScriptDeclarationProperty.SetValue(value);
        }
    }

    public bool CompiledScriptDeclarationIsSet => compiledScriptDeclarationProperty.IsSet();

    #endregion

    #region Types

    /// <summary>
    /// Assigning null or default still marks the property as set. Only ClearValue resets isSet, and
    /// it also returns value to default(T).
    /// </summary>
    private struct Property<T>
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isSet;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private T? value;

        #endregion

        #region Methods

        public bool IsSet()
        {
            return isSet;
        }

        [return: MaybeNull]
        public T? GetValue()
        {
            return value;
        }

        public void SetValue(T? value)
        {
            this.value = value;

            isSet = true;
        }

        public void ClearValue()
        {
            isSet = false;

            this.value = default;
        }

        #endregion
    }

    #endregion
}
