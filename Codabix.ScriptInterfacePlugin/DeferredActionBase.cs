/*
 * Base for script-side actions that register themselves with the runtime when constructed and
 * leave fault handling to subclasses through HandleFaultAsync. ExceptionSuppressor forwards an
 * error to ReportErrorAsync and swallows any failure for which CanCatch returns true.
 */
using Jurassic;
using System;
using System.Threading.Tasks;
using Lorvirix;

internal abstract partial class DeferredActionBase
{
    private readonly ScriptRuntime runtime;

    private bool done;

    private (bool, Exception) outcome;

    private uint counter;

    protected abstract Task HandleFaultAsync(Exception exception);

    public DeferredActionBase(ScriptRuntime scriptRuntime)
    {
        runtime = scriptRuntime;
        scriptRuntime.RegisterDeferredAction(this);
    }

    private async Task<Undefined> RunHandlerAsync()
    {
        // Passes null as the exception, and returns Undefined.Value so the task yields a script
        // value.
        await HandleFaultAsync(null);
        return Undefined.Value;
    }

    private sealed class ExceptionSuppressor
    {
        public DeferredActionBase Owner;

        public Exception Error;

        public async Task SuppressAsync()
        {
            try
            {
                await Owner.ReportErrorAsync(Error);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
            }
        }
    }
}
