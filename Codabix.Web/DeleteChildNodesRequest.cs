/*
 * Wraps a required DeleteChildNodesCommand; IsSingleTransaction stays true unless it is explicitly
 * set.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Codabix.Web
{
    public class DeleteChildNodesRequest
    {
        [Required]
        public DeleteChildNodesCommand Command { get; set; }

        public bool IsSingleTransaction { get; set; } = true;
    }
}
