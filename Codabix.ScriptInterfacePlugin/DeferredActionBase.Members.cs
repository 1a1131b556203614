using System;
using System.Threading.Tasks;
using Jurassic.Library;

// A resource a script holds (a connection, a file): closed once, when the script closes it or stops; operations in
// progress set bits of ActiveMask, and a close requested meanwhile (pendingCompletion) completes when the last one ends.
internal abstract partial class DeferredActionBase
{
    public (bool, Exception) pendingCompletion;

    private ObjectInstance scriptObject;

    public uint ActiveMask { get; set; }

    public ScriptRuntime GetRuntime() => runtime;

    public bool IsDone() => done;

    public ObjectInstance GetScriptObject() => scriptObject;

    public void SetScriptObject(ObjectInstance value) => scriptObject = value;

    /// <summary>Marks an operation as started; only one operation of each kind may run at a time.</summary>
    public void Register(uint mask)
    {
        if (done)
        {
            throw new InvalidOperationException("The object has been closed.");
        }
        if ((ActiveMask & mask) != 0)
        {
            throw new InvalidOperationException("Another operation of this kind is still pending.");
        }
        counter++;
    }

    public virtual Task CloseAsync() => Task.CompletedTask;

    public async Task CompleteAsync(Exception exception)
    {
        if (done)
        {
            return;
        }
        done = true;
        outcome = (true, exception);
        runtime.UnregisterDeferredAction(this);
        try
        {
            await CloseAsync();
        }
        finally
        {
            await HandleFaultAsync(exception);
        }
    }

    public Task ReportErrorAsync(Exception exception) => CompleteAsync(exception);

    /// <summary>Closes the resource now, or when its operations in progress end.</summary>
    public void RequestClose(Exception exception)
    {
        if (ActiveMask != 0)
        {
            pendingCompletion = (true, exception);
            return;
        }
        var suppressor = new ExceptionSuppressor { Owner = this, Error = exception };
        runtime.GetSession().Run(suppressor.SuppressAsync);
    }

    /// <summary>The script stops: the resource is closed.</summary>
    public void Abandon() => RequestClose(null);

    public Task<Jurassic.Undefined> CloseByScriptAsync() => RunHandlerAsync();

    /// <summary>The script closes the resource: a promise that resolves when it is closed.</summary>
    public object CloseByScript() => runtime.CreatePromise(async () =>
    {
        await CompleteAsync(null);
        return Jurassic.Undefined.Value;
    });
}
