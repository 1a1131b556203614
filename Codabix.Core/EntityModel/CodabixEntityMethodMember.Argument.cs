using System;
using System.Globalization;
using System.Reflection;
using Codabix.EntityModel.Schema;

namespace Codabix.EntityModel {
    public partial class CodabixEntityMethodMember {
        protected internal CodabixEntityMethodMember(ICodabixEntityMethodMemberSchema schema)
            : this(schema, Guid.Empty) {
        }

        /// <summary>
        /// Pairs a parameter of the target method with the entity parameter and the node argument of the same name.
        /// </summary>
        private sealed partial class Argument {
            private object value;
            private bool hasValue;

            /// <summary>
            /// Whether this is the return value of the method (not passed to it; takes its result).
            /// </summary>
            public bool IsContext() => parameter.Position < 0;

            /// <summary>
            /// Whether the parameter is passed as a <see cref="CodabixEntityMethodOutputParameterValue{T}"/>.
            /// </summary>
            public bool IsOutput() => GetOutputValueType(parameter.ParameterType) != null;

            public bool IsOutputArgument() => Direction() == CodabixNodeArgumentDirection.Output;

            public ParameterInfo Parameter() => parameter;

            /// <summary>
            /// The name under which the schema knows the parameter (see <see cref="CodabixEntityMethodTypeMemberSchema"/>).
            /// </summary>
            public string Name() {
                var type = GetValueType();
                return parameter.GetCustomAttribute<CodabixEntityAttribute>()?.Name
                    ?? type.GetCustomAttribute<CodabixEntityAttribute>()?.Name
                    ?? (parameter.Position < 0 ? CodabixEntityMethodTypeMemberSchema.ReturnValueName : parameter.Name);
            }

            public CodabixNodeArgumentDirection Direction() {
                return IsOutput() || parameter.IsOut || parameter.Position < 0
                    ? CodabixNodeArgumentDirection.Output
                    : CodabixNodeArgumentDirection.Input;
            }

            public void EntityParameter(ICodabixEntityParameter entityParameter) {
                this.entityParameter = entityParameter;
            }

            public void NodeArgument(CodabixNodeArgument argument) {
                this.argument = argument;
            }

            /// <summary>
            /// The value to pass: the one set, else the node argument's, else the entity parameter's, converted to the parameter type.
            /// </summary>
            public object Value() {
                object result = hasValue ? value
                    : argument != null ? argument.Value
                    : (entityParameter as ICodabixEntityValueMember)?.Value;
                return Convert(result, GetValueType());
            }

            /// <summary>
            /// Sets the value (a result) and hands it to the node argument and the entity parameter.
            /// </summary>
            public void Value(object value) {
                this.value = value;
                this.hasValue = true;

                if (argument != null)
                    argument.Value = value;

                if (entityParameter is ICodabixEntityValueMember valueMember)
                    valueMember.Value = value;
            }

            private Type GetValueType() {
                var type = parameter.ParameterType;
                if (type.IsByRef)
                    type = type.GetElementType();
                return GetOutputValueType(type) ?? type;
            }

            private static Type GetOutputValueType(Type type) {
                return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(CodabixEntityMethodOutputParameterValue<>)
                    ? type.GetGenericArguments()[0]
                    : null;
            }

            private static object Convert(object value, Type type) {
                if (value == null || type == typeof(void) || type.IsInstanceOfType(value))
                    return value ?? (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);

                var target = Nullable.GetUnderlyingType(type) ?? type;
                if (target.IsEnum)
                    return value is string text ? Enum.Parse(target, text) : Enum.ToObject(target, value);

                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                    return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);

                return value;
            }
        }
    }
}
