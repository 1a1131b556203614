using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Codabix
{

    /// <summary>
    /// Provides context and state information while executing a command node.
    /// </summary>
    public class CodabixNodeCommandContext
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixNode _node;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyList<CodabixNodeArgument> _inputArguments;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyList<CodabixNodeArgument> _outputArguments;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _continue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Exception _exception;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _handled;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object _tag;

        /// <summary>
        /// Initializes a new instance of the <c><see cref="CodabixNodeCommandContext"/></c> class.
        /// </summary>
        /// <param name="node">The associated <c><see cref="ICodabixNode"/></c> of command.</param>
        /// <param name="inputArguments">The input arguments for the command.</param>
        /// <param name="outputArguments">The output arguments for the command.</param>
        public CodabixNodeCommandContext( ICodabixNode node,
            IReadOnlyList<CodabixNodeArgument> inputArguments, IReadOnlyList<CodabixNodeArgument> outputArguments )
        {
            _node = node;
            _inputArguments = inputArguments;
            _outputArguments = outputArguments;
        }

        /// <summary>
        /// Gets the associated <c><see cref="ICodabixNode"/></c> of command.
        /// </summary>
        public ICodabixNode Node => _node;

        /// <summary>
        /// Gets the input arguments for the command.
        /// </summary>
        public IReadOnlyList<CodabixNodeArgument> InputArguments => _inputArguments;

        /// <summary>
        /// Gets the output arguments for the command.
        /// </summary>
        public IReadOnlyList<CodabixNodeArgument> OutputArguments => _outputArguments;

        /// <summary>
        /// Gets or sets whether further command nodes should be executed after this node is called.
        /// </summary>
        public bool Continue { get => _continue; set => _continue = value; }

        /// <summary>
        /// Gets or sets a possible <c><see cref="Exception"/></c> that was thrown while executing the command.
        /// </summary>
        public Exception Exception { get => _exception; set => _exception = value; }

        /// <summary>
        /// Gets or sets whether the command node has been handled, which prevents the exception from getting thrown.
        /// </summary>
        public bool Handled { get => _handled; set => _handled = value; }

        /// <summary>
        /// Gets or sets a context object used to execute the current command, specific to the command node type.
        /// </summary>
        public object Tag { get => _tag; set => _tag = value; }

        /// <summary>
        /// The value of the node that <paramref name="identifier"/> names (from the command node), as text: an
        /// <see cref="CodabixNodeQueryExpression.Evaluator"/> for the expressions in a command's definition.
        /// </summary>
        public string ResolveQueryIdentifier(CodabixNodeQueryIdentifier identifier)
        {
            var node = _node.FindNode(identifier) ?? throw new KeyNotFoundException("The node '" + identifier + "' does not exist.");
            return Convert.ToString(node.Value?.Value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }

}
