/*
 * Batch delete request holding the required commands plus IsSingleTransaction, which defaults to
 * true.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Codabix.Web
{
    public class DeleteNodesRequest
    {
        [Required]
        public IEnumerable<DeleteNodeCommand> Commands { get; set; }

        /// <summary>
        /// Condition Never keeps the flag in System.Text.Json output even when it is false.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public bool IsSingleTransaction { get; set; } = true;
    }
}
