using System;
using System.Diagnostics;

using Lorvirix;

namespace Codabix.EntityModel.Schema
{
    /// <summary>
    /// Represents a base class for Codabix entity schemas.
    /// </summary>
    public abstract class CodabixEntitySchema : ICodabixEntitySchema
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string signature;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixEntityType type;

        /// <summary>
        /// Creates a new instance of the entity represented by the entity schema.
        /// </summary>
        /// <param name="identifier">The optional identifier for the entity.</param>
        /// <returns>The created entity instance.</returns>
        public abstract ICodabixEntity CreateEntity(Guid? identifier);

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntitySchema"/> class.
        /// </summary>
        /// <param name="signature">The signature of the entity schema.</param>
        /// <param name="type">The type of the entity schema.</param>
        protected CodabixEntitySchema(string signature, CodabixEntityType type)
        {
            // A non-empty signature is required because Name, and through it Key and HasName, is
            // derived from it.
            Guard.DenyNull(type, @"type");
            Guard.DenyNullOrEmpty(signature, @"signature");

            // Signature and type are fixed here; Signature and Type are not virtual, so a derived
            // class cannot change what they return.
            this.signature = signature;
            this.type = type;
        }

        /// <summary>
        /// Gets the binding mode of the entity.
        /// </summary>
        public virtual CodabixEntityBindingMode BindingMode
        {
            get { return CodabixEntityBindingMode.Default; }
        }

        /// <summary>
        /// Gets the description of the entity.
        /// </summary>
        public virtual string Description
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the display name of the entity.
        /// </summary>
        public virtual string DisplayName
        {
            // DisplayName falls back to Name while HasDisplayName stays false, so a derived class
            // that supplies a real display name should override both.
            get { return this.Name; }
        }

        /// <summary>
        /// Gets a value indicating whether the entity has a description.
        /// </summary>
        public virtual bool HasDescription
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the entity has a display name.
        /// </summary>
        public virtual bool HasDisplayName
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the entity has a history interval.
        /// </summary>
        public virtual bool HasHistoryInterval
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the entity has history options.
        /// </summary>
        public virtual bool HasHistoryOptions
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the entity has a history resolution.
        /// </summary>
        public virtual bool HasHistoryResolution
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the entity has a name.
        /// </summary>
        public virtual bool HasName
        {
            // This is false for a signature made only of the removed parts; for example,
            // "Key_Type" gives an empty Name.
            get { return !String.IsNullOrEmpty(this.Name); }
        }

        /// <summary>
        /// Gets a value indicating whether the entity has operation access.
        /// </summary>
        public virtual bool HasOperationAccess
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the entity has read access.
        /// </summary>
        public virtual bool HasReadAccess
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the entity has write access.
        /// </summary>
        public virtual bool HasWriteAccess
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the history interval of the entity.
        /// </summary>
        public virtual int? HistoryInterval
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the history options of the entity.
        /// </summary>
        public virtual CodabixNodeHistoryOptions HistoryOptions
        {
            get
            {
                // Overriding only HistoryInterval is enough to turn on value-change and
                // subscription history. HasHistoryOptions still reports false unless it is
                // overridden too.
                if (this.HistoryInterval.HasValue)
                {
                    return CodabixNodeHistoryOptions.ValueChange | CodabixNodeHistoryOptions.Subscription;
                }
                return CodabixNodeHistoryOptions.Inactive;
            }
        }

        /// <summary>
        /// Gets the history resolution of the entity.
        /// </summary>
        public virtual double? HistoryResolution
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the identifier of the entity.
        /// </summary>
        public virtual Guid Identifier
        {
            get { return Guid.Empty; }
        }

        /// <summary>
        /// Gets the query identifier of the entity.
        /// </summary>
        public CodabixNodeQueryIdentifier Key
        {
            get
            {
                // With the default KeyType, the key is Identifier, which is Guid.Empty unless
                // overridden. Every schema left on both defaults therefore yields the same key.
                if (this.KeyType == CodabixEntityKeyType.Identifier)
                {
                    return (CodabixNodeQueryIdentifier)this.Identifier;
                }
                // A name key is only as distinct as Name, which can be empty.
                return (CodabixNodeQueryIdentifier)this.Name;
            }
        }

        /// <summary>
        /// Gets the key type of the entity.
        /// </summary>
        public virtual CodabixEntityKeyType KeyType
        {
            get { return CodabixEntityKeyType.Identifier; }
        }

        /// <summary>
        /// Gets the name of the entity.
        /// </summary>
        public virtual string Name
        {
            // Every ordinal, case-sensitive occurrence is removed, including inside words.
            // "Pressure_Type" gives "Pressure", and "HotKeyValue_Type" gives "HotValue".
            get { return this.Signature.Replace(@"_Type", string.Empty).Replace(@"Key", string.Empty); }
        }

        /// <summary>
        /// Gets the operation access of the entity.
        /// </summary>
        public virtual CodabixNodeOperationAccess OperationAccess
        {
            // The Has*Access flags default to true while the access values default to none. A
            // derived class granting access should override the flag and the value together.
            get { return CodabixEntity.NoOperationAccess; }
        }

        /// <summary>
        /// Gets the read access of the entity.
        /// </summary>
        public virtual CodabixNodePropertyAccess ReadAccess
        {
            get { return CodabixEntity.NoReadAccess; }
        }

        /// <summary>
        /// Gets the signature of the entity.
        /// </summary>
        public string Signature
        {
            get { return this.signature; }
        }

        /// <summary>
        /// Gets the type of the entity.
        /// </summary>
        public CodabixEntityType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// Gets the write access of the entity.
        /// </summary>
        public virtual CodabixNodePropertyAccess WriteAccess
        {
            get { return CodabixEntity.NoWriteAccess; }
        }

        /// <summary>
        /// Creates a new instance of the entity represented by the entity schema.
        /// </summary>
        /// <returns>The created entity instance.</returns>
        public ICodabixEntity CreateEntity()
        {
            // A null identifier leaves the choice of identifier to the overridden CreateEntity.
            Guid? identifier = default(Guid?);

            return this.CreateEntity(identifier);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // The result has the form "<Signature> : <Type>", using Type's own ToString.
            return $@"{this.Signature} : {this.Type}";
        }
    }
}
