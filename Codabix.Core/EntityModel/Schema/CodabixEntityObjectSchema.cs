using System.Collections.Generic;
using System.Linq;

namespace Codabix.EntityModel.Schema
{
    /// <summary>
    /// Represents the schema of codabix entity object
    /// </summary>
    public class CodabixEntityObjectSchema : CodabixEntitySchema, ICodabixEntityObjectSchema // Codabix::EntityModel::Schema::CodabixEntityObjectSchema
    {
        /// <summary>
        /// The members
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Collections.Generic.Dictionary<string, ICodabixEntityMemberSchema> members;

        /// <summary>
        /// Initializes a new instance of the CodabixEntityObjectSchema class
        /// </summary>
        /// <param name="signature">The schema signature</param>
        /// <param name="type">The schema type</param>
        /// <param name="members">The schema members</param>
        public CodabixEntityObjectSchema(string signature, CodabixEntityType type, System.Collections.Generic.IEnumerable<ICodabixEntityMemberSchema> members) : base(signature, type)
        {
            Lorvirix.Guard.DenyNull(members, "members", true
#if DEBUG
            );
#else
                );
#endif
            InitializeMembers(members);
        } // Codabix::EntityModel::Schema::CodabixEntityObjectSchema::CodabixEntityObjectSchema

        /// <summary>
        /// Initializes a new instance of the CodabixEntityObjectSchema class whose members are loaded on first use from <see cref="GetMembersCore"/>
        /// </summary>
        /// <param name="signature">The schema signature</param>
        /// <param name="type">The schema type</param>
        protected CodabixEntityObjectSchema(string signature, CodabixEntityType type) : base(signature, type)
        {
        }

        /// <summary>
        /// Creates codabix entity
        /// </summary>
        /// <param name="identifier">The code identifier</param>
        /// <returns>
        /// The object codabix entity.
        /// </returns>
        public override ICodabixEntity CreateEntity(System.Guid? identifier)
        {
            if (!identifier.HasValue)
            {
                return new CodabixEntityObject(this);
            } // if
            return new CodabixEntityObject(this, identifier.Value);
        } // Codabix::EntityModel::Schema::CodabixEntityObjectSchema::CreateEntity

        /// <summary>
        /// Gets a member with specified name
        /// </summary>
        /// <param name="name">The name of member</param>
        /// <returns>
        /// The member if found; otherwise null.
        /// </returns>
        public ICodabixEntityMemberSchema GetMember(string name)
        {
            if (members == null)
            {
                InitializeMembers(GetMembersCore());
            }

            if (members.ContainsKey(name))
            {
                return members[name];
            }
            else
            {
                return null;
            }
        } // Codabix::EntityModel::Schema::CodabixEntityObjectSchema::GetMember

        /// <summary>
        /// Gets all member
        /// </summary>
        /// <returns>
        /// The member array if any; otherwise empty.
        /// </returns>
        public ICodabixEntityMemberSchema[] GetMembers()
        {
            if (members == null)
            {
                InitializeMembers(GetMembersCore());
            }
            return members.Values.ToArray();
        } // Codabix::EntityModel::Schema::CodabixEntityObjectSchema::GetMembers

        /// <summary>
        /// Gets the members
        /// </summary>
        /// <returns>The members.</returns>
        protected virtual System.Collections.Generic.IEnumerable<ICodabixEntityMemberSchema> GetMembersCore()
        {
            yield break;
        } // Codabix::EntityModel::Schema::CodabixEntityObjectSchema::GetMembersCore

        /// <summary>
        /// Initializes the members
        /// </summary>
        /// <param name="members">The members in enumerable</param>
        private void InitializeMembers(System.Collections.Generic.IEnumerable<ICodabixEntityMemberSchema> members)
        {
            this.members = new System.Collections.Generic.Dictionary<string, ICodabixEntityMemberSchema>();
            List<ICodabixEntityMemberSchema> memberList = members.ToList();
            memberList.Sort((a, b) => a.Name.CompareTo(b.Name));
            for (int i = 0; i < memberList.Count; i++)
            {
                ICodabixEntityMemberSchema member = memberList[i];
                string name = member.Name;
                if (!this.members.ContainsKey(name))
                {
                    this.members.Add(name, member);
                }
            }
        } // Codabix::EntityModel::Schema::CodabixEntityObjectSchema::InitializeMembers
    }
} // Codabix::EntityModel::Schema
