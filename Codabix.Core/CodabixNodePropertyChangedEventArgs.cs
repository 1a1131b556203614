using System;

namespace Codabix
{
    /// <summary>
    /// Provides information about a changed property of a <see cref="ICodabixNode"/>.
    /// </summary>
    public class CodabixNodePropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The lock is only stored. This class never checks that it is valid or still held, so that
        /// rests with whoever raises the event.
        /// </summary>
        private readonly ICodabixNodeLock _NodeLock;
        private readonly CodabixNodeProperty _property;
        /// <summary>
        /// Both values are nullable and boxed when the property holds a value type; equal old and
        /// new values are not rejected.
        /// </summary>
        private readonly Object? _oldValue;
        private readonly Object? _newValue;

        /// <summary>
        /// Creates an instance of a <see cref="CodabixNodePropertyChangedEventArgs"/>.
        /// </summary>
        /// <param name="nodeLock">The valid node lock of the changed <see cref="ICodabixNode"/> object.</param>
        /// <param name="property">The changed property.</param>
        /// <param name="oldValue">The old value of the property before changed.</param>
        /// <param name="newValue">The new value of the property after changed.</param>
        public CodabixNodePropertyChangedEventArgs(ICodabixNodeLock nodeLock, CodabixNodeProperty property, Object? oldValue, Object? newValue)
        {
            // Arguments are stored without null checks.
            this._NodeLock = nodeLock;
            this._property = property;
            this._oldValue = oldValue;
            this._newValue = newValue;
        }

        /// <summary>
        /// Gets the node lock of the changed <see cref="ICodabixNode"/> object.
        /// </summary>
        public ICodabixNodeLock NodeLock
        {
            get { return _NodeLock; }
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
