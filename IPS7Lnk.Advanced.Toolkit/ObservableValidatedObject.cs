/*
 * Base component that raises change events and records validation errors in a dictionary from
 * string to string. HasErrors and IsValid both read only that dictionary's count, so a new
 * instance is valid until an error is added. SynchronizingObject stores an ISynchronizeInvoke for
 * callers to read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

/// <summary>
/// A base class for components that report property changes and validation errors.
/// </summary>
internal abstract partial class ObservableValidatedObject : Component, IDataErrorInfo, INotifyPropertyChanged, INotifyPropertyChanging
{
    #region 私有字段

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Dictionary<string, string> errors;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ISynchronizeInvoke synchronizingObject;

    #endregion

    #region 构造函数

    protected ObservableValidatedObject()
    {
        // Starts empty, so IsValid is true and HasErrors is false for a new instance.
        errors = new Dictionary<string, string>();
    }

    #endregion

    #region 公开事件

    /// <summary>
    /// The field: target hides the compiler-generated backing delegate from debugger views.
    /// </summary>
    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public event PropertyChangedEventHandler PropertyChanged;

    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public event PropertyChangingEventHandler PropertyChanging;

    #endregion

    #region 公开属性

    [Browsable(false)]
    public virtual bool HasErrors
    {
        get
        {
            return errors.Count != 0;
        }
    }

    [Browsable(false)]
    public bool IsValid
    {
        get
        {
            return errors.Count == 0;
        }
    }

    [Browsable(true)]
    [DefaultValue((string)null)]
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

    #endregion
}
