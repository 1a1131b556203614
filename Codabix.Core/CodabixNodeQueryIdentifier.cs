using Codabix.EntityModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

using Lorvirix;

namespace Codabix;

/// <summary>
/// Represents a unique node identifier to query either global, local, or virtual identifiers.
/// </summary>
public class CodabixNodeQueryIdentifier : IEquatable<CodabixNodeQueryIdentifier>, IComparable, IComparable<CodabixNodeQueryIdentifier>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CodabixNodeQueryIdentifier"/> class.
    /// </summary>
    public CodabixNodeQueryIdentifier(long localIdentifier)
    {
        this.value = localIdentifier;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CodabixNodeQueryIdentifier"/> class.
    /// </summary>
    public CodabixNodeQueryIdentifier(Guid globalIdentifier)
    {
        this.value = globalIdentifier;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CodabixNodeQueryIdentifier"/> class.
    /// </summary>
    public CodabixNodeQueryIdentifier(CodabixNodePath path)
    {
        Guard.DenyNull(path, "path");

        this.value = path;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CodabixNodeQueryIdentifier"/> class from a virtual node identifier.
    /// </summary>
    public CodabixNodeQueryIdentifier(IEnumerable<long> virtualLocalIdentifiers)
    {
        Guard.DenyNull(virtualLocalIdentifiers, "virtualIdentifiers");

        if (!virtualLocalIdentifiers.Any())
            throw new ArgumentException("Empty virtual node identifier is invalid.");

        this.value = virtualLocalIdentifiers;
    }

    /// <summary>
    /// Gets an object value that represents the identifier.
    /// </summary>
    public object Value => this.value;

    /// <summary>
    /// Parses a string value to an identifier.
    /// </summary>
    public static CodabixNodeQueryIdentifier Parse(string identifier)
    {
        CodabixNodeQueryIdentifier result;

        if (long.TryParse(identifier, NumberStyles.Integer, CultureInfo.InvariantCulture, out var local))
            result = new CodabixNodeQueryIdentifier(local);
        else if (Guid.TryParse(identifier, out var global))
            result = new CodabixNodeQueryIdentifier(global);
        else if (CodabixVirtualNodeIdentifier.TryParseQueryIdentifier(identifier, out result)) { }
        else if (identifier.StartsWith('/'))
            result = new CodabixNodeQueryIdentifier((CodabixNodePath)identifier);
        else
            throw new FormatException("Parsing to query identifier failed because of an unknown format. Supported formats are local and global identifiers, '.' split virtual node identifiers and node schema paths.");

        return result;
    }

    /// <summary>
    /// Indicates whether one <see cref="CodabixNodeQueryIdentifier"/> is not equals another.
    /// </summary>
    [DebuggerStepThrough]
    public static bool operator !=(CodabixNodeQueryIdentifier left, CodabixNodeQueryIdentifier right) =>
        !(left == right);

    /// <summary>
    /// Indicates whether one <see cref="CodabixNodeQueryIdentifier"/> is equal to another.
    /// </summary>
    [DebuggerStepThrough]
    public static bool operator ==(CodabixNodeQueryIdentifier left, CodabixNodeQueryIdentifier right) =>
        object.Equals(left, right);

    /// <summary>
    /// Indicates whether one <see cref="CodabixNodeQueryIdentifier"/> is less than another.
    /// </summary>
    [DebuggerStepThrough]
    public static bool operator <(CodabixNodeQueryIdentifier left, CodabixNodeQueryIdentifier right) =>
        (left is null) ? (right is object) :
        left.CompareTo(right) < 0;

    /// <summary>
    /// Indicates whether one <see cref="CodabixNodeQueryIdentifier"/> is less than or equal to another.
    /// </summary>
    [DebuggerStepThrough]
    public static bool operator <=(CodabixNodeQueryIdentifier left, CodabixNodeQueryIdentifier right) =>
        (left is null) ? (true) :
        left.CompareTo(right) <= 0;

    /// <summary>
    /// Indicates whether one <see cref="CodabixNodeQueryIdentifier"/> is greater than another.
    /// </summary>
    [DebuggerStepThrough]
    public static bool operator >(CodabixNodeQueryIdentifier left, CodabixNodeQueryIdentifier right) =>
        (left is null) ? (false) :
        left.CompareTo(right) > 0;

    /// <summary>
    /// Indicates whether one <see cref="CodabixNodeQueryIdentifier"/> is greater than or equal to another.
    /// </summary>
    [DebuggerStepThrough]
    public static bool operator >=(CodabixNodeQueryIdentifier left, CodabixNodeQueryIdentifier right) =>
        (left is null) ? (right is null) :
        left.CompareTo(right) >= 0;

    /// <summary>
    /// Wraps a <see cref="Guid"/> into a new <see cref="CodabixNodeQueryIdentifier"/>.
    /// </summary>
    public static implicit operator CodabixNodeQueryIdentifier(Guid value) => new CodabixNodeQueryIdentifier(value);

    /// <summary>
    /// Wraps a <see cref="CodabixNodePath"/> into a new <see cref="CodabixNodeQueryIdentifier"/>.
    /// </summary>
    [return: NotNullIfNotNull("value")]
    public static implicit operator CodabixNodeQueryIdentifier?(CodabixNodePath? value) => value is null ? null : new CodabixNodeQueryIdentifier(value);

    /// <summary>
    /// Wraps a <see cref="string"/> into a new <see cref="CodabixNodeQueryIdentifier"/>.
    /// </summary>
    [return: NotNullIfNotNull("value")]
    public static implicit operator CodabixNodeQueryIdentifier?(string? value) => value is null ? null : (CodabixNodeQueryIdentifier)(CodabixNodePath)value;

    /// <summary>
    /// Wraps a <see cref="string"/> array into a new <see cref="CodabixNodeQueryIdentifier"/>.
    /// </summary>
    [return: NotNullIfNotNull("value")]
    public static implicit operator CodabixNodeQueryIdentifier?(string[]? value) => value is null ? null : (CodabixNodeQueryIdentifier)(CodabixNodePath)value;

    /// <summary>
    /// Wraps a <see cref="long"/> into a new <see cref="CodabixNodeQueryIdentifier"/>.
    /// </summary>
    public static implicit operator CodabixNodeQueryIdentifier(long value) => new CodabixNodeQueryIdentifier(value);

    /// <summary>
    /// Wraps a <see cref="CodabixNodeIdentifier"/> into a new <see cref="CodabixNodeQueryIdentifier"/>.
    /// </summary>
    [return: NotNullIfNotNull("value")]
    public static implicit operator CodabixNodeQueryIdentifier?(CodabixNodeIdentifier? value)
    {
        if (value is null)
            return null;

        if (value is CodabixVirtualNodeIdentifier virtualValue)
            return new CodabixNodeQueryIdentifier(virtualValue.SourceIdentifiers.Append(virtualValue).Select(value => value.Local));
        else
            return new CodabixNodeQueryIdentifier(value.Local);
    }

    /// <summary>
    /// Returns the unique identifier for the <see cref="ICodabixEntity"/> or path of its location.
    /// </summary>
    public static CodabixNodeQueryIdentifier Of(ICodabixEntity entity)
    {
        Guard.DenyNull(entity, "entity");

        if (entity is ICodabixEntityObject objectEntity &&
            objectEntity.Parent is { } parentObject &&
            parentObject.Members.Count is { } propertyCount)
        {
            for (var i = 0; i < propertyCount; i++)
            {
                if (parentObject.Members[i] is ICodabixEntityObjectMember objectMember &&
                    objectMember.Instance == entity)
                {
                    entity = objectMember;
                    break;
                }
            }
        }

        if (entity is not ICodabixEntityNode nodeEntity)
            return entity.Schema.Key;

        return nodeEntity.Identifier;
    }

    /// <inheritdoc/>
    public int CompareTo(object? other) => this.CompareTo(other as CodabixNodeQueryIdentifier);

    /// <inheritdoc/>
    public int CompareTo(CodabixNodeQueryIdentifier? other)
    {
        if (other is null)
            return 1;

        if (this.value is IEnumerable<long> thisVirtual && other.value is IEnumerable<long> otherVirtual)
            return CompareVirtualIdentifiers(thisVirtual, otherVirtual);

        var thisType = this.value.GetType();
        var otherType = other.value.GetType();

        if (thisType != otherType)
        {
            var typeCodeResult = ((int)Type.GetTypeCode(thisType)).CompareTo((int)Type.GetTypeCode(otherType));
            return typeCodeResult != 0 ? typeCodeResult : string.CompareOrdinal(thisType.AssemblyQualifiedName, otherType.AssemblyQualifiedName);
        }

        switch (this.value)
        {
            case long thisLong:
                var otherLong = (long)other.value;
                return thisLong.CompareTo(otherLong);
            case string thisString:
                var otherString = (string)other.value;
                return string.Compare(thisString, otherString, StringComparison.Ordinal);
            case Guid thisGuid:
                var otherGuid = (Guid)other.value;
                return thisGuid.CompareTo(otherGuid);
            case CodabixNodeIdentifier thisIdentifier:
                var otherIdentifier = (CodabixNodeIdentifier)other.value;
                return thisIdentifier.Local > otherIdentifier.Local ? 1 : -1;
            case CodabixNodePath thisPath:
                return string.Compare(thisPath.ToString(), other.value.ToString(), StringComparison.Ordinal);
            default:
                return 0;
        }
    }

    private static int CompareVirtualIdentifiers(IEnumerable<long> left, IEnumerable<long> right)
    {
        using var leftEnumerator = left.GetEnumerator();
        using var rightEnumerator = right.GetEnumerator();

        while (true)
        {
            var leftHasNext = leftEnumerator.MoveNext();
            var rightHasNext = rightEnumerator.MoveNext();

            if (!leftHasNext || !rightHasNext)
                return leftHasNext.CompareTo(rightHasNext);

            var result = leftEnumerator.Current.CompareTo(rightEnumerator.Current);
            if (result != 0)
                return result;
        }
    }

    /// <inheritdoc/>
    public override bool Equals(object? other) => this.Equals(other as CodabixNodeQueryIdentifier);

    /// <inheritdoc/>
    public bool Equals(CodabixNodeQueryIdentifier? other) => this.CompareTo(other) == 0;

    /// <inheritdoc/>
    public override int GetHashCode() => this.value is long or Guid ? this.value.GetHashCode() : this.ToString().GetHashCode();

    /// <inheritdoc/>
    public override string ToString()
    {
        if (this.value is IEnumerable<long> virtualIdentifier)
            return string.Join('.', virtualIdentifier.Select(value => value.ToString()));
        else
            return Convert.ToString(this.value, CultureInfo.InvariantCulture);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly object value;
}
