/*
 * Describes one member of a CLR type as an entity value member by reading Codabix attributes
 * through reflection. The constructor reads each attribute kind once from the member and once from
 * its declared type, and stores them in paired fields. The metadata overrides then resolve in the
 * same order: the member's attribute first, then the type's attribute, then the base class value.
 * As an ICodabixEntityResourceContainer, it offers resource managers from the resources
 * attributes, a resource name resolved in the same order, and its owner as the parent container.
 * It also settles the member's default value during construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Resources;

using Codabix.EntityModel.Schema;

using Lorvirix;
using Lorvirix.Resources;

namespace Codabix.EntityModel.Schema
{
	/// <summary>
	/// Attribute lookups happen only in the constructor, so every getter reads cached fields and
	/// does no reflection.
	/// </summary>
	public class CodabixEntityValueTypeMemberSchema : CodabixEntityValueMemberSchema, ICodabixEntityReflectionSchema, ICodabixEntitySchema, ICodabixEntityResourceContainer
	{
		/// <summary>
		/// The member* fields hold attributes found on the target member itself. Each one is null
		/// when that attribute is absent, and that null makes the getters fall through to the
		/// type-level field.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityAttribute memberEntityAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityBindingAttribute memberBindingAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityHistoryAttribute memberHistoryAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityIdentifierAttribute memberIdentifierAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityOperationAccessAttribute memberOperationAccessAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityReadAccessAttribute memberReadAccessAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityResourcesAttribute memberResourcesAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityWriteAccessAttribute memberWriteAccessAttribute;

		/// <summary>
		/// The type* fields hold the same attribute kinds read from the reflected type. They supply
		/// values for every member of that type that does not override them with its own attribute.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityAttribute typeEntityAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityBindingAttribute typeBindingAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityHistoryAttribute typeHistoryAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityIdentifierAttribute typeIdentifierAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityOperationAccessAttribute typeOperationAccessAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityReadAccessAttribute typeReadAccessAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityResourcesAttribute typeResourcesAttribute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityWriteAccessAttribute typeWriteAccessAttribute;

		/// <summary>
		/// This is the member's declared type. It is set once in the constructor and used for the
		/// type-level attribute lookups and the default value.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Type reflectedType;

		/// <summary>
		/// This is the field, property or other member being described. The constructor's null
		/// guard makes it non-null once construction succeeds.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private MemberInfo targetMember;

		/// <summary>
		/// The mode comes from the first present binding attribute (member, then type). If neither
		/// is present, the base mode is used.
		/// </summary>
		public override CodabixEntityBindingMode BindingMode
		{
			get
			{
				CodabixEntityBindingAttribute attribute = memberBindingAttribute;
				CodabixEntityBindingMode mode;
				if (attribute == null)
				{
					attribute = typeBindingAttribute;
					if (attribute == null)
					{
						mode = base.BindingMode;
					}
					else
					{
						mode = attribute.Mode;
					}
				}
				else
				{
					mode = attribute.Mode;
				}
				return mode;
			}
		}

		public override string Description
		{
			get
			{
				object attributeDescription;
				// Text returned by GetText("Description") takes precedence over both attributes. A
				// null result, and not an empty one, moves on to the member attribute, then the
				// type attribute, then the base description.
				string description = this.GetText("Description");
				if (description == null)
				{
					CodabixEntityAttribute memberAttribute = memberEntityAttribute;
					if (memberAttribute == null)
					{
						attributeDescription = null;
					}
					else
					{
						attributeDescription = memberAttribute.Description;
					}
					description = (string)attributeDescription;
					if (description == null)
					{
						CodabixEntityAttribute typeAttribute = typeEntityAttribute;
						if (typeAttribute == null)
						{
							attributeDescription = null;
						}
						else
						{
							attributeDescription = typeAttribute.Description;
						}
						description = (string)attributeDescription;
						if (description == null)
						{
							description = base.Description;
						}
					}
				}
				return description;
			}
		}

		public override string DisplayName
		{
			get
			{
				object attributeDisplayName;
				// This follows the same chain as Description: GetText(), then the member
				// attribute's DisplayName, then the type attribute's DisplayName, then the base.
				// Only null moves to the next step, so an empty string stops the chain.
				string displayName = this.GetText();
				if (displayName == null)
				{
					CodabixEntityAttribute memberAttribute = memberEntityAttribute;
					if (memberAttribute == null)
					{
						attributeDisplayName = null;
					}
					else
					{
						attributeDisplayName = memberAttribute.DisplayName;
					}
					displayName = (string)attributeDisplayName;
					if (displayName == null)
					{
						CodabixEntityAttribute typeAttribute = typeEntityAttribute;
						if (typeAttribute == null)
						{
							attributeDisplayName = null;
						}
						else
						{
							attributeDisplayName = typeAttribute.DisplayName;
						}
						displayName = (string)attributeDisplayName;
						if (displayName == null)
						{
							displayName = base.DisplayName;
						}
					}
				}
				return displayName;
			}
		}

		public override bool HasDescription
		{
			get
			{
				object attributeDescription;
				// Unlike Description, each step here tests for null-or-empty. Empty text is
				// therefore treated as absent, and no base fallback is consulted: if nothing
				// non-empty is found, the result is false.
				if (!string.IsNullOrEmpty(this.GetText("Description")))
				{
					return true;
				}
				CodabixEntityAttribute memberAttribute = memberEntityAttribute;
				if (memberAttribute == null)
				{
					attributeDescription = null;
				}
				else
				{
					attributeDescription = memberAttribute.Description;
				}
				string memberDescription = (string)attributeDescription;
				if (string.IsNullOrEmpty(memberDescription))
				{
					CodabixEntityAttribute typeAttribute = typeEntityAttribute;
					return !string.IsNullOrEmpty(typeAttribute != null ? typeAttribute.Description : null);
				}
				return true;
			}
		}

		public override bool HasDisplayName
		{
			get
			{
				object attributeDisplayName;
				if (!string.IsNullOrEmpty(this.GetText()))
				{
					return true;
				}
				CodabixEntityAttribute memberAttribute = memberEntityAttribute;
				if (memberAttribute == null)
				{
					attributeDisplayName = null;
				}
				else
				{
					attributeDisplayName = memberAttribute.DisplayName;
				}
				string memberDisplayName = (string)attributeDisplayName;
				if (string.IsNullOrEmpty(memberDisplayName))
				{
					CodabixEntityAttribute typeAttribute = typeEntityAttribute;
					return !string.IsNullOrEmpty(typeAttribute != null ? typeAttribute.DisplayName : null);
				}
				return true;
			}
		}

		/// <summary>
		/// A member attribute whose HasInterval is false does not hide the type attribute. For
		/// example, member HasInterval false with type HasInterval true gives true.
		/// </summary>
		public override bool HasHistoryInterval
		{
			get
			{
				bool memberHasInterval;
				CodabixEntityHistoryAttribute memberAttribute = memberHistoryAttribute;
				if (memberAttribute == null)
				{
					memberHasInterval = false;
				}
				else
				{
					memberHasInterval = memberAttribute.HasInterval;
				}
				if (!memberHasInterval)
				{
					CodabixEntityHistoryAttribute typeAttribute = typeHistoryAttribute;
					if (typeAttribute == null)
					{
						return false;
					}
					return typeAttribute.HasInterval;
				}
				return true;
			}
		}

		public override bool HasHistoryOptions
		{
			get
			{
				// This reports true when a history attribute exists on either the member or the
				// type. It does not consult the base class.
				if (memberHistoryAttribute == null)
				{
					return typeHistoryAttribute != null;
				}
				return true;
			}
		}

		public override bool HasHistoryResolution
		{
			get
			{
				// Resolution uses the same member-then-type test as HasHistoryInterval, and it
				// returns false when neither attribute reports a resolution.
				bool memberHasResolution;
				CodabixEntityHistoryAttribute memberAttribute = memberHistoryAttribute;
				if (memberAttribute == null)
				{
					memberHasResolution = false;
				}
				else
				{
					memberHasResolution = memberAttribute.HasResolution;
				}
				if (!memberHasResolution)
				{
					CodabixEntityHistoryAttribute typeAttribute = typeHistoryAttribute;
					if (typeAttribute == null)
					{
						return false;
					}
					return typeAttribute.HasResolution;
				}
				return true;
			}
		}

		public override bool HasName
		{
			get
			{
				// A non-empty Name on either the member or the type attribute gives true. Only
				// when both are null or empty does the base decide.
				object name;
				CodabixEntityAttribute memberAttribute = memberEntityAttribute;
				if (memberAttribute == null)
				{
					name = null;
				}
				else
				{
					name = memberAttribute.Name;
				}
				if (string.IsNullOrEmpty((string)name))
				{
					CodabixEntityAttribute typeAttribute = typeEntityAttribute;
					if (typeAttribute == null)
					{
						name = null;
					}
					else
					{
						name = typeAttribute.Name;
					}
					if (string.IsNullOrEmpty((string)name))
					{
						return base.HasName;
					}
				}
				return true;
			}
		}

		public override bool HasOperationAccess
		{
			get
			{
				// The mere presence of an access attribute on the member or the type gives true,
				// whatever access value it carries. Otherwise the base decides.
				if (memberOperationAccessAttribute == null)
				{
					if (typeOperationAccessAttribute == null)
					{
						return base.HasOperationAccess;
					}
				}
				return true;
			}
		}

		public override bool HasReadAccess
		{
			get
			{
				// This uses the same presence test as HasOperationAccess, applied to the
				// read-access attributes.
				if (memberReadAccessAttribute == null)
				{
					if (typeReadAccessAttribute == null)
					{
						return base.HasReadAccess;
					}
				}
				return true;
			}
		}

		public override bool HasWriteAccess
		{
			get
			{
				// This uses the same presence test as HasOperationAccess, applied to the
				// write-access attributes.
				if (memberWriteAccessAttribute == null)
				{
					if (typeWriteAccessAttribute == null)
					{
						return base.HasWriteAccess;
					}
				}
				return true;
			}
		}

		public override int? HistoryInterval
		{
			get
			{
				// The interval is taken from the first present history attribute, member before
				// type. The base interval is used only when neither attribute exists.
				CodabixEntityHistoryAttribute attribute = memberHistoryAttribute;
				int? interval;
				if (attribute == null)
				{
					attribute = typeHistoryAttribute;
					if (attribute == null)
					{
						interval = base.HistoryInterval;
					}
					else
					{
						interval = new int?(attribute.Interval);
					}
				}
				else
				{
					interval = new int?(attribute.Interval);
				}
				return interval;
			}
		}

		public override CodabixNodeHistoryOptions HistoryOptions
		{
			get
			{
				CodabixEntityHistoryAttribute memberAttribute = memberHistoryAttribute;
				CodabixNodeHistoryOptions? options;
				if (memberAttribute == null)
				{
					CodabixEntityHistoryAttribute typeAttribute = typeHistoryAttribute;
					options = (typeAttribute != null ? new CodabixNodeHistoryOptions?(typeAttribute.Options) : null);
				}
				else
				{
					options = new CodabixNodeHistoryOptions?(memberAttribute.Options);
				}
				// Options is null only when neither history attribute exists. In that case the
				// base options are returned.
				CodabixNodeHistoryOptions? nullable = options;
				return (nullable.HasValue ? nullable.GetValueOrDefault() : base.HistoryOptions);
			}
		}

		public override double? HistoryResolution
		{
			get
			{
				// The resolution is picked the same way as HistoryInterval, and it is wrapped as a
				// nullable double.
				CodabixEntityHistoryAttribute attribute = memberHistoryAttribute;
				double? resolution;
				if (attribute == null)
				{
					attribute = typeHistoryAttribute;
					if (attribute == null)
					{
						resolution = base.HistoryResolution;
					}
					else
					{
						resolution = new double?(attribute.Resolution);
					}
				}
				else
				{
					resolution = new double?(attribute.Resolution);
				}
				return resolution;
			}
		}

		public override Guid Identifier
		{
			get
			{
				// An identifier attribute on the member wins over one on the type. With neither
				// present, the base identifier is used.
				CodabixEntityIdentifierAttribute attribute = memberIdentifierAttribute;
				Guid value;
				if (attribute == null)
				{
					attribute = typeIdentifierAttribute;
					if (attribute == null)
					{
						value = base.Identifier;
					}
					else
					{
						value = attribute.Value;
					}
				}
				else
				{
					value = attribute.Value;
				}
				return value;
			}
		}

		public override CodabixEntityKeyType KeyType
		{
			get
			{
				// KeyTypeValue is read as a nullable value. The first attribute that sets it wins,
				// and with no value on either attribute the result is Name, not a base value.
				return memberEntityAttribute?.KeyTypeValue ?? typeEntityAttribute?.KeyTypeValue ?? CodabixEntityKeyType.Name;
			}
		}

		string ICodabixEntityResourceContainer.Name
		{
			get
			{
				object name;
				// This resolves the resource name as member resources attribute, then type
				// resources attribute, then this schema's own Name. Only null falls through, so an
				// empty string from an attribute is returned as is.
				CodabixEntityResourcesAttribute memberAttribute = memberResourcesAttribute;
				if (memberAttribute == null)
				{
					name = null;
				}
				else
				{
					name = memberAttribute.Name;
				}
				if (name == null)
				{
					CodabixEntityResourcesAttribute typeAttribute = typeResourcesAttribute;
					if (typeAttribute == null)
					{
						name = null;
					}
					else
					{
						name = typeAttribute.Name;
					}
					if (name == null)
					{
						name = Name;
					}
				}
				return (string)name;
			}
		}

		public override CodabixNodeOperationAccess OperationAccess
		{
			get
			{
				CodabixNodeOperationAccess access;
				// The operation access comes from the first present attribute, member before type,
				// and falls back to the base.
				CodabixEntityOperationAccessAttribute attribute = memberOperationAccessAttribute;
				if (attribute == null)
				{
					attribute = typeOperationAccessAttribute;
					if (attribute == null)
					{
						access = base.OperationAccess;
					}
					else
					{
						access = attribute.Access;
					}
				}
				else
				{
					access = attribute.Access;
				}
				return access;
			}
		}

		public override int Order
		{
			get
			{
				int order;
				CodabixEntityAttribute attribute = memberEntityAttribute;
				if (attribute == null)
				{
					attribute = typeEntityAttribute;
					if (attribute == null)
					{
						order = base.Order;
					}
					else
					{
						order = attribute.Order;
					}
				}
				else
				{
					order = attribute.Order;
				}
				return order;
			}
		}

		string ICodabixEntityResourceContainer.Path
		{
			get
			{
				// The path comes from the GetPath extension on this schema.
				return this.GetPath();
			}
		}

		ICodabixEntityResourceContainer ICodabixEntityResourceContainer.Parent
		{
			get
			{
				// This is null when the owner is not itself a resource container.
				return Owner as ICodabixEntityResourceContainer;
			}
		}

		public override CodabixNodePropertyAccess ReadAccess
		{
			get
			{
				CodabixNodePropertyAccess access;
				// The read access follows the member, then type, then base order.
				CodabixEntityReadAccessAttribute attribute = memberReadAccessAttribute;
				if (attribute == null)
				{
					attribute = typeReadAccessAttribute;
					if (attribute == null)
					{
						access = base.ReadAccess;
					}
					else
					{
						access = attribute.Access;
					}
				}
				else
				{
					access = attribute.Access;
				}
				return access;
			}
		}

		public System.Type ReflectedType
		{
			get
			{
                // This is the type passed to the constructor, not the type that declares the
                // target member.
                return reflectedType;
			}
		}

		public System.Reflection.ICustomAttributeProvider Target
		{
			get
			{
				// This exposes the target member as an attribute provider.
				return targetMember;
			}
		}

		public override CodabixNodePropertyAccess WriteAccess
		{
			get
			{
				CodabixNodePropertyAccess access;
				// The write access follows the member, then type, then base order.
				CodabixEntityWriteAccessAttribute attribute = memberWriteAccessAttribute;
				if (attribute == null)
				{
					attribute = typeWriteAccessAttribute;
					if (attribute == null)
					{
						access = base.WriteAccess;
					}
					else
					{
						access = attribute.Access;
					}
				}
				else
				{
					access = attribute.Access;
				}
				return access;
			}
		}

		/// <summary>
		/// The type name and the entity type are computed while the base constructor's arguments
		/// are evaluated, before this body runs. GetTypeName therefore performs the null check on
		/// type before CodabixEntityType.GetType sees it.
		/// </summary>
		public CodabixEntityValueTypeMemberSchema(ICodabixEntitySchema owner, System.Type type, string name, MemberInfo target) : base(owner, GetTypeName(type), CodabixEntityType.GetType(target, type, null, type), name)
		{
			// The target is checked before any of the GetCustomAttribute calls below dereference
			// it.
			Guard.DenyNull(target, "target", false);
			targetMember = target;
			reflectedType = type;
			// GetCustomAttribute<T> returns null when the attribute is absent and throws if more
			// than one instance is found.
			memberEntityAttribute = targetMember.GetCustomAttribute<CodabixEntityAttribute>();
			memberBindingAttribute = targetMember.GetCustomAttribute<CodabixEntityBindingAttribute>();
			memberHistoryAttribute = targetMember.GetCustomAttribute<CodabixEntityHistoryAttribute>();
			memberIdentifierAttribute = targetMember.GetCustomAttribute<CodabixEntityIdentifierAttribute>();
			memberOperationAccessAttribute = targetMember.GetCustomAttribute<CodabixEntityOperationAccessAttribute>();
			memberResourcesAttribute = targetMember.GetCustomAttribute<CodabixEntityResourcesAttribute>();
			memberReadAccessAttribute = targetMember.GetCustomAttribute<CodabixEntityReadAccessAttribute>();
			memberWriteAccessAttribute = targetMember.GetCustomAttribute<CodabixEntityWriteAccessAttribute>();
			// The same eight attribute kinds are read from the declared type. The getters use
			// these when the member carries none.
			typeEntityAttribute = reflectedType.GetCustomAttribute<CodabixEntityAttribute>();
			typeBindingAttribute = reflectedType.GetCustomAttribute<CodabixEntityBindingAttribute>();
			typeHistoryAttribute = reflectedType.GetCustomAttribute<CodabixEntityHistoryAttribute>();
			typeIdentifierAttribute = reflectedType.GetCustomAttribute<CodabixEntityIdentifierAttribute>();
			typeOperationAccessAttribute = reflectedType.GetCustomAttribute<CodabixEntityOperationAccessAttribute>();
			typeResourcesAttribute = reflectedType.GetCustomAttribute<CodabixEntityResourcesAttribute>();
			typeReadAccessAttribute = reflectedType.GetCustomAttribute<CodabixEntityReadAccessAttribute>();
			typeWriteAccessAttribute = reflectedType.GetCustomAttribute<CodabixEntityWriteAccessAttribute>();
			// A DefaultValue set on the member's entity attribute takes priority. A null there is
			// treated the same as having no attribute.
			object defaultValue = memberEntityAttribute?.DefaultValue;
			if (defaultValue == null)
			{
				// For non-class types, Activator.CreateInstance yields the type's default. For
				// example, int gives a boxed 0. Nullable<int> gives null, which passes on to the
				// next fallback.
				defaultValue = (reflectedType.IsClass ? null : Activator.CreateInstance(reflectedType));
				if (defaultValue == null)
				{
					// When no default can be produced, the value the base constructor already set
					// is kept, and it is reassigned unchanged below.
					defaultValue = DefaultValue;
				}
			}
			DefaultValue = defaultValue;
		}

		/// <summary>
		/// This runs inside the base constructor call, so it is the first place where a null type
		/// is rejected.
		/// </summary>
		private static string GetTypeName(Type type)
		{
			Guard.DenyNull(type, "type", false);
			return type.Name;
		}

		/// <summary>
		/// This is a lazy iterator, so ResolveManager runs only when a caller enumerates. It yields
		/// zero, one or two managers.
		/// </summary>
		IEnumerable<ResourceManager> ICodabixEntityResourceContainer.GetManagers()
		{
			// The type-level manager is yielded before the member-level one.
			Type resourceType = typeResourcesAttribute?.Type;
			if (resourceType != null)
			{
				yield return ResourceResolver.ResolveManager(resourceType);
			}
			// The member's resources attribute contributes a second manager alongside the type's;
			// it does not replace it.
			resourceType = memberResourcesAttribute?.Type;
			if (resourceType != null)
			{
				yield return ResourceResolver.ResolveManager(resourceType);
			}
		}
	}
}
