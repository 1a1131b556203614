/*
 * A value member that also acts as a parameter of a method member, stored under the parameter
 * schema type. The Method setter keeps the method's Parameters collection in step with the Method
 * property. It removes this parameter from the previous method and adds it to the new one, with
 * Contains checks so it is never listed twice.
 */
using System;
using System.Diagnostics;
using Codabix.EntityModel.Schema;

namespace Codabix.EntityModel
{
    public class CodabixEntityValueParameter : CodabixEntityValueMember, ICodabixEntityValueParameter
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICodabixEntityMethodMember?                 _method;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICodabixEntityValueParameterSchema          _schema;

        public CodabixEntityValueParameter(ICodabixEntityValueParameterSchema schema) : base(schema, Guid.Empty)
        {
            _schema = schema;
        }
        
        public CodabixEntityValueParameter(ICodabixEntityValueParameterSchema schema, Guid identifier) : base(schema, identifier)
        {
            _schema = schema;
        }

        /// <inheritdoc cref="ICodabixEntityValueParameter.Method"/>
        public virtual ICodabixEntityMethodMember? Method
        {
            get => _method;
            set
            {
                // Assigning the current method again does nothing; assigning null only removes
                // this parameter from the previous method.
                if (_method != value)
                {
                    if (_method != null && _method.Parameters.Contains(this)) 
                    {
                        _method.Parameters.Remove(this);
                    }

                    _method = value;

                    if (_method != null)
                    {
                        if (_method.Parameters.Contains(this) == false) 
                        {
                            _method.Parameters.Add(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Explicit implementation so ICodabixEntityParameter callers see the same parameter schema
        /// that the hiding Schema property returns.
        /// </summary>
        ICodabixEntityParameterSchema ICodabixEntityParameter.Schema => _schema;

        /// <summary>
        /// Gets the schema object describing the properties of this object. The object cannot get
        /// modified through the schema object.
        /// </summary>
        public new ICodabixEntityValueParameterSchema Schema => _schema;
    }
}
