/*
 * Builds configuration descriptors for an entity object type from a set of node paths. The Of
 * overloads resolve a schema and a title, then CreateDescriptors walks each path through the
 * member schemas. A path ending at a value member yields one descriptor, a path ending at an
 * object member yields one per directly contained value member, and a path that does not resolve
 * adds nothing. CreateDescriptor drops members whose CodabixNodeConfigurationAttribute sets
 * Exclude. Each descriptor keeps its member schema and full node path, and computes its editor
 * kind and enumeration choices from the value type each time they are read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Codabix.EntityModel;
using Codabix.EntityModel.Schema;
using Codabix.NodeConfiguration.AttachedNodeConfiguration;
using Lorvirix;
using Lorvirix.Reflection;

#nullable enable

namespace Codabix.NodeConfiguration
{
    public static partial class CodabixNodeConfiguration
    {
        /// <summary>
        /// Resolves the schema for T and delegates; the title becomes the schema's display name, or
        /// its name when no display name is set.
        /// </summary>
        public static CodabixAttachedNodeConfiguration Of <T>(params CodabixNodePath[] paths) where T: ICodabixEntityObject
        {
            var schema = CodabixEntityObjectTypeSchema.Of<T>();
            return Of(schema, paths);
        }

        public static CodabixAttachedNodeConfiguration Of<T>(string title, params CodabixNodePath[] paths) where T : ICodabixEntityObject
        {
            var schema = CodabixEntityObjectTypeSchema.Of<T>();
            return Of(schema, title, paths);
        }

        public static CodabixAttachedNodeConfiguration Of(ICodabixEntityObjectSchema schema, params CodabixNodePath[] paths)
        {
			Guard.DenyNull(schema, nameof(schema));
			var displayName = schema.DisplayName ?? schema.Name;
            var children = CreateDescriptors(schema, paths);
            return new CodabixAttachedNodeConfiguration(displayName, children);
        }

        public static CodabixAttachedNodeConfiguration Of(ICodabixEntityObjectSchema schema, string title, params CodabixNodePath[] paths)
        {
			Guard.DenyNull(schema, nameof(schema));

            // A null title gets the same fallback as the title-less overload: display name first,
            // then name.
            title ??= schema.DisplayName ?? schema.Name;
            List<ICodabixNodeConfigurationDescriptor> children = CreateDescriptors(schema, paths);
			return new CodabixAttachedNodeConfiguration(title, children);
		}

        /// <summary>
        /// Paths are processed in order and their descriptors are appended in that order, so the
        /// same member reached by two paths appears twice.
        /// </summary>
        private static List<ICodabixNodeConfigurationDescriptor> CreateDescriptors(ICodabixEntityObjectSchema objectSchema, CodabixNodePath[] paths)
        {
            var children = new List<ICodabixNodeConfigurationDescriptor>();
            for (int i = 0; i < paths.Length; i++)
            {
                ICodabixEntitySchema? schema = null;

                CodabixNodePath nodePath = paths[i];
                // The first element is looked up on the root object schema; each later element is
                // looked up on the schema of the object member found so far.
                foreach (string pathElement in nodePath.PathElements)
                {
                    if (schema == null)
                    {
                        schema = objectSchema.GetMember(pathElement);
                    }
                    else if(schema is ICodabixEntityObjectMemberSchema objSchema)
                    {
                        schema = objSchema.Schema.GetMember(pathElement);
                    }
                    else
                    {
                        // A value member has no children, so any element after it leaves the path
                        // unresolved.
                        schema = null;
                    }

                    if (schema == null)
                    {
                        break;
                    }
                }

                // An empty or unresolved path leaves schema null and is skipped without error.
                if(schema is ICodabixEntityValueMemberSchema memberSchema)
                {
                    // The parent path is passed because the descriptor appends the member name
                    // itself; for elements ["Connection", "Port"] it gets ["Connection"] and
                    // rebuilds ["Connection", "Port"].
                    var newChild = CreateDescriptor(new CodabixNodePath(nodePath.PathElements.SkipLast(1)), memberSchema);
                    if(newChild != null)
                    {
                        children.Add(newChild);
                    }
                }
                else if(schema is ICodabixEntityObjectMemberSchema objectMemberSchema)
                {
                    // An object member expands to its value members, all placed under the member's
                    // own path.
                    children.AddRange(CreateMemberDescriptors(nodePath, objectMemberSchema));
                }
            }

            return children;
        }

        private static IEnumerable<ICodabixNodeConfigurationDescriptor> CreateMemberDescriptors(CodabixNodePath path, ICodabixEntityObjectMemberSchema schema)
        {
            // Only direct value members are included; nested object members are not recursed into.
            foreach (var member in schema.Schema.GetMembers())
            {
                if(member is ICodabixEntityValueMemberSchema valueMember)
                {
                    var subDescriptor = CreateDescriptor(path, valueMember);
                    if(subDescriptor != null)
                    {
                        yield return subDescriptor;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null only when the member's attribute sets Exclude; members without the
        /// attribute are included.
        /// </summary>
        private static ICodabixNodeConfigurationDescriptor? CreateDescriptor(CodabixNodePath path, ICodabixEntityValueMemberSchema schema)
        {
            CodabixNodeConfigurationAttribute? descriptor = null;
            // Only reflection-based schemas can carry the attribute, so other schemas are never
            // excluded.
            if(schema is ICodabixEntityReflectionSchema reflectionSchema)
            {
                descriptor = reflectionSchema.Target.GetAttribute<CodabixNodeConfigurationAttribute>();
            }

            bool exclude = false;
            if(descriptor != null)
            {
                exclude = descriptor.Exclude;
            }

            if (exclude)
            {
                return null;
            }
            else
            {
				return new CodabixNodeConfigurationDescriptor(path, schema);
			}
        }

        /// <summary>
        /// The order of checks matters: a type with enumerated values becomes a combobox even when
        /// it is boolean or numeric. A null or unmatched type gives Unknown.
        /// </summary>
        private static CodabixNodeConfigurationType GetConfigurationType(CodabixType? valueType)
        {
            if (valueType != null)
            {
                if (valueType.Values.Count > 0)
                    return CodabixNodeConfigurationType.Combobox;
                else if (valueType == CodabixTypes.Boolean)
                    return CodabixNodeConfigurationType.Checkbox;
                else if (valueType.IsNumeric)
                    return CodabixNodeConfigurationType.NumericTextbox;
                else if (valueType == CodabixTypes.String)
                    return CodabixNodeConfigurationType.Textbox;
                else if (valueType == CodabixTypes.Password)
                    return CodabixNodeConfigurationType.PasswordTextbox;
            }

            return CodabixNodeConfigurationType.Unknown;
        }

        /// <summary>
        /// A non-null type always yields a list, which is empty when the type has no enumerated
        /// values; a null type yields null.
        /// </summary>
        [return: NotNullIfNotNull("valueType")]
        private static List<CodabixNodeConfigurationEnumValue>? GetEnumValues(CodabixType? valueType)
        {
            List<CodabixNodeConfigurationEnumValue>? values = null;
            if(valueType != null)
            {
                values = new List<CodabixNodeConfigurationEnumValue>();
                foreach (var item in valueType.Values)
                {
                    values.Add(new CodabixNodeConfigurationEnumValue(item.DisplayName ?? item.Name, item.Value));
                }
            }
            return values;
        }

        private sealed partial class CodabixNodeConfigurationDescriptor : ICodabixNodeConfigurationDescriptor
        {
            /// <summary>
            /// The property's attribute, read again here for Group; it stays null for
            /// non-reflection schemas.
            /// </summary>
            private readonly CodabixNodeConfigurationAttribute? _descriptor;
			private readonly ICodabixEntitySchema _schema;
            private readonly string _displayName;
            private readonly CodabixNodePath _nodePath;

			public CodabixNodeConfigurationDescriptor(CodabixNodePath path, ICodabixEntitySchema schema)
            {
                _schema = schema;

				if (_schema is ICodabixEntityReflectionSchema reflectionSchema)
                {
                    _descriptor = reflectionSchema.Target.GetAttribute<CodabixNodeConfigurationAttribute>();
                }

                // Stored as the full path, meaning the parent path plus this member's name.
                _nodePath = CodabixNodePath.Combine(path, (CodabixNodePath)schema.Name);
                _displayName = schema.DisplayName ?? schema.Name;
			}


            #region ICodabixNodeConfigurationDescriptor Members

            /// <summary>
            /// Computed again on every read from the current value type; nothing is cached.
            /// </summary>
            public CodabixNodeConfigurationType ConfigurationType => GetConfigurationType(GetValueType());

            public object? DefaultValue => GetDefaultValue();

            public string DisplayName => _displayName;

            /// <summary>
            /// Builds a new list on every read, with each entry showing its display name, or its
            /// name when none is set.
            /// </summary>
            public IReadOnlyList<CodabixNodeConfigurationEnumValue> EnumValues => GetEnumValues(GetValueType())!;

            public string? Group => _descriptor?.Group;

			public CodabixNodePath NodePath => _nodePath;

			#endregion

			/// <summary>
			/// Produces a debug string. For example, a numeric default 502 gives "[Port: 502,
			/// NumericTextbox]", and a string default is wrapped in quotes.
			/// </summary>
			public override string ToString()
            {
                var configurationType = ConfigurationType;
                var defaultValue = DefaultValue;
                string? defaultValueAsString = null;

                if (defaultValue != null)
                {
                    if (defaultValue is string)
                    {
                        defaultValueAsString = $"\"{defaultValue}\"";
                    }
                    else if (EnumValues.Count != 0)
                    {
                        defaultValueAsString = $"[{defaultValue}]";
                    }
                    else if (configurationType != CodabixNodeConfigurationType.Unknown)
                    {
                        defaultValueAsString = $"{defaultValue}";
                    }
                }

                // Without a default value, or when the default cannot be shown, only the display
                // name appears in brackets.
                if (defaultValueAsString == null)
                {
                    return "[" + DisplayName + "]";
                }

                if (configurationType == CodabixNodeConfigurationType.Unknown)
                {
                    return "[" + DisplayName + ": " + defaultValueAsString;
                }

				return $"[{DisplayName}: {defaultValueAsString}, {ConfigurationType}]";
			}

		}
	}
}
