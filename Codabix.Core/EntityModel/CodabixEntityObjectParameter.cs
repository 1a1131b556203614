/*
 * An object member that can belong to a method member as one of its parameters, holding its own
 * narrower parameter schema. The Method setter keeps both sides in step: it leaves the old
 * method's Parameters and joins the new one's, and the Contains checks keep the collection's own
 * calls back into this setter from adding or removing twice.
 */
using System;
using System.Diagnostics;
using Lorvirix;

namespace Codabix.EntityModel
{
    public class CodabixEntityObjectParameter: CodabixEntityObjectMember, ICodabixEntityObjectParameter
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Schema.ICodabixEntityObjectParameterSchema schema;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICodabixEntityMethodMember method;

        #endregion

        #region Constructors

        public CodabixEntityObjectParameter(Schema.ICodabixEntityObjectParameterSchema schema) : base(schema)
        { 
            this.schema = schema;
        }

        public CodabixEntityObjectParameter(Schema.ICodabixEntityObjectParameterSchema schema, Guid identifier) : base(schema, identifier)
        { 
            this.schema = schema;
        }

        #endregion

        #region Properties

        public virtual ICodabixEntityMethodMember Method
        {
            get
            {
                return method;
            }
            set
            {
                if (!ReferenceEquals(method, value))
                {
                    // When the collection removes this parameter and then sets Method to null,
                    // Contains is already false here, so Remove is not called again.
                    if (method != null && method.Parameters.Contains(this))
                        method.Parameters.Remove(this);

                    method = value;

                    if (method != null)
                    {
                        // When the collection inserts this parameter and sets Method, the
                        // ReferenceEquals check above ends the call, so Add runs only for a direct
                        // assignment.
                        if (!method.Parameters.Contains(this))
                            method.Parameters.Add(this);
                    }
                }
            }
        }        

        /// <summary>
        /// Exposes the same field through the parameter-schema interface.
        /// </summary>
        Schema.ICodabixEntityParameterSchema ICodabixEntityParameter.Schema => schema;

        public Schema.ICodabixEntityObjectParameterSchema Schema => schema;

        #endregion
    }
}
