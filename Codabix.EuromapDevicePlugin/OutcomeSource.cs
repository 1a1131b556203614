#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

internal abstract partial class OutcomeSource<T> : BaseRequest
{
    public OutcomeSource(String command) : base(command)
    { }

    protected Outcome<T> CurrentOutcome
    {
        get => (Outcome<T>)GetResponse();
        set => SetResponse(value);
    }

    public Outcome<T> GetOutcome()
    {
        return CurrentOutcome;
    }
}
