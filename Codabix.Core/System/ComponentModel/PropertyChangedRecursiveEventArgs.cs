using System.Diagnostics;

namespace System.ComponentModel
{
    /// <summary>
    /// Provides data for the <see cref="INotifyPropertyChanged.PropertyChanged"/> event. Also propagates the source-object.
    /// </summary>
    public class PropertyChangedRecursiveEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// Contains the source-object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object source;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyChangedRecursiveEventArgs" /> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="propertyName">The name of the property that changed.</param>
        public PropertyChangedRecursiveEventArgs(object source, string propertyName)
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
        /// Creates a new instance of <see cref="PropertyChangedRecursiveEventArgs"/> from the specified arguments.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event data.</param>
        /// <returns>A new instance of <see cref="PropertyChangedRecursiveEventArgs"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="sender" /> or <paramref name="e" /> is <see langword="null" />.</exception>
        public static PropertyChangedRecursiveEventArgs From(object sender, PropertyChangedEventArgs e)
        {
            Lorvirix.Guard.DenyNull(sender, nameof(sender));
            Lorvirix.Guard.DenyNull(e, nameof(e));

            return new PropertyChangedRecursiveEventArgs(sender, e.PropertyName!);
        }
    }
}

namespace System.ComponentModel
{
    /// <summary>
    /// Represents the method that handles a property change of an object or of one of its descendants.
    /// </summary>
    public delegate void PropertyChangedRecursiveEventHandler(object sender, PropertyChangedRecursiveEventArgs e);

    /// <summary>
    /// Notifies listeners of property changes of an object and of its descendants.
    /// </summary>
    public interface INotifyPropertyChangedRecursive
    {
        event PropertyChangedRecursiveEventHandler PropertyChangedRecursive;
    }
}
