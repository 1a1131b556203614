/*
 * Carries either a result or an error, and an outcome built without an error always has a non-null
 * result.
 */
#nullable enable
using System;
using System.Diagnostics.CodeAnalysis;

internal sealed partial class Outcome<T> : OperationResult
{
    [MaybeNull, AllowNull]
    private readonly T _result;

    public Outcome([AllowNull] T result, Exception? error = null)
        : base(error)
    {
        // A null result is accepted only when an error is given.
        if (error == null && result == null)
        {
            throw new ArgumentNullException(nameof(result));
        }

        _result = result;
    }

    public T GetValue()
    {
        ThrowForError();
        return _result;
    }
}
