using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Codabix
{
    /// <summary>
    /// <para lang="en">
    /// This class represents a Codabix type for communication between server and client. It is immutable.
    /// <br/>
    /// There are two types of Codabix types: <in1>system types</in1> and <in1>user types</in1> (also called <in1>custom types</in1>).
    /// Each type also has a <in1>type code</in1> that describes the type and its meaning.
    /// <br/>
    /// System types can be represented by a single <see cref="CodabixTypeCode"/> from the <see cref="CodabixTypeCode.Null"/> to the <see cref="CodabixTypeCode.Object"/> members.
    /// The type code describes the type of a field and its value, see the table below. System types have an <see cref="Identifier"/> from 0 to 19999 (UserTypeIDOffset - 1).
    /// Arrays are represented by the multidimensional type code <code>[]</code>, the <see cref="Identifier"/> of such a system type is the value of its normal counterpart plus 10000.
    /// </para>
    /// <para lang="de">
    /// Diese Klasse repräsentiert einen Codabix-Typ für die Kommunikation zwischen Server und Client. Sie ist unveränderbar.
    /// <br/>
    /// Es gibt zwei Arten von Codabix-Typen: <in1>Systemtypen</in1> und <in1>Anwendertypen</in1> (auch <in1>benutzerdefinierte Typen</in1>).
    /// Jeder Typ hat auch einen <in1>Typcode</in1>. der ihn und seine Bedeutung beschreibt.
    /// <br/>
    /// Systemtypen können durch den einfachen <see cref="CodabixTypeCode"/> von <see cref="CodabixTypeCode.Null"/> bis <see cref="CodabixTypeCode.Object"/> definiert werden. Der Typcode beschreibt
    /// die Art eines Feldes und sein Wert, siehe Tabelle unten. Systemtypen haben eine <see cref="Identifier"/> von 0 bis 19999 (UserTypeIDOffset - 1).
    /// Arrays werden durch den mehrdimensionalen Typcode [] beschrieben, die <see cref="Identifier"/> solch eines Systemtypen ist der Wert seines normalen Gegenstücks plus 10000.
    /// </para>
    /// </summary>
    public partial class CodabixType : IEquatable<CodabixType>
    {
        /// <summary>
        /// <para lang="en">
        /// The maximum length of the type names and type field names.
        /// </para>
        /// <para lang="de">
        /// Die maximale Länge der Typnamen und Typfeldnamen.
        /// </para>
        /// </summary>
        public const int MaxNameLength = 500;

        /// <summary>
        /// <para lang="en">
        /// The maximum length of the display names.
        /// </para>
        /// <para lang="de">
        /// Die maximale Länge der Anzeigenamen.
        /// </para>
        /// </summary>
        public const int MaxDisplayNameLength = 1000;

        /// <summary>
        /// <para lang="en">
        /// The maximum length of type and member descriptions.
        /// </para>
        /// <para lang="de">
        /// Die maximale Länge von Typ- und Mitgliedsbeschreibungen.
        /// </para>
        /// </summary>
        public const int MaxDescriptionLength = 1000;

        /// <summary>
        /// <para lang="en">
        /// The maximum length of the full names.
        /// </para>
        /// <para lang="de">
        /// Die maximale Länge der vollständigen Namen.
        /// </para>
        /// </summary>
        public const int MaxFullNameLength = 1000;

        /// <summary>
        /// <para lang="en">
        /// The identifier offset of user defined types.
        /// </para>
        /// <para lang="de">
        /// Der Identifier-Offset für benutzerdefinierte Typen.
        /// </para>
        /// </summary>
        public const long UserDefinedTypeIDOffset = 20000;

        /// <summary>
        /// <para lang="en">
        /// The identifier offset of array system types.
        /// </para>
        /// <para lang="de">
        /// Der Identifier-Offset für Arraysystemtypen.
        /// </para>
        /// </summary>
        private const long ArrayTypeIDOffset = 10000;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IEqualityComparer<string> NameComparer = StringComparer.Ordinal;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Dictionary<long, CodabixType> systemTypes = new Dictionary<long, CodabixType>();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Dictionary<Type, CodabixType> autoTypes = new Dictionary<Type, CodabixType>();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly object autoTypesLock = new object();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly long? identifier;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string displayName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string description;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string fullName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixTypeCode typeCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixTypeFieldReadOnlyCollection fields;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int? length;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyList<int?> dimensions;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixTypeValueReadOnlyCollection values;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixTypeValidatorReadOnlyCollection validators;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixTypeValue defaultValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object defaultValueRaw;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<string, int> fieldLookup;

        static CodabixType()
        {
            {
                var simpleTypes = new List<CodabixType>();

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.Null;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055731), EncryptedStrings.Get(111055731), string.Empty, string.Empty, typeCode));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.String;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055736), EncryptedStrings.Get(111055736), string.Empty, typeof(string).AssemblyQualifiedName, typeCode));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.Blob;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055723), EncryptedStrings.Get(111055723), string.Empty, typeof(CodabixBlob).AssemblyQualifiedName, typeCode));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.Boolean;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055696), EncryptedStrings.Get(111055696), string.Empty, typeof(bool).AssemblyQualifiedName, typeCode, defaultValueRaw: default(bool)));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.Byte;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055682), EncryptedStrings.Get(111055682), string.Empty, typeof(byte).AssemblyQualifiedName, typeCode, defaultValueRaw: default(byte)));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.SByte;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055671), EncryptedStrings.Get(111055671), string.Empty, typeof(sbyte).AssemblyQualifiedName, typeCode, defaultValueRaw: default(sbyte)));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.Int16;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055675), EncryptedStrings.Get(111055675), string.Empty, typeof(short).AssemblyQualifiedName, typeCode, defaultValueRaw: default(short)));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.UInt16;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055663), EncryptedStrings.Get(111055663), string.Empty, typeof(ushort).AssemblyQualifiedName, typeCode, defaultValueRaw: default(ushort)));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.Int32;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055634), EncryptedStrings.Get(111055634), string.Empty, typeof(int).AssemblyQualifiedName, typeCode, defaultValueRaw: default(int)));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.UInt32;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055622), EncryptedStrings.Get(111055622), string.Empty, typeof(uint).AssemblyQualifiedName, typeCode, defaultValueRaw: default(uint)));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.Int64;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055625), EncryptedStrings.Get(111055625), string.Empty, typeof(long).AssemblyQualifiedName, typeCode, defaultValueRaw: default(long)));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.UInt64;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055613), EncryptedStrings.Get(111055613), string.Empty, typeof(ulong).AssemblyQualifiedName, typeCode, defaultValueRaw: default(ulong)));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.Single;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055584), EncryptedStrings.Get(111055584), string.Empty, typeof(float).AssemblyQualifiedName, typeCode, defaultValueRaw: default(float)));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.Double;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055571), EncryptedStrings.Get(111055571), string.Empty, typeof(double).AssemblyQualifiedName, typeCode, defaultValueRaw: default(double)));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.DateTime;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055558), EncryptedStrings.Get(111055558), string.Empty, typeof(DateTime).AssemblyQualifiedName, typeCode, defaultValueRaw: default(DateTime)));
                }

                {
                    CodabixTypeCode typeCode = CodabixTypeCode.TimeSpan;
                    simpleTypes.Add(new CodabixType((int)typeCode, EncryptedStrings.Get(111055543), EncryptedStrings.Get(111055543), string.Empty, typeof(TimeSpan).AssemblyQualifiedName, typeCode, defaultValueRaw: default(TimeSpan)));
                }

                foreach (CodabixType type in simpleTypes)
                {
                    systemTypes.Add(type.identifier.Value, type);
                }

                foreach (CodabixType simpleType in simpleTypes)
                {
                    if (simpleType.typeCode is not CodabixTypeCode.Null)
                    {
                        var arrayType = new CodabixType(
                            simpleType.identifier.Value + ArrayTypeIDOffset,
                            simpleType.name + EncryptedStrings.Get(111055544),
                            simpleType.name + EncryptedStrings.Get(111055544),
                            string.Empty,
                            simpleType.fullName,
                            simpleType.typeCode,
                            length: simpleType.length,
                            dimensions: new int?[] { null },
                            validators: simpleType.validators);
                        systemTypes.Add(arrayType.identifier.Value, arrayType);
                    }
                }
            }

            RuntimeHelpers.RunClassConstructor(typeof(CodabixTypes).TypeHandle);
        }

        /// <summary>
        /// <para lang="en">
        /// Initializes a new instance of the <see cref="CodabixType"/> class.
        /// </para>
        /// <para lang="de">
        /// Initialisiert eine neue Instanz der <see cref="CodabixType"/>-Klasse.
        /// </para>
        /// </summary>
        /// <param name="identifier">
        /// <para lang="en">
        /// A value that uniquely identifies this type among all types with non-null identifiers in the context of communication between server and client.<br/>
        /// For system types this must be a value between <c>0</c> and <c>19999</c>. For user types this can be a value between <c>0</c> and <see cref="int.MaxValue"/> or <see langword="null"/>.
        /// <br/>
        /// If you want users to be able to create types without worrying about their unique identifier, set this to <see langword="null"/>.
        /// </para>
        /// <para lang="de">
        /// Ein Wert, der diesen Typ unter allen Typen mit nicht-null-Identifikatoren im Kontext der Kommunikation zwischen Server und Client eindeutig identifiziert.<br/>
        /// Bei Systemtypen muss dies ein Wert zwischen <c>0</c> und <c>19999</c> sein. Für Anwendertypen kann dies ein Wert zwischen <c>0</c> und <see cref="int.MaxValue"/> oder <see langword="null"/> sein.
        /// <br/>
        /// Wenn Sie möchten, dass Benutzer Typen erstellen können, ohne sich Gedanken über deren eindeutige Kennung machen zu müssen, setzen Sie dies auf <see langword="null"/>.
        /// </para>
        /// </param>
        /// <param name="name">
        /// <para lang="en">
        /// A string containing the name of this type. Must not be null. Must be not longer than <see cref="MaxNameLength"/> characters.
        /// </para>
        /// <para lang="de">
        /// Ein String, der den Namen dieses Typs enthält. Darf nicht null sein. Darf nicht länger als <see cref="MaxNameLength"/> Zeichen sein.
        /// </para>
        /// </param>
        /// <param name="displayName">
        /// <para lang="en">
        /// A string containing the display name of this type. Must not be null. Must be not longer than <see cref="MaxDisplayNameLength"/> characters.
        /// </para>
        /// <para lang="de">
        /// Ein String, der den Anzeigenamen dieses Typs enthält. Darf nicht null sein. Darf nicht länger als <see cref="MaxDisplayNameLength"/> Zeichen sein.
        /// </para>
        /// </param>
        /// <param name="description">
        /// <para lang="en">
        /// A string containing the description of this type. Must not be null and not be longer than <see cref="MaxDescriptionLength"/> characters.
        /// </para>
        /// <para lang="de">
        /// Ein String, der die Beschreibung dieses Typs enthält. Darf nicht null sein und nicht länger als <see cref="MaxDescriptionLength"/> Zeichen sein.
        /// </para>
        /// </param>
        /// <param name="fullName">
        /// <para lang="en">
        /// A string containing the full name of this type. Must not be null and not be longer than <see cref="MaxFullNameLength"/> characters.
        /// </para>
        /// <para lang="de">
        /// Ein String, der den vollständigen Namen dieses Typs enthält. Darf nicht null sein und nicht länger als <see cref="MaxFullNameLength"/> Zeichen sein.
        /// </para>
        /// </param>
        /// <param name="typeCode">
        /// <para lang="en">
        /// The <see cref="CodabixTypeCode"/> that represents this type.
        /// </para>
        /// <para lang="de">
        /// Der <see cref="CodabixTypeCode"/>, der diesen Typ darstellt.
        /// </para>
        /// </param>
        /// <param name="fields">
        /// <para lang="en">
        /// A sequence containing the fields of this type. Must not contain null. If null, this <see cref="CodabixType"/> will not have any fields.
        /// </para>
        /// <para lang="de">
        /// Eine Sequenz, die die Felder dieses Typs enthält. Darf kein null enthalten. Wenn null, wird dieses <see cref="CodabixType"/> keine Felder haben.
        /// </para>
        /// </param>
        /// <param name="length">
        /// <para lang="en">
        /// The maximum length of the value of this type. This parameter is only used for <see cref="CodabixTypeCode.String"/> and <see cref="CodabixTypeCode.Blob"/> types.<br/>
        /// If this is a <see cref="CodabixTypeCode.String"/> type, the length is the maximal number of characters a value may have.<br/>
        /// If this is a <see cref="CodabixTypeCode.Blob"/> type, the length is the maximal number of bytes a value may have.<br/>
        /// <br/>
        /// Must not be less than zero.<br/>
        /// </para>
        /// <para lang="de">
        /// Die maximale Länge des Wertes dieses Typs. Dieser Parameter wird nur für <see cref="CodabixTypeCode.String"/>- und <see cref="CodabixTypeCode.Blob"/>-Typen verwendet.<br/>
        /// Wenn es sich um einen <see cref="CodabixTypeCode.String"/>-Typ handelt, ist die Länge die maximale Anzahl von Zeichen, die ein Wert haben darf.<br/>
        /// Wenn es sich um einen <see cref="CodabixTypeCode.Blob"/>-Typ handelt, ist die Länge die maximale Anzahl von Bytes, die ein Wert haben darf.<br/>
        /// <br/>
        /// Darf nicht kleiner als Null sein.<br/>
        /// </para>
        /// </param>
        /// <param name="dimensions">
        /// <para lang="en">
        /// The dimensions of this type if it is an array.<br/>
        /// For the first dimension, a nullable integer must be passed that is either <see langword="null"/> or that is not lower than 0.<br/>
        /// If a value is null, the dimension has a variable length, otherwise it is a fixed length. Variable length means that each value can have a different number of elements. <br/>
        /// Therefore, all values of an array must have the same number of elements, since e.g. <code>int[][2]</code> is not a valid type.<br/>
        /// If the first dimension is <see langword="null"/>, all values of this type need not have the same number of elements.<br/>
        /// If this type is not an array, this must be <c>null</c>.
        /// </para>
        /// <para lang="de">
        /// Die Dimensionen dieses Typs, falls es sich um ein Array handelt.<br/>
        /// Für die erste Dimension muss ein Nullable-Int übergeben werden, das entweder <see langword="null"/> ist oder das nicht niedriger als 0 ist.<br/>
        /// Wenn er null ist, hat die Dimension eine variable Länge, andernfalls eine feste Länge. Variable Länge bedeutet, dass jeder Wert eine unterschiedliche Anzahl von Elementen haben kann. <br/>
        /// Daher müssen alle Werte eines Arrays die gleiche Anzahl von Elementen haben, da z.B. <code>int[][2]</code> kein gültiger Typ ist.<br/>
        /// Wenn die erste Dimension <see langword="null"/> ist, müssen alle Werte dieses Typs nicht die gleiche Anzahl von Elementen haben.<br/>
        /// Wenn dieser Typ kein Array ist, muss er <c>null</c> sein.
        /// </para>
        /// </param>
        /// <param name="values">
        /// <para lang="en">
        /// A sequence with the named values of this type. Must not contain null. If null, this <see cref="CodabixType"/> will not have any named values.
        /// </para>
        /// <para lang="de">
        /// Eine Sequenz mit den benannten Werten dieses Typs. Darf kein null enthalten. Wenn null, wird dieses <see cref="CodabixType"/> keine benannten Werte haben.
        /// </para>
        /// </param>
        /// <param name="validators">
        /// <para lang="en">
        /// A sequence with validators that will be used to validate values of this type. Must not contain null. If null, this <see cref="CodabixType"/> will not have any validators.
        /// </para>
        /// <para lang="de">
        /// Eine Sequenz mit Validierern, die zur Validierung von Werten dieses Typs verwendet werden. Darf kein null enthalten. Wenn null, wird dieses <see cref="CodabixType"/> keine Validierer haben.
        /// </para>
        /// </param>
        /// <param name="defaultValue">
        /// <para lang="en">
        /// An optional <see cref="CodabixTypeValue"/> that is the default for this type. If provided, it must be an element of the <see cref="Values"/> collection.
        /// The value is stored accessible through <see cref="DefaultValue"/>.
        /// </para>
        /// <para lang="de">
        /// Ein optionaler <see cref="CodabixTypeValue"/>, der ein Standardwert für diesen Typ ist. Falls angegeben, muss er ein Element der <see cref="Values"/> Kollektion sein.
        /// Der Wert kann über <see cref="DefaultValue"/> abgerufen werden.
        /// </para>
        /// </param>
        /// <param name="defaultValueRaw">
        /// <para lang="en">
        /// An optional object that represents the actual default value for the new create instances of this type.<br/>
        /// The type must be the corresponding .net type of <see cref="typeCode"/> if it is not a user type, otherwise anything is allowed.<br/>
        /// The correspondence of .net types and <see cref="CodabixTypeCode"/> is described in the documentation of <see cref="CodabixTypeCode"/>. This value is used for instance creation.
        /// </para>
        /// <para lang="de">
        /// Ein optionales Objekt, das den tatsächlichen Standardwert für die neuen erstellten Instanzen dieses Typs darstellt.<br/>
        /// Der Typ muss der entsprechende .net-Typ von <see cref="typeCode"/> sein, wenn es sich nicht um einen Anwendertyp handelt, andernfalls ist alles erlaubt.<br/>
        /// Die Übereinstimmung zwischen .net-Typen und <see cref="CodabixTypeCode"/> ist in der Dokumentation von <see cref="CodabixTypeCode"/> beschrieben. Dieser Wert wird bei der Instanzerstellung verwendet.
        /// </para>
        /// </param>
        /// <exception cref="ArgumentException">
        /// <para lang="en">
        /// <paramref name="fields"/> contains null.-or-<br/>
        /// <paramref name="values"/> contains null.-or-<br/>
        /// <paramref name="validators"/> contains null.-or-<br/>
        /// <paramref name="name"/> is null.-or-<br/>
        /// <paramref name="name"/> has a length greater than <see cref="MaxNameLength"/>.-or-<br/>
        /// <paramref name="displayName"/> is null.-or-<br/>
        /// <paramref name="displayName"/> has a length greater than <see cref="MaxDisplayNameLength"/>.-or-<br/>
        /// <paramref name="description"/> is null.-or-<br/>
        /// <paramref name="description"/> has a length greater than <see cref="MaxDescriptionLength"/>.-or-<br/>
        /// <paramref name="fullName"/> is null.-or-<br/>
        /// <paramref name="fullName"/> has a length greater than <see cref="MaxFullNameLength"/>.-or-<br/>
        /// <paramref name="typeCode"/> is <see cref="CodabixTypeCode.Null"/> and dimensions are not null.-or-<br/>
        /// <paramref name="typeCode"/> is neither <see cref="CodabixTypeCode.Blob"/> nor <see cref="CodabixTypeCode.String"/> and a length is provided.-or-<br/>
        /// <paramref name="typeCode"/> is not defined in the enumeration.-or-<br/>
        /// <paramref name="length"/> is less than 0.-or-<br/>
        /// <paramref name="dimensions"/> is not null and does not have exactly one element.-or-<br/>
        /// <paramref name="dimensions"/> is not null and its lengths are lower than zero.-or-<br/>
        /// For each element in <paramref name="values"/>, its <see cref="CodabixTypeValue.Name"/> must be unique within this collection.-or-<br/>
        /// For each element in <paramref name="fields"/>, its <see cref="CodabixTypeField.Name"/> must be unique within this collection.-or-<br/>
        /// <paramref name="defaultValue"/> is not null, but not contained in the <paramref name="values"/> collection.
        /// </para>
        /// <para lang="de">
        /// <paramref name="fields"/> enthält null.-oder-<br/>
        /// <paramref name="values"/> enthält null.-oder-<br/>
        /// <paramref name="validators"/> enthält null.-oder-<br/>
        /// <paramref name="name"/> ist null.-oder-<br/>
        /// <paramref name="name"/> hat eine Länge größer als <see cref="MaxNameLength"/>.-oder-<br/>
        /// <paramref name="displayName"/> ist null.-oder-<br/>
        /// <paramref name="displayName"/> hat eine Länge größer als <see cref="MaxDisplayNameLength"/>.-oder-<br/>
        /// <paramref name="description"/> ist null.-oder-<br/>
        /// <paramref name="description"/> hat eine Länge größer als <see cref="MaxDescriptionLength"/>.-oder-<br/>
        /// <paramref name="fullName"/> ist null.-oder-<br/>
        /// <paramref name="fullName"/> hat eine Länge größer als <see cref="MaxFullNameLength"/>.-oder-<br/>
        /// <paramref name="typeCode"/> ist <see cref="CodabixTypeCode.Null"/> und die Dimensionen sind nicht null.-oder-<br/>
        /// <paramref name="typeCode"/> ist weder <see cref="CodabixTypeCode.Blob"/> noch <see cref="CodabixTypeCode.String"/> und eine Länge ist angegeben.-oder-<br/>
        /// <paramref name="typeCode"/> ist nicht in der Aufzählung definiert.-oder-<br/>
        /// <paramref name="length"/> ist kleiner als 0.-oder-<br/>
        /// <paramref name="dimensions"/> ist nicht null und hat nicht genau ein Element.-oder-<br/>
        /// <paramref name="dimensions"/> ist nicht null und ihre Längen sind niedriger als null.-oder-<br/>
        /// Für jedes Element in <paramref name="values"/> muss <see cref="CodabixTypeValue.Name"/> eindeutig innerhalb dieses Sammlung sein.-oder-<br/>
        /// Für jedes Element in <paramref name="fields"/> muss <see cref="CodabixTypeField.Name"/> eindeutig innerhalb dieses Sammlung sein.-oder-<br/>
        /// <paramref name="defaultValue"/> ist nicht null, aber nicht in der <paramref name="values"/> Sammlung enthalten.
        /// </para>
        /// </exception>
        public CodabixType(
            long? identifier,
            string name,
            string displayName,
            string description,
            string fullName,
            CodabixTypeCode typeCode,
            IEnumerable<CodabixTypeField> fields = null,
            int? length = null,
            IReadOnlyList<int?> dimensions = null,
            IEnumerable<CodabixTypeValue> values = null,
            IEnumerable<ICodabixTypeValidator> validators = null,
            CodabixTypeValue defaultValue = null,
            object defaultValueRaw = null)
        {
            {
                Lorvirix.Guard.DenyNull(name, nameof(name), false);
                Lorvirix.Guard.DenyNull(displayName, nameof(displayName), false);
                Lorvirix.Guard.DenyNull(description, nameof(description), false);
                Lorvirix.Guard.DenyNull(fullName, nameof(fullName), false);

                name.IsNormalized();
                displayName.IsNormalized();
                description.IsNormalized();
                fullName.IsNormalized();

                if (name.Length > MaxNameLength)
                {
                    throw new ArgumentException($"{nameof(name)} must have a length of {MaxNameLength} characters or less.");
                }

                if (displayName.Length > MaxDisplayNameLength)
                {
                    throw new ArgumentException($"{nameof(displayName)} must have a length of {MaxDisplayNameLength} characters or less.");
                }

                if (description.Length > MaxDescriptionLength)
                {
                    throw new ArgumentException($"{nameof(description)} must have a length of {MaxDescriptionLength} characters or less.");
                }

                if (fullName.Length > MaxFullNameLength)
                {
                    throw new ArgumentException($"{nameof(fullName)} must have a length of {MaxFullNameLength} characters or less.");
                }

                if (typeCode == CodabixTypeCode.Null && dimensions != null)
                {
                    throw new ArgumentException($"The type {CodabixTypeCode.Null} can not have any dimensions.");
                }

                if (typeCode is not (CodabixTypeCode.Blob or CodabixTypeCode.String) && length.HasValue)
                {
                    throw new ArgumentException($"Only the types {nameof(CodabixTypeCode.Blob)} and {nameof(CodabixTypeCode.String)} can have a length.");
                }

                if (!Enum.IsDefined(typeof(CodabixTypeCode), typeCode))
                {
                    throw new ArgumentException($"{nameof(typeCode)} ({typeCode}) is not a valid member of the {nameof(CodabixTypeCode)} enumeration.");
                }

                if (length < 0)
                {
                    throw new ArgumentException($"{nameof(length)} must not be less than zero.");
                }

                if (dimensions != null)
                {
                    if (dimensions.Count < 0)
                    {
                        throw new ArgumentException($"{dimensions} must at least have the length of 1.");
                    }

                    if (dimensions.Count != 1)
                    {
                        throw new ArgumentException($"{nameof(dimensions)} must only have a length of exactly 1, nested dimensions are not permitted.");
                    }

                    bool isNullable = false;

                    for (int i = 0; i < dimensions.Count; i++)
                    {
                        if (i == 0)
                        {
                            isNullable = dimensions[i] is null;
                        }
                        else
                        {
                            if ((dimensions[i] is null) != isNullable)
                            {
                                throw new ArgumentException($"If the first dimension is null, all dimensions must be null. Otherwise, no dimension is allowed to be null.");
                            }
                        }

                        if (dimensions[i] < 0)
                        {
                            throw new ArgumentException($"Invalid dimension: {dimensions[i]}");
                        }
                    }
                }

                bool regexValidatorAdded = false;
                bool valueValidatorAdded = false;

                if (validators != null)
                {
                    foreach (ICodabixTypeValidator validator in validators)
                    {
                        if (validator is CodabixTypeRegexValidator)
                        {
                            if (regexValidatorAdded)
                            {
                                throw new ArgumentException($"Only one {nameof(CodabixTypeRegexValidator)} is allowed per {nameof(CodabixType)}.");
                            }
                            else
                            {
                                regexValidatorAdded = true;
                            }
                        }
                        else if (validator is CodabixTypeValuesValidator)
                        {
                            if (valueValidatorAdded)
                            {
                                throw new ArgumentException($"Only one {nameof(CodabixTypeValuesValidator)} is allowed per {nameof(CodabixType)}.");
                            }
                            else
                            {
                                valueValidatorAdded = true;
                            }
                        }
                        else
                        {
                            throw new ArgumentException($"Unknown validator {validator?.GetType()}.");
                        }
                    }
                }
            }

            this.identifier = identifier;
            this.name = name;
            this.displayName = displayName;
            this.description = description;
            this.fullName = fullName;
            this.typeCode = typeCode;
            this.length = length;
            this.dimensions = dimensions;
            this.defaultValue = defaultValue;
            this.defaultValueRaw = defaultValueRaw;
            {
                this.fields = new CodabixTypeFieldReadOnlyCollection(fields ?? Array.Empty<CodabixTypeField>());
                this.values = new CodabixTypeValueReadOnlyCollection(values ?? Array.Empty<CodabixTypeValue>());
                this.validators = new CodabixTypeValidatorReadOnlyCollection(validators ?? Array.Empty<ICodabixTypeValidator>());

                if (this.fields.Contains(null))
                {
                    throw new ArgumentException($"{nameof(fields)} must not contain null.");
                }

                if (this.values.Contains(null))
                {
                    throw new ArgumentException($"{nameof(values)} must not contain null.");
                }

                {
                    var nameUniquenessValidationSet = new HashSet<string>(NameComparer);

                    foreach (CodabixTypeField field in this.fields)
                    {
                        if (!nameUniquenessValidationSet.Add(field.Name))
                        {
                            throw new ArgumentException($"The name of each {nameof(CodabixTypeField)} must be unique within the collection.");
                        }
                    }

                    nameUniquenessValidationSet.Clear();

                    foreach (CodabixTypeValue namedValue in this.values)
                    {
                        if (!nameUniquenessValidationSet.Add(namedValue.Name))
                        {
                            throw new ArgumentException($"The name of each {nameof(CodabixTypeValue)} must be unique within the collection.");
                        }
                    }

                    if (typeCode == CodabixTypeCode.Object)
                    {
                        this.fieldLookup = new Dictionary<string, int>(NameComparer);

                        for (int i = 0; i < this.fields.Count; i++)
                        {
                            this.fieldLookup.Add(this.fields[i].Name, i);
                        }
                    }
                    else if (this.fields.Any())
                    {
                        throw new ArgumentException($"{nameof(fields)} must be empty if {nameof(typeCode)} is not {nameof(CodabixTypeCode.Object)}.");
                    }
                }
            }

            if (defaultValue != null)
            {
                if (!this.values.Contains(defaultValue))
                {
                    throw new ArgumentException($"The {nameof(defaultValue)} is not null, but not contained in the {nameof(values)} collection.");
                }
            }
        }

        /// <summary>
        /// <para lang="en">
        /// Gets a read-only dictionary containing the Codabix system types in form of <see cref="CodabixType"/> objects. This dictionary contains an entry for each possible simple type as well as
        /// array types for each simple type.
        /// </para>
        /// <para lang="de">
        /// Ruft ein schreibgeschütztes Dictionary ab, das die Codabix-Systemtypen in Form von <see cref="CodabixType"/>-Objekten enthält. Dieses Dictionary
        /// enthält einen Eintrag für jeden möglichen einfachen Typ sowie Array-Typen für jeden einfachen Typ.
        /// </para>
        /// </summary>
        public static IReadOnlyDictionary<long, CodabixType> SystemTypes => systemTypes;

        /// <summary>
        /// <para lang="en">
        /// Gets the optional default value for this type. It can only be set via constructor.
        /// </para>
        /// <para lang="de">
        /// Ruft den optionalen Standardwert für diesen Typ ab. Er kann nur über den Konstruktor gesetzt werden.
        /// </para>
        /// </summary>
        public CodabixTypeValue DefaultValue => this.defaultValue;

        /// <summary>
        /// <para lang="en">
        /// Gets the optional default value for this type. It can only be set via constructor.
        /// </para>
        /// <para lang="de">
        /// Ruft den optionalen Standardwert für diesen Typ ab. Er kann nur über den Konstruktor gesetzt werden.
        /// </para>
        /// </summary>
        public object DefaultValueRaw => this.defaultValueRaw;

        /// <summary>
        /// <para lang="en">
        /// Gets a value representing the dimensions of this type. Each dimension is represented by a <see langword="int?"/>. If a value is <see langword="null"/>, the dimension has a variable length,
        /// otherwise it is a fixed length. Variable length means that each value can have a different number of elements. Therefore, all values of an array must have the same number of elements,
        /// since e.g. <code>int[][2]</code> is not a valid type.
        /// <br/>
        /// If the first element is <see langword="null"/>, all values of this type need not have the same number of elements.
        /// <br/>
        /// This property is only not <see langword="null"/> if this type is an array.
        /// </para>
        /// <para lang="de">
        /// Ruft einen Wert ab, der die Dimensionen dieses Typs darstellt. Jede Dimension wird durch ein <see langword="int?"/> dargestellt. Wenn ein Wert <see langword="null"/> ist, hat die Dimension eine variable Länge,
        /// andernfalls eine feste Länge. Variable Länge bedeutet, dass jeder Wert eine unterschiedliche Anzahl von Elementen haben kann. Daher müssen alle Werte eines Arrays die gleiche Anzahl von Elementen haben,
        /// da z.B. <code>int[][2]</code> kein gültiger Typ ist.
        /// <br/>
        /// Wenn das erste Element <see langword="null"/> ist, müssen alle Werte dieses Typs nicht die gleiche Anzahl von Elementen haben.
        /// <br/>
        /// Diese Eigenschaft ist nur dann nicht <see langword="null"/>, wenn dieser Typ ein Array ist.
        /// </para>
        /// </summary>
        public IReadOnlyList<int?> Dimensions => this.dimensions;

        /// <summary>
        /// <para lang="en">
        /// Gets the display name of this type. The length is not larger than <see cref="MaxDisplayNameLength"/> and it is not null.
        /// </para>
        /// <para lang="de">
        /// Ruft den Anzeigenamen dieses Typs ab. Die Länge ist nicht größer als <see cref="MaxDisplayNameLength"/> und er ist nicht null.
        /// </para>
        /// </summary>
        public string DisplayName => this.displayName;

        /// <summary>
        /// <para lang="en">
        /// Gets the description of this type. The length is not larger than <see cref="MaxDescriptionLength"/> and it is not null.
        /// </para>
        /// <para lang="de">
        /// Ruft die Beschreibung dieses Typs ab. Die Länge ist nicht größer als <see cref="MaxDescriptionLength"/> und sie ist nicht null.
        /// </para>
        /// </summary>
        public string Description => this.description;
        
        /// <summary>
        /// <para lang="en">
        /// Gets the collection of the fields of this type if this type has a <see cref="CodabixTypeCode"/> of <see cref="CodabixTypeCode.Object"/> or empty if not. The collection is not
        /// null and contains no element that is null.
        /// </para>
        /// <para lang="de">
        /// Ruft die Kollektion der Felder dieses Typs ab, wenn dieser Typ einen <see cref="CodabixTypeCode"/> von <see cref="CodabixTypeCode.Object"/> hat, oder leert sonst. Die Kollektion ist
        /// nicht null und enthält kein Element, das null ist.
        /// </para>
        /// </summary>
        public CodabixTypeFieldReadOnlyCollection Fields => this.fields;

        /// <summary>
        /// <para lang="en">
        /// Gets the full name of this type. The length is not larger than <see cref="MaxFullNameLength"/> and it is not null.
        /// </para>
        /// <para lang="de">
        /// Ruft den vollständigen Typnamen ab. Die Länge ist nicht größer als <see cref="MaxFullNameLength"/> und er ist nicht null.
        /// </para>
        /// </summary>
        public string FullName => this.fullName;

        /// <summary>
        /// <para lang="en">
        /// Gets a value that uniquely identifies this type among all types with non-null identifiers in the context of communication between server and client.<br/>
        /// This can be a value between <c>0</c> and <c>19999</c> or null if this type is a custom type. All identifiers of custom types with non-null <see cref="Identifier"/> are automatically
        /// offset by <see cref="UserDefinedTypeIDOffset"/> if this type is transmitted to the client.
        /// </para>
        /// <para lang="de">
        /// Ruft einen Wert ab, der diesen Typ unter allen Typen mit nicht-null-Identifikatoren im Kontext der Kommunikation zwischen Server und Client eindeutig identifiziert.<br/>
        /// Dies kann ein Wert zwischen <c>0</c> und <c>19999</c> oder null sein, wenn dieser Typ ein Anwendertyp ist. Alle Bezeichner von Anwendertypen mit einem nicht-null <see cref="Identifier"/> werden
        /// automatisch um <see cref="UserDefinedTypeIDOffset"/> verschoben, wenn dieser Typ an den Client übertragen wird.
        /// </para>
        /// </summary>
        public long? Identifier => this.identifier;

        /// <summary>
        /// <para lang="en">
        /// Gets a value indicating whether this type is an array. If this property is <see langword="true"/>, <see cref="Dimensions"/> is not <see langword="null"/>.
        /// </para>
        /// <para lang="de">
        /// Ruft einen Wert ab, der angibt, ob dieser Typ ein Array ist. Wenn diese Eigenschaft <see langword="true"/> ist, ist <see cref="Dimensions"/> nicht <see langword="null"/>.
        /// </para>
        /// </summary>
        public bool IsArray => this.dimensions != null;

        /// <summary>
        /// <para lang="en">
        /// Gets a value indicating whether this type is an enumeration. This property returns <see langword="true"/> when <see cref="Values"/> is not empty.
        /// </para>
        /// <para lang="de">
        /// Ruft einen Wert ab, der angibt, ob dieser Typ eine Enumeration ist. Die Eigenschaft gibt <see langword="true"/> zurück, wenn <see cref="Values"/> nicht leer ist.
        /// </para>
        /// </summary>
        public bool IsEnum => this.values.Count > 0;

        /// <summary>
        /// <para lang="en">
        /// Gets a value indicating whether values of this type are numeric, which means that <see cref="TypeCode"/> is
        /// <see cref="CodabixTypeCode.SByte"/>, <see cref="CodabixTypeCode.Byte"/>, <see cref="CodabixTypeCode.Int16"/>,
        /// <see cref="CodabixTypeCode.UInt16"/>, <see cref="CodabixTypeCode.Int32"/>, <see cref="CodabixTypeCode.UInt32"/>,
        /// <see cref="CodabixTypeCode.Int64"/>, <see cref="CodabixTypeCode.UInt64"/>, <see cref="CodabixTypeCode.Single"/>,
        /// <see cref="CodabixTypeCode.Double"/>, or <see cref="CodabixTypeCode.Boolean"/>.
        /// </para>
        /// <para lang="de">
        /// Ruft einen Wert ab, der angibt, ob Werte dieses Typs numerisch sind, was bedeutet, dass <see cref="TypeCode"/>
        /// <see cref="CodabixTypeCode.SByte"/>, <see cref="CodabixTypeCode.Byte"/>, <see cref="CodabixTypeCode.Int16"/>,
        /// <see cref="CodabixTypeCode.UInt16"/>, <see cref="CodabixTypeCode.Int32"/>, <see cref="CodabixTypeCode.UInt32"/>,
        /// <see cref="CodabixTypeCode.Int64"/>, <see cref="CodabixTypeCode.UInt64"/>, <see cref="CodabixTypeCode.Single"/>,
        /// <see cref="CodabixTypeCode.Double"/> oder <see cref="CodabixTypeCode.Boolean"/> ist.
        /// </para>
        /// </summary>
        public bool IsNumeric => IsNumericType(this.typeCode);

        /// <summary>
        /// <para lang="en">
        /// Gets a value indicating whether this type is a user type.
        /// </para>
        /// <para lang="de">
        /// Ruft einen Wert ab, der angibt, ob dieser Typ ein Anwendertyp ist.
        /// </para>
        /// </summary>
        public bool IsUserType => !(this.identifier is long id && systemTypes.TryGetValue(id, out CodabixType? systemType) && ReferenceEquals(systemType, this));

        /// <summary>
        /// <para lang="en">
        /// Gets a value indicating whether this type is a struct (<see cref="CodabixTypeCode.Object"/>).
        /// </para>
        /// <para lang="de">
        /// Ruft einen Wert ab, der angibt, ob es sich bei diesem Typ um eine Struktur (<see cref="CodabixTypeCode.Object"/>) handelt.
        /// </para>
        /// </summary>
        public bool IsStruct => this.typeCode == CodabixTypeCode.Object;

        /// <summary>
        /// <para lang="en">
        /// Gets the maximum number of characters (if <see cref="TypeCode"/> is <see cref="CodabixTypeCode.String"/> or <see cref="CodabixTypeCode.Blob"/>) a value can have.
        /// </para>
        /// <para lang="de">
        /// Ruft die maximale Anzahl der Zeichen (wenn <see cref="TypeCode"/> <see cref="CodabixTypeCode.String"/> oder <see cref="CodabixTypeCode.Blob"/> ist) ab, die ein Wert haben kann.
        /// </para>
        /// </summary>
        public int? Length => this.length;

        /// <summary>
        /// <para lang="en">
        /// Gets a string containing the name of this type. The length is not larger than <see cref="MaxNameLength"/> and it is not null.
        /// </para>
        /// <para lang="de">
        /// Ruft einen String ab, der den Namen dieses Typs enthält. Die Länge ist nicht größer als <see cref="MaxNameLength"/> und er ist nicht null.
        /// </para>
        /// </summary>
        public string Name => this.name;

        /// <summary>
        /// <para lang="en">
        /// Gets the <see cref="CodabixTypeCode"/> that represents this type.
        /// </para>
        /// <para lang="de">
        /// Ruft den <see cref="CodabixTypeCode"/> ab, der diesen Typ darstellt.
        /// </para>
        /// </summary>
        public CodabixTypeCode TypeCode => this.typeCode;

        /// <summary>
        /// <para lang="en">
        /// Gets a <see cref="Type"/> corresponding to <see cref="TypeCode"/>. If <see cref="TypeCode"/> is <see cref="CodabixTypeCode.Null"/> this returns <see cref="void"/>.
        /// <br/>
        /// The correspondence of .net types and <see cref="CodabixTypeCode"/> is described in the documentation of <see cref="CodabixTypeCode"/>.
        /// </para>
        /// <para lang="de">
        /// Ruft einen <see cref="Type"/> ab, der <see cref="TypeCode"/> entspricht. Wenn <see cref="TypeCode"/> <see cref="CodabixTypeCode.Null"/> ist, wird <see cref="void"/> zurückgegeben.
        /// <br/>
        /// Die Übereinstimmung zwischen .net-Typen und <see cref="CodabixTypeCode"/> ist in der Dokumentation von <see cref="CodabixTypeCode"/> beschrieben.
        /// </para>
        /// </summary>
        public Type UnderlyingType => GetUnderlyingType(this.typeCode, this.IsArray);

        /// <summary>
        /// <para lang="en">
        /// Gets the validators used to validate values of this type. This property is never <see langword="null"/> and contains no element that is <see langword="null"/>.
        /// </para>
        /// <para lang="de">
        /// Ruft die Validierer ab, die verwendet werden, um Werte dieses Typs zu validieren. Diese Eigenschaft ist niemals <see langword="null"/> und enthält kein Element, das <see langword="null"/> ist.
        /// </para>
        /// </summary>
        public CodabixTypeValidatorReadOnlyCollection Validators => this.validators;

        /// <summary>
        /// <para lang="en">
        /// Gets the named values of this type. This property is never <see langword="null"/> and contains no element that is <see langword="null"/>.
        /// </para>
        /// <para lang="de">
        /// Ruft die benannten Werte dieses Typs ab. Diese Eigenschaft ist niemals <see langword="null"/> und enthält kein Element, das <see langword="null"/> ist.
        /// </para>
        /// </summary>
        public CodabixTypeValueReadOnlyCollection Values => this.values;

        internal Dictionary<string, int> AccessInternalFieldLookup()
        {
            return this.fieldLookup ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// <para lang="en">
        /// Gets the <see cref="CodabixType"/> corresponding to the type code by <see cref="systemTypes"/>.
        /// </para>
        /// <para lang="de">
        /// Ruft den <see cref="CodabixType"/> ab, der dem Typcode durch <see cref="systemTypes"/> entspricht.
        /// </para>
        /// </summary>
        /// <param name="typeCode">
        /// <para lang="en">
        /// The type code for which the <see cref="CodabixType"/> is to be obtained.
        /// </para>
        /// <para lang="de">
        /// Der Typ-Code, für den der <see cref="CodabixType"/> bezogen werden soll.
        /// </para>
        /// </param>
        /// <param name="isArray">
        /// <para lang="en">
        /// <see langword="true"/> if you want the <see cref="CodabixType"/> for the type code as an array, otherwise <see langword="false"/>.
        /// </para>
        /// <para lang="de">
        /// <see langword="true"/>, wenn Sie den <see cref="CodabixType"/> für den Typ-Code als Array wünschen, andernfalls <see langword="false"/>.
        /// </para>
        /// </param>
        /// <returns>
        /// <para lang="en">
        /// The <see cref="CodabixType"/> corresponding to the type code from <see cref="systemTypes"/>.
        /// </para>
        /// <para lang="de">
        /// Der <see cref="CodabixType"/>, der dem Typ-Code aus <see cref="systemTypes"/> entspricht.
        /// </para>
        /// </returns>
        public static CodabixType GetType(CodabixTypeCode typeCode, bool isArray = false)
        {
            return GetType(typeCode, isArray, throwOnError: true)!;
        }

        /// <summary>
        /// <para lang="en">
        /// Gets the <see cref="CodabixType"/> corresponding to the type code by <see cref="systemTypes"/>.
        /// </para>
        /// <para lang="de">
        /// Ruft den <see cref="CodabixType"/> ab, der dem Typcode durch <see cref="systemTypes"/> entspricht.
        /// </para>
        /// </summary>
        /// <param name="typeCode">
        /// <para lang="en">
        /// The type code for which the <see cref="CodabixType"/> is to be obtained.
        /// </para>
        /// <para lang="de">
        /// Der Typ-Code, für den der <see cref="CodabixType"/> bezogen werden soll.
        /// </para>
        /// </param>
        /// <param name="isArray">
        /// <para lang="en">
        /// <see langword="true"/> if you want the <see cref="CodabixType"/> for the type code as an array, otherwise <see langword="false"/>.
        /// </para>
        /// <para lang="de">
        /// <see langword="true"/>, wenn Sie den <see cref="CodabixType"/> für den Typ-Code als Array wünschen, andernfalls <see langword="false"/>.
        /// </para>
        /// </param>
        /// <param name="throwOnError">
        /// <para lang="en">
        /// <see langword="true"/> to throw an <see cref="ArgumentException"/> in case the type code is not in <see cref="systemTypes"/>. <see langword="false"/> to silently return null if the type is not found.
        /// </para>
        /// <para lang="de">
        /// <see langword="true"/>, um eine <see cref="ArgumentException"/> auszulösen, falls der Typcode nicht in <see cref="systemTypes"/> vorhanden ist. <see langword="false"/> gibt stillschweigend null zurück, wenn der Typ nicht gefunden wird.
        /// </para>
        /// </param>
        /// <exception cref="ArgumentException">
        /// <para lang="en">
        /// The type code is not in <see cref="systemTypes"/> and <paramref name="throwOnError"/> is <see langword="true"/>.
        /// </para>
        /// <para lang="de">
        /// Der Typcode ist nicht in <see cref="systemTypes"/> vorhanden und <paramref name="throwOnError"/> ist <see langword="true"/>.
        /// </para>
        /// </exception>
        /// <returns>
        /// <para lang="en">
        /// The <see cref="CodabixType"/> corresponding to the type code from <see cref="systemTypes"/>.
        /// </para>
        /// <para lang="de">
        /// Der <see cref="CodabixType"/>, der dem Typcode aus <see cref="systemTypes"/> entspricht.
        /// </para>
        /// </returns>
        public static CodabixType GetType(CodabixTypeCode typeCode, bool isArray, bool throwOnError)
        {
            if (!systemTypes.TryGetValue((int)typeCode + (isArray ? ArrayTypeIDOffset : 0), out CodabixType type) && throwOnError)
            {
                throw new ArgumentException($"The {(isArray ? string.Empty : EncryptedStrings.Get(111054509))}{nameof(CodabixTypeCode)} {typeCode} is not a valid simple type.");
            }

            return type!;
        }

        /// <summary>
        /// <para lang="en">
        /// Gets the <see cref="CodabixType"/> corresponding to the .net type by value, or creates it automatically if <paramref name="type"/> is an enumeration, optionally described by a <see cref="CodabixTypeAttribute"/>.
        /// </para>
        /// <para lang="de">
        /// Ruft den <see cref="CodabixType"/> ab, der dem .net-Typ nach Wert entspricht, oder erstellt ihn automatisch, wenn <paramref name="type"/> eine Aufzählung ist, optional beschrieben durch ein <see cref="CodabixTypeAttribute"/>.
        /// </para>
        /// </summary>
        /// <param name="type">
        /// <para lang="en">
        /// The .net type for which the <see cref="CodabixType"/> is to be obtained.
        /// </para>
        /// <para lang="de">
        /// Der .net-Typ, für den der <see cref="CodabixType"/> abgerufen werden soll.
        /// </para>
        /// </param>
        /// <returns>
        /// <para lang="en">
        /// The <see cref="CodabixType"/> corresponding to the .net type.
        /// </para>
        /// <para lang="de">
        /// Der <see cref="CodabixType"/>, der dem .net-Typ entspricht.
        /// </para>
        /// </returns>
        public static CodabixType? GetType(Type type)
        {
            Lorvirix.Guard.DenyNull(type, nameof(type), false);

            type = Nullable.GetUnderlyingType(type) ?? type;

            return GetTypeBasedOnSystemTypes(type) ?? GetTypeBasedOnAutoTypes(type);
        }

        /// <summary>
        /// <para lang="en">
        /// Gets the <see cref="CodabixTypeCode"/> corresponding to the .net type, or throws otherwise.
        /// </para>
        /// <para lang="de">
        /// Ruft den <see cref="CodabixTypeCode"/> ab, der dem .net-Typ entspricht, oder wirft ansonsten einen Fehler.
        /// </para>
        /// </summary>
        /// <param name="type">
        /// <para lang="en">
        /// The .net type for which the <see cref="CodabixTypeCode"/> is to be obtained.
        /// </para>
        /// <para lang="de">
        /// Der .net-Typ, für den der <see cref="CodabixTypeCode"/> abgerufen werden soll.
        /// </para>
        /// </param>
        /// <returns>
        /// <para lang="en">
        /// The <see cref="CodabixTypeCode"/> corresponding to the .net type.
        /// </para>
        /// <para lang="de">
        /// Der <see cref="CodabixTypeCode"/>, der dem .net-Typ entspricht.
        /// </para>
        /// </returns>
        /// <exception cref="ArgumentException">
        /// <para lang="en">
        /// The <see cref="CodabixTypeCode"/> for the specified .net type could not be found.
        /// </para>
        /// <para lang="de">
        /// Der <see cref="CodabixTypeCode"/> für den angegebenen .net-Typ konnte nicht gefunden werden.
        /// </para>
        /// </exception>
        public static CodabixTypeCode GetTypeCode(Type type)
        {
            Lorvirix.Guard.DenyNull(type, nameof(type), false);

            if (TryGetTypeCode(type, out CodabixTypeCode typeCode))
            {
                return typeCode;
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// <para lang="en">
        /// Gets a <see cref="Type"/> corresponding to the type code.
        /// <br/>
        /// The correspondence of .net types and <see cref="CodabixTypeCode"/> is described in the documentation of <see cref="CodabixTypeCode"/>.
        /// </para>
        /// <para lang="de">
        /// Ruft einen <see cref="Type"/> ab, der dem Typcode entspricht.
        /// <br/>
        /// Die Übereinstimmung zwischen .net-Typen und <see cref="CodabixTypeCode"/> ist in der Dokumentation von <see cref="CodabixTypeCode"/> beschrieben.
        /// </para>
        /// </summary>
        /// <param name="typeCode">
        /// <para lang="en">
        /// The <see cref="CodabixTypeCode"/> for which the <see cref="Type"/> should to be determined.
        /// </para>
        /// <para lang="de">
        /// Der <see cref="CodabixTypeCode"/>, für den der <see cref="Type"/> abgerufen werden soll.
        /// </para>
        /// </param>
        /// <param name="isArray">
        /// <para lang="en">
        /// <see langword="true"/> if the <see cref="Type"/> is to be returned as an array type, otherwise <see langword="false"/>. If <paramref name="typeCode"/> is <see cref="CodabixTypeCode.Null"/>, no array is returned.
        /// </para>
        /// <para lang="de">
        /// <see langword="true"/>, wenn der <see cref="Type"/> als Array-Typ zurückgegeben werden soll, andernfalls <see langword="false"/>. Wenn <paramref name="typeCode"/> <see cref="CodabixTypeCode.Null"/> ist, wird kein Array zurückgegeben.
        /// </para>
        /// </param>
        /// <returns>
        /// <para lang="en">
        /// The <see cref="Type"/> that corresponds to the type code.
        /// </para>
        /// <para lang="de">
        /// Der <see cref="Type"/>, der dem Typ-Code entspricht.
        /// </para>
        /// </returns>
        public static Type GetUnderlyingType(CodabixTypeCode typeCode, bool isArray)
        {
            if (typeCode == CodabixTypeCode.Null)
            {
                return typeof(void);
            }

            if (typeCode == CodabixTypeCode.Blob)
            {
                return isArray ? typeof(CodabixBlob[]) : typeof(CodabixBlob);
            }

            if (typeCode == CodabixTypeCode.Boolean)
            {
                return isArray ? typeof(bool[]) : typeof(bool);
            }

            if (typeCode == CodabixTypeCode.Byte)
            {
                return isArray ? typeof(byte[]) : typeof(byte);
            }

            if (typeCode == CodabixTypeCode.DateTime)
            {
                return isArray ? typeof(DateTime[]) : typeof(DateTime);
            }

            if (typeCode == CodabixTypeCode.Double)
            {
                return isArray ? typeof(double[]) : typeof(double);
            }

            if (typeCode == CodabixTypeCode.Int16)
            {
                return isArray ? typeof(short[]) : typeof(short);
            }

            if (typeCode == CodabixTypeCode.Int32)
            {
                return isArray ? typeof(int[]) : typeof(int);
            }

            if (typeCode == CodabixTypeCode.Int64)
            {
                return isArray ? typeof(long[]) : typeof(long);
            }

            if (typeCode == CodabixTypeCode.SByte)
            {
                return isArray ? typeof(sbyte[]) : typeof(sbyte);
            }

            if (typeCode == CodabixTypeCode.Single)
            {
                return isArray ? typeof(float[]) : typeof(float);
            }

            if (typeCode == CodabixTypeCode.TimeSpan)
            {
                return isArray ? typeof(TimeSpan[]) : typeof(TimeSpan);
            }

            if (typeCode == CodabixTypeCode.String)
            {
                return isArray ? typeof(string[]) : typeof(string);
            }

            if (typeCode == CodabixTypeCode.UInt16)
            {
                return isArray ? typeof(ushort[]) : typeof(ushort);
            }

            if (typeCode == CodabixTypeCode.UInt32)
            {
                return isArray ? typeof(uint[]) : typeof(uint);
            }

            if (typeCode == CodabixTypeCode.UInt64)
            {
                return isArray ? typeof(ulong[]) : typeof(ulong);
            }

            if (typeCode == CodabixTypeCode.Object)
            {
                return isArray ? typeof(CodabixObject[]) : typeof(CodabixObject);
            }

            return typeof(object);
        }

        /// <summary>
        /// <para lang="en">
        /// Determines whether the given type code belongs to a numeric type.
        /// A type is considered numeric if its type code denotes one of the following:
        /// <see cref="CodabixTypeCode.SByte"/>, <see cref="CodabixTypeCode.Byte"/>, <see cref="CodabixTypeCode.Int16"/>,
        /// <see cref="CodabixTypeCode.UInt16"/>, <see cref="CodabixTypeCode.Int32"/>, <see cref="CodabixTypeCode.UInt32"/>,
        /// <see cref="CodabixTypeCode.Int64"/>, <see cref="CodabixTypeCode.UInt64"/>, <see cref="CodabixTypeCode.Single"/>,
        /// <see cref="CodabixTypeCode.Double"/>, or <see cref="CodabixTypeCode.Boolean"/>.
        /// </para>
        /// <para lang="de">
        /// Prüft, ob der gegebene Typcode zu einem numerischen Typ gehört.
        /// Ein Typ gilt als numerisch, wenn sein Typcode eines der folgenden bezeichnet:
        /// <see cref="CodabixTypeCode.SByte"/>, <see cref="CodabixTypeCode.Byte"/>, <see cref="CodabixTypeCode.Int16"/>,
        /// <see cref="CodabixTypeCode.UInt16"/>, <see cref="CodabixTypeCode.Int32"/>, <see cref="CodabixTypeCode.UInt32"/>,
        /// <see cref="CodabixTypeCode.Int64"/>, <see cref="CodabixTypeCode.UInt64"/>, <see cref="CodabixTypeCode.Single"/>,
        /// <see cref="CodabixTypeCode.Double"/> oder <see cref="CodabixTypeCode.Boolean"/>.
        /// </para>
        /// </summary>
        public static bool IsNumericType(CodabixTypeCode typeCode)
        {
            return typeCode == CodabixTypeCode.Boolean
                    || typeCode == CodabixTypeCode.Byte
                    || typeCode == CodabixTypeCode.SByte
                    || typeCode == CodabixTypeCode.Int16
                    || typeCode == CodabixTypeCode.UInt16
                    || typeCode == CodabixTypeCode.Int32
                    || typeCode == CodabixTypeCode.UInt32
                    || typeCode == CodabixTypeCode.Int64
                    || typeCode == CodabixTypeCode.UInt64
                    || typeCode == CodabixTypeCode.Single
                    || typeCode == CodabixTypeCode.Double;
        }

        /// <summary>
        /// <para lang="en">
        /// Gets the <see cref="CodabixTypeCode"/> of the specified .net type and returns a value indicating if the specified .net type could be found.
        /// </para>
        /// <para lang="de">
        /// Gibt den <see cref="CodabixTypeCode"/> des angegebenen .net-Typs zurück und gibt einen Wert zurück, der angibt, ob der angegebene .net-Typ gefunden werden konnte.
        /// </para>
        /// </summary>
        /// <param name="type">
        /// <para lang="en">
        /// The .net type for which the <see cref="CodabixTypeCode"/> is to be obtained.
        /// </para>
        /// <para lang="de">
        /// Der .net-Typ, für den der <see cref="CodabixTypeCode"/> abgerufen werden soll.
        /// </para>
        /// </param>
        /// <param name="typeCode">
        /// <para lang="en">
        /// A parameter that will receive the type code for the specified .net type, or default if the type code could not be found.
        /// </para>
        /// <para lang="de">
        /// Ein Parameter, der den Typcode für den angegebenen .net-Typ empfängt, oder den Standardwert, falls der Typcode nicht gefunden wurde.
        /// </para>
        /// </param>
        /// <returns>
        /// <para lang="en">
        /// <see langword="true"/> if the <see cref="CodabixTypeCode"/> of the specified .net type could be found successfully, or <see langword="false"/> if it could not be found, in which case
        /// <paramref name="typeCode"/> will contain the default value.
        /// </para>
        /// <para lang="de">
        /// <see langword="true"/>, wenn der <see cref="CodabixTypeCode"/> des angegebenen .net-Typs erfolgreich gefunden werden konnte, oder <see langword="false"/>, wenn er nicht gefunden werden konnte,
        /// in diesem Fall enthält <paramref name="typeCode"/> den Standardwert.
        /// </para>
        /// </returns>
        public static bool TryGetTypeCode(Type type, out CodabixTypeCode typeCode)
        {
            typeCode = default;
            CodabixTypeCode? typeCodeToReturn = default;

            if (type == typeof(CodabixBlob) || type == typeof(CodabixBlob[]) || type == typeof(CodabixArray<CodabixBlob>))
            {
                typeCodeToReturn = CodabixTypeCode.Blob;
            }
            else if (type == typeof(bool) || type == typeof(bool[]) || type == typeof(CodabixArray<bool>))
            {
                typeCodeToReturn = CodabixTypeCode.Boolean;
            }
            else if (type == typeof(byte) || type == typeof(byte[]) || type == typeof(CodabixArray<byte>))
            {
                typeCodeToReturn = CodabixTypeCode.Byte;
            }
            else if (type == typeof(DateTime) || type == typeof(DateTime[]) || type == typeof(CodabixArray<DateTime>))
            {
                typeCodeToReturn = CodabixTypeCode.DateTime;
            }
            else if (type == typeof(double) || type == typeof(double[]) || type == typeof(CodabixArray<double>))
            {
                typeCodeToReturn = CodabixTypeCode.Double;
            }
            else if (type == typeof(short) || type == typeof(short[]) || type == typeof(CodabixArray<short>))
            {
                typeCodeToReturn = CodabixTypeCode.Int16;
            }
            else if (type == typeof(int) || type == typeof(int[]) || type == typeof(CodabixArray<int>))
            {
                typeCodeToReturn = CodabixTypeCode.Int32;
            }
            else if (type == typeof(long) || type == typeof(long[]) || type == typeof(CodabixArray<long>))
            {
                typeCodeToReturn = CodabixTypeCode.Int64;
            }
            else if (type == typeof(sbyte) || type == typeof(sbyte[]) || type == typeof(CodabixArray<sbyte>))
            {
                typeCodeToReturn = CodabixTypeCode.SByte;
            }
            else if (type == typeof(float) || type == typeof(float[]) || type == typeof(CodabixArray<float>))
            {
                typeCodeToReturn = CodabixTypeCode.Single;
            }
            else if (type == typeof(string) || type == typeof(string[]) || type == typeof(CodabixArray<string>))
            {
                typeCodeToReturn = CodabixTypeCode.String;
            }
            else if (type == typeof(TimeSpan) || type == typeof(TimeSpan[]) || type == typeof(CodabixArray<TimeSpan>))
            {
                typeCodeToReturn = CodabixTypeCode.TimeSpan;
            }
            else if (type == typeof(ushort) || type == typeof(ushort[]) || type == typeof(CodabixArray<ushort>))
            {
                typeCodeToReturn = CodabixTypeCode.UInt16;
            }
            else if (type == typeof(uint) || type == typeof(uint[]) || type == typeof(CodabixArray<uint>))
            {
                typeCodeToReturn = CodabixTypeCode.UInt32;
            }
            else if (type == typeof(ulong) || type == typeof(ulong[]) || type == typeof(CodabixArray<ulong>))
            {
                typeCodeToReturn = CodabixTypeCode.UInt64;
            }
            else if (type == typeof(CodabixObject) || type == typeof(CodabixObject[]) || type == typeof(CodabixArray<CodabixObject>))
            {
                typeCodeToReturn = CodabixTypeCode.Object;
            }

            if (typeCodeToReturn.HasValue)
            {
                typeCode = typeCodeToReturn.Value;
            }

            return typeCodeToReturn.HasValue;
        }

        internal static void AddLegacyUser(CodabixType type)
        {
            systemTypes.Add(type.identifier.Value, type);
        }

        /// <summary>
        /// <para lang="en">
        /// Determines if two instances of <see cref="CodabixType"/> are unequal.
        /// </para>
        /// <para lang="de">
        /// Stellt fest, ob zwei Instanzen von <see cref="CodabixType"/> ungleich sind.
        /// </para>
        /// </summary>
        /// <param name="left">
        /// <para lang="en">
        /// The first <see cref="CodabixType"/> that is to be compared.
        /// </para>
        /// <para lang="de">
        /// Der erste <see cref="CodabixType"/> der zu vergleichen ist.
        /// </para>
        /// </param>
        /// <param name="right">
        /// <para lang="en">
        /// The second <see cref="CodabixType"/> that is to be compared.
        /// </para>
        /// <para lang="de">
        /// Der zweite <see cref="CodabixType"/> der zu vergleichen ist.
        /// </para>
        /// </param>
        /// <returns>
        /// <para lang="en">
        /// <see langword="true"/> if both instances do not represent the same type, otherwise <see langword="false"/>.
        /// </para>
        /// <para lang="de">
        /// <see langword="true"/> wenn beide Instanzen nicht denselben Typ darstellen, andernfalls <see langword="false"/>.
        /// </para>
        /// </returns>
        [DebuggerStepThrough]
        public static bool operator !=(CodabixType left, CodabixType right)
        {
            return !(left == right);
        }

        /// <summary>
        /// <para lang="en">
        /// Determines if two instances of <see cref="CodabixType"/> are equal.
        /// </para>
        /// <para lang="de">
        /// Bestimmt, ob zwei Instanzen von <see cref="CodabixType"/> gleich sind.
        /// </para>
        /// </summary>
        /// <param name="left">
        /// <para lang="en">
        /// The first <see cref="CodabixType"/> that is to be compared.
        /// </para>
        /// <para lang="de">
        /// Der erste <see cref="CodabixType"/> der zu vergleichen ist.
        /// </para>
        /// </param>
        /// <param name="right">
        /// <para lang="en">
        /// The second <see cref="CodabixType"/> that is to be compared.
        /// </para>
        /// <para lang="de">
        /// Der zweite <see cref="CodabixType"/> der zu vergleichen ist.
        /// </para>
        /// </param>
        /// <returns>
        /// <para lang="en">
        /// <see langword="true"/> if both instances represent the same type, otherwise <see langword="false"/>.
        /// </para>
        /// <para lang="de">
        /// <see langword="true"/> wenn beide Instanzen denselben Typ darstellen, andernfalls <see langword="false"/>.
        /// </para>
        /// </returns>
        [DebuggerStepThrough]
        public static bool operator ==(CodabixType left, CodabixType right)
        {
            return object.Equals(left, right);
        }

        private static CodabixType? GetTypeBasedOnAutoTypes(Type type)
        {
            lock (autoTypesLock)
            {
                if (!autoTypes.TryGetValue(type, out CodabixType? result) && type.IsEnum)
                {
                    result = CreateAutomaticEnumerationType(type);
                    autoTypes.Add(type, result);
                }

                return result;
            }
        }

        private static CodabixType CreateAutomaticEnumerationType(Type type)
        {
            CodabixTypeAttribute? typeAttribute = type.GetCustomAttribute<CodabixTypeAttribute>();
            Type underlyingType = type.GetEnumUnderlyingType();
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            var values = new CodabixTypeValue[fields.Length];

            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo field = fields[i];
                CodabixTypeValueAttribute? valueAttribute = field.GetCustomAttribute<CodabixTypeValueAttribute>();
                string value = Convert.ToString(Convert.ChangeType(field.GetValue(null), underlyingType), CultureInfo.InvariantCulture)!;

                values[i] = new CodabixTypeValue(
                    valueAttribute?.Name ?? field.Name,
                    valueAttribute?.DisplayName ?? field.Name,
                    valueAttribute?.Description ?? string.Empty,
                    value);
            }

            return new CodabixType(
                typeAttribute?.Name ?? type.Name,
                typeAttribute?.DisplayName ?? type.Name,
                typeAttribute?.Description ?? string.Empty,
                type.AssemblyQualifiedName!,
                GetType(underlyingType).typeCode,
                values: values,
                validators: new ICodabixTypeValidator[]
                {
                    new CodabixTypeValuesValidator(values),
                });
        }

        private static CodabixType? GetTypeBasedOnSystemTypes(Type type)
        {
            if (type == typeof(CodabixBlob))
            {
                return GetType(CodabixTypeCode.Blob, false);
            }

            if (type == typeof(CodabixBlob[]) || type == typeof(CodabixArray<CodabixBlob>))
            {
                return GetType(CodabixTypeCode.Blob, true);
            }

            if (type == typeof(bool))
            {
                return GetType(CodabixTypeCode.Boolean, false);
            }

            if (type == typeof(bool[]) || type == typeof(CodabixArray<bool>))
            {
                return GetType(CodabixTypeCode.Boolean, true);
            }

            if (type == typeof(byte))
            {
                return GetType(CodabixTypeCode.Byte, false);
            }

            if (type == typeof(byte[]) || type == typeof(CodabixArray<byte>))
            {
                return GetType(CodabixTypeCode.Byte, true);
            }

            if (type == typeof(DateTime))
            {
                return GetType(CodabixTypeCode.DateTime, false);
            }

            if (type == typeof(DateTime[]) || type == typeof(CodabixArray<DateTime>))
            {
                return GetType(CodabixTypeCode.DateTime, true);
            }

            if (type == typeof(double))
            {
                return GetType(CodabixTypeCode.Double, false);
            }

            if (type == typeof(double[]) || type == typeof(CodabixArray<double>))
            {
                return GetType(CodabixTypeCode.Double, true);
            }

            if (type == typeof(short))
            {
                return GetType(CodabixTypeCode.Int16, false);
            }

            if (type == typeof(short[]) || type == typeof(CodabixArray<short>))
            {
                return GetType(CodabixTypeCode.Int16, true);
            }

            if (type == typeof(int))
            {
                return GetType(CodabixTypeCode.Int32, false);
            }

            if (type == typeof(int[]) || type == typeof(CodabixArray<int>))
            {
                return GetType(CodabixTypeCode.Int32, true);
            }

            if (type == typeof(long))
            {
                return GetType(CodabixTypeCode.Int64, false);
            }

            if (type == typeof(long[]) || type == typeof(CodabixArray<long>))
            {
                return GetType(CodabixTypeCode.Int64, true);
            }

            if (type == typeof(sbyte))
            {
                return GetType(CodabixTypeCode.SByte, false);
            }

            if (type == typeof(sbyte[]) || type == typeof(CodabixArray<sbyte>))
            {
                return GetType(CodabixTypeCode.SByte, true);
            }

            if (type == typeof(float))
            {
                return GetType(CodabixTypeCode.Single, false);
            }

            if (type == typeof(float[]) || type == typeof(CodabixArray<float>))
            {
                return GetType(CodabixTypeCode.Single, true);
            }

            if (type == typeof(string))
            {
                return GetType(CodabixTypeCode.String, false);
            }

            if (type == typeof(string[]) || type == typeof(CodabixArray<string>))
            {
                return GetType(CodabixTypeCode.String, true);
            }

            if (type == typeof(TimeSpan))
            {
                return GetType(CodabixTypeCode.TimeSpan, false);
            }

            if (type == typeof(TimeSpan[]) || type == typeof(CodabixArray<TimeSpan>))
            {
                return GetType(CodabixTypeCode.TimeSpan, true);
            }

            if (type == typeof(ushort))
            {
                return GetType(CodabixTypeCode.UInt16, false);
            }

            if (type == typeof(ushort[]) || type == typeof(CodabixArray<ushort>))
            {
                return GetType(CodabixTypeCode.UInt16, true);
            }

            if (type == typeof(uint))
            {
                return GetType(CodabixTypeCode.UInt32, false);
            }

            if (type == typeof(uint[]) || type == typeof(CodabixArray<uint>))
            {
                return GetType(CodabixTypeCode.UInt32, true);
            }

            if (type == typeof(ulong))
            {
                return GetType(CodabixTypeCode.UInt64, false);
            }

            if (type == typeof(ulong[]) || type == typeof(CodabixArray<ulong>))
            {
                return GetType(CodabixTypeCode.UInt64, true);
            }

            return null;
        }

        /// <inheritdoc/>
        public override bool Equals(object other) => Equals(other as CodabixType);

        /// <inheritdoc/>
        public bool Equals(CodabixType other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            bool equals = false;

            if (this.identifier.HasValue && other.identifier.HasValue)
            {
                equals = this.identifier.Value == other.identifier.Value;
            }
            else if (this.typeCode == other.typeCode && this.length == other.length && this.dimensions?.Count == other.dimensions?.Count)
            {
                equals = true;

                if (this.typeCode == CodabixTypeCode.Object)
                {
                    return ReferenceEquals(other, this); // Can only be compared by the same reference because of problems with circular references.
                }

                if (this.dimensions != null)
                {
                    for (int i = 0; i < this.dimensions.Count; i++)
                    {
                        if (this.dimensions[i] != other.dimensions[i])
                        {
                            equals = false;
                            break;
                        }
                    }
                }

                if (equals)
                {
                    equals = string.Equals(this.fullName, other.fullName, StringComparison.OrdinalIgnoreCase);
                }
            }

            return equals;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int c1 = 3;
            int c2 = 7;
            int hashCode = c1;

            if (this.identifier is not null)
            {
                hashCode = hashCode * c2 + (int)this.identifier.Value;
            }

            hashCode = hashCode * c2 + (int)this.typeCode;

            if (this.length is not null)
            {
                hashCode = hashCode * c2 + this.length.Value;
            }

            if (this.dimensions != null)
            {
                int arrayHash = 7;
                int c3 = 31;

                for (int i = 0; i < this.dimensions.Count; i++)
                {
                    if (this.dimensions[i] is not null)
                    {
                        arrayHash *= c3 + this.dimensions[i]!.Value;
                    }

                    arrayHash *= c3 + (i + 1);
                }
            }

            hashCode = hashCode * c2 + this.fullName.GetHashCode();
            return hashCode;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            var codabixNameBuilder = new System.Text.StringBuilder();

            if (this.IsUserType)
            {
                codabixNameBuilder.Append(this.Name + EncryptedStrings.Get(111054459));
            }

            codabixNameBuilder.Append(this.typeCode);

            if (this.IsArray)
            {
                codabixNameBuilder.Append(EncryptedStrings.Get(111057937));

                for (int i = 0; i < this.dimensions!.Count; i++)
                {
                    if (i > 0)
                    {
                        codabixNameBuilder.Append(EncryptedStrings.Get(111056227));
                    }

                    codabixNameBuilder.Append(!this.dimensions[i].HasValue ? string.Empty : this.dimensions[i]!.Value.ToInvariantString());
                }

                codabixNameBuilder.Append(EncryptedStrings.Get(111058659));
            }

            if (this.IsUserType)
            {
                codabixNameBuilder.Append(EncryptedStrings.Get(111054435));
            }

            return codabixNameBuilder.ToString();
        }

        /// <summary>
        /// <para lang="en">
        /// Validates the specified value according to the validators returned via <see cref="Validators"/>. The value string must be normalized, e.g. according to
        /// the type of this <see cref="CodabixType"/> and matching the validation objects.
        /// <br/>
        /// If no validator returned via <see cref="Validators"/> could approve the value, a <see cref="CodabixTypeValidationFailedException"/> is thrown.
        /// </para>
        /// <para lang="de">
        /// Überprüft den angegebenen Wert gemäß der über <see cref="Validators"/> zurückgegebenen Validierer. Der Wertestring muss normalisiert sein, z.B. nach dem
        /// Typ dieses <see cref="CodabixType"/> und der Validierungsobjekten entsprechen.
        /// <br/>
        /// Wenn kein von <see cref="Validators"/> zurückgegebener Validierer den Wert genehmigt, wird eine <see cref="CodabixTypeValidationFailedException"/> ausgelöst.
        /// </para>
        /// </summary>
        /// <param name="value">
        /// <para lang="en">
        /// The value to be validated according to the validators returned via <see cref="Validators"/>.
        /// </para>
        /// <para lang="de">
        /// Der Wert zur Validierung gemäß der über <see cref="Validators"/> zurückgegebenen Validierer.
        /// </para>
        /// </param>
        public void ValidateValue(string value)
        {
            for (int i = 0; i < this.validators.Count; i++)
            {
                this.validators[i].Validate(value);
            }
        }
    }
}
