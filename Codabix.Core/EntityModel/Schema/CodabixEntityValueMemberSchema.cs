using System;
using System.Diagnostics;

using Lorvirix;

namespace Codabix.EntityModel.Schema
{
    /// <summary>
    /// Represents a schema for a value member in a Codabix entity.
    /// </summary>
    public class CodabixEntityValueMemberSchema : CodabixEntityMemberSchema, ICodabixEntityValueMemberSchema
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object defaultValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityValueMemberSchema"/> class.
        /// </summary>
        /// <param name="owner">The owner entity schema.</param>
        /// <param name="signature">The signature of the member.</param>
        /// <param name="type">The type of the member.</param>
        /// <param name="name">The name of the member.</param>
        public CodabixEntityValueMemberSchema(ICodabixEntitySchema owner, string signature, CodabixEntityType type, string name) : base(owner, signature, type, name)
        {
            switch (type.NodeType)
            {
                case CodabixNodeType.Value:
                    {
                        var valueType = type.ValueType;
                        if (valueType != null)
                        {
                            var clrType = valueType.UnderlyingType;
                            if (valueType.IsArray)
                            {
                                this.DefaultValue = Array.CreateInstance(clrType.GetElementType(), 0);
                                break;
                            }
                            if (clrType == typeof(string))
                            {
                                this.DefaultValue = String.Empty;
                                break;
                            }
                            this.DefaultValue = Activator.CreateInstance(clrType);
                            break;
                        }
                        break;
                    }
                case CodabixNodeType.Directory:
                case CodabixNodeType.File:
                    {
                        var pathType = type.PathType;
                        if (pathType != null)
                        {
                            var clrType = pathType.UnderlyingType;
                            if (pathType.IsArray)
                            {
                                this.DefaultValue = Array.CreateInstance(clrType.GetElementType(), 0);
                                break;
                            }
                            if (clrType == typeof(string))
                            {
                                this.DefaultValue = String.Empty;
                                break;
                            }
                            this.DefaultValue = Activator.CreateInstance(clrType);
                            break;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityValueMemberSchema"/> class for values of a CLR type.
        /// </summary>
        public CodabixEntityValueMemberSchema(ICodabixEntitySchema owner, Type type, string name) : this(owner, GetSignature(type), type, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityValueMemberSchema"/> class for values of a CLR type.
        /// </summary>
        public CodabixEntityValueMemberSchema(ICodabixEntitySchema owner, string signature, Type type, string name) : this(owner, signature, CodabixEntityType.GetType(type, null, type), name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityValueMemberSchema"/> class named after its entity type.
        /// </summary>
        public CodabixEntityValueMemberSchema(ICodabixEntitySchema owner, CodabixEntityType type, string name) : this(owner, GetSignature(type), type, name)
        {
        }

        /// <summary>
        /// Gets the default value of the member.
        /// </summary>
        public object DefaultValue
        {
            get { return this.defaultValue; }
            protected set { this.defaultValue = value; }
        }

        /// <summary>
        /// Gets the type of the value member.
        /// </summary>
        public CodabixType ValueType
        {
            get { return this.Type.ValueType; }
        }

        /// <summary>
        /// Creates a new instance of the entity represented by the entity schema.
        /// </summary>
        /// <param name="identifier">The optional identifier for the entity.</param>
        /// <returns>The created entity instance.</returns>
        public override ICodabixEntity CreateEntity(Guid? identifier)
        {
            if (identifier.HasValue == false)
            {
                return new CodabixEntityValueMember(this);
            }
            return new CodabixEntityValueMember(this, identifier.Value);
        }

        private static string GetSignature(Type type)
        {
            Guard.DenyNull(type, @"type");

            return type.Name;
        }

        private static string GetSignature(CodabixEntityType type)
        {
            Guard.DenyNull(type, @"type");

            return type.Name;
        }

        /// <summary>
        /// Returns a string representation of the entity value member schema.
        /// </summary>
        /// <returns>A string representation of the entity value member schema.</returns>
        public override string ToString()
        {
            return $@"{this.Name} ({this.Signature} : {this.Type})";
        }
    }
}
