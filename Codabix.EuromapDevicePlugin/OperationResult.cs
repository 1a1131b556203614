/*
 * Result that wraps an optional exception. The shared Success instance holds null.
 */
using System;

internal partial class OperationResult
{
    private readonly Exception exception;

    public OperationResult(Exception exception = null) => this.exception = exception;

    private static readonly OperationResult Success = new OperationResult(null);
}
