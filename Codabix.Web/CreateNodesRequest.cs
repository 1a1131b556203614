namespace Codabix.Web
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Request to create new nodes (insert a node) in the configuration database
    /// </summary>
    public class CreateNodesRequest
    {
        /// <summary>
        /// A collection of commands to create nodes
        /// </summary>
        [Required]
        public IEnumerable<CreateNodeCommand> Commands { get; set; }

        /// <summary>
        /// Indicates whether all commands are processed in a single transaction.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public bool IsSingleTransaction
        {
            get
            {
                return _isSingleTransaction;
            }
            set
            {
                _isSingleTransaction = value;
            }
        }

        /// <summary>
        /// Backing field for <see cref="IsSingleTransaction"/>
        /// </summary>
        private bool _isSingleTransaction = true;
    }
}
