using System;
using System.Diagnostics;

internal sealed partial class CallbackRegistration : IDisposable
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ProcessCallback callback;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private IntPtr hookId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private HookType hookType;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private HookProcedure hookProcedure;

    private CallbackRegistration(HookType hookType, ProcessCallback callback)
    {
        this.hookType = hookType;
        this.callback = callback;
        uint currentThreadId = ConsoleNative.ConsoleApi.GetCurrentThreadId();
        hookProcedure = new HookProcedure(HookCallback);
        hookId = UserNative.UserApi.SetWindowsHookEx(this.hookType, hookProcedure, IntPtr.Zero, currentThreadId);
    }

    ~CallbackRegistration()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
