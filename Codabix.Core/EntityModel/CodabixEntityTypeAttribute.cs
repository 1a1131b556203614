/*
 * Marks a class, property, parameter or return value with the CLR type that
 * CodabixEntityType.GetType should use in place of the marked member or class itself. At most one
 * is allowed per target, it is inherited by derived classes, and its constructor rejects a null
 * type.
 */
using System;
using Lorvirix;

namespace Codabix.EntityModel
{
	[AttributeUsage(AttributeTargets.Class
					| AttributeTargets.Property
					| AttributeTargets.Parameter
					| AttributeTargets.ReturnValue,
					AllowMultiple = false,
					Inherited = true)]
	public class CodabixEntityTypeAttribute : global::System.Attribute
	{
		#region public constructors/destructors
		//============================================================
		// CodabixEntityTypeAttribute

		public CodabixEntityTypeAttribute(Type type)
		{
			Guard.DenyNull(type, nameof(type));

			p_type = type;
		}
		#endregion

		#region public properties
		//============================================================
		// Type

		public Type Type
		{
			get { return p_type; }
		}
		#endregion

		#region private data

		//============================================================
		// p_type

		private Type p_type;
		#endregion
	}
}
