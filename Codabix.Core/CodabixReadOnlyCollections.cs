using Codabix.Collections.Specialized;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Codabix
{
    public class CodabixNodeIdentifierReadOnlyCollection : ReadOnlyCollection<CodabixNodeIdentifier>
    {
        public CodabixNodeIdentifierReadOnlyCollection(IList<CodabixNodeIdentifier> list) : base(list)
        {
        }
    }

    public class CodabixUserReadOnlyCollection : CodabixReadOnlyKeyedCollection<long, ICodabixUser>
    {
        public CodabixUserReadOnlyCollection(CodabixUserCollection collection) : base(collection)
        {
        }
    }

    public class CodabixUserGroupReadOnlyCollection : CodabixReadOnlyKeyedCollection<long, ICodabixUserGroup>
    {
        public CodabixUserGroupReadOnlyCollection(CodabixUserGroupCollection collection) : base(collection)
        {
        }
    }

    public class CodabixTypeFieldReadOnlyCollection : ReadOnlyCollection<CodabixTypeField>
    {
        public CodabixTypeFieldReadOnlyCollection(IEnumerable<CodabixTypeField> items) : base(new List<CodabixTypeField>(items))
        {
        }
    }

    public class CodabixTypeValueReadOnlyCollection : ReadOnlyCollection<CodabixTypeValue>
    {
        public CodabixTypeValueReadOnlyCollection(IEnumerable<CodabixTypeValue> items) : base(new List<CodabixTypeValue>(items))
        {
        }
    }

    public class CodabixTypeValidatorReadOnlyCollection : ReadOnlyCollection<ICodabixTypeValidator>
    {
        public CodabixTypeValidatorReadOnlyCollection(IEnumerable<ICodabixTypeValidator> items) : base(new List<ICodabixTypeValidator>(items))
        {
        }
    }

    /// <summary>
    /// The context of an access level entered with <see cref="ICodabixNodeLock.EnterAccessLevel"/>; disposing it restores the previous level.
    /// </summary>
    public interface ICodabixNodeLockAccessLevelContext : System.IDisposable
    {
    }
}
