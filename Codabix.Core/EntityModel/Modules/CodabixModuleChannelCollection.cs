using System.Diagnostics;

namespace Codabix.EntityModel.Modules
{
    /// <summary>
    /// Represents a strongly typed collection of entities.
    /// </summary>
    /// <typeparam name="T">The element type of the collection.</typeparam>
    [DebuggerDisplay("Count = {Count}")]
    [CodabixEntity(Name = "Channels", KeyType = CodabixEntityKeyType.Name, Description = "Defines the different channels associated with a module.")]
    public class CodabixModuleChannelCollection<T> : CodabixEntityObjectCollection<T>
        where T : CodabixModuleChannel
    {
        /// <summary>
        /// Removes the object at the specified <paramref name="index" /> from the list.
        /// </summary>
        /// <param name="index">The index of the element to remove.</param>
        protected override void RemoveItemAt(int index)
        {
            // Stop the channel while it is still reachable at this index; once the base removal
            // runs, the index no longer refers to it.
            this[index].Stop();

            base.RemoveItemAt(index);
        }
    }
}
