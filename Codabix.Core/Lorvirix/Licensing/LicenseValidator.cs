using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using Lorvirix.ProductModel;



namespace Lorvirix.Licensing
{
    /// <summary>
    /// Validates a <see cref="Licensing.License"/>.
    /// </summary>
    [Preserve]
    public partial class LicenseValidator
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly LicenseValidationResultTransform transform;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly LicenseValidator defaultInstance;

        /// <summary>
        /// The shared default is built once, before Default is first read, so every caller of
        /// Default gets the same instance.
        /// </summary>
        static LicenseValidator()
        {
            defaultInstance = new LicenseValidator();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseValidator"/> class.
        /// </summary>
        /// <param name="transform"> The transform that transforms a validation result into the respective <see cref="System.Exception"/> to be thrown. </param>
        public LicenseValidator(LicenseValidationResultTransform transform) : this()
        {
            this.transform = transform;
        }

        /// <summary>
        /// Gets a default <see cref="LicenseValidator"/> instance.
        /// </summary>
        public static LicenseValidator Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Evaluates the status of a license and returns the respective <see cref="LicenseValidationResult"/>.
        /// </summary>
        /// <param name="license"> The license to be evaluated. </param>
        /// <returns></returns>
        public static LicenseValidationResult EvaluateStatus(License license)
        {
            Guard.DenyNull(license, nameof(license));

            // Checks run in priority order and only one result is returned. Support expiry wins
            // over expiry, and expiry wins over the status flags. For example, a license that is
            // both expired and support-expired reports IsSupportExpired.
            var result = LicenseValidationResult.Valid;

            if (license.IsSupportExpired)
            {
                result = LicenseValidationResult.IsSupportExpired;
            }
            else
            {
                if (license.IsExpired)
                {
                    // Evaluation licenses are told apart only once expired; an unexpired
                    // evaluation license is judged like any other.
                    if (license.IsEvaluation)
                    {
                        result = LicenseValidationResult.IsExpiredInEvaluation;
                    }
                    else
                    {
                        result = LicenseValidationResult.IsExpired;
                    }
                }
                else
                {
                    // Status flags are read only when the license is neither expired nor
                    // support-expired. When several flags are set, MachineCodeInvalid beats
                    // RuntimeExceeded, which beats InstancesExceeded. For example,
                    // MachineCodeInvalid | InstancesExceeded yields MachineCodeInvalid. Any other
                    // invalid combination falls back to Invalid.
                    if (!license.IsValid)
                    {
                        var status = license.Status;

                        if (status.HasFlag(LicenseStatus.MachineCodeInvalid))
                        {
                            result = LicenseValidationResult.MachineCodeInvalid;
                        }
                        else if (status.HasFlag(LicenseStatus.RuntimeExceeded))
                        {
                            result = LicenseValidationResult.RuntimeExceeded;
                        }
                        else if (status.HasFlag(LicenseStatus.InstancesExceeded))
                        {
                            result = LicenseValidationResult.InstancesExceeded;
                        }
                        else
                        {
                            result = LicenseValidationResult.Invalid;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the error message for the given <paramref name="result"/>.
        /// </summary>
        /// <param name="license">The license to be evaluated.</param>
        /// <param name="result">Defines the type of the message.</param>
        /// <returns></returns>
        public static string GetMessage(License license, LicenseValidationResult result)
        {
            // Invalid, Valid and any value not listed below all get this generic text.
            // FeatureIsMissing and OptionIsMissing never come from EvaluateStatus; they come from
            // derived validators such as OptionValidator.
            string message = LicenseValidatorResources.LicenseIsInvalid;

            if (result == LicenseValidationResult.IsExpired)
            {
                message = LicenseValidatorResources.LicenseIsExpired;
            }
            else if (result == LicenseValidationResult.IsExpiredInEvaluation)
            {
                message = LicenseValidatorResources.LicenseIsExpired_InEvaluation;
            }
            else if (result == LicenseValidationResult.IsSupportExpired)
            {
                message = LicenseValidatorResources.LicenseSupportIsExpired;
            }
            else if (result == LicenseValidationResult.MachineCodeInvalid)
            {
                message = LicenseValidatorResources.LicenseIsInvalid_MachineCodeInvalid;
            }
            else if (result == LicenseValidationResult.RuntimeExceeded)
            {
                message = LicenseValidatorResources.LicenseIsInvalid_RuntimeExceeded;
            }
            else if (result == LicenseValidationResult.InstancesExceeded)
            {
                message = LicenseValidatorResources.LicenseIsInvalid_InstancesExceeded;
            }
            else if (result == LicenseValidationResult.FeatureIsMissing)
            {
                message = LicenseValidatorResources.LicenseFeatureIsMissing;
            }
            else if (result == LicenseValidationResult.OptionIsMissing)
            {
                message = LicenseValidatorResources.LicenseOptionIsMissing;
            }

            // OEM licenses point users to the OEM's support address instead of the vendor's.
            string contact = "support@vendor.example";

            if (license.GetRetailer() == Retailer.Oem)
            {
                contact = "support@oem.example";
            }
            // Every message is formatted with the license name as argument 0 and the contact as
            // argument 1, using invariant culture.
            return string.Format(CultureInfo.InvariantCulture, message, license.Name, contact);
        }

        /// <summary>
        /// Transforms the given <paramref name="result"/> into a respective <see cref="System.Exception"/> instance.
        /// </summary>
        /// <param name="license">The license to be evaluated.</param>
        /// <param name="result"> The result to be transformed into an <see cref="System.Exception"/> instance. </param>
        /// <returns> The exception </returns>
        public virtual Exception ToException(License license, LicenseValidationResult result)
        {
            // A missing transform, or one that returns null, falls back to a LicenseException
            // carrying GetMessage's text, so this never returns null.
            var exception = this.transform?.Invoke(license, result);

            if (exception == null)
            {
                exception = new LicenseException(type: typeof(Nullable), instance: null, GetMessage(license, result));
            }

            return exception;
        }

        /// <summary>
        /// Evaluates the status of a license and returns the respective <see cref="LicenseValidationResult"/>.
        /// </summary>
        /// <param name="license"> The license to be evaluated. </param>
        /// <returns> The validataion result </returns>
        public virtual LicenseValidationResult Validate(License license)
        {
            // Overrides replace this check rather than extend it; OptionValidator does not call
            // it, so it checks options only.
            return EvaluateStatus(license);
        }
    }
}
