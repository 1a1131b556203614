/*
 * Carries one named, typed argument of a node command, with an optional path and value. Name, type
 * and path are fixed at construction, while Value and Direction can be changed afterwards.
 */
namespace Codabix
{
    using System.Diagnostics;
    using Lorvirix;

    public class CodabixNodeArgument
    {
        /// <summary>
        /// No argument is checked for null.
        /// </summary>
        public CodabixNodeArgument(string name, CodabixType type, object? path = null, object? value = null)
        {
            this.name = name;
            this.type = type;
            this.path = path;
            this.value = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixType type;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object? path;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object? value;

        public string Name => this.name;
        /// <summary>
        /// The ordinal comparison is case-sensitive, so "Speed" does not match "speed".
        /// </summary>
        public bool IsName(string name) => string.Equals(this.name, name, System.StringComparison.Ordinal);
        public CodabixType Type => this.type;
        public object? Path => this.path;
        /// <summary>
        /// Whether the argument is an input or an output of the command.
        /// </summary>
        public CodabixNodeArgumentDirection Direction { get; set; }

        public object? Value
        {
            get
            {
                return this.value;
            }

            // The setter stores any object without checking it against Type.
            set
            {
                this.value = value;
            }
        }
    }
}
