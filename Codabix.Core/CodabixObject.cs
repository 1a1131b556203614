/*
 * Stores the field values of one instance of a struct-kind CodabixType in an array ordered like
 * the type's Fields. Access by name first looks up the index and then goes through the same index
 * checks. After MakeImmutable runs, every setter throws InvalidOperationException. The freeze also
 * spreads to nested CodabixObject values and to CodabixObject items in enumerable field values.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Codabix.Collections.Specialized;
using Lorvirix;

namespace Codabix;

public sealed class CodabixObject
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly CodabixType type;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly IDictionary<string, int> fieldNameIndices;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly object?[] fieldValues;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool immutable;

    public CodabixObject(CodabixType type)
    {
        Guard.DenyNull(type);

        if(!type.IsStruct)
            throw new ArgumentException("Object type must be a struct.");

        this.type = type;
        // The map is fetched once here. Slot i of fieldValues belongs to type.Fields[i], so a type
        // with 3 fields gets slots 0 to 2, all starting as null.
        fieldNameIndices = type.GetFieldNameIndices();
        fieldValues = new object?[type.Fields.Count];
    }

    public object? this[int index]
    {
        get => GetFieldValue(index);
        set => SetFieldValue(index, value);
    }

    public object? this[string name]
    {
        get => GetFieldValue(name);
        set => SetFieldValue(name, value);
    }

    public CodabixType GetObjectType()
    {
        return type;
    }

    public object? GetFieldValue(string name)
    {
        if(!fieldNameIndices.TryGetValue(name, out int index))
            throw new ArgumentOutOfRangeException("Field name was not found.");

        return GetFieldValue(index);
    }

    public object? GetFieldValue(int index)
    {
        if(index < 0 || index >= fieldValues.Length)
            throw new ArgumentOutOfRangeException(nameof(index));

        return fieldValues[index];
    }

    public void SetFieldValue(string name, object? value)
    {
        if(!fieldNameIndices.TryGetValue(name, out int index))
            throw new ArgumentOutOfRangeException("Field name was not found.");

        SetFieldValue(index, value);
    }

    public void SetFieldValue(int index, object? value)
    {
        if(index < 0 || index >= fieldValues.Length)
            throw new ArgumentOutOfRangeException(nameof(index));

        ThrowIfImmutable();

        fieldValues[index] = value;
    }

    public IReadOnlyList<object?> GetFieldValues()
    {
        return fieldValues.SelectList(v => v);
    }

    public void SetFieldValues(IEnumerable<object?> values)
    {
        ThrowIfImmutable();

        object? value = default;
        int index = 0;

        // Values are assigned by position. Items beyond the field count end the loop early, and if
        // fewer items arrive, the remaining slots keep their old values. For example, a 2-field
        // object given [a, b, c] stores a and b and drops c.
        foreach(var item in values)
        {
            value = item;

            if(index >= fieldValues.Length)
                return;

            fieldValues[index] = value;

            index++;
        }
    }

    internal bool IsImmutable()
    {
        return immutable;
    }

    internal void MakeImmutable()
    {
        // A fresh set on each call tracks only the objects on the current recursion path.
        var verifiedObjects = new HashSet<CodabixObject>();

        MakeImmutableRecursive(this, verifiedObjects);
    }

    private void ThrowIfImmutable()
    {
        if(immutable)
            throw new InvalidOperationException();
    }

    private static void MakeImmutableRecursive(CodabixObject obj, HashSet<CodabixObject> verifiedObjects)
    {
        // Add fails only when obj already sits on the path from the root, meaning it contains
        // itself directly or through its children. For A → B → A, the second visit of A throws.
        if(!verifiedObjects.Add(obj))
            throw new InvalidOperationException("Circular reference.");

        obj.immutable = true;

        for(int i = 0; i < obj.fieldValues.Length; i++)
        {
            object? value = obj.fieldValues[i];
            var _ = obj.type.Fields[i];

            if(value is CodabixObject childObject)
            {
                MakeImmutableRecursive(childObject, verifiedObjects);
            }
            else if(value is IEnumerable<CodabixObject> childCodabixObjects)
            {
                foreach(var childCodabixObject in childCodabixObjects)
                {
                    MakeImmutableRecursive(childCodabixObject, verifiedObjects);
                }
            }
        }

        // Removing obj once its children are done keeps only ancestors in the set. So one child
        // referenced from two sibling fields is visited twice without counting as circular.
        verifiedObjects.Remove(obj);
    }
}
