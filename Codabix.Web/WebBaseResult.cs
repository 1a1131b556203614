using System;

namespace Codabix.Web;

/// <summary>
/// Base of what a command yields: a <see cref="WebResult"/> when it succeeded, a <see cref="WebError"/> when it failed.
/// </summary>
public abstract class WebBaseResult
{
    /// <summary>
    /// The result as the object of its derived type (see <see cref="WebBatchResponse.ResultObjects"/>).
    /// </summary>
    internal (object Result, Type Type) InternalDerived => (this, this.GetType());
}
