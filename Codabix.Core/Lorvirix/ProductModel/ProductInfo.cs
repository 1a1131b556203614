/*
 * Holds product details as plain settable properties. GetCurrent builds one with only Name and
 * Version filled from the entry assembly's attributes, leaving icon, license, partner, retailer
 * and URIs at their defaults for the caller to set.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Lorvirix.Licensing;

namespace Lorvirix.ProductModel {
    public class ProductInfo {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object icon;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private License license;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string partner;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Retailer retailer;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Uri retailerUri;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Uri uri;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Version version;

        /// <summary>
        /// Icon is the only virtual property; a subclass may override it to compute the value.
        /// </summary>
        public virtual object Icon {
            get { return this.icon; }
            set { this.icon = value; }
        }
        public License License {
            get { return this.license; }
            set { this.license = value; }
        }
        public string Name {
            get { return this.name; }
            set { this.name = value; }
        }
        public string Partner {
            get { return this.partner; }
            set { this.partner = value; }
        }
        public Retailer Retailer {
            get { return this.retailer; }
            set { this.retailer = value; }
        }
        public Uri RetailerUri {
            get { return this.retailerUri; }
            set { this.retailerUri = value; }
        }
        public Uri Uri {
            get { return this.uri; }
            set { this.uri = value; }
        }
        public Version Version {
            get { return this.version; }
            set { this.version = value; }
        }

        /// <summary>
        /// Reads the attributes on each call; nothing is cached.
        /// </summary>
        public static ProductInfo GetCurrent() {
            ProductInfo info = new ProductInfo();

            string productName = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyProductAttribute>()?.Product;

            // A missing product attribute leaves Name at its default of null.
            info.Name = productName ?? info.Name;

            AssemblyFileVersionAttribute fileVersion = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>();

            if (fileVersion != null && !string.IsNullOrEmpty(fileVersion.Version)) {
                info.Version = new Version(fileVersion.Version);
            }
            return info;
        }
    }
}
