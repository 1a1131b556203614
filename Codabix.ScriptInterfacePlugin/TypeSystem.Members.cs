using System;
using System.Collections.Generic;
using System.Linq;
using Codabix;
using Jurassic;
using Jurassic.Library;

// The type system: new Type(name[, displayName, description, fullName, typeCode, fields, length, arrayDimensions, values,
// validationExpression, defaultValue]) (Type.defineType({ name, ... }) takes the same as an object; Type.describeType(name)
// gives a system or project type, or null); a type's fields are NodeStructure(name, displayName, description, type) and its
// values TypeValue(name, displayName, description, value) (both TypeMembers: name, displayName, description);
// new CodabixObject(structType) is a value of a struct type: properties, get(field), set(field, value).
internal sealed partial class NodeScriptObject2
{
    private TypeDefinitionFunction typeConstructor;

    private ProjectionFunction typeValueConstructor;

    private ArgumentBoundFunction fieldConstructor;

    private LateBoundFunction objectConstructor;

    private void InitializeTypes()
    {
        var memberPrototype = new TypeMemberModule(this);
        var memberConstructor = new UnsupportedCallTarget(this, memberPrototype);
        typeConstructor = new TypeDefinitionFunction(this, new TypePrototype(this));
        typeValueConstructor = new ProjectionFunction(this, memberConstructor, new ScriptFunctionObject(this, memberPrototype));
        fieldConstructor = new ArgumentBoundFunction(this, memberConstructor, new ConfigBinding(this, memberPrototype));
        objectConstructor = new LateBoundFunction(this, new ScriptHostObject(this));
    }

    /// <summary>The constructors of the type system (the globals Type, TypeValue, NodeStructure, CodabixObject).</summary>
    public IEnumerable<NativeFunction> GetTypeConstructors() => new NativeFunction[] { typeConstructor, typeValueConstructor, fieldConstructor, objectConstructor };

    public object WrapType(CodabixType type) => type == null ? Null.Value : typeConstructor.CreateResult(() => new TypePrototype.TypeWrapper(type), null);

    public object WrapTypeValue(CodabixTypeValue value) => value == null ? Null.Value : typeValueConstructor.CreateResult(() => new ScriptFunctionObject.ScriptValue(value), null);

    public object WrapField(CodabixTypeField field) => fieldConstructor.CreateResult(() => new ConfigBinding.NodeStructureItem(field), null);

    public object WrapObject(CodabixObject value) => objectConstructor.CreateResult(() => new ScriptHostObject.ObjectWrapper(value), null);

    public static T Unwrap<T>(object value) =>
        value is IResultSource<T> source ? source.Value : throw new JavaScriptException(ErrorType.TypeError, StringLookup.Get(2120465812));

    public static IEnumerable<object> Items(object value) => value is ArrayInstance array ? array.ElementValues : Enumerable.Empty<object>();

    public static string Text(object value, string fallback) => value is Undefined or Null ? fallback : TypeConverter.ToString(value);

    public static CodabixType ToType(object value) => value is IResultSource<TypePrototype.TypeWrapper> type ? type.Value.GetCodabixType() : CodabixType.GetType(ToTypeCode(value));

    public static CodabixTypeCode ToTypeCode(object value) =>
        value is string or ConcatenatedString ? Enum.Parse<CodabixTypeCode>(value.ToString(), true) : (CodabixTypeCode)TypeConverter.ToInt32(value);
}

internal sealed partial class TypePrototype
{
    private object GetIdentifier(TypeWrapper wrapper) => (object)wrapper.GetCodabixType().Identifier ?? Null.Value;

    private object GetName(TypeWrapper wrapper) => wrapper.GetCodabixType().Name;

    private object GetDisplayName(TypeWrapper wrapper) => wrapper.GetCodabixType().DisplayName;

    private object GetDescription(TypeWrapper wrapper) => wrapper.GetCodabixType().Description;

    private object GetFullName(TypeWrapper wrapper) => wrapper.GetCodabixType().FullName;

    private object GetTypeCode(TypeWrapper wrapper) => wrapper.GetCodabixType().TypeCode.ToString();

    private object GetLength(TypeWrapper wrapper) => (object)wrapper.GetCodabixType().Length ?? Null.Value;

    private object GetArrayDimensions(TypeWrapper wrapper) =>
        wrapper.GetCodabixType().Dimensions is { } dimensions ? Engine.Array.New(dimensions.Select(d => (object)d ?? Null.Value).ToArray()) : Null.Value;

    private object GetIsValueRestricted(TypeWrapper wrapper) => wrapper.GetCodabixType().IsEnum;

    private object GetValidationExpression(TypeWrapper wrapper) =>
        (object)wrapper.GetCodabixType().Validators.OfType<CodabixTypeRegexValidator>().FirstOrDefault()?.Expression ?? Null.Value;

    private object GetDefaultValue(TypeWrapper wrapper) => realmInternal.WrapTypeValue(wrapper.GetCodabixType().DefaultValue);

    private object GetValues(TypeWrapper wrapper) => Engine.Array.New(wrapper.GetCodabixType().Values.Select(realmInternal.WrapTypeValue).ToArray());

    private object GetFields(TypeWrapper wrapper) => Engine.Array.New(wrapper.GetCodabixType().Fields.Select(realmInternal.WrapField).ToArray());

    private object GetIsSystemType(TypeWrapper wrapper) => !wrapper.GetCodabixType().IsUserType;

    private object GetValues(TypeWrapper wrapper, object[] arguments) => GetValues(wrapper);

    private object GetFields(TypeWrapper wrapper, object[] arguments) => GetFields(wrapper);

    private object TypeToString(TypeWrapper wrapper, object[] arguments) => wrapper.GetCodabixType().ToString();

    public readonly partial struct TypeWrapper
    {
        public CodabixType GetCodabixType() => type;
    }
}

internal sealed partial class TypeDefinitionFunction
{
    private object DefineType(object name, object displayName, object description, object fullName, object typeCode, object fields, object length,
        object arrayDimensions, object values, object validationExpression, object defaultValue, object thisObject)
    {
        string typeName = TypeConverter.ToString(name);
        var typeValues = NodeScriptObject2.Items(values).Select(v => NodeScriptObject2.Unwrap<ScriptFunctionObject.ScriptValue>(v).GetTypeValue()).ToList();
        var typeFields = NodeScriptObject2.Items(fields).Select(f => NodeScriptObject2.Unwrap<ConfigBinding.NodeStructureItem>(f).GetField()).ToList();
        var type = new CodabixType(typeName, NodeScriptObject2.Text(displayName, typeName), NodeScriptObject2.Text(description, string.Empty), NodeScriptObject2.Text(fullName, typeName),
            typeCode is Undefined or Null ? (typeFields.Count > 0 ? CodabixTypeCode.Object : CodabixTypeCode.String) : NodeScriptObject2.ToTypeCode(typeCode),
            typeFields.Count > 0 ? typeFields : null,
            length is Undefined or Null ? null : TypeConverter.ToInt32(length),
            arrayDimensions is ArrayInstance ? NodeScriptObject2.Items(arrayDimensions).Select(d => d is Undefined or Null ? (int?)null : TypeConverter.ToInt32(d)).ToList() : null,
            typeValues.Count > 0 ? typeValues : null,
            validationExpression is Undefined or Null ? null : new[] { new CodabixTypeRegexValidator(TypeConverter.ToString(validationExpression)) },
            defaultValue is IResultSource<ScriptFunctionObject.ScriptValue> value ? value.Value.GetTypeValue() : typeValues.FirstOrDefault(v => v.Name == NodeScriptObject2.Text(defaultValue, null)));
        return CreateResult(() => new TypePrototype.TypeWrapper(type), thisObject is ObjectInstance ? thisObject : null);
    }

    private object DefineType(object thisObject, object[] arguments)
    {
        var d = arguments.Length > 0 && arguments[0] is ObjectInstance descriptor ? descriptor : throw new JavaScriptException(ErrorType.TypeError, StringLookup.Get(2120465812));
        return DefineType(d[StringLookup.Get(2120452104)], d[StringLookup.Get(2120452127)], d[StringLookup.Get(2120452141)], d[StringLookup.Get(2120463028)], d[StringLookup.Get(2120463047)],
            d[StringLookup.Get(2120463151)], d[StringLookup.Get(2120454330)], d[StringLookup.Get(2120463062)], d[StringLookup.Get(2120463130)], d[StringLookup.Get(2120463093)], d[StringLookup.Get(2120463112)], Undefined.Value);
    }

    private object DescribeType(object thisObject, object[] arguments) =>
        nodeObject.WrapType(engine.GetSession().GetServiceHost().GetNodeService().GetTypeByName(NodeScriptObject2.Text(arguments.Length > 0 ? arguments[0] : Undefined.Value, null)));
}

internal sealed partial class TypeMemberModule
{
    private object GetFirstProperty(TypeMemberHandle handle) => handle.GetMember().Name;

    private object GetSecondProperty(TypeMemberHandle handle) => handle.GetMember().DisplayName;

    private object GetThirdProperty(TypeMemberHandle handle) => handle.GetMember().Description;

    public abstract partial class TypeMemberHandle
    {
        public CodabixTypeMember GetMember() => member;
    }
}

internal sealed partial class UnsupportedCallTarget
{
    public UnsupportedCallTarget(NodeScriptObject2 nodeObject, TypeMemberModule prototype)
        : base(nodeObject.GetRuntime(), null, prototype, "TypeMember", 0)
    {
    }
}

internal sealed partial class ProjectionFunction
{
    private object Project(object name, object displayName, object description, object value, object thisObject)
    {
        string memberName = TypeConverter.ToString(name);
        var typeValue = new CodabixTypeValue(memberName, NodeScriptObject2.Text(displayName, memberName), NodeScriptObject2.Text(description, string.Empty), NodeScriptObject2.Text(value, null));
        return CreateResult(() => new ScriptFunctionObject.ScriptValue(typeValue), thisObject is ObjectInstance ? thisObject : null);
    }
}

internal sealed partial class ScriptFunctionObject
{
    private object GetResult(ScriptValue value) => (object)value.GetTypeValue().Value ?? Null.Value;

    public sealed class ScriptValue : TypeMemberModule.TypeMemberHandle
    {
        public ScriptValue(CodabixTypeValue typeValue)
            : base(typeValue)
        {
        }

        public CodabixTypeValue GetTypeValue() => (CodabixTypeValue)GetMember();
    }
}

internal sealed partial class ArgumentBoundFunction
{
    private object CallCore(object name, object displayName, object description, object type, object thisObject)
    {
        string memberName = TypeConverter.ToString(name);
        var field = new CodabixTypeField(memberName, NodeScriptObject2.Text(displayName, memberName), NodeScriptObject2.Text(description, string.Empty), NodeScriptObject2.ToType(type));
        return CreateResult(() => new ConfigBinding.NodeStructureItem(field), thisObject is ObjectInstance ? thisObject : null);
    }
}

internal sealed partial class ConfigBinding
{
    private object GetItemValue(NodeStructureItem item) => scriptObject.WrapType(item.GetField().FieldType);

    public sealed class NodeStructureItem : TypeMemberModule.TypeMemberHandle
    {
        public NodeStructureItem(CodabixTypeField field)
            : base(field)
        {
        }

        public CodabixTypeField GetField() => (CodabixTypeField)GetMember();
    }
}

internal sealed partial class LateBoundFunction
{
    private object CreateFromArgument(object argument, object thisObject)
    {
        var value = new CodabixObject(NodeScriptObject2.Unwrap<TypePrototype.TypeWrapper>(argument).GetCodabixType());
        return CreateResult(() => new ScriptHostObject.ObjectWrapper(value), thisObject is ObjectInstance ? thisObject : null);
    }
}

internal sealed partial class ScriptHostObject
{
    private object Access(ObjectWrapper wrapper)
    {
        ObjectInstance properties = Engine.Object.Construct();
        foreach (CodabixTypeField field in wrapper.GetObject().GetObjectType().Fields)
        {
            properties[field.Name] = nodeObject.ToScriptObject(wrapper.GetObject().GetFieldValue(field.Name));
        }
        return properties;
    }

    private object Access(ObjectWrapper wrapper, object[] arguments) =>
        nodeObject.ToScriptObject(wrapper.GetObject().GetFieldValue(NodeScriptObject2.Text(arguments.Length > 0 ? arguments[0] : Undefined.Value, null)));

    private object Apply(ObjectWrapper wrapper, object[] arguments)
    {
        string name = NodeScriptObject2.Text(arguments.Length > 0 ? arguments[0] : Undefined.Value, null);
        CodabixType fieldType = wrapper.GetObject().GetObjectType().Fields.First(f => f.Name == name).FieldType;
        object value = NodeScriptObject2.ToClrObject(arguments.Length > 1 ? arguments[1] : Undefined.Value);
        wrapper.GetObject().SetFieldValue(name, value is IConvertible && !fieldType.IsStruct ? Convert.ChangeType(value, fieldType.UnderlyingType, System.Globalization.CultureInfo.InvariantCulture) : value);
        return Undefined.Value;
    }

    public readonly partial struct ObjectWrapper
    {
        public CodabixObject GetObject() => codabixObject;
    }
}

internal partial struct ArgumentList
{
    public void TakeAll(out object first, out object second, out object third, out object fourth)
    {
        TakeAll(out first, out second, out third);
        fourth = arguments.Length > 3 ? arguments[3] : Undefined.Value;
    }

    public object GetFirst() => arguments.Length > 0 ? arguments[0] : Undefined.Value;

    public void Unpack(out object first, out object second, out object third, out object fourth) => TakeAll(out first, out second, out third, out fourth);

    public void TakeAll(out object first, out object second, out object third, out object fourth, out object fifth, out object sixth, out object seventh,
        out object eighth, out object ninth, out object tenth, out object eleventh)
    {
        object[] arguments = this.arguments;
        object[] values = Enumerable.Range(0, 11).Select(i => i < arguments.Length ? arguments[i] : Undefined.Value).ToArray();
        (first, second, third, fourth, fifth, sixth, seventh, eighth, ninth, tenth, eleventh) =
            (values[0], values[1], values[2], values[3], values[4], values[5], values[6], values[7], values[8], values[9], values[10]);
    }
}
