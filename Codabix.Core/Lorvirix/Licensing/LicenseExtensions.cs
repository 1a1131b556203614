using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Lorvirix.ProductModel;
using Lorvirix.Resources;
using static Lorvirix.Codabix.NativeMethods;



namespace Lorvirix.Licensing
{
    /// <summary>
    /// Represents a set of <see cref="Licensing.License"/> extensions.
    /// </summary>
    [Preserve]
    public static class LicenseExtensions
    {
        /// <summary>
        /// Evaluates whether the current license fulfills the requirements
        /// specified by the given <paramref name="validate"/> delegate.
        /// </summary>
        /// <param name="license"> The current <see cref="Licensing.License"/>. </param>
        /// <param name="validate"> A function that should return an exception. </param>
        [DebuggerHidden]
        public static void Audit(this License license, Func<License, Exception> validate)
        {
            Guard.DenyNull(license, nameof(license));
            Guard.DenyNull(validate, nameof(validate));

            Exception exception = validate(license);

            if (exception != null)
            {
                throw exception;
            }
        }


        /// <summary>
        /// Fails (using UI with thread) if the related application uses evaluation license instead of a commercial one.
        /// </summary>
        /// <param name="license"> The current <see cref="Licensing.License"/>. </param>
        [DebuggerHidden]
        public static void FailIfEvaluation(this License license)
        {
            Guard.DenyNull(license, nameof(license));

            if (license.IsEvaluation)
            {
                LicenseFail(license, LicenseExtensionsResources.EvaluationNote, LicenseExtensionsResources.EvaluationSolution);
            }
        }

        /// <summary>
        /// Fails (using UI with thread) if the related application uses expired license.
        /// </summary>
        /// <param name="license"> The current <see cref="Licensing.License"/>. </param>
        [DebuggerHidden]
        public static void FailIfExpired(this License license)
        {
            Guard.DenyNull(license, nameof(license));

            if (license.IsExpired)
            {
                LicenseFail(license, LicenseExtensionsResources.ExpiredNote, LicenseExtensionsResources.ExpiredSolution);
            }
        }

        /// <summary>
        /// Fails (using UI with thread) if the related application uses license with expired support.
        /// </summary>
        /// <param name="license"> The current <see cref="Licensing.License"/>. </param>
        [DebuggerHidden]
        public static void FailIfSupportExpired(this License license)
        {
            Guard.DenyNull(license, nameof(license));

            if (license.IsSupportExpired)
            {
                LicenseFail(license, LicenseExtensionsResources.SupportExpiredNote, LicenseExtensionsResources.SupportExpiredSolution);
            }
        }

        /// <summary>
        /// Fails (using UI with thread) if the current license is unlicensed.
        /// </summary>
        /// <param name="license"> The current <see cref="Licensing.License"/>. </param>
        [DebuggerHidden]
        public static void FailIfUnlicensed(this License license)
        {
            Guard.DenyNull(license, nameof(license));

            license.FailIfEvaluation();
            license.FailIfExpired();
            license.FailIfSupportExpired();
        }


        /// <summary>
        /// Reports a license failure on a separate thread if the related application uses evaluation license instead of a commercial one.
        /// </summary>
        /// <param name="license"> The current <see cref="Licensing.License"/>. </param>
        [DebuggerHidden]
        public static void ThrowIfEvaluation(this License license)
        {
            Guard.DenyNull(license, nameof(license));

            if (license.IsEvaluation)
            {
                LicenseFailMessage(license, LicenseExtensionsResources.EvaluationNote, LicenseExtensionsResources.EvaluationSolution);
            }
        }

        /// <summary>
        /// Reports a license failure on a separate thread if the related application uses expired license.
        /// </summary>
        /// <param name="license"> The current <see cref="Licensing.License"/>. </param>
        [DebuggerHidden]
        public static void ThrowIfExpired(this License license)
        {
            Guard.DenyNull(license, nameof(license));

            if (license.IsExpired)
            {
                LicenseFailMessage(license, LicenseExtensionsResources.ExpiredNote, LicenseExtensionsResources.ExpiredSolution);
            }
        }

        /// <summary>
        /// Reports a license failure on a separate thread if the related application uses license with expired support.
        /// </summary>
        /// <param name="license"> The current <see cref="Licensing.License"/>. </param>
        [DebuggerHidden]
        public static void ThrowIfSupportExpired(this License license)
        {
            Guard.DenyNull(license, nameof(license));

            if (license.IsSupportExpired)
            {
                LicenseFailMessage(license, LicenseExtensionsResources.SupportExpiredNote, LicenseExtensionsResources.SupportExpiredSolution);
            }
        }

        /// <summary>
        /// Reports a license failure on a separate thread if the related application is unlicensed.
        /// </summary>
        /// <param name="license"> The current <see cref="Licensing.License"/>. </param>
        [DebuggerHidden]
        public static void ThrowIfUnlicensed(this License license)
        {
            Guard.DenyNull(license, nameof(license));

            license.ThrowIfEvaluation();
            license.ThrowIfExpired();
            license.ThrowIfSupportExpired();
        }


        [DebuggerHidden]
        private static void LicenseFail(this License license, string note, string solution)
        {
            string title = string.Format(CultureInfo.InvariantCulture, LicenseExtensionsResources.Title, license.Name);
            string message = GetLicenseFailMessage(license, note, solution);

            var backgroundThread = new Thread(() =>
            {
                MessageBoxTimeout(title, message);
            });

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                backgroundThread.TrySetApartmentState(ApartmentState.STA);
            }

            backgroundThread.Start();
            backgroundThread.Join();
        }

        [DebuggerHidden]
        private static bool MessageBoxTimeout(string title, string message)
        {
            var options = default(MessageBoxOptions);
            bool isSuccessful = false;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                options = MessageBoxOptions.AbortRetryIgnore | MessageBoxOptions.IconWarning | MessageBoxOptions.SystemModal;

                MessageBoxResult result = MessageBox(IntPtr.Zero, message, title, options);
                NotifyMessageBoxResult(result);
            }

            return isSuccessful;
        }

        [DebuggerHidden]
        private static void NotifyMessageBoxResult(MessageBoxResult result)
        {
            switch (result)
            {
                case MessageBoxResult.Abort:
                    Environment.Exit(exitCode: 1);
                    break;

                case MessageBoxResult.Retry:
                    if (!Debugger.IsAttached)
                    {
                        Debugger.Launch();
                    }

                    Debugger.Break();
                    break;
            }
        }

        private static string GetLicenseFailMessage(License license, string note, string solution)
        {
            string contact = "support@vendor.example";
            string recipient = LicenseExtensionsResources.ContactByLorvirix;

            if (license.GetRetailer() == Retailer.Oem)
            {
                contact = "support@oem.example";
                recipient = LicenseExtensionsResources.ContactByOem;
            }

            string message = string.Format(CultureInfo.InvariantCulture, LicenseExtensionsResources.Message, note, string.Format(CultureInfo.InvariantCulture, solution, license.Name, contact), recipient);

            return message;
        }

        [DebuggerHidden]
        private static void LicenseFailMessage(this License license, string note, string solution)
        {
            string message = GetLicenseFailMessage(license, note, solution);
            string line = new string('-', 75);
            string uiMessage = Environment.NewLine + line + Environment.NewLine + message + Environment.NewLine + line + Environment.NewLine;

            var backgroundThread = new Thread(() =>
            {
                MessageBoxTimeout("@@@ FEHLER - LIZENZPROBLEM @@@", uiMessage);
            });

            backgroundThread.Start();
            backgroundThread.Join();
        }

        /// <summary>
        /// Gets the license code from the given <see cref="License"/> instance.
        /// </summary>
        /// <param name="license"> The current license. </param>
        /// <returns></returns>
        public static string GetLicenseCode(this License license)
        {
            Guard.DenyNull(license, nameof(license));

            var dataSource = license.DataSources.OfType<LicenseCode>().FirstOrDefault();
            var code = dataSource?.Value;

            return code;
        }

        /// <summary>
        /// Gets the evaluation license code from the given <see cref="License"/> instance.
        /// </summary>
        /// <param name="license"> The current license. </param>
        /// <returns></returns>
        public static string GetEvaluationLicenseCode(this License license)
        {
            Guard.DenyNull(license, nameof(license));

            var dataSource = license.DataSources.OfType<LicenseCode>().FirstOrDefault();
            var code = dataSource?.EvaluationValue;

            return code;
        }

        /// <summary>
        /// Sets the <paramref name="value"/> of the license code for the given <see cref="License"/> instance.
        /// </summary>
        /// <param name="license"> The current license. </param>
        /// <param name="value"> The new license code. </param>
        /// <exception cref="LicenseException">
        /// - Thrown when the <paramref name="value"/> does not match the license information.
        /// - Thrown when the license exceeded the number of supported instances.
        /// </exception>
        public static void SetLicenseCode(this License license, string value)
        {
            Guard.DenyNull(license, nameof(license));

            LicenseCode dataSource = license.DataSources.OfType<LicenseCode>().FirstOrDefault();

            if (string.IsNullOrEmpty(value))
            {
                dataSource.Reset();
            }
            else
            {
                if (string.Equals(dataSource.Value, value, StringComparison.Ordinal))
                {
                    dataSource.Refresh();
                }
                else
                {
                    var result = dataSource.Evaluate(value);

                    if (result == LicenseStatus.OK)
                    {
                        dataSource.Change(value);
                    }
                    else
                    {
                        dataSource = new LicenseCode(dataSource.ProductId, dataSource.ValidationKey, value);

                        var license2 = new License(dataSource);
                        var invalidResult = LicenseValidator.EvaluateStatus(license2);
                        string invalidMessage = LicenseValidator.GetMessage(license, invalidResult);

                        throw new LicenseException(type: typeof(Nullable), instance: null, message: invalidMessage);
                    }
                }
            }
        }
    }

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0"), DebuggerNonUserCode, Obfuscation(StripAfterObfuscation = false)]
    internal class LicenseExtensionsResources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager => resourceMan ?? (resourceMan = PackageResources.CreateManager<LicenseExtensionsResources>(PackageInfo.GetName(), "Codabix.Core.LicensingSystem.Licensing.LicenseExtensionsResources"));

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture { get => resourceCulture; set => resourceCulture = value; }

        internal static string ContactByOem => ResourceManager.GetString(nameof(ContactByOem), resourceCulture);

        internal static string ContactByLorvirix => ResourceManager.GetString(nameof(ContactByLorvirix), resourceCulture);

        internal static string EvaluationNote => ResourceManager.GetString(nameof(EvaluationNote), resourceCulture);

        internal static string EvaluationSolution => ResourceManager.GetString(nameof(EvaluationSolution), resourceCulture);

        internal static string ExpiredNote => ResourceManager.GetString(nameof(ExpiredNote), resourceCulture);

        internal static string ExpiredSolution => ResourceManager.GetString(nameof(ExpiredSolution), resourceCulture);

        internal static string Message => ResourceManager.GetString(nameof(Message), resourceCulture);

        internal static string SupportExpiredNote => ResourceManager.GetString(nameof(SupportExpiredNote), resourceCulture);

        internal static string SupportExpiredSolution => ResourceManager.GetString(nameof(SupportExpiredSolution), resourceCulture);

        internal static string Title => ResourceManager.GetString(nameof(Title), resourceCulture);
    }
}
