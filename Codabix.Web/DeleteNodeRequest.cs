/*
 * Wraps a single required DeleteNodeCommand as the request payload.
 */
using System.ComponentModel.DataAnnotations;

namespace Codabix.Web
{
    public class DeleteNodeRequest
    {
        [Required]
        public DeleteNodeCommand Command { get; set; }
    }
}
