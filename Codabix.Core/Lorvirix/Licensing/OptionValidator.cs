/*
 * Checks that a license carries a set of required options, each a key with an optional expected
 * value that may nest dictionaries and arrays. Validate reduces all required pairs to one result
 * through the license-level Contains, which looks the key up in License.Options and passes both
 * values to the recursive value-level Contains. Dictionaries need every required key, arrays need
 * every required element somewhere in the license array, and scalars are compared after type
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lorvirix.ProductModel;



namespace Lorvirix.Licensing
{
    /// <summary>
    /// Validates a license option.
    /// </summary>
    [Preserve]
    public class OptionValidator : LicenseValidator
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly KeyValuePair<string, object>[] options;

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionValidator"/> class.
        /// </summary>
        /// <param name="transform">
        /// A delegate that transforms a validation result into a respective
        /// <see cref="System.Exception"/> instance.
        /// </param>
        /// <param name="options"> Licensed options to be evaluated. </param>
        public OptionValidator(LicenseValidationResultTransform transform, params KeyValuePair<string, object>[] options) : base(transform)
        {
            // Stored as passed; calling with no options gives an empty array, which Validate
            // treats as nothing to check.
            this.options = options;
        }

        /// <summary>
        /// Evaluates the status of the given <paramref name="license"/> using provided <see cref="options"/>.
        /// </summary>
        /// <param name="license">The license to be evaluated.</param>
        /// <returns></returns>
        public override LicenseValidationResult Validate(License license)
        {
            // Only the options decide the result here; the base EvaluateStatus is not consulted.
            if (this.options.Length == 0 || this.options.All(option => Contains(license, option)))
            {
                return LicenseValidationResult.Valid;
            }

            return LicenseValidationResult.OptionIsMissing;
        }

        private static bool Contains(License license, KeyValuePair<string, object> keyValuePair)
        {
            if (license.Options.TryGetValue(keyValuePair.Key, out object value))
            {
                // A null required value means the key being present is enough; otherwise the
                // stored value must match it structurally.
                return keyValuePair.Value != null ? Contains(value, keyValuePair.Value) : true;
            }

            return false;
        }

        private static bool Contains(object value, object pairValue)
        {   
            bool result = false;

            if (value is IReadOnlyDictionary<string, object> dictionary)
            {
                if (pairValue is IReadOnlyDictionary<string, object> pairDictionary)
                {
                    // Every required key must exist in the license dictionary and match
                    // recursively; the loop stops at the first miss, which makes the result false.
                    foreach (var pair in pairDictionary)
                    {
                        if (dictionary.TryGetValue(pair.Key, out object value2))
                        {
                            result = Contains(value2, pair.Value);
                        }
                        else
                        {
                            result = false;
                        }

                        if (result)
                        {
                            continue;
                        }

                        break;
                    }

                    return result;
                }
            }
            else if (value is object[] array)
            {
                if (pairValue is object[] pairArray)
                {
                    // Subset check that ignores order: license [1, 2, 3] with required [3, 1]
                    // gives true, while required [4] gives false as soon as that element finds no
                    // match.
                    for (int i = 0; i < pairArray.Length; i++)
                    {
                        bool contains = false;

                        object pairValue2 = pairArray[i];

                        for (int j = 0; j < array.Length; j++)
                        {
                            object licenseValue = array[j];

                            contains = Contains(licenseValue, pairValue2);

                            if (contains)
                            {
                                break;
                            }
                        }

                        result = contains;

                        if (result)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    return result;
                }
            }

            // Also reached when a dictionary or array is paired with a different kind of value.
            if (value != null && pairValue != null)
            {
                var type = Type.GetTypeCode(pairValue.GetType());

                // The license value is converted to the required value's type first, so a stored
                // "5" matches a required int 5; a required value of TypeCode.Object never matches,
                // and an unconvertible value makes Convert.ChangeType throw.
                if (type != TypeCode.Object)
                {
                    value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    result = object.Equals(value, pairValue);
                }
            }
            return result;
        }
    }
}
