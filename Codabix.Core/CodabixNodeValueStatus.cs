/*
 * Pairs a status code with optional text for a node value; equality and hashing use both parts, so
 * the same code with different text counts as different.
 */
namespace Codabix
{
    public enum CodabixNodeValueStatusCode
    {
        Good = 0x00000000,
        /// <summary>
        /// Bad sets only the sign bit, so unchecked is needed to fit 0x80000000 into the int range;
        /// its value is negative.
        /// </summary>
        Bad = unchecked((int)0x80000000),
        Unknown = 0x40000000,
        ok = Good,
    }
}

namespace Codabix
{
    /// <summary>
    /// The status of a node value: a status code and an optional text (e.g. the message of the error that made the value bad).
    /// </summary>
    public readonly struct CodabixNodeValueStatus : IEquatable<CodabixNodeValueStatus>
    {
        public CodabixNodeValueStatus(CodabixNodeValueStatusCode statusCode, string? statusText)
        {
            this.StatusCode = statusCode;
            this.StatusText = statusText;
        }

        public CodabixNodeValueStatusCode StatusCode { get; }

        public string? StatusText { get; }

        /// <summary>
        /// Only the exact Bad code counts; Unknown is not bad here.
        /// </summary>
        public bool IsBad() => this.StatusCode == CodabixNodeValueStatusCode.Bad;

        public bool Equals(CodabixNodeValueStatus other) => this.StatusCode == other.StatusCode && this.StatusText == other.StatusText;

        public override bool Equals(object? obj) => obj is CodabixNodeValueStatus other && this.Equals(other);

        public override int GetHashCode() => HashCode.Combine(this.StatusCode, this.StatusText);

        public static bool operator ==(CodabixNodeValueStatus left, CodabixNodeValueStatus right) => left.Equals(right);

        public static bool operator !=(CodabixNodeValueStatus left, CodabixNodeValueStatus right) => !left.Equals(right);

        /// <summary>
        /// Prints the code alone when there is no text, else e.g. "Bad: timeout".
        /// </summary>
        public override string ToString() => this.StatusText is null ? this.StatusCode.ToString() : this.StatusCode + ": " + this.StatusText;
    }
}
