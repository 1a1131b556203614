/*
 * Gives the process one root application object and one instance per managed thread, and exposes
 * the root's product details statically. The first instance constructed becomes Root, and each
 * instance is registered under its constructing thread's id for Current. The static product
 * properties read the root's overridable members. Run calls BeforeRun, then RunCore, then
 * AfterRun, and stores RunCore's result as the process exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Lorvirix.ProductModel {
    public abstract class Application {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<string, object> extensions;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Dictionary<int, Application> applications = new Dictionary<int, Application>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Application application;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string productCompany;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object productIcon;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string productName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Version productVersion;

        protected Application() {
            if (Root == null) {
                SetRoot(this);
            }

            int key = Thread.CurrentThread.ManagedThreadId;

            // A thread may construct at most one instance; a second one on the same thread throws
            // before it is registered.
            if (applications.ContainsKey(key)) {
                throw new InvalidOperationException();
            }

            applications.Add(key, this);

            this.extensions = new Dictionary<string, object>();
        }

        public static string Company {
            get { return Root?.ProductCompany; }
        }
        public static Application Current {
            get {
                int key = Thread.CurrentThread.ManagedThreadId;
                return applications.ContainsKey(key) ? applications[key] : null;
            }
        }
        public static object Icon { 
            get { return Root?.ProductIcon; }
        }
        public static string Name {
            get { return Root?.ProductName; }
        }
        public static string Path {
            // Null when there is no root or when TrimToNull yields null, in which case Start falls
            // back to the process's main module.
            get { return Root?.ExecutablePath?.TrimToNull(); }
        }
        public static Retailer Retailer {
            get { return Root != null ? Root.ProductRetailer : default; }
        }
        [SuppressMessage("ReSharper", "ConstantNullCoalescingCondition")]
        public static Application Root {
            get { return application; }
        }
        public static Version Version {
            get { return Root?.ProductVersion; }
        }

        private static void SetRoot(Application value) {
            application = value;
        }

        public virtual string ExecutablePath {
            get { return Process.GetCurrentProcess().MainModule.FileName; }
        }
        public virtual string ProductCompany {
            get { return this.productCompany; }
        }
        public virtual object ProductIcon {
            get { return this.productIcon; }
        }
        public virtual string ProductName {
            get { return this.productName; }
        }
        public virtual Retailer ProductRetailer {
            get { return Retailer.Lorvirix; }
        }
        public virtual Version ProductVersion {
            get { return this.productVersion; }
        }

        public static System.Diagnostics.Process Start(params string[] arguments) {
            string fileName = Path ?? Process.GetCurrentProcess().MainModule.FileName;

            return System.Diagnostics.Process.Start(fileName, arguments);
        }

        /// <summary>
        /// The key defaults to the calling member's name, so a property getter reads the entry its
        /// setter wrote; returns default(T) when the key is missing or the stored object is not a
        /// T.
        /// </summary>
        public T GetExtension<T>([CallerMemberName] string extensionName = "") {
            if (this.extensions.TryGetValue(extensionName, out object extension) && extension is T typedExtension) {
                return typedExtension;
            }
            return default;
        }
        public void Exit() {
            this.ExitCore();
        }
        public void Run() {
            BeforeRun();

            // If RunCore throws, the exit code is left unchanged and AfterRun does not run.
            Environment.ExitCode = RunCore();

            AfterRun();
        }
        /// <summary>
        /// Adds or overwrites the entry. The name parameter comes first, so callers relying on the
        /// caller-name default must pass value as a named argument, e.g. SetExtension(value: x)
        /// inside a property setter.
        /// </summary>
        public void SetExtension<T>([CallerMemberName] string extensionName = "", T value = default) {
            if (this.extensions.ContainsKey(extensionName)) {
                this.extensions[extensionName] = value;
            }
            else {
                this.extensions.Add(extensionName, value);
            }
        }

        protected virtual void AfterRun() {
        }
        protected virtual void BeforeRun() {
        }
        protected virtual void ExitCore() {
        }
        protected abstract int RunCore();
    }
}
