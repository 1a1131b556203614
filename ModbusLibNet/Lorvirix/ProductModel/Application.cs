/*
 * Abstract base for a process's application object. Each constructor registers the instance under
 * the creating thread's managed id, and the first instance constructed becomes Root. The static
 * Company, Icon, Name, Path, Retailer and Version properties read from Root and return a default
 * when no instance exists yet. Run calls BeforeRun, then RunCore, whose result becomes the process
 * exit code, then AfterRun. Each instance also holds an extension store of named values, whose
 * keys default to the calling member's name.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Lorvirix.ProductModel;

namespace Lorvirix.ProductModel;

internal abstract class Application
{
    /// <summary>
    /// One instance per managed thread id; a second construction on the same thread throws
    /// InvalidOperationException.
    /// </summary>
    static readonly Dictionary<int, Application> applications = new();

    readonly Dictionary<string, object?> extensions;
    readonly string? productCompany;
    readonly object? productIcon;
    readonly string productName;
    readonly Version productVersion = null!;

    static private Application? root = null!;

    protected Application()
    {
        // Only the first instance ever constructed becomes Root; later instances leave it
        // unchanged.
        if (Root is null)
        {
            root = this;
        }

        var tid = Environment.CurrentManagedThreadId;

        if (applications.ContainsKey(tid))
        {
            throw new InvalidOperationException();
        }

        applications.Add(tid, this);

        extensions = new Dictionary<string, object?>();
    }

    public static string? Company
    {
        get
        {
            var application = Root;

            return application is null
                ? default!
                : application.ProductCompany;
        }
    }

    /// <summary>
    /// Returns the instance created on the calling thread, or null if none was; unlike Root, the
    /// answer depends on the calling thread.
    /// </summary>
    public static Application? Current
    {
        get
        {
            var tid = Environment.CurrentManagedThreadId;

            return applications.ContainsKey(tid) ? applications[tid] : null;
        }
    }

    public static object? Icon
    {
        get
        {
            var application = Root;

            return application is null
                ? default!
                : application.ProductIcon;
        }
    }

    public static string? Name
    {
        get
        {
            var application = Root;

            return application is null
                ? default!
                : application.ProductName;
        }
    }

    public static string? Path
    {
        get
        {
            var application = Root;

            return application is null
                ? default!
                : application.ExecutablePath?.TrimToNull();
        }
    }

    /// <summary>
    /// With no Root this yields the default value of Retailer.
    /// </summary>
    public static Retailer Retailer
    {
        get
        {
            var application = Root;

            return application is null
                ? default
                : application.ProductRetailer;
        }
    }

    public static Application? Root => root;

    public static Version? Version
    {
        get
        {
            var application = Root;

            return application is null
                ? default!
                : application.ProductVersion;
        }
    }

    /// <summary>
    /// Subclasses may override this; the static Path property reads it from Root.
    /// </summary>
    public virtual string ExecutablePath => Process.GetCurrentProcess().MainModule!.FileName;

    public virtual string? ProductCompany => productCompany;

    public virtual object? ProductIcon => productIcon;

    public virtual string ProductName => productName;

    public virtual Retailer ProductRetailer => Retailer.Lorvirix;

    public virtual Version ProductVersion => productVersion;

    /// <summary>
    /// Falls back to the current process's main module when there is no Root. Each element of
    /// arguments is passed as one separate argument, so callers do no quoting.
    /// </summary>
    public static Process Start(params string[] arguments)
    {
        var fileName = Path ?? Process.GetCurrentProcess().MainModule!.FileName;

        return Process.Start(fileName, (IEnumerable<string>)arguments);
    }

    /// <summary>
    /// Given no name, the key is the calling member's name, so a getter named Foo reads key "Foo".
    /// A missing key, or a value of another type, yields default(T).
    /// </summary>
    public T? GetExtension<T>([CallerMemberName] string name = "")
    {
        return extensions.TryGetValue(name, out var value) && value is T t ? t : default;
    }

    public void Exit() => ExitCore();

    /// <summary>
    /// The order is fixed: BeforeRun, then RunCore, whose return value is stored in
    /// Environment.ExitCode before AfterRun runs.
    /// </summary>
    public void Run()
    {
        BeforeRun();
        Environment.ExitCode = RunCore();
        AfterRun();
    }

    /// <summary>
    /// Replaces any existing value for the key. Because name comes first, a caller that relies on
    /// its own member name must pass the value by name, as in SetExtension(value: x).
    /// </summary>
    public void SetExtension<T>([CallerMemberName] string name = "", T? value = default)
    {
        if (extensions.ContainsKey(name))
        {
            extensions[name] = value;
        }
        else
        {
            extensions.Add(name, value);
        }
    }

    protected virtual void AfterRun()
    {
    }

    protected virtual void BeforeRun()
    {
    }

    protected virtual void ExitCore()
    {
    }

    protected abstract int RunCore();
}
