using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Lorvirix;

namespace Lorvirix.ComponentModel
{
    /// <summary>
    /// Implements the mechanism to notify clients that a property value has changed.
    /// </summary>
    public abstract class ViewModel : Component, IDataErrorInfo, INotifyPropertyChanging, INotifyPropertyChanged
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<string, string> errors;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ISynchronizeInvoke synchronizingObject;


        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModel"/> class.
        /// </summary>
        protected ViewModel()
        {
            errors = new Dictionary<string, string>();
        }


        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when a property value is changing.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        [Browsable(false)]
        string IDataErrorInfo.Error
        {
            get
            {
                string error = null;

                foreach (string valueError in errors.Values)
                {
                    error = valueError;
                    break;
                }

                return error;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has errors.
        /// </summary>
        [Browsable(false)]
        public virtual bool HasErrors => errors.Count > 0;

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        [Browsable(false)]
        public bool IsValid => errors.Count == 0;

        /// <summary>
        /// Gets or sets the object used to marshal event-handler calls that are issued when
        /// a property value has changed.
        /// </summary>
        /// <returns>The <see cref="ISynchronizeInvoke"/> object used to marshal event-handler calls that are issued when a property value has changed. The default is <see langword="null"/>.</returns>
        [DefaultValue(null)]
        [Browsable(true)]
        public ISynchronizeInvoke SynchronizingObject
        {
            get
            {
                return synchronizingObject;
            }
            set
            {
                synchronizingObject = value;
            }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                if (errors.ContainsKey(columnName))
                {
                    return errors[columnName];
                }

                return null;
            }
        }


        /// <summary>
        /// Clears an error.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void ClearError(string propertyName)
        {
            SetError(propertyName, null);
        }

        /// <summary>
        /// Clears the errors.
        /// </summary>
        protected void ClearErrors()
        {
            int errorCount = errors.Count;

            errors.Clear();

            if (errors.Count != errorCount)
            {
                RaisePropertyChanged(nameof(HasErrors));
                RaisePropertyChanged(nameof(IsValid));
                RaisePropertyChanged(nameof(IDataErrorInfo.Error));
            }
        }

        /// <summary>
        /// Gets the error.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected string GetError(string propertyName)
        {
            return this.StaticCast<IDataErrorInfo>()[propertyName];
        }

        /// <summary>
        /// Invokes the specified action within its associated <see cref="SynchronizingObject"/>.
        /// </summary>
        /// <param name="action">The action.</param>
        protected void Invoke(Action action)
        {
            if (synchronizingObject?.InvokeRequired is true)
            {
                synchronizingObject.Invoke(action, null);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var propertyChangedEvent = this.PropertyChanged;

            if (propertyChangedEvent is not null)
            {
                Invoke(() => propertyChangedEvent.Invoke(this, e));
            }
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanging"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PropertyChangingEventArgs"/> instance containing the event data.</param>
        protected virtual void OnPropertyChanging(PropertyChangingEventArgs e)
        {
            var propertyChangingEvent = this.PropertyChanging;


            if (propertyChangingEvent != null)
            {
                Invoke(() => propertyChangingEvent.Invoke(this, e));
            }
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event for the provided property.
        /// </summary>
        /// <param name="propertyName">The name of the property that has been changed.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanging"/> event for the provided property.
        /// </summary>
        /// <param name="propertyName">The name of the property that is going to be changed.</param>
        protected void RaisePropertyChanging(string propertyName)
        {
            OnPropertyChanging(new PropertyChangingEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the error.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="error">The error.</param>
        /// <param name="args">The arguments to format the property name error.</param>
        protected void SetError(string propertyName, string error, params object[] args)
        {
            bool isChanged = false;

            if (!string.IsNullOrEmpty(error))
            {
                error = error.Format(args);
            }

            if (errors.ContainsKey(propertyName))
            {
                if (string.IsNullOrEmpty(error))
                {
                    errors.Remove(propertyName);
                }
                else
                {
                    errors[propertyName] = error;
                }

                isChanged = true;
            }
            else if (!string.IsNullOrEmpty(error))
            {
                errors.Add(propertyName, error);
                isChanged = true;
            }

            if (isChanged)
            {
                RaisePropertyChanged(nameof(HasErrors));
                RaisePropertyChanged(nameof(IsValid));
                RaisePropertyChanged(nameof(IDataErrorInfo.Error));
            }
        }
    }
}
