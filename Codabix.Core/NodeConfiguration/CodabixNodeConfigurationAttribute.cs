/*
 * Marks an entity property with node-configuration settings: its value type, a default value, an
 * exclusion flag, a group and an editor type. The constructor turns the given CLR type into either
 * a type provider or a fixed CodabixType. ValueType then asks the provider first and falls back to
 * the fixed type.
 */
using System;

#nullable enable

namespace Codabix.NodeConfiguration
{
    /// <summary>
    /// At most one per property; properties that override a marked property inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class CodabixNodeConfigurationAttribute : Attribute
    {
        private readonly CodabixType? _valueType;
        private readonly ICodabixTypeProvider? _valueProvider;

        private object? _defaultValue;
        private bool _exclude;
        private string? _group;
        private CodabixNodeConfigurationType? _type;

        /// <summary>
        /// Accepts a provider type, a CodabixType subclass or a plain CLR type. The first two are
        /// created through Activator.CreateInstance, so they need a public parameterless
        /// constructor. A plain CLR type is mapped with CodabixType.GetType.
        /// </summary>
        public CodabixNodeConfigurationAttribute(Type valueType)
		{
            if (typeof(ICodabixTypeProvider).IsAssignableFrom(valueType))
            {
                var instance = Activator.CreateInstance(valueType) as ICodabixTypeProvider;
                if (instance != null)
                    _valueProvider = instance;
            }
            else if (typeof(CodabixType).IsAssignableFrom(valueType))
            {
				_valueType = Activator.CreateInstance(valueType) as CodabixType;
			}
            else
            {
                _valueType = CodabixType.GetType(valueType);
            }
        }

        public object? DefaultValue { get => _defaultValue; set => _defaultValue = value; }
        public bool Exclude { get => _exclude; set => _exclude = value; }
		public string? Group { get => _group; set => _group = value; }
		public CodabixNodeConfigurationType? Type { get => _type; set => _type = value; }
        /// <summary>
        /// Asks the provider again on every read, so a provider can return a different type each
        /// time; if the provider returns null, the fixed type is used.
        /// </summary>
        public CodabixType ValueType
        {
            get
            {
                var valueType = _valueProvider?.GetCodabixType();
                valueType ??= _valueType;

                return valueType!;
            }
        }
    }
}
