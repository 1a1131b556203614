using System.Diagnostics;

namespace System.ComponentModel
{
    /// <summary>
    /// Provides data for the <see cref="INotifyPropertyChanging.PropertyChanging"/> event. Also propagates the source-object.
    /// </summary>
    public class PropertyChangingRecursiveEventArgs : PropertyChangingEventArgs
    {
        /// <summary>
        /// Contains the source-object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object source;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyChangingRecursiveEventArgs" /> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="propertyName">The name of the property that is changing.</param>
        public PropertyChangingRecursiveEventArgs(object source, string propertyName)
            : base(propertyName)
        {
            Lorvirix.Guard.DenyNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Gets an object or a collection containing the event-source.
        /// </summary>
        public object Source
        {
            get => this.source;
        }

        /// <summary>
        /// Creates a new instance of <see cref="PropertyChangingRecursiveEventArgs"/> from the specified arguments.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event data.</param>
        /// <returns>A new instance of <see cref="PropertyChangingRecursiveEventArgs"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="sender" /> or <paramref name="e" /> is <see langword="null" />.</exception>
        public static PropertyChangingRecursiveEventArgs From(object sender, PropertyChangingEventArgs e)
        {
            Lorvirix.Guard.DenyNull(sender, nameof(sender));
            Lorvirix.Guard.DenyNull(e, nameof(e));

            return new PropertyChangingRecursiveEventArgs(sender, e.PropertyName!);
        }
    }
}

namespace System.ComponentModel
{
    /// <summary>
    /// Represents the method that handles a property that is about to change on an object or on one of its descendants.
    /// </summary>
    public delegate void PropertyChangingRecursiveEventHandler(object sender, PropertyChangingRecursiveEventArgs e);

    /// <summary>
    /// Notifies listeners of property changes that are about to happen on an object and on its descendants.
    /// </summary>
    public interface INotifyPropertyChangingRecursive
    {
        event PropertyChangingRecursiveEventHandler PropertyChangingRecursive;
    }
}
