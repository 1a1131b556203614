/*
 * Stores user fields that each remember whether they were ever assigned, so an explicit null can
 * be told apart from a field left untouched. Each property pair reads one private OptionalValue:
 * the setter stores the value and marks it set, and the IsSet property reports that flag.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Codabix
{
    public class CodabixUserStructure
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private OptionalValue<string> firstName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private OptionalValue<string> lastName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private OptionalValue<string> loginName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private OptionalValue<string> loginEmail;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private OptionalValue<string> loginPhone;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private OptionalValue<string> loginPassword;
        /// <summary>
        /// The result of IsNormalized is discarded, so only its exceptions matter. With no null
        /// check here, assigning null throws NullReferenceException before anything is stored, and
        /// FirstNameIsSet stays unchanged. LastName works the same way.
        /// </summary>
        public string FirstName { [return: MaybeNull] get => this.firstName.GetValue(); set { value.IsNormalized(); firstName.SetValue(value); } }
        public bool FirstNameIsSet { get => this.firstName.IsSet(); }
        public string LastName { [return: MaybeNull] get => this.lastName.GetValue(); set { value.IsNormalized(); lastName.SetValue(value); } }
        public bool LastNameIsSet { get => this.lastName.IsSet(); }
        /// <summary>
        /// Unlike FirstName and LastName, the Login setters skip the check for null, so null is
        /// stored and the IsSet flag becomes true.
        /// </summary>
        public string LoginName { get => this.loginName.GetValue(); set { value?.IsNormalized(); loginName.SetValue(value); } }
        public bool LoginNameIsSet { get => this.loginName.IsSet(); }
        public string LoginEmail { get => this.loginEmail.GetValue(); set { value?.IsNormalized(); loginEmail.SetValue(value); } }
        public bool LoginEmailIsSet { get => this.loginEmail.IsSet(); }
        public string LoginPhone { get => this.loginPhone.GetValue(); set { value?.IsNormalized(); loginPhone.SetValue(value); } }
        public bool LoginPhoneIsSet { get => this.loginPhone.IsSet(); }
        public string LoginPassword { get => this.loginPassword.GetValue(); set { value?.IsNormalized(); loginPassword.SetValue(value); } }
        public bool LoginPasswordIsSet { get => this.loginPassword.IsSet(); }
        /// <summary>
        /// The backing fields are mutable struct fields, and SetValue changes them in place.
        /// Marking them readonly would make each call mutate a temporary copy and lose the update.
        /// </summary>
        private struct OptionalValue<T>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private bool isSet;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private T value;

            public bool IsSet() => this.isSet;

            [return: MaybeNull]
            public T GetValue() => this.value;

            public void SetValue(T value)
            {
                this.value = value;
                isSet = true;
            }

            public void Reset()
            {
                isSet = false;
                value = default(T);
            }
        }
    }
}
