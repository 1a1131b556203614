using System;
using System.Diagnostics;

namespace Codabix.EntityModel
{
    /// <summary>
    /// Attribute to express the value type of a <see cref="ICodabixEntityParameter"/> or an <see cref="ICodabixEntityValueMember"/>
    /// in a custom entity using the <see cref="CodabixEntityActivationContext"/> class.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class                 | 
        AttributeTargets.Property               | 
        AttributeTargets.Parameter              | 
        AttributeTargets.ReturnValue,
             AllowMultiple = false,
             Inherited     = true)]
    public class CodabixEntityValueTypeAttribute : Attribute
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly            CodabixType                     _type;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly            ICodabixEntityValueTypeProvider? _typeProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityValueTypeAttribute"></see> class.
        /// </summary>
        /// <param name="type">
        /// The value type as <see cref="CodabixType"></see> or <see cref="ICodabixEntityValueTypeProvider"/>.
        /// </param>
        public CodabixEntityValueTypeAttribute(Type type)
        {
            // The provider check comes first, so a type that is both a provider and a CodabixType
            // is treated as a provider and TypeProvider is set.
            if (typeof(ICodabixEntityValueTypeProvider).IsAssignableFrom(type)) 
            {
            	// CreateInstance needs a public parameterless constructor and throws for abstract
            	// types. It runs each time reflection builds this attribute.
            	ICodabixEntityValueTypeProvider? provider   = Activator.CreateInstance(type) as ICodabixEntityValueTypeProvider;
                
                if (provider != null)
                {
                    _typeProvider  = provider;
                    // The type is read once here; later changes in the provider are not seen
                    // through Type.
                    _type          = provider.GetCodabixType();
                }
            }
            else if (typeof(CodabixType).IsAssignableFrom(type))
            {
                // A CodabixType subclass is used as an instance of itself, not mapped from a CLR
                // type.
                _type           = (Activator.CreateInstance(type) as CodabixType)!;
            }
            else _type          = CodabixType.GetType(type);
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityValueTypeAttribute"></see> class.
        /// </summary>
        /// <param name="typeCode">
        /// The value type as <see cref="CodabixTypeCode"></see>.
        /// </param>
        public CodabixEntityValueTypeAttribute(CodabixTypeCode typeCode)
        {
            _type            = CodabixType.GetType(typeCode, false);
        }
        
        /// <summary>
        /// Gets the expressed value type as <see cref="CodabixType"></see>.
        /// </summary>
        public CodabixType Type => _type;
        
        /// <summary>
        /// Gets the type provider for the expressed value type as <see cref="ICodabixEntityValueTypeProvider"/>.
        /// Only set if constructed with a type inheriting <see cref="ICodabixEntityValueTypeProvider"/>.
        /// </summary>
        public ICodabixEntityValueTypeProvider? TypeProvider => _typeProvider;
    }
}
