/*
 * Takes the company, product name and file version from the entry assembly's metadata and falls
 * back to the base values. It also adds a license, which the static License property reads from
 * the root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Lorvirix.Licensing;
using Lorvirix.Reflection;

namespace Lorvirix.ProductModel {
    public abstract class ProductApplication : Application {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly AssemblyInfo assemblyInfo;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly License productLicense;

        protected ProductApplication() {
            // GetEntryAssembly is null when the process was started from unmanaged code, hence the
            // fallback; if both are null, assemblyInfo stays null.
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();

            if (assembly != null) {
                this.assemblyInfo = new AssemblyInfo(assembly);
            }
        }

        public static new ProductApplication Current {
            // Null when the instance registered for this thread is not a ProductApplication.
            get { return Application.Current as ProductApplication; }
        }
        public static License License {
            get {
                return (Root as ProductApplication)?.ProductLicense;
            }
        }

        public override string ExecutablePath {
            get {
                // When the base path comes back null, the full path of the assembly's Location is
                // used instead.
                string executablePath = base.ExecutablePath.TrimToNull();

                if (executablePath == null && this.assemblyInfo != null) {
                    executablePath = System.IO.Path.GetFullPath(this.assemblyInfo.Assembly.Location);
                }
                return executablePath;
            }
        }
        public override string ProductCompany {
            get { return this.assemblyInfo?.Company ?? base.ProductCompany; }
        }
        public virtual License ProductLicense {
            get { return this.productLicense; }
        }
        public override string ProductName {
            get { return this.assemblyInfo.Product ?? base.ProductName; }
        }
        public override Version ProductVersion {
            get { return this.assemblyInfo?.FileVersion ?? base.ProductVersion; }
        }
    }
}
