using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using Lorvirix;

namespace Codabix
{
    /// <summary>
    /// Denotes an enum as a codabix type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false, Inherited = true)]
    public class CodabixTypeAttribute : Attribute
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object? _defaultValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? _description;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? _displayName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? _name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? _validationExpression;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the default value.
        /// </summary>
        public object? DefaultValue
        {
            get => _defaultValue;
            set => _defaultValue = value;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string? Description
        {
            get => _description;
            set => _description = value;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string? DisplayName
        {
            get => _displayName;
            set => _displayName = value;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string? Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Gets the validation expression.
        /// </summary>
        public string? ValidationExpression
        {
            get => _validationExpression;
            set => _validationExpression = value;
        }
        #endregion
    }

    /// <summary>
    /// Provides extension methods for codabix types.
    /// </summary>
    public static class CodabixTypeExtensions
    {
        #region Methods
        /// <summary>
        /// Gets a value indicating whether the value is restricted.
        /// </summary>
        /// <param name="type">The codabix type.</param>
        /// <returns>The result.</returns>
        public static bool IsValueRestricted(this CodabixType type)
        {
            return type.Validators.OfType<CodabixTypeValuesValidator>().Any();
        }

        /// <summary>
        /// Gets the validation expression.
        /// </summary>
        /// <param name="type">The codabix type.</param>
        /// <returns>The result.</returns>
        public static string? ValidationExpression(this CodabixType type)
        {
            var validator = type.Validators.OfType<CodabixTypeRegexValidator>().FirstOrDefault();
            if (validator is null) return default;

            return validator.Expression;
        }
        #endregion
    }

    /// <summary>
    /// Represents a codabix type field.
    /// </summary>
    public class CodabixTypeField : CodabixTypeMember
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixTypeField"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="description">The description.</param>
        /// <param name="fieldType">The field type.</param>
        public CodabixTypeField(string name, string displayName, string description, CodabixType fieldType) : base(name, displayName, description)
        {
            Guard.DenyNull(fieldType, nameof(fieldType));

            _fieldType = fieldType;
        }
        #endregion

        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixType _fieldType;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the field type.
        /// </summary>
        public CodabixType FieldType => _fieldType;
        #endregion
    }

    /// <summary>
    /// Represents a codabix type member.
    /// </summary>
    public abstract class CodabixTypeMember
    {
        #region Constants
        /// <summary>
        /// The maximum length of the name.
        /// </summary>
        public const int MaxNameLength = 500;

        /// <summary>
        /// The maximum length of the display name.
        /// </summary>
        public const int MaxDisplayNameLength = 1 * 1000;

        /// <summary>
        /// The maximum length of the description.
        /// </summary>
        public const int MaxDescriptionLength = 1 * 1000;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixTypeMember"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="description">The description.</param>
        private protected CodabixTypeMember(string name, string displayName, string description)
        {
            Guard.DenyNull(name, nameof(name));
            Guard.DenyNull(displayName, nameof(displayName));
            Guard.DenyNull(description, nameof(description));

            name.IsNormalized();
            displayName.IsNormalized();
            description.IsNormalized();

            if (name.Length > MaxNameLength)
            {
                throw new ArgumentException($"The {nameof(name)} is too long. Allowed max. size is {MaxNameLength} chars.");
            }

            if (displayName.Length > MaxDisplayNameLength)
            {
                throw new ArgumentException($"The {nameof(displayName)} is too long. Allowed max. size is {MaxDisplayNameLength} chars.");
            }

            if (description.Length > MaxDescriptionLength)
            {
                throw new ArgumentException($"The {nameof(description)} is too long. Allowed max. size is {MaxDescriptionLength} chars.");
            }

            _name = name;
            _displayName = displayName;
            _description = description;
        }
        #endregion

        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _displayName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _description;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => _name;

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName => _displayName;

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description => _description;
        #endregion
    }

    /// <summary>
    /// Represents a codabix type regex validator.
    /// </summary>
    public class CodabixTypeRegexValidator : ICodabixTypeValidator
    {
        #region Contants
        /// <summary>
        /// The maximum length of the expression.
        /// </summary>
        public const int MaxExpressionLength = 5 * 1000000;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixTypeRegexValidator"/> class.
        /// </summary>
        /// <param name="expression">The expression.</param>
        public CodabixTypeRegexValidator(string expression)
        {
            Guard.DenyNullOrEmpty(expression, nameof(expression));
            expression.IsNormalized();

            if (expression.Length > MaxExpressionLength)
            {
                throw new ArgumentException($"The {nameof(expression)} is too long. Allowed max. size is {MaxExpressionLength} chars.");
            }

            _expression = expression;
            _regex = new Regex(_expression);
        }
        #endregion

        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _expression;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Regex _regex;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the expression.
        /// </summary>
        public string Expression => _expression;
        #endregion

        #region Methods
        /// <summary>
        /// Validates the value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Validate(string value)
        {
            if (!_regex.IsMatch(value))
            {
                throw new ArgumentException($"The value \"{value}\" is invalid because it does not match with the expression \"{_expression}\".");
            }
        }
        #endregion
    }

    /// <summary>
    /// Represents a codabix type value.
    /// </summary>
    public class CodabixTypeValue : CodabixTypeMember
    {
        #region Constants
        /// <summary>
        /// The maximum length of the value.
        /// </summary>
        public const int MaxValueLength = 500000;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixTypeValue"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="description">The description.</param>
        /// <param name="value">The value.</param>
        public CodabixTypeValue(string name, string displayName, string description, string? value) : base(name, displayName, description)
        {
            value?.IsNormalized();

            if (value?.Length > MaxValueLength)
            {
                throw new ArgumentException($"The {nameof(value)} is too long. Allowed max. size is {MaxValueLength} chars.");
            }

            _value = value;
        }
        #endregion

        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string? _value;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the value.
        /// </summary>
        public string? Value => _value;
        #endregion
    }

    /// <summary>
    /// Denotes a field in a codabix enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class CodabixTypeValueAttribute : Attribute
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? _description;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? _displayName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string? _name;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the description.
        /// </summary>
        public string? Description
        {
            get => _description;
            set => _description = value;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string? DisplayName
        {
            get => _displayName;
            set => _displayName = value;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string? Name
        {
            get => _name;
            set => _name = value;
        }
        #endregion
    }

    /// <summary>
    /// Represents a codabix type values validator.
    /// </summary>
    public class CodabixTypeValuesValidator : ICodabixTypeValidator
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixTypeValuesValidator"/> class.
        /// </summary>
        /// <param name="values">The values.</param>
        public CodabixTypeValuesValidator(IEnumerable<CodabixTypeValue> values)
        {
            Guard.DenyNull(values, nameof(values), true);
            _values = values.ToArray();
        }
        #endregion

        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixTypeValue[] _values;
        #endregion

        #region Methods
        /// <summary>
        /// Validates the value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Validate(string value)
        {
            Guard.DenyNullOrEmpty(value, nameof(value));

            // Trim value.
            value = value.Trim();

            bool found = false;

            foreach (var item in _values)
            {
                // NOTICE: The comparison must be case insensitive.
                if (string.Equals(item.Value, value, StringComparison.OrdinalIgnoreCase))
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                throw new ArgumentException($"The value \"{value}\" is invalid.");
            }
        }
        #endregion
    }

    /// <summary>
    /// Provides codabix types.
    /// </summary>
    public static class CodabixTypes
    {
        #region Constructors
        static CodabixTypes()
        {
            _null = CodabixType.GetType(CodabixTypeCode.Null, false);
            _string = CodabixType.GetType(CodabixTypeCode.String, false);
            _blob = CodabixType.GetType(CodabixTypeCode.Blob, false);

            _boolean = CodabixType.GetType(CodabixTypeCode.Boolean, false);

            _byte = CodabixType.GetType(CodabixTypeCode.Byte, false);
            _sbyte = CodabixType.GetType(CodabixTypeCode.SByte, false);
            _int16 = CodabixType.GetType(CodabixTypeCode.Int16, false);
            _uint16 = CodabixType.GetType(CodabixTypeCode.UInt16, false);
            _int32 = CodabixType.GetType(CodabixTypeCode.Int32, false);
            _uint32 = CodabixType.GetType(CodabixTypeCode.UInt32, false);
            _int64 = CodabixType.GetType(CodabixTypeCode.Int64, false);
            _uint64 = CodabixType.GetType(CodabixTypeCode.UInt64, false);

            _single = CodabixType.GetType(CodabixTypeCode.Single, false);
            _double = CodabixType.GetType(CodabixTypeCode.Double, false);

            _dateTime = CodabixType.GetType(CodabixTypeCode.DateTime, false);
            _timeSpan = CodabixType.GetType(CodabixTypeCode.TimeSpan, false);

            _stringArray = CodabixType.GetType(CodabixTypeCode.String, true);
            _blobArray = CodabixType.GetType(CodabixTypeCode.Blob, true);

            _booleanArray = CodabixType.GetType(CodabixTypeCode.Boolean, true);

            _byteArray = CodabixType.GetType(CodabixTypeCode.Byte, true);
            _sbyteArray = CodabixType.GetType(CodabixTypeCode.SByte, true);
            _int16Array = CodabixType.GetType(CodabixTypeCode.Int16, true);
            _uint16Array = CodabixType.GetType(CodabixTypeCode.UInt16, true);
            _int32Array = CodabixType.GetType(CodabixTypeCode.Int32, true);
            _uint32Array = CodabixType.GetType(CodabixTypeCode.UInt32, true);
            _int64Array = CodabixType.GetType(CodabixTypeCode.Int64, true);
            _uint64Array = CodabixType.GetType(CodabixTypeCode.UInt64, true);

            _singleArray = CodabixType.GetType(CodabixTypeCode.Single, true);
            _doubleArray = CodabixType.GetType(CodabixTypeCode.Double, true);

            _dateTimeArray = CodabixType.GetType(CodabixTypeCode.DateTime, true);
            _timeSpanArray = CodabixType.GetType(CodabixTypeCode.TimeSpan, true);

            _password = new CodabixType
            (
                id: 5000,
                name: DatabaseStrings.CommonPassword,
                displayName: DatabaseStrings.CommonPassword,
                description: DatabaseStrings.CommonPasswordDescription,
                string.Empty,
                underlyingTypeCode: CodabixTypeCode.String
            );
            _passwordBlob = new CodabixType
            (
                id: 5001,
                name: DatabaseStrings.CommonPasswordBinary,
                displayName: DatabaseStrings.CommonPasswordBinary,
                description: DatabaseStrings.CommonPasswordBinaryDescription,
                typeof(CodabixBlob).AssemblyQualifiedName,
                underlyingTypeCode: CodabixTypeCode.Blob
            );

            CodabixType.AddLegacyUser(Password);
            CodabixType.AddLegacyUser(PasswordBlob);
        }
        #endregion

        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _null;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _string;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _blob;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _boolean;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _byte;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _sbyte;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _int16;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _uint16;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _int32;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _uint32;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _int64;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _uint64;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _single;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _double;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _dateTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _timeSpan;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _stringArray;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _blobArray;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _booleanArray;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _byteArray;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _sbyteArray;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _int16Array;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _uint16Array;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _int32Array;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _uint32Array;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _int64Array;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _uint64Array;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _singleArray;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _doubleArray;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _dateTimeArray;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _timeSpanArray;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _password;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly CodabixType _passwordBlob;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the null type.
        /// </summary>
        public static CodabixType Null => _null;

        /// <summary>
        /// Gets the string type.
        /// </summary>
        public static CodabixType String => _string;

        /// <summary>
        /// Gets the blob type.
        /// </summary>
        public static CodabixType Blob => _blob;

        /// <summary>
        /// Gets the boolean type.
        /// </summary>
        public static CodabixType Boolean => _boolean;

        /// <summary>
        /// Gets the byte type.
        /// </summary>
        public static CodabixType Byte => _byte;

        /// <summary>
        /// Gets the sbyte type.
        /// </summary>
        public static CodabixType SByte => _sbyte;

        /// <summary>
        /// Gets the int16 type.
        /// </summary>
        public static CodabixType Int16 => _int16;

        /// <summary>
        /// Gets the uint16 type.
        /// </summary>
        public static CodabixType UInt16 => _uint16;

        /// <summary>
        /// Gets the int32 type.
        /// </summary>
        public static CodabixType Int32 => _int32;

        /// <summary>
        /// Gets the uint32 type.
        /// </summary>
        public static CodabixType UInt32 => _uint32;

        /// <summary>
        /// Gets the int64 type.
        /// </summary>
        public static CodabixType Int64 => _int64;

        /// <summary>
        /// Gets the uint64 type.
        /// </summary>
        public static CodabixType UInt64 => _uint64;

        /// <summary>
        /// Gets the single type.
        /// </summary>
        public static CodabixType Single => _single;

        /// <summary>
        /// Gets the double type.
        /// </summary>
        public static CodabixType Double => _double;

        /// <summary>
        /// Gets the DateTime type.
        /// </summary>
        public static CodabixType DateTime => _dateTime;

        /// <summary>
        /// Gets the TimeSpan type.
        /// </summary>
        public static CodabixType TimeSpan => _timeSpan;

        /// <summary>
        /// Gets the string array type.
        /// </summary>
        public static CodabixType StringArray => _stringArray;

        /// <summary>
        /// Gets the blob array type.
        /// </summary>
        public static CodabixType BlobArray => _blobArray;

        /// <summary>
        /// Gets the boolean array type.
        /// </summary>
        public static CodabixType BooleanArray => _booleanArray;

        /// <summary>
        /// Gets the byte array type.
        /// </summary>
        public static CodabixType ByteArray => _byteArray;

        /// <summary>
        /// Gets the sbyte array type.
        /// </summary>
        public static CodabixType SByteArray => _sbyteArray;

        /// <summary>
        /// Gets the int16 array type.
        /// </summary>
        public static CodabixType Int16Array => _int16Array;

        /// <summary>
        /// Gets the uint16 array type.
        /// </summary>
        public static CodabixType UInt16Array => _uint16Array;

        /// <summary>
        /// Gets the int32 array type.
        /// </summary>
        public static CodabixType Int32Array => _int32Array;

        /// <summary>
        /// Gets the uint32 array type.
        /// </summary>
        public static CodabixType UInt32Array => _uint32Array;

        /// <summary>
        /// Gets the int64 array type.
        /// </summary>
        public static CodabixType Int64Array => _int64Array;

        /// <summary>
        /// Gets the uint64 array type.
        /// </summary>
        public static CodabixType UInt64Array => _uint64Array;

        /// <summary>
        /// Gets the single array type.
        /// </summary>
        public static CodabixType SingleArray => _singleArray;

        /// <summary>
        /// Gets the double array type.
        /// </summary>
        public static CodabixType DoubleArray => _doubleArray;

        /// <summary>
        /// Gets the DateTime array type.
        /// </summary>
        public static CodabixType DateTimeArray => _dateTimeArray;

        /// <summary>
        /// Gets the TimeSpan array type.
        /// </summary>
        public static CodabixType TimeSpanArray => _timeSpanArray;

        /// <summary>
        /// Gets the password type.
        /// </summary>
        public static CodabixType Password => _password;

        /// <summary>
        /// Gets the password blob type.
        /// </summary>
        public static CodabixType PasswordBlob => _passwordBlob;
        #endregion
    }

    /// <summary>
    /// Represents a collection of codabix user objects.
    /// </summary>
    public class CodabixUserCollection : KeyedCollection<long, ICodabixUser>
    {
        #region Methods
        /// <summary>
        /// When implemented in a derived class, extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The result.</returns>
        protected override long GetKeyForItem(ICodabixUser item)
        {
            Guard.DenyNull(item, nameof(item));
            return item.Id;
        }
        #endregion
    }

    /// <summary>
    /// Represents a collection of codabix user group objects.
    /// </summary>
    public class CodabixUserGroupCollection : KeyedCollection<long, ICodabixUserGroup>
    {
        #region Methods
        /// <summary>
        /// When implemented in a derived class, extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The result.</returns>
        protected override long GetKeyForItem(ICodabixUserGroup item)
        {
            Guard.DenyNull(item, nameof(item));
            return item.Id;
        }
        #endregion
    }

    /// <summary>
    /// Represents a codabix user group structure object.
    /// </summary>
    public class CodabixUserGroupStructure
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Optional<string> _name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Optional<CodabixUserGroupAccessType> _accessType;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [MaybeNull]
        public string Name
        {
            get => _name.Value;

            set
            {
                value.IsNormalized();
                _name.Value = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the name is set.
        /// </summary>
        public bool NameIsSet => _name.HasValue;

        /// <summary>
        /// Gets or sets the access type.
        /// </summary>
        public CodabixUserGroupAccessType AccessType
        {
            get => _accessType.Value;

            set
            {
                _accessType.Value = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the access type is set.
        /// </summary>
        public bool AccessTypeIsSet => _accessType.HasValue;
        #endregion

        #region Nested Types
        /// <summary>
        /// Holds a value together with a flag telling whether it has been set.
        /// </summary>
        private struct Optional<T>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private bool _hasValue;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private T _value;

            /// <summary>
            /// Gets a value indicating whether the value is set.
            /// </summary>
            public bool HasValue => _hasValue;

            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            [MaybeNull]
            public T Value
            {
                get => _value;

                set
                {
                    _value = value;
                    _hasValue = true;
                }
            }

            /// <summary>
            /// Clears the value.
            /// </summary>
            public void Reset()
            {
                _hasValue = false;
                _value = default!;
            }
        }
        #endregion
    }
}
