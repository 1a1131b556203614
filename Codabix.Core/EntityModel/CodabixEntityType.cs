/*
 * Describes what kind of node an entity maps to (such as folder, directory, file or value),
 * together with optional path and value types and a display name. Instances come only from the
 * static GetType overloads. Each overload builds a new instance and then fills in the path and
 * value types. The reflection overload works out all of these from attributes on a member, then
 * from attributes on its declared CLR type, and finally from that CLR type itself.
 */
using System;
using System.Reflection;
using Lorvirix;
using Lorvirix.Reflection;

namespace Codabix.EntityModel
{
	/// <summary>
	/// Represents a Codabix entity type.
	/// </summary>
	public class CodabixEntityType
	{
		#region private constructors/destructors

		//============================================================ 
		// CodabixEntityType

		private CodabixEntityType(CodabixNodeType nodeType)
		{
			p_nodeType = nodeType;

			// Sets the default types: Directory gets a string path type, File gets a string path
			// and value type, Value gets a string value type, and any other node type gets
			// neither.
			switch (nodeType)
			{
				case CodabixNodeType.Directory:
					p_pathType = CodabixTypes.String;
					break;
				case CodabixNodeType.File:
					p_pathType = CodabixTypes.String;
					p_valueType = CodabixTypes.String;
					break;
				case CodabixNodeType.Value:
					p_valueType = CodabixTypes.String;
					break;
			}
		}
		#endregion

		#region public properties

		//============================================================ 
		// Name

		public string Name
		{
			// Falls back in order: explicit name, value type name, path type name, then the node
			// type's enum name; for example GetType(CodabixNodeType.Directory) is named after the
			// string path type.
			get { return p_name ?? p_valueType?.Name ?? PathType?.Name ?? Enum.GetName(NodeType); }
		}

		//============================================================ 
		// NodeType

		public CodabixNodeType NodeType
		{
			get { return p_nodeType; }
		}

		//============================================================ 
		// PathType

		public CodabixType PathType
		{
			get { return p_pathType; }
		}

		//============================================================ 
		// ValueType

		public CodabixType ValueType
		{
			// A value type provider, when set and returning a type, overrides the stored value
			// type.
			get { return (p_valueTypeProvider != null ? p_valueTypeProvider.GetCodabixType() : null) ?? p_valueType; }
		}
		#endregion

		#region public methods

		//============================================================
		// GetType

		public static CodabixEntityType GetType(Type nodeType)
		{
			return GetType(nodeType, null, null);
		}

		//............................................................
		public static CodabixEntityType GetType(Type nodeType, Type pathType)
		{
			return GetType(nodeType, pathType, null);
		}

		//............................................................
		public static CodabixEntityType GetType(Type nodeType, Type pathType, Type valueType)
		{
			Guard.DenyNull(nodeType, nameof(nodeType));

			// The CLR type is passed twice: first as the attribute source (Type implements
			// ICustomAttributeProvider), then as the type to fall back on.
			return GetType(nodeType, nodeType, pathType, valueType);
		}

		//............................................................
		public static CodabixEntityType GetType(CodabixNodeType nodeType)
		{
			// Always a new instance carrying only the constructor defaults.
			return new CodabixEntityType(nodeType);
		}

		//............................................................
		public static CodabixEntityType GetType(CodabixNodeType nodeType, CodabixType pathType)
		{
			CodabixEntityType entityType = GetType(nodeType);
			// A null path or value type leaves the constructor default in place rather than
			// clearing it.
			if (pathType != null)
			{
				entityType.p_pathType = pathType;
			}
			return entityType;
		}

		//............................................................
		public static CodabixEntityType GetType(CodabixNodeType nodeType, CodabixType pathType, CodabixType valueType)
		{
			CodabixEntityType entityType = GetType(nodeType, pathType);
			if (valueType != null)
			{
				entityType.p_valueType = valueType;
			}
			return entityType;
		}

		//............................................................
		public static CodabixEntityType GetType(ICustomAttributeProvider entity)
		{
			return GetType(entity, null);
		}

		//............................................................
		public static CodabixEntityType GetType(ICustomAttributeProvider entity, Type nodeType)
		{
			return GetType(entity, nodeType, null);
		}

		//............................................................
		public static CodabixEntityType GetType(ICustomAttributeProvider entity, Type nodeType, Type pathType)
		{
			return GetType(entity, nodeType, pathType, null);
		}

		//............................................................
		public static CodabixEntityType GetType(ICustomAttributeProvider entity, Type nodeType, Type pathType, Type valueType)
		{
			Guard.DenyNull(entity, nameof(entity));

			// An attribute on the member decides the type it is treated as; otherwise the type's
			// own attribute, and failing that the type itself, is used.
			Type declaringType = entity.GetAttribute<CodabixEntityTypeAttribute>()?.Type;

			if (declaringType == null)
			{
				declaringType = nodeType.GetAttribute<CodabixEntityTypeAttribute>()?.Type ?? nodeType;
			}
			// From here on nodeType means this resolved type, so every later attribute lookup and
			// the name use it.
			nodeType = declaringType;

			///////////////////////////////////////////////////////////////////
			// NodeType
			CodabixNodeType? objectType = entity.GetAttribute<CodabixEntityNodeTypeAttribute>()?.Type;

			CodabixEntityType type;
			if (objectType == null)
			{
				objectType = nodeType.GetAttribute<CodabixEntityNodeTypeAttribute>()?.Type;

				if (objectType == null)
				{
					// Without any node-type attribute, the kind is inferred: entities become
					// folders, DirectoryInfo a directory, FileInfo a file, and anything else a
					// value.
					if (typeof(ICodabixEntity).IsAssignableFrom(nodeType))
					{
						type = new CodabixEntityType(CodabixNodeType.Folder);
					}
					else if (nodeType == typeof(System.IO.DirectoryInfo))
					{
						type = new CodabixEntityType(CodabixNodeType.Directory);
					}
					else if (nodeType == typeof(System.IO.FileInfo))
					{
						type = new CodabixEntityType(CodabixNodeType.File);
					}
					else
					{
						type = new CodabixEntityType(CodabixNodeType.Value);
					}
				}
				else
				{
					type = new CodabixEntityType(objectType.Value);
				}
			}
			else
			{
				type = new CodabixEntityType(objectType.Value);
			}

			///////////////////////////////////////////////////////////////////
			// PathType
			CodabixType codabixType = entity.GetAttribute<CodabixEntityPathTypeAttribute>()?.Type;
			if (codabixType == null)
			{
				// The path type is taken from the member's attribute, then the type's attribute,
				// then the CLR pathType argument converted with CodabixType.GetType; if all are
				// null, the constructor default is kept.
				codabixType = nodeType.GetAttribute<CodabixEntityPathTypeAttribute>()?.Type ?? (pathType == null ? null : CodabixType.GetType(pathType));
			}
			if (codabixType != null)
			{
				type.p_pathType = codabixType;
			}
			///////////////////////////////////////////////////////////////////
			// ValueType
			if (type.NodeType == CodabixNodeType.Value)
			{
				// Only value nodes read value type attributes. Unlike the path type, the result
				// here replaces the constructor default even when it is null.
				CodabixEntityValueTypeAttribute valueTypeAttribute = entity.GetAttribute<CodabixEntityValueTypeAttribute>();
				CodabixEntityValueTypeAttribute nodeTypeValueTypeAttribute = nodeType.GetAttribute<CodabixEntityValueTypeAttribute>();
				type.p_valueType = valueTypeAttribute?.Type ?? nodeTypeValueTypeAttribute?.Type ?? (valueType == null ? null : CodabixType.GetType(valueType));
				type.p_valueTypeProvider = valueTypeAttribute?.TypeProvider ?? nodeTypeValueTypeAttribute?.TypeProvider;
			}
			// For example, an attribute-free property of type FileInfo gives a File node with
			// string path and value types, named "FileInfo".
			type.p_name = nodeType.Name;

			return type;
		}

		//============================================================
		// ToString

		public override string ToString()
		{
			// Built from the stored fields, so a type that comes only from a value type provider
			// does not appear here.
			string value = Enum.GetName(NodeType);

			if (p_pathType != null)
			{
				value = value + ", PathType = " + p_pathType?.Name + " ";
			}
			if (p_valueType != null)
			{
				value = value + ", ValueType = " + p_valueType?.Name + " ";
			}
			return value;
		}
		#endregion

		#region private data

		//============================================================
		// p_name

		private string p_name;

		//============================================================
		// p_pathType

		private CodabixType p_pathType;

		//============================================================
		// p_valueType

		private CodabixType p_valueType;

		//============================================================
		// p_valueTypeProvider

		private ICodabixEntityValueTypeProvider p_valueTypeProvider;

		//============================================================
		// p_nodeType

		private readonly CodabixNodeType p_nodeType;
		#endregion
	}
}
