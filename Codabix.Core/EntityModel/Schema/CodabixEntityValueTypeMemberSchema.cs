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
	public class CodabixEntityValueTypeMemberSchema : CodabixEntityValueMemberSchema, ICodabixEntityReflectionSchema, ICodabixEntitySchema, ICodabixEntityResourceContainer
	{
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

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Type reflectedType;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private MemberInfo targetMember;

		public override CodabixEntityBindingMode BindingMode
		{
			get
			{
				CodabixEntityBindingAttribute cbxEntityBindingAttribute = memberBindingAttribute;
				CodabixEntityBindingMode mode;
				if (cbxEntityBindingAttribute == null)
				{
					cbxEntityBindingAttribute = typeBindingAttribute;
					if (cbxEntityBindingAttribute == null)
					{
						mode = base.BindingMode;
					}
					else
					{
						mode = cbxEntityBindingAttribute.Mode;
					}
				}
				else
				{
					mode = cbxEntityBindingAttribute.Mode;
				}
				return mode;
			}
		}

		public override string Description
		{
			get
			{
				object attributeDescription;
				string description = this.GetText("Description");
				if (description == null)
				{
					CodabixEntityAttribute cbxEntityAttribute = memberEntityAttribute;
					if (cbxEntityAttribute == null)
					{
						attributeDescription = null;
					}
					else
					{
						attributeDescription = cbxEntityAttribute.Description;
					}
					description = (string)attributeDescription;
					if (description == null)
					{
						CodabixEntityAttribute cbxEntityAttribute1 = typeEntityAttribute;
						if (cbxEntityAttribute1 == null)
						{
							attributeDescription = null;
						}
						else
						{
							attributeDescription = cbxEntityAttribute1.Description;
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
				string displayName = this.GetText();
				if (displayName == null)
				{
					CodabixEntityAttribute cbxEntityAttribute = memberEntityAttribute;
					if (cbxEntityAttribute == null)
					{
						attributeDisplayName = null;
					}
					else
					{
						attributeDisplayName = cbxEntityAttribute.DisplayName;
					}
					displayName = (string)attributeDisplayName;
					if (displayName == null)
					{
						CodabixEntityAttribute cbxEntityAttribute1 = typeEntityAttribute;
						if (cbxEntityAttribute1 == null)
						{
							attributeDisplayName = null;
						}
						else
						{
							attributeDisplayName = cbxEntityAttribute1.DisplayName;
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
				if (!string.IsNullOrEmpty(this.GetText("Description")))
				{
					return true;
				}
				CodabixEntityAttribute cbxEntityAttribute = memberEntityAttribute;
				if (cbxEntityAttribute == null)
				{
					attributeDescription = null;
				}
				else
				{
					attributeDescription = cbxEntityAttribute.Description;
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
				CodabixEntityAttribute cbxEntityAttribute = memberEntityAttribute;
				if (cbxEntityAttribute == null)
				{
					attributeDisplayName = null;
				}
				else
				{
					attributeDisplayName = cbxEntityAttribute.DisplayName;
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

		public override bool HasHistoryInterval
		{
			get
			{
				bool memberHasInterval;
				CodabixEntityHistoryAttribute cbxEntityHistoryAttribute = memberHistoryAttribute;
				if (cbxEntityHistoryAttribute == null)
				{
					memberHasInterval = false;
				}
				else
				{
					memberHasInterval = cbxEntityHistoryAttribute.HasInterval;
				}
				if (!memberHasInterval)
				{
					CodabixEntityHistoryAttribute cbxEntityHistoryAttribute1 = typeHistoryAttribute;
					if (cbxEntityHistoryAttribute1 == null)
					{
						return false;
					}
					return cbxEntityHistoryAttribute1.HasInterval;
				}
				return true;
			}
		}

		public override bool HasHistoryOptions
		{
			get
			{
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
				bool memberHasResolution;
				CodabixEntityHistoryAttribute cbxEntityHistoryAttribute = memberHistoryAttribute;
				if (cbxEntityHistoryAttribute == null)
				{
					memberHasResolution = false;
				}
				else
				{
					memberHasResolution = cbxEntityHistoryAttribute.HasResolution;
				}
				if (!memberHasResolution)
				{
					CodabixEntityHistoryAttribute cbxEntityHistoryAttribute1 = typeHistoryAttribute;
					if (cbxEntityHistoryAttribute1 == null)
					{
						return false;
					}
					return cbxEntityHistoryAttribute1.HasResolution;
				}
				return true;
			}
		}

		public override bool HasName
		{
			get
			{
				object name;
				CodabixEntityAttribute cbxEntityAttribute = memberEntityAttribute;
				if (cbxEntityAttribute == null)
				{
					name = null;
				}
				else
				{
					name = cbxEntityAttribute.Name;
				}
				if (string.IsNullOrEmpty((string)name))
				{
					CodabixEntityAttribute cbxEntityAttribute1 = typeEntityAttribute;
					if (cbxEntityAttribute1 == null)
					{
						name = null;
					}
					else
					{
						name = cbxEntityAttribute1.Name;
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
				CodabixEntityHistoryAttribute cbxEntityHistoryAttribute = memberHistoryAttribute;
				int? interval;
				if (cbxEntityHistoryAttribute == null)
				{
					cbxEntityHistoryAttribute = typeHistoryAttribute;
					if (cbxEntityHistoryAttribute == null)
					{
						interval = base.HistoryInterval;
					}
					else
					{
						interval = new int?(cbxEntityHistoryAttribute.Interval);
					}
				}
				else
				{
					interval = new int?(cbxEntityHistoryAttribute.Interval);
				}
				return interval;
			}
		}

		public override CodabixNodeHistoryOptions HistoryOptions
		{
			get
			{
				CodabixEntityHistoryAttribute cbxEntityHistoryAttribute = memberHistoryAttribute;
				CodabixNodeHistoryOptions? options;
				if (cbxEntityHistoryAttribute == null)
				{
					CodabixEntityHistoryAttribute cbxEntityHistoryAttribute1 = typeHistoryAttribute;
					options = (cbxEntityHistoryAttribute1 != null ? new CodabixNodeHistoryOptions?(cbxEntityHistoryAttribute1.Options) : null);
				}
				else
				{
					options = new CodabixNodeHistoryOptions?(cbxEntityHistoryAttribute.Options);
				}
				CodabixNodeHistoryOptions? nullable = options;
				return (nullable.HasValue ? nullable.GetValueOrDefault() : base.HistoryOptions);
			}
		}

		public override double? HistoryResolution
		{
			get
			{
				CodabixEntityHistoryAttribute cbxEntityHistoryAttribute = memberHistoryAttribute;
				double? resolution;
				if (cbxEntityHistoryAttribute == null)
				{
					cbxEntityHistoryAttribute = typeHistoryAttribute;
					if (cbxEntityHistoryAttribute == null)
					{
						resolution = base.HistoryResolution;
					}
					else
					{
						resolution = new double?(cbxEntityHistoryAttribute.Resolution);
					}
				}
				else
				{
					resolution = new double?(cbxEntityHistoryAttribute.Resolution);
				}
				return resolution;
			}
		}

		public override Guid Identifier
		{
			get
			{
				CodabixEntityIdentifierAttribute cbxEntityIdentifierAttribute = memberIdentifierAttribute;
				Guid value;
				if (cbxEntityIdentifierAttribute == null)
				{
					cbxEntityIdentifierAttribute = typeIdentifierAttribute;
					if (cbxEntityIdentifierAttribute == null)
					{
						value = base.Identifier;
					}
					else
					{
						value = cbxEntityIdentifierAttribute.Value;
					}
				}
				else
				{
					value = cbxEntityIdentifierAttribute.Value;
				}
				return value;
			}
		}

		public override CodabixEntityKeyType KeyType
		{
			get
			{
				return memberEntityAttribute?.KeyTypeValue ?? typeEntityAttribute?.KeyTypeValue ?? CodabixEntityKeyType.Name;
			}
		}

		string ICodabixEntityResourceContainer.Name
		{
			get
			{
				object name;
				CodabixEntityResourcesAttribute cbxEntityResourcesAttribute = memberResourcesAttribute;
				if (cbxEntityResourcesAttribute == null)
				{
					name = null;
				}
				else
				{
					name = cbxEntityResourcesAttribute.Name;
				}
				if (name == null)
				{
					CodabixEntityResourcesAttribute cbxEntityResourcesAttribute1 = typeResourcesAttribute;
					if (cbxEntityResourcesAttribute1 == null)
					{
						name = null;
					}
					else
					{
						name = cbxEntityResourcesAttribute1.Name;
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
				CodabixEntityOperationAccessAttribute cbxEntityOperationAccessAttribute = memberOperationAccessAttribute;
				if (cbxEntityOperationAccessAttribute == null)
				{
					cbxEntityOperationAccessAttribute = typeOperationAccessAttribute;
					if (cbxEntityOperationAccessAttribute == null)
					{
						access = base.OperationAccess;
					}
					else
					{
						access = cbxEntityOperationAccessAttribute.Access;
					}
				}
				else
				{
					access = cbxEntityOperationAccessAttribute.Access;
				}
				return access;
			}
		}

		public override int Order
		{
			get
			{
				int order;
				CodabixEntityAttribute cbxEntityAttribute = memberEntityAttribute;
				if (cbxEntityAttribute == null)
				{
					cbxEntityAttribute = typeEntityAttribute;
					if (cbxEntityAttribute == null)
					{
						order = base.Order;
					}
					else
					{
						order = cbxEntityAttribute.Order;
					}
				}
				else
				{
					order = cbxEntityAttribute.Order;
				}
				return order;
			}
		}

		string ICodabixEntityResourceContainer.Path
		{
			get
			{
				return this.GetPath();
			}
		}

		ICodabixEntityResourceContainer ICodabixEntityResourceContainer.Parent
		{
			get
			{
				return Owner as ICodabixEntityResourceContainer;
			}
		}

		public override CodabixNodePropertyAccess ReadAccess
		{
			get
			{
				CodabixNodePropertyAccess access;
				CodabixEntityReadAccessAttribute cbxEntityReadAccessAttribute = memberReadAccessAttribute;
				if (cbxEntityReadAccessAttribute == null)
				{
					cbxEntityReadAccessAttribute = typeReadAccessAttribute;
					if (cbxEntityReadAccessAttribute == null)
					{
						access = base.ReadAccess;
					}
					else
					{
						access = cbxEntityReadAccessAttribute.Access;
					}
				}
				else
				{
					access = cbxEntityReadAccessAttribute.Access;
				}
				return access;
			}
		}

		public System.Type ReflectedType
		{
			get
			{
                return reflectedType;
			}
		}

		public System.Reflection.ICustomAttributeProvider Target
		{
			get
			{
				return targetMember;
			}
		}

		public override CodabixNodePropertyAccess WriteAccess
		{
			get
			{
				CodabixNodePropertyAccess access;
				CodabixEntityWriteAccessAttribute cbxEntityWriteAccessAttribute = memberWriteAccessAttribute;
				if (cbxEntityWriteAccessAttribute == null)
				{
					cbxEntityWriteAccessAttribute = typeWriteAccessAttribute;
					if (cbxEntityWriteAccessAttribute == null)
					{
						access = base.WriteAccess;
					}
					else
					{
						access = cbxEntityWriteAccessAttribute.Access;
					}
				}
				else
				{
					access = cbxEntityWriteAccessAttribute.Access;
				}
				return access;
			}
		}

		public CodabixEntityValueTypeMemberSchema(ICodabixEntitySchema owner, System.Type type, string name, MemberInfo target) : base(owner, GetTypeName(type), CodabixEntityType.GetType(target, type, null, type), name)
		{
			Guard.DenyNull(target, "target", false);
			targetMember = target;
			reflectedType = type;
			memberEntityAttribute = targetMember.GetCustomAttribute<CodabixEntityAttribute>();
			memberBindingAttribute = targetMember.GetCustomAttribute<CodabixEntityBindingAttribute>();
			memberHistoryAttribute = targetMember.GetCustomAttribute<CodabixEntityHistoryAttribute>();
			memberIdentifierAttribute = targetMember.GetCustomAttribute<CodabixEntityIdentifierAttribute>();
			memberOperationAccessAttribute = targetMember.GetCustomAttribute<CodabixEntityOperationAccessAttribute>();
			memberResourcesAttribute = targetMember.GetCustomAttribute<CodabixEntityResourcesAttribute>();
			memberReadAccessAttribute = targetMember.GetCustomAttribute<CodabixEntityReadAccessAttribute>();
			memberWriteAccessAttribute = targetMember.GetCustomAttribute<CodabixEntityWriteAccessAttribute>();
			typeEntityAttribute = reflectedType.GetCustomAttribute<CodabixEntityAttribute>();
			typeBindingAttribute = reflectedType.GetCustomAttribute<CodabixEntityBindingAttribute>();
			typeHistoryAttribute = reflectedType.GetCustomAttribute<CodabixEntityHistoryAttribute>();
			typeIdentifierAttribute = reflectedType.GetCustomAttribute<CodabixEntityIdentifierAttribute>();
			typeOperationAccessAttribute = reflectedType.GetCustomAttribute<CodabixEntityOperationAccessAttribute>();
			typeResourcesAttribute = reflectedType.GetCustomAttribute<CodabixEntityResourcesAttribute>();
			typeReadAccessAttribute = reflectedType.GetCustomAttribute<CodabixEntityReadAccessAttribute>();
			typeWriteAccessAttribute = reflectedType.GetCustomAttribute<CodabixEntityWriteAccessAttribute>();
			object defaultValue = memberEntityAttribute?.DefaultValue;
			if (defaultValue == null)
			{
				defaultValue = (reflectedType.IsClass ? null : Activator.CreateInstance(reflectedType));
				if (defaultValue == null)
				{
					defaultValue = DefaultValue;
				}
			}
			DefaultValue = defaultValue;
		}

		private static string GetTypeName(Type type)
		{
			Guard.DenyNull(type, "type", false);
			return type.Name;
		}

		IEnumerable<ResourceManager> ICodabixEntityResourceContainer.GetManagers()
		{
			Type resourceType = typeResourcesAttribute?.Type;
			if (resourceType != null)
			{
				yield return ResourceResolver.ResolveManager(resourceType);
			}
			resourceType = memberResourcesAttribute?.Type;
			if (resourceType != null)
			{
				yield return ResourceResolver.ResolveManager(resourceType);
			}
		}
	}
}
