using System;

namespace Codabix
{
    /// <summary>
    /// Describes the changed value of a <see cref="ICodabixNode"/>.
    /// </summary>
    public class CodabixNodePropertyChange : CodabixNodeChange
    {
        private readonly CodabixNodeProperty _property;
        /// <summary>
        /// Values are held as object, so value types arrive boxed.
        /// </summary>
        private readonly Object? _oldValue;
        private readonly Object? _newValue;

        /// <summary>
        /// Creates an instance of <see cref="CodabixNodePropertyChange"/>.
        /// </summary>
        /// <param name="node">The changed node. This is the parent of the property that was changed.</param>
        /// <param name="property">The property of the changed node that was changed.</param>
        /// <param name="oldValue">The old property value.</param>
        /// <param name="newValue">The new property value.</param>
        public CodabixNodePropertyChange(
            ICodabixNode node,
            CodabixNodeProperty property, Object? oldValue, Object? newValue)
            : base(node, CodabixNodeChangeType.PropertyChanged)
        {
            // The change type is always PropertyChanged through the base call. The property and
            // both values are kept exactly as passed, with no check, so either value may be null
            // and old and new may even be equal.
            this._property = property;
            this._oldValue = oldValue;
            this._newValue = newValue;
        }

        /// <summary>
        /// Gets the changed property.
        /// </summary>
        public CodabixNodeProperty Property
        {
            get { return _property; }
        }

        /// <summary>
        /// Gets the old value prior to the change.
        /// </summary>
        public Object? OldValue
        {
            get { return _oldValue; }
        }

        /// <summary>
        /// Gets the new value <b>after</b> the change.
        /// </summary>
        public Object? NewValue
        {
            get { return _newValue; }
        }
    }
}
