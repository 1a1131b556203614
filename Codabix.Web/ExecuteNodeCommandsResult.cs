/*
 * Result of executing a node's command: the node Id and its output arguments, with Status preset
 * to 200.
 */
using System.Collections.Generic;

namespace Codabix.Web
{
    public class ExecuteNodeCommandsResult : WebResult
    {
        private string _id;
        private IEnumerable<NodeArgument> _outputArguments;

        public ExecuteNodeCommandsResult()
        {
            Status = 200;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so Status is 200 before Id and
        /// OutputArguments are set; the argument sequence is stored by reference.
        /// </summary>
        public ExecuteNodeCommandsResult(string id, IEnumerable<NodeArgument> outputArguments) : this()
        {
            Id = id;
            OutputArguments = outputArguments;
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public IEnumerable<NodeArgument> OutputArguments
        {
            get { return _outputArguments; }
            set { _outputArguments = value; }
        }
    }
}
