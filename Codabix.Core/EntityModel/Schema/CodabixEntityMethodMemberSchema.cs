/*
 * Schema for a method member, with parameter schemas indexed by name. The public constructor loads
 * the parameters at once. The protected one defers loading until GetParameter or GetParameters is
 * first called, and those then take them from GetParametersCore, which yields none unless
 * overridden. Loading sorts the parameters by Order and keeps only the first of each name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Codabix.EntityModel.Schema
{
    public class CodabixEntityMethodMemberSchema : CodabixEntityMemberSchema, ICodabixEntityMethodMemberSchema
    {
        /// <summary>
        /// Null until the first load, and the lazy getters use that null as their "not yet loaded"
        /// check.
        /// </summary>
        private Dictionary<string, ICodabixEntityParameterSchema> parameters;

        public CodabixEntityMethodMemberSchema(ICodabixEntityObjectSchema owner, string signature, string name, IEnumerable<ICodabixEntityParameterSchema> parameters) : base(owner, signature, CodabixEntityType.GetType(CodabixNodeType.Method), name)
        {
            Lorvirix.Guard.DenyNull(parameters, nameof(parameters), true);

            LoadParameters(parameters);
        }

        /// <summary>
        /// Creates a method schema whose parameters are loaded on first use from <see cref="GetParametersCore"/>.
        /// </summary>
        protected CodabixEntityMethodMemberSchema(ICodabixEntityObjectSchema owner, string signature, string name) : base(owner, signature, CodabixEntityType.GetType(CodabixNodeType.Method), name)
        {
        }

        public override ICodabixEntity CreateEntity(Guid? identifier)
        {
            // With no identifier, the entity is built by the constructor that takes only the
            // schema.
            return (identifier != null) ? new CodabixEntityMethodMember(this, identifier.Value) : new CodabixEntityMethodMember(this);
        }

        public ICodabixEntityParameterSchema GetParameter(string name)
        {
            if (parameters == null)
            {
                LoadParameters(GetParametersCore());
            }

            // A name that is not present gives null rather than an exception.
            return parameters.ContainsKey(name) ? parameters[name] : null;
        }

        public ICodabixEntityParameterSchema[] GetParameters()
        {
            if (parameters == null)
            {
                LoadParameters(GetParametersCore());
            }

            // Each call returns a new array, so callers can change it without affecting the stored
            // parameters.
            return parameters.Values.ToArray();
        }

        protected virtual IEnumerable<ICodabixEntityParameterSchema> GetParametersCore()
        {
            yield break;
        }

        private void LoadParameters(IEnumerable<ICodabixEntityParameterSchema> parameters)
        {
            // A new dictionary is built on every load, so any earlier contents are discarded.
            this.parameters = new Dictionary<string, ICodabixEntityParameterSchema>();

            // sorted by order
            List<ICodabixEntityParameterSchema> result = parameters.ToList();
            result.Sort((param1, param2) =>
            {
                // Sorts ascending by subtraction. For orders 3 and 1 this gives 2, so the
                // parameter with order 1 comes first. List.Sort is unstable, so parameters with
                // equal orders may change places.
                return param1.Order - param2.Order;
            });

            for (int i = 0; i < result.Count; i++)
            {
                ICodabixEntityParameterSchema value = result[i];
                string name = value.Name;

                // For duplicate names, the first one in sorted order is kept and later ones are
                // dropped without an error.
                if (!this.parameters.ContainsKey(name))
                {
                    this.parameters.Add(name, value);
                }
            }
        }
    }
}
