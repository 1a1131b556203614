using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Lorvirix.ComponentModel;

internal abstract class ViewModel : Component,
    IDataErrorInfo,
    INotifyPropertyChanged,
    INotifyPropertyChanging
{
    private Dictionary<string, string> _errors;
    private ISynchronizeInvoke? _synchronizingObject;
    private PropertyChangedEventHandler? _PropertyChanged;
    private PropertyChangingEventHandler? _PropertyChanging;

    protected ViewModel() => _errors = new();

    public event PropertyChangedEventHandler? PropertyChanged
    {
        add
        {
            PropertyChangedEventHandler? inner;
            PropertyChangedEventHandler? combined;
            do
            {
                inner = _PropertyChanged;
                combined = (PropertyChangedEventHandler?)Delegate.Combine(inner, value);
            } while (Interlocked.CompareExchange(ref _PropertyChanged, combined, inner) != inner);
        }
        remove
        {
            PropertyChangedEventHandler? inner;
            PropertyChangedEventHandler? removed;
            do
            {
                inner = _PropertyChanged;
                removed = (PropertyChangedEventHandler?)Delegate.Remove(inner, value);
            } while (Interlocked.CompareExchange(ref _PropertyChanged, removed, inner) != inner);
        }
    }
    public event PropertyChangingEventHandler? PropertyChanging
    {
        add
        {
            PropertyChangingEventHandler? inner;
            PropertyChangingEventHandler? combined;
            do
            {
                inner = _PropertyChanging;
                combined = (PropertyChangingEventHandler?)Delegate.Combine(inner, value);
            } while (Interlocked.CompareExchange(ref _PropertyChanging, combined, inner) != inner);
        }
        remove
        {
            PropertyChangingEventHandler? inner;
            PropertyChangingEventHandler? removed;
            do
            {
                inner = _PropertyChanging;
                removed = (PropertyChangingEventHandler?)Delegate.Remove(inner, value);
            } while (Interlocked.CompareExchange(ref _PropertyChanging, removed, inner) != inner);
        }
    }
    string? IDataErrorInfo.Error
    {
        get
        {
            foreach (var error in _errors.Values)
                return error;

            return null;
        }
    }

    /// <summary>
    /// Get if this instance has any errors.
    /// </summary>
    [Browsable(false)]
    public virtual bool HasErrors => _errors.Count > 0;

    /// <summary>
    /// Get if this instance has no errors.
    /// </summary>
    [Browsable(false)]
    public bool IsValid => _errors.Count == 0;

    /// <summary>
    /// Get or set the object used to marshal event-handler calls that are issued when a property value changes.
    /// </summary>
    [Browsable(true)]
    [DefaultValue(null)]
    public ISynchronizeInvoke? SynchronizingObject
    {
        get => _synchronizingObject;
        set => _synchronizingObject = value;
    }

    string? IDataErrorInfo.this[string property] =>
        _errors.ContainsKey(property)
            ? _errors[property]
            : null;

    /// <summary>
    /// Clears the named error.
    /// </summary>
    /// <param name="propertyName">The name of the property with the error.</param>
    protected void ClearError(string propertyName) => SetError(propertyName, null);

    /// <summary>
    /// Clears all errors.
    /// </summary>
    protected void ClearErrors()
    {
        var errorsCount = _errors.Count;
        _errors.Clear();

        if (_errors.Count != errorsCount)
        {
            RaisePropertyChanged(nameof(HasErrors));
            RaisePropertyChanged(nameof(IsValid));
            RaisePropertyChanged(nameof(IDataErrorInfo.Error));
        }
    }

    /// <summary>
    /// Gets the named error.
    /// </summary>
    /// <param name="propertyName">The name of the property with the error.</param>
    /// <returns>The error if it exists, otherwise its null.</returns>
    protected string? GetError(string propertyName)
    {
        var me = this.StaticCast<IDataErrorInfo>();
        return me[propertyName];
    }

    /// <summary>
    /// Executes the specified method on the thread the synchronizing object was created on.
    /// </summary>
    protected void Invoke(Action method)
    {
        var synchronizingObject = _synchronizingObject;
        var invokeRequired = synchronizingObject is null
                ? false
                : synchronizingObject.InvokeRequired;

        if (invokeRequired)
        {
            _synchronizingObject!.Invoke(method, null);
        }
        else
        {
            method.Invoke();
        }
    }

    /// <summary>
    ///     Raises the <see cref="PropertyChanged" /> event. Use this method to trigger the INotifyPropertyChanged event.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        var inner = _PropertyChanged;
        if (inner != null)
        {
            Invoke(() => inner(this, e));
        }
    }

    /// <summary>
    ///     Raises the <see cref="PropertyChanging" /> event. Use this method to trigger the INotifyPropertyChanging event.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnPropertyChanging(PropertyChangingEventArgs e)
    {
        var inner = _PropertyChanging;
        if (inner != null)
        {
            Invoke(() => inner(this, e));
        }
    }

    /// <summary>
    ///     Raises the <see cref="PropertyChanged" /> event. Use this method to trigger the INotifyPropertyChanged event.
    /// </summary>
    /// <param name="propertyName">The name of the property.</param>
    protected void RaisePropertyChanged(string propertyName)
    {
        OnPropertyChanged(new(propertyName));
    }

    /// <summary>
    ///     Raises the <see cref="PropertyChanging" /> event. Use this method to trigger the INotifyPropertyChanging event.
    /// </summary>
    /// <param name="propertyName">The name of the property.</param>
    protected void RaisePropertyChanging(string propertyName)
    {
        OnPropertyChanging(new(propertyName));
    }

    /// <summary>
    /// Sets the named error.
    /// </summary>
    /// <param name="propertyName">The name of the property with the error.</param>
    /// <param name="format">The format string of the error.</param>
    /// <param name="args"></param>
    protected void SetError(string propertyName, string? format, params object?[] args)
    {
        var raise = false;

        if (!string.IsNullOrEmpty(format))
            format = format.Format(args);

        if (_errors.ContainsKey(propertyName))
        {
            if (string.IsNullOrEmpty(format))
                _errors.Remove(propertyName);
            else
                _errors[propertyName] = format;

            raise = true;
        }
        else if (!string.IsNullOrEmpty(format))
        {
            _errors.Add(propertyName, format);
            raise = true;
        }

        if (raise)
        {
            RaisePropertyChanged(nameof(HasErrors));
            RaisePropertyChanged(nameof(IsValid));
            RaisePropertyChanged(nameof(IDataErrorInfo.Error));
        }
    }
}
