namespace Codabix
{
    /// <summary>
    /// Describes the changed value of a <see cref="ICodabixNode"/>.
    /// </summary>
    public class CodabixNodeValueChange : CodabixNodeChange
    {
        private readonly CodabixNodeValue? _oldValue;
        private readonly CodabixNodeValue? _newValue;

        /// <summary>
        /// Creates an instance of <see cref="CodabixNodeValueChange"/>.
        /// </summary>
        /// <param name="node">The node whose value was changed.</param>
        /// <param name="oldValue">The value prior to the change.</param>
        /// <param name="newValue">The value after the change.</param>
        public CodabixNodeValueChange(ICodabixNode node, CodabixNodeValue? oldValue, CodabixNodeValue? newValue)
            : base(node, CodabixNodeChangeType.ValueChanged)
        {
            this._oldValue = oldValue;
            this._newValue = newValue;
        }

        /// <summary>
        /// Gets the value prior to the change.
        /// </summary>
        public CodabixNodeValue? OldValue => _oldValue;

        /// <summary>
        /// Gets the value after the change.
        /// </summary>
        public CodabixNodeValue? NewValue => _newValue;
    }
}
